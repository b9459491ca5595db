using System;

namespace Evvanor.VR.Shared
{
    /// <summary>
    /// Translates the texts of the user interface into the selected language.
    /// </summary>
    public interface ILanguageService
    {
        event EventHandler LanguageChanged;

        string LanguageId { get; set; }

        string GetText(string id, string languageId);
    }
}
