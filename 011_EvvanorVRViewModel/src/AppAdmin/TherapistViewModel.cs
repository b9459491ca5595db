/*
 * Shows one therapist that arrives through the default MVVM Light messenger. The constructor
 * stores the services, builds the back command and registers for Therapist messages. Each such
 * message replaces Therapist and notifies the view. Initialize does nothing, so the displayed
 * therapist comes only from messages received after construction.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    public class TherapistViewModel : BaseViewModel, IViewModel
    {
        #region Constructors

        private INavigationService navigationService;
        private IDialogService dialogService;
        private Contracts.AppAdmin.IAdminService adminService;

        public TherapistViewModel(INavigationService navigationService, IDialogService dialogService, Contracts.AppAdmin.IAdminService adminService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.adminService = adminService;
            InitializeCommands();

            // Any Therapist sent through Messenger.Default reaches this handler, whoever sent it.
            // A message sent before this constructor runs is not seen.
            Messenger.Default.Register<Therapist>(this, (therapist) =>
            {
                Therapist = therapist;
            });

            RegisterMe(this);
        }

        #endregion

        #region Properties

        #region Titles
        public string Title => dialogService.GetText(string.Empty);
        public string SubTitle => string.Empty;

        #endregion

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveTherapistCommand { get; set; }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private Therapist _therapist;
        public Therapist Therapist
        {
            get { return _therapist; }
            set
            {
                _therapist = value;
                RaisePropertyChanged(nameof(Therapist));
            }
        }

        #endregion

        #region Methods

        #region IViewModel

        /// <summary>
        /// Ignores its parameter and the visual state; Therapist is set only by the messenger
        /// handler.
        /// </summary>
        public void Initialize(object p, string visualStateName = null)
        {
        }

        #endregion

        private void InitializeCommands()
        {
            // Returns to the previous page using this view model's navigation key.
            BackCommand = new RelayCommand(async () => { await navigationService.GoBack(Key); });
        }

        #region IViewModel

        /// <summary>
        /// These explicit IViewModel members forward to the BaseViewModel navigation hooks and key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return base.Key; } }

        #endregion

        #endregion
    }
}
