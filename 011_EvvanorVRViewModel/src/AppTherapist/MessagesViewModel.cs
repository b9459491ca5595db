/*
 * Runs a therapist's message thread with one patient. Initialize takes a MessagesModel, clears the
 * draft and loads up to 20 messages through the therapist service. Sending posts the draft, then
 * clears it and reloads, while checking mail only reloads. loadData sets IsBusy around the fetch,
 * selects the last message and refreshes IsThereAnyMessage after each successful load. Initialize
 * must receive a MessagesModel before SubTitle or any sending or loading command is used, because
 * they read Model.MessagedPatient.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class MessagesViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private MessagesModel _model;

        private bool _isBusy;
        private ObservableCollection<Message> _messages;
        private Message _selectedMessage;

        private string _messageToSend;
        /// <summary>
        /// Fills Messages with two fixed sample entries, one from each side and five hours apart.
        /// No services are supplied and no commands are created, so this instance only gives the
        /// view content to show.
        /// </summary>
        public MessagesViewModel()
        {
     
            var messages = new ObservableCollection<Message>();
            messages.Add(new Message(UserType.Therapist, "T1", "P1", DateTime.Now, "MessageText"));
            messages.Add(new Message(UserType.Patient, "P1", "T1", DateTime.Now.AddHours(-5), "MessageText"));

            Messages = messages;
        }
        /// <summary>
        /// Commands are created before RegisterMe so they already exist when the view model is
        /// registered.
        /// </summary>
        public MessagesViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe(this);
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SendMessageCommand { get; set; }
        public RelayCommand CheckMailCommand { get; set; }

        public string Title
        {
            get
            {
                return dialogService.GetText("messages");
            }
        }
        public string SubTitle
        {
            get
            {
                return Model.MessagedPatient.DisplayedName;
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// There is no backing field and no setter to raise a notice, so loadData raises this
        /// property's change itself after Messages is replaced.
        /// </summary>
        public bool IsThereAnyMessage { get {
                if (Messages != null && Messages.Count != 0)
                {
                    return true;
                }
                return false;
            } 
        }


        public  ObservableCollection<Message> Messages
        {
            get { return _messages; }
            set
            {
                _messages = value;
                RaisePropertyChanged(() => Messages);
            }
        }

        public MessagesModel Model
        {
            get { return _model; }
            set { _model = value; }
        }

        public string MessageToSend
        {
            get
            {
                return _messageToSend;
            }

            set
            {
                _messageToSend = value;
                RaisePropertyChanged(() => MessageToSend);
            }
        }

        public Message SelectedMessage
        {
            get
            {
                return _selectedMessage;
            }

            set
            {
                _selectedMessage = value;
                RaisePropertyChanged(() => SelectedMessage);
            }
        }

        /// <summary>
        /// A param of any other type leaves the previous Model in place. loadData is started
        /// without being awaited, so Initialize returns before the messages arrive.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param is MessagesModel)
                Model = (MessagesModel)param;
            MessageToSend = string.Empty;
            loadData();
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => 
            {
                await navigationService.GoBack(Key);

            });

            SendMessageCommand = new RelayCommand(async () =>
            {
                // A null or empty draft does nothing. If sending throws EvvanorException, the
                // draft is kept so it can be resent and no reload happens.
                if(!string.IsNullOrEmpty(MessageToSend))
                {
                    try
                    {
                        await therapistService.SendMessage(Model.MessagedPatient, MessageToSend);
                    }
                    catch(EvvanorException)
                    {
                        return;
                    }

                    // The draft is cleared only after a successful send, and the reload then shows
                    // the new message.
                    MessageToSend = string.Empty;
                    await loadData();
                }
            });

            CheckMailCommand = new RelayCommand(async () =>
            {
                await loadData();
            });
        }

        /// <summary>
        /// Fetches at most 20 messages for the patient's ID. On EvvanorException, IsBusy is reset
        /// and the current Messages stay unchanged, and IsThereAnyMessage is not re-raised.
        /// </summary>
        private async Task loadData()
        {
            IsBusy = true;

            try
            {
                Messages = await therapistService.GetMessages(Model.MessagedPatient.ID, 20);
                // Selects the last entry of the returned list. On an empty list LastOrDefault
                // gives null, so nothing is selected.
                SelectedMessage = Messages.LastOrDefault<Message>();
            }
            catch(EvvanorException)
            {
                IsBusy = false;
                return;
            }

            RaisePropertyChanged(() => IsThereAnyMessage);

            IsBusy = false;
        }
    }
}
