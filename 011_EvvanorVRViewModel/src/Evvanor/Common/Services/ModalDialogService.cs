using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.Common.Services
{
    /// <summary>
    /// The dialog service of the WPF client: modal message boxes over the main window, with the texts
    /// translated by the dictionary registered in the InstanceFactory (InstanceFactoryElements.Dictionary).
    /// </summary>
    public class ModalDialogService : IDialogService
    {
        private string languageId = "en";
        private object context;
        private int visibleDialogs;

        public event EventHandler LanguageChanged;

        public string LanguageId
        {
            get { return languageId; }
            set
            {
                languageId = value;
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The data context of the main window (the shell's view model) the dialogs are shown over.
        /// </summary>
        public object Context
        {
            set { context = value; }
        }

        public string GetText(string id)
        {
            return GetText(id, languageId);
        }

        public string GetText(string id, string languageId)
        {
            return LanguageUtility.GetText(id, languageId);
        }

        public Expression GetExpression(string id, string language = null)
        {
            return GetDictionaryExpression(id) == null ? null : new Expression();
        }

        public string GetFullLanguageNameFromLanguageId(string languageId)
        {
            return CultureInfo.GetCultureInfo(languageId).NativeName;
        }

        /// <summary>
        /// Adds the expressions of the dictionary file to the dictionary the texts are translated with.
        /// </summary>
        public void LoadExpressions(string dictionaryPath)
        {
            var loaded = XDocument.Load(dictionaryPath);
            var key = InstanceFactoryElements.Dictionary.ToString();
            var dictionary = InstanceFactory.GetInstance<XDocument>(key);
            if (dictionary?.Root == null)
            {
                InstanceFactory.RegisterInstance(loaded, key);
                return;
            }

            dictionary.Root.Add(loaded.Root.Elements("Expression"));
        }

        /// <summary>
        /// Writes the errors handled so far to the trace log.
        /// </summary>
        public void SaveLog()
        {
            foreach (var message in ExceptionHandler.UserLogMessages.ToList())
            {
                System.Diagnostics.Trace.TraceInformation("{0:o} {1}", message.ExDate, message.ExMessage);
            }
        }

        public bool IsAnyDialogVisible()
        {
            return visibleDialogs > 0;
        }

        public DialogResponse ShowException(string message, DialogImage image = DialogImage.Error)
        {
            return Show(message, GetText("error"), DialogButton.OK, image);
        }

        public Task<DialogResponse> ShowMessage(string message, string caption, DialogButton button, DialogImage image)
        {
            return Task.FromResult(Show(GetText(message), GetText(caption), button, image));
        }

        public Task<DialogResponse> ShowMessage(string messageId, string captionId = "", bool translateMessage = true, bool isWarning = false, bool isError = false, bool isTextKey = false, bool useInvalidImage = false)
        {
            var message = translateMessage || isTextKey ? GetText(messageId) : messageId;
            var image = isError ? DialogImage.Error : isWarning || useInvalidImage ? DialogImage.Warning : DialogImage.Information;
            return Task.FromResult(Show(message, GetText(captionId), DialogButton.OK, image));
        }

        public Task<DialogResponse> ShowMessage(string messageId, string captionId, DialogImage image)
        {
            return Task.FromResult(Show(GetText(messageId), GetText(captionId), DialogButton.OK, image));
        }

        public Task<DialogResponse> ShowMessage(string messageId, string captionId, string additionalText)
        {
            return Task.FromResult(Show(GetText(messageId) + additionalText, GetText(captionId), DialogButton.OK, DialogImage.Information));
        }

        public Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId = "", string tag = null)
        {
            return Task.FromResult(Show(GetText(messageId), GetText(captionId), DialogButton.YesNo, DialogImage.Alert));
        }

        public Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, bool translateMessage)
        {
            var message = translateMessage ? GetText(messageId) : messageId;
            return Task.FromResult(Show(message, GetText(captionId), DialogButton.YesNo, DialogImage.Alert));
        }

        public Task<DialogResponse> ShowYesNoMessage(string messageId, string captionId, params object[] args)
        {
            var message = string.Format(GetText(messageId), args);
            return Task.FromResult(Show(message, GetText(captionId), DialogButton.YesNo, DialogImage.Alert));
        }

        public Task<DialogResponse> ShowMetroDialogAsync(string messageId, string captionId = "", bool translateMessage = true, DialogButton buttons = DialogButton.YesNo, bool showCancelButton = false)
        {
            var message = translateMessage ? GetText(messageId) : messageId;
            if (showCancelButton && buttons == DialogButton.YesNo)
            {
                buttons = DialogButton.YesNoCancel;
            }

            return Task.FromResult(Show(message, GetText(captionId), buttons, DialogImage.Information));
        }

        /// <summary>
        /// The languages the dictionary holds texts in.
        /// </summary>
        public List<string> GetLanguages()
        {
            var dictionary = InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.Dictionary.ToString());
            if (dictionary?.Root == null)
            {
                return new List<string> { languageId };
            }

            return dictionary.Root.Elements("Expression").Elements("Text").Select(t => (string)t.Attribute("Language")).Where(l => l != null).Distinct().ToList();
        }

        public Task<DialogResponse> ShowSystemMessage(string messageId, string captionId, bool translateMessage = true)
        {
            var message = translateMessage ? GetText(messageId) : messageId;
            return Task.FromResult(Show(message, GetText(captionId), DialogButton.OK, DialogImage.Information));
        }

        private XElement GetDictionaryExpression(string id)
        {
            var dictionary = InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.Dictionary.ToString());
            return dictionary?.Root?.Elements("Expression").FirstOrDefault(e => (string)e.Attribute("Id") == id);
        }

        /// <summary>
        /// Shows the message box on the UI thread over the main window and maps its answer.
        /// </summary>
        private DialogResponse Show(string message, string caption, DialogButton button, DialogImage image)
        {
            Func<DialogResponse> show = () =>
            {
                visibleDialogs++;
                try
                {
                    var owner = Application.Current?.MainWindow;
                    var result = owner == null
                        ? MessageBox.Show(message, caption, ToMessageBoxButton(button), ToMessageBoxImage(image))
                        : MessageBox.Show(owner, message, caption, ToMessageBoxButton(button), ToMessageBoxImage(image));
                    return ToDialogResponse(result, button);
                }
                finally
                {
                    visibleDialogs--;
                }
            };

            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? show() : dispatcher.Invoke(show);
        }

        private static MessageBoxButton ToMessageBoxButton(DialogButton button)
        {
            switch (button)
            {
                case DialogButton.OKCancel:
                case DialogButton.ProceedCancel:
                case DialogButton.SynchronizeCancel:
                case DialogButton.OkReturn:
                    return MessageBoxButton.OKCancel;
                case DialogButton.YesNo:
                case DialogButton.YesNoDontAskAgain:
                    return MessageBoxButton.YesNo;
                case DialogButton.YesNoCancel:
                case DialogButton.AddDontAddCancel:
                case DialogButton.SkipOverwriteCancel:
                case DialogButton.NoToAllYesCancel:
                case DialogButton.OkReturnModify:
                    return MessageBoxButton.YesNoCancel;
                default:
                    return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToMessageBoxImage(DialogImage image)
        {
            switch (image)
            {
                case DialogImage.Error:
                    return MessageBoxImage.Error;
                case DialogImage.Warning:
                    return MessageBoxImage.Warning;
                case DialogImage.Alert:
                    return MessageBoxImage.Question;
                default:
                    return MessageBoxImage.Information;
            }
        }

        private static DialogResponse ToDialogResponse(MessageBoxResult result, DialogButton button)
        {
            switch (result)
            {
                case MessageBoxResult.OK:
                    return button == DialogButton.ProceedCancel ? DialogResponse.Proceed : DialogResponse.OK;
                case MessageBoxResult.Yes:
                    return DialogResponse.Yes;
                case MessageBoxResult.No:
                    return DialogResponse.No;
                case MessageBoxResult.Cancel:
                    return DialogResponse.Cancel;
                default:
                    return DialogResponse.None;
            }
        }
    }
}
