using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.Shared;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Texts of the dictionary (registered in InstanceFactory as InstanceFactoryElements.Dictionary) in a given language.
    /// </summary>
    public static class LanguageUtility
    {
        /// <summary>
        /// The text of the id in the language; the id itself when the dictionary holds no such text.
        /// The dictionary holds &lt;Expression Id="..."&gt;&lt;Text Language="en"&gt;...&lt;/Text&gt;&lt;/Expression&gt; elements.
        /// </summary>
        public static string GetText(string id, string languageId)
        {
            var dictionary = InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.Dictionary.ToString());
            var text = dictionary?.Root?.Elements("Expression")
                .Where(e => (string)e.Attribute("Id") == id)
                .Elements("Text")
                .FirstOrDefault(t => (string)t.Attribute("Language") == languageId);
            return text?.Value ?? id;
        }
    }
}
