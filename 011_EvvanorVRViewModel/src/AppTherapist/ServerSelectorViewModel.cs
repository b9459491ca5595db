/*
 * Lets the user choose between the primary and the secondary server, or cancel, and passes the
 * choice back through a ServerSelectorModel. The caller creates the model and passes it to
 * Initialize. Each command writes one field of that shared model and then navigates back, and the
 * caller reads the result from the same instance after the navigation returns.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Server;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using System;
using Evvanor.VR.Shared;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ServerSelectorViewModel : BaseViewModel, IViewModel
    {
        #region Initialization
        private INavigationService navigationService;
        private IDialogService dialogService;

        /// <summary>
        /// Leaves services and commands unset, so this instance cannot handle the commands.
        /// </summary>
        public ServerSelectorViewModel()
        {
        }

        public ServerSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();
            base.RegisterMe(this);
        }

        /// <summary>
        /// Anything other than a ServerSelectorModel, including null, raises an EvvanorException,
        /// so Model is set before any command can run.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param is ServerSelectorModel)
            {
                Model = (ServerSelectorModel)param;
            }
            else
                throw new EvvanorException("Invalid arguments when initializing admin password checker view model.");
        }
        #endregion

        #region Commands
        public RelayCommand BackCommand
        {
            get; set;
        }
        public RelayCommand SelectInternetServerCommand
        {
            get; set;
        }
        public RelayCommand SelectLocalServerCommand
        {
            get; set;
        }
        private void InitializeCommands()
        {
            // Only IsCanceled is set here; ServerType keeps whatever it held before, NotSelected
            // for a new model.
            BackCommand = new RelayCommand(async () =>
            {
                Model.IsCanceled = true;
                await navigationService.GoBack(base.Key); 
            });

            // The picked server type is written before navigating back so the caller sees it on
            // return; IsCanceled is left as it was.
            SelectInternetServerCommand = new RelayCommand(async () =>
            {
                Model.ServerType = ServerTypes.PrimaryServer;
                await navigationService.GoBack(base.Key); 
            });

            SelectLocalServerCommand = new RelayCommand(async () => 
            {
                Model.ServerType = ServerTypes.SecondaryServer;
                await navigationService.GoBack(base.Key); 
            });
        }
        #endregion

        #region Generic composite elements

        public string Title
        {
            get
            {
                return dialogService.GetText(LanguageTag.selectServer);
            }
        }
        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

        #region ViewModel Model
        private ServerSelectorModel _model;
        public ServerSelectorModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                base.RaisePropertyChanged("IsBusy");
            }
        }
        #endregion

        #region IViewModel interface
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
        #endregion
    }

    /// <summary>
    /// Starts as not canceled with no server selected; a caller that finds both values unchanged
    /// after navigation knows no choice was recorded.
    /// </summary>
    public class ServerSelectorModel
    {
        private bool _isCanceled;
        private ServerTypes _serverType;
        public ServerSelectorModel()
        {
            _isCanceled = false;
            _serverType = ServerTypes.NotSelected;
        }

        public bool IsCanceled { get => _isCanceled; set => _isCanceled = value; }
        public ServerTypes ServerType { get => _serverType; set => _serverType = value; }
    }
}
