/*
 * Lets the therapist app pick a local server either by network discovery or by a typed address,
 * then stores that choice. Initialize reads the saved URL and chooses the mode. Turning
 * IsAutoconfigurationEnabled on starts discovery through the shared service, and turning it off
 * falls back to a default address. SaveCommand checks the typed address, writes it through
 * SettingsDbManager and navigates back. The _lookForServers flag, shared by Initialize and
 * RefreshHostAddress, holds off discovery while Initialize applies a host handed in by the caller.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using System;
using System.Linq;
using System.Net;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ManageLocalServerConnectionViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISharedService sharedService;

        /// <summary>
        /// Leaves all services null, so RefreshHostAddress skips discovery and BackCommand and
        /// SaveCommand are never created.
        /// </summary>
        public ManageLocalServerConnectionViewModel() { }

        public ManageLocalServerConnectionViewModel(INavigationService navigationService, IDialogService dialogService, ISharedService sharedService)
        {            
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.sharedService = sharedService;
            InitializeCommands();
            RegisterMe<ManageLocalServerConnectionViewModel>(this);
        }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }

        private bool _isBusy;

        private bool _isLookingForServers;
        private string _localServerUrl;
        private bool _isAutoconfigurationEnabled;
        /// <summary>
        /// False only while Initialize runs with a string parameter, so setting the mode does not
        /// replace the passed host with a fresh discovery result.
        /// </summary>
        private bool _lookForServers;
        /// <summary>
        /// Put into LocalServerUrl when autoconfiguration is turned off and no address has been
        /// typed yet.
        /// </summary>
        private string _defaultIPv4Url = "192.168.0.2";
        private string _automaticallyFoundHost = "";
        private bool _showServerNotFoundInfo;

        public string Title { get { return dialogService.GetText("localServer"); } }
        public string SubTitle { get { return string.Empty; } }
        
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public bool IsLookingForServers
        {
            get { return _isLookingForServers; }
            set
            {
                _isLookingForServers = value;
                RaisePropertyChanged("IsLookingForServers");
            }
        }

        public string LocalServerUrl
        {
            get { return _localServerUrl; }
            set
            {
                _localServerUrl = value; RaisePropertyChanged("LocalServerUrl");
            }
        }

        public string AutomaticallyFoundHost
        {
            get { return _automaticallyFoundHost; }
            set
            {
                _automaticallyFoundHost = value; RaisePropertyChanged("AutomaticallyFoundHost");
            }
        }

        public bool ShowServerNotFoundInfo
        {
            get { return _showServerNotFoundInfo; }
            set
            {
                _showServerNotFoundInfo = value; RaisePropertyChanged("ShowServerNotFoundInfo");
            }
        }

        public bool IsAutoconfigurationEnabled
        {
            get
            {
                return _isAutoconfigurationEnabled;
            }
            set
            {
                _isAutoconfigurationEnabled = value;
                // Turning manual mode on keeps any address already typed; only an empty field gets
                // the default.
                if (!_isAutoconfigurationEnabled)
                {
                    if (String.IsNullOrEmpty(LocalServerUrl))
                        LocalServerUrl = _defaultIPv4Url;
                }
                else
                {
                    // The setter does not wait for discovery; the result arrives later through
                    // AutomaticallyFoundHost.
                    RefreshHostAddress();                    
                }
                RaisePropertyChanged("IsAutoconfigurationEnabled");
            }
        }

        /// <summary>
        /// A string param is taken as an already known host address, and any other value, null
        /// included, allows discovery. A stored URL selects manual mode; an empty or missing one
        /// selects autoconfiguration.
        /// </summary>
        public void Initialize(Object param, string visualStateName = null)
        {
            string localServerUrl = SettingsDbManager.GetLocalServerUrl();
            string paramAsAddress = param as string;
            if(paramAsAddress != null)
            {
                _lookForServers = false;
                AutomaticallyFoundHost = paramAsAddress;
            }
            else
            {
                _lookForServers = true;
            }

            // With nothing stored, enabling autoconfiguration starts discovery, unless a host was
            // passed in, in which case RefreshHostAddress returns at once.
            if (String.IsNullOrEmpty(localServerUrl))
            {
                LocalServerUrl = "";
                IsAutoconfigurationEnabled = true;
            }
            else
            {
                LocalServerUrl = localServerUrl;
                IsAutoconfigurationEnabled = false;
            }
            // Turned back on after the mode is set, so every later toggle by the user searches
            // again.
            _lookForServers = true;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            SaveCommand = new RelayCommand(async () =>
            {
                try
                {
                    var ipAddressAsString = LocalServerUrl;
                    SettingsDbManager settingsDbManager = new SettingsDbManager(SettingsDbManager.ClientTypes.Therapist);
                    if (IsAutoconfigurationEnabled)
                    {
                        // In autoconfiguration mode an empty URL is stored and the field is
                        // cleared as well; on the next Initialize that empty value selects
                        // automatic discovery.
                        LocalServerUrl = ipAddressAsString = "";
                    }
                    IPAddress ipAddress;

                    if (!String.IsNullOrEmpty(ipAddressAsString) && !IPAddress.TryParse(ipAddressAsString.Split('/')[0], out ipAddress))
                    {
                        await dialogService.ShowMessage("invalidData", "info", true);
                        return;
                    }
                    settingsDbManager.Save(SettingsDbManager.HandyDataTypes.LocalServerUrl, ipAddressAsString);
                    settingsDbManager.Save(SettingsDbManager.HandyDataTypes.IsIpAddressAutoconfigurationEnabled, false.ToString());

                    await navigationService.GoBack(Key);
                }
                catch
                {
                    // Any exception from saving or navigating ends here, so the page stays open
                    // and shows a generic failure message.
                    await dialogService.ShowMessage("operationFailed", "info", true);
                }
            });
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. IsLookingForServers is true for the
        /// whole search.
        /// </summary>
        private async void RefreshHostAddress()
        {
            if (!_lookForServers)
                return;
            IsLookingForServers = true;
            try
            {
                AutomaticallyFoundHost = "";
                ShowServerNotFoundInfo = false;
                // The finally block still resets IsLookingForServers on this early return.
                if (sharedService == null)
                    return;
                var serverIps = await sharedService.FindHostNamesByDiscovery();
                if (serverIps.Any())
                {

                    AutomaticallyFoundHost = serverIps.First();
                    ShowServerNotFoundInfo = false;
                }
                else
                {
                    // No server answered, so the shared service's default host is used and the
                    // not-found hint is shown.
                    AutomaticallyFoundHost = sharedService.GetDefaultHostNameForLocalServer();
                    ShowServerNotFoundInfo = true;
                }

            }
            finally
            {
                IsLookingForServers = false;
            }
        }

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
            get { return Key; }
        }
    }
}
