/*
 * Shows the error messages collected by ExceptionHandler and lets the user either send them as
 * feedback through the shared service, with the panel log file and a comment, or discard them.
 * Initialize pulls the current message list and raises the bound properties. The three commands
 * then act on that list and navigate back with the view's Key. Sending and clearing both broadcast
 * a null UserLogMessage on the default MvvmLight messenger, the signal that no errors remain.
 * IsBusy is held around the feedback upload.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Server = Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// A view model which allows to view past error logs and send them as feedback
    /// </summary>
    public class ErrorsListViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISharedService sharedService;
        private List<UserLogMessage> _logMessages;
        private string _comment;
        private bool _isBusy;

        /// <summary>
        /// Empty constructor for design purposes only
        /// </summary>
        public ErrorsListViewModel()
        {
            // Design-time instance: it resolves the dialog service so Title works and seeds one
            // sample message, so IsThereAnyError is true and the list has a row. No commands are
            // created here.
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            _logMessages = new List<UserLogMessage>();
            _logMessages.Add(new UserLogMessage(new EvvanorException(EvvanorExceptionType.DatabaseError), ""));
        }

        public ErrorsListViewModel(INavigationService navigationService, IDialogService dialogService, ISharedService sharedService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.sharedService = sharedService;
            InitializeCommands();

            RegisterMe(this);
        }

        #region IViewModel implementations

        /// <summary>
        /// Screen title
        /// </summary>
        public string Title { get { return dialogService.GetText("errorsList"); } }

        /// <summary>
        /// Screen subtitle
        /// </summary>
        public string SubTitle { get { return string.Empty; } }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SendFeedBackCommand { get; set; }
        public RelayCommand CleanCommand { get; set; }

        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }

        public int ErrorsCount
        {
            get
            {
                // Returns the size of VRlog.bplog under ProgramDataFolder\Panel in whole
                // kilobytes, truncated. A 2,600-byte file gives 2.54 and returns 2, and a missing
                // file returns 0.
                var logPath = Path.Combine(SoftwareLine.ProgramDataFolder, string.Format("Panel\\{0}", "VRlog.bplog"));
                if (File.Exists(logPath))
                {
                    FileInfo finfo = new FileInfo(logPath);
                    return (int)(finfo.Length / 1024f);
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool IsThereAnyError
        {
            get
            {
                // False both when CleanCommand has set the list to null and when the list is
                // empty.
                return _logMessages != null && _logMessages.Count != 0;
            }
        }


        public List<UserLogMessage> LogMessages
        {
            get { return _logMessages; }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; RaisePropertyChanged("Comment"); }
        }

        #endregion

        #region Member functions
        public void Initialize(object model, string visualStateName = null)
        {
            // Reverses the order of the list returned by ExceptionHandler. List.Reverse works in
            // place, so the reversal applies to that list object itself. The comment is reset
            // without its setter, so it is raised below together with the computed properties.
            _logMessages = ExceptionHandler.UserLogMessages;
            if (_logMessages != null)
            {
                _logMessages.Reverse();
            }
            _comment = string.Empty;
            RaisePropertyChanged("LogMessages");
            RaisePropertyChanged("Comment");
            RaisePropertyChanged("ErrorsCount");
            RaisePropertyChanged("IsThereAnyError");
        }

        /// <summary>
        /// Initialize relay commands
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
                return;
            });

            SendFeedBackCommand = new RelayCommand(async () =>
            {
                // sendMail catches failures inside its try block itself, so in those cases
                // navigation back still follows.
                await sendMail();
                await navigationService.GoBack(Key);
                return;
            });

            CleanCommand = new RelayCommand(async () =>
            {
                // Empties the message list and drops the local reference, which also makes
                // IsThereAnyError false. IsThereAnyError itself is not raised before navigating
                // away.
                ExceptionHandler.UserLogMessages.Clear();
                _logMessages = null;
                RaisePropertyChanged("LogMessages");
                //warn the rest of the app that there are no errors
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<UserLogMessage>(null);
                await navigationService.GoBack(Key);
                return;
            }
            );
        }

        /// <summary>
        /// Uploads the panel log text, the collected messages as one "date - message" line each,
        /// and the user's comment. A failing upload resets IsBusy and rethrows into the outer
        /// catch. That catch also receives failures from reading the log, emptying it or showing
        /// the dialog. There a copy of the log named VRlog-yyyy-MM-dd-HH-mm-ss.bplog is written to
        /// the desktop, replacing a file of the same name, and the sendLog message is shown.
        /// </summary>
        private async Task sendMail()
        {
            IsBusy = true;

            string logPath = Feedback.OtherPanelLogFilePath;

            try
            {
                string logFile = File.ReadAllText(Feedback.OtherPanelLogFilePath);
                StringBuilder sb = new StringBuilder();

                if (_logMessages != null)
                {
                    foreach (var m in _logMessages)
                    {
                        sb.AppendLine(string.Format("{0} - {1}", m.ExDate, m.ExMessage));
                    }
                }
                var session = InstanceFactory.GetInstance<Server.SessionInfo>();

                // Captured before the upload, so the broadcast below depends on whether errors
                // were listed when sending began.
                bool isThereAnyErrorBeforeSending = this.IsThereAnyError;

                try
                {
                    await sharedService.SendFeedback(session, logFile, sb.ToString(), _comment);
                }
                catch (Exception)
                {
                    IsBusy = false;
                    throw;
                }

                _comment = string.Empty;
                RaisePropertyChanged("LogMessages");
                RaisePropertyChanged("Comment");
                // Empties, rather than deletes, the log file that was just sent, so a later send
                // carries only newer entries.
                File.WriteAllText(logPath, string.Empty);
                if (isThereAnyErrorBeforeSending)
                {
                    //warn the rest of the app that there are no errors
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<UserLogMessage>(null);
                }
                await dialogService.ShowMessage("operationSuccessfullyCompleted", "", true);
            }
            catch (Exception)
            {
                string logFilename = "VRlog-" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".bplog";

                if (File.Exists(logPath))
                {
                    File.Copy(logPath, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), logFilename), true);
                }

                await dialogService.ShowMessage("sendLog", "", true);

                IsBusy = false;
            }
            IsBusy = false;
        }
        #endregion
    }
}
