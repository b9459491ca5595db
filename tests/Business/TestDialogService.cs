using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evvanor.Common.Services;

namespace Evvanor.Tests.Business
{
    /// <summary>
    /// The dialogs the services show, recorded by message id (the WPF ModalDialogService does not run here);
    /// every question (to try again, to confirm) is answered No, but those a test names in AnsweredYes.
    /// </summary>
    public class TestDialogService : IDialogService
    {
        public List<string> Shown { get; } = new List<string>();

        public HashSet<string> AnsweredYes { get; } = new HashSet<string>();

        private Task<DialogResponse> Ask(string messageId) => Show(messageId, AnsweredYes.Contains(messageId) ? DialogResponse.Yes : DialogResponse.No);

        public event EventHandler LanguageChanged;

        public string LanguageId { get; set; } = "en";

        public object Context { set { } }

        private Task<DialogResponse> Show(string messageId, DialogResponse response)
        {
            lock (Shown)
            {
                Shown.Add(messageId);
            }
            return Task.FromResult(response);
        }

        public DialogResponse ShowException(string message, DialogImage image = DialogImage.Error) => Show(message, DialogResponse.OK).Result;
        public Task<DialogResponse> ShowMessage(string message, string caption, DialogButton button, DialogImage image) => Show(message, DialogResponse.OK);
        public Task<DialogResponse> ShowMessage(string messageId, string captionId = "", bool translateMessage = true, bool isWarning = false, bool isError = false, bool isTextKey = false, bool useInvalidImage = false) => Show(messageId, DialogResponse.OK);
        public Task<DialogResponse> ShowMessage(string messageId, string captionId, DialogImage image) => Show(messageId, DialogResponse.OK);
        public Task<DialogResponse> ShowMessage(string messageId, string captionId, string additionalText) => Show(messageId, DialogResponse.OK);
        public Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, string tag = null) => Ask(messageId);
        public Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, bool translateMessage) => Ask(messageId);
        public Task<DialogResponse> ShowMetroDialogAsync(string messageId, string captionId = "", bool translateMessage = true, DialogButton buttons = DialogButton.YesNo, bool showCancelButton = false) => Ask(messageId);
        public Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, params object[] args) => Ask(messageId);
        public Task<DialogResponse> ShowSystemMessage(string messageId, string captionId, bool translateMessage = true) => Show(messageId, DialogResponse.OK);
        public string GetText(string id) => id;
        public string GetText(string id, string languageId) => id;
        public Expression GetExpression(string id, string language = null) => null;
        public string GetFullLanguageNameFromLanguageId(string languageId) => languageId;
        public void LoadExpressions(string dictionaryPath) { }
        public void SaveLog() { }
        public bool IsAnyDialogVisible() => false;
        public List<string> GetLanguages() => new List<string> { LanguageId };
    }
}
