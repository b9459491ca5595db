/*
 * Backs the main window. It holds window state, scale and user settings, exposes the window,
 * settings-popup and navigation commands, and re-raises bindings when shared services report
 * panel, language or menu changes. The main constructor wires all of this, creates the log and
 * settings files and registers the instance with InstanceFactory. InitializeAfterUserLogin then
 * loads the logged-in user's settings. The settings popup edits the live properties: opening it
 * snapshots them into the Copy fields, Commit writes them to the settings service and Cancel
 * restores the snapshot. A nested timer logs out after ten idle minutes when auto-logout is on.
 */
namespace Evvanor.VR.ViewModel.ViewModels
{
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;
    using Evvanor.Common.Services;
    using Evvanor.Common;
    using Evvanor.Common.Server;
    using Evvanor.VR.Contracts;
    using Evvanor.VR.WebServicesClient.Server;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using System.Reflection;
    using System;
    using Evvanor.VR.Shared;
    using Evvanor.VR.Contracts.AppTherapist;
    using Evvanor.VR.Business.AppTherapist;

    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Used by WindowStateMarginCorrection, on the left, right and bottom when maximized and as
        /// a negative top margin otherwise.
        /// </summary>
        private const int _windowStateMarginCorrection = 7;
        /// <summary>
        /// Returned by WindowChromeHeightCorrection while maximized; 3 is returned otherwise.
        /// </summary>
        private const int _chromeHeight = 10;

        /// <summary>
        /// Starts true; the MenuUpdateRequest handler resets it on each navigation request.
        /// </summary>
        private bool _isSecondaryMenuVisible = true;

        /// <summary>
        /// Snapshot fields filled when the settings popup opens; CancelSettingsCommand restores
        /// from them, and the idle checker reads isUsingAutoLogoutCopy while the popup is open.
        /// </summary>
        private float windowScaleCopy;
        private bool isOptimizedForTouchCopy;
        private bool isUsingImperialUnitsCopy;
        private bool isUsingAutoLogoutCopy;
        private bool isNotAskingAutoNetworkSettingsCopy;
        private bool _configureDisplaysAutomaticallyCopy;

        private bool _isSettingsButtonVisible;
        private bool showGoToTrainingRoomButton;
        private float _windowScale;
        private bool _isOptimizedForTouch;
        private bool _isUsingImperialUnits;
        private bool _isUsingAutoLogout;
        private bool _isNotUsingAutoNetworkSettings;
        private bool configureDisplaysAutomatically;
        private bool _isSettingPopupVisible;
        private bool _isErrorAlertVisible;
        private bool _isSandbox;
        private WindowState _windowState;
        private readonly INavigationService navigationService;
        private readonly ISharedService sharedService;
        private readonly ISettingsService settingsService;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Built in the main constructor; its timer starts at once and is never stopped here.
        /// </summary>
        private readonly IdleChecker idleChecker;

        #region Constructors and App start logic

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            WindowScale = 1.1f;
            IsSettingsButtonVisible = true;
            ShowGoToTrainingRoomButton = true;
        }

        /// <summary>
        /// Stores the services, builds every command, subscribes to panel, language and menu
        /// notifications, creates the log and settings files and starts the idle checker.
        /// Registering with InstanceFactory comes last, so other code only ever fetches a fully
        /// built instance.
        /// </summary>
        public MainViewModel(INavigationService navigationSvc, ISharedService sharedService, ISettingsService settingsService, IDialogService dialogService)
        {
            navigationService = navigationSvc;
            this.sharedService = sharedService;
            this.settingsService = settingsService;
            this.dialogService = dialogService;

            // Exit code 0 ends the whole application, not just this window.
            CloseCommand = new RelayCommand(() => { Application.Current.Shutdown(0); });
            // These commands only set CurrentWindowState; its setter raises the dependent margin
            // and chrome properties.
            MaximizeCommand = new RelayCommand(() => { CurrentWindowState = WindowState.Maximized; });
            MinimizeCommand = new RelayCommand(() => { CurrentWindowState = WindowState.Minimized; });
            RestoreCommand = new RelayCommand(() => { CurrentWindowState = WindowState.Normal; });
            ShowVersionCommand = new RelayCommand(() =>
            {
                // Copies the entry assembly version so its Build and Revision parts can be turned
                // into a build date below.
                Version version = new Version(Assembly.GetEntryAssembly().GetName().Version.ToString());
                DateTime buildDate = new DateTime(2000, 1, 1).Add(new TimeSpan(
                    TimeSpan.TicksPerDay * version.Build  + // days since 1 January 2000
                    TimeSpan.TicksPerSecond * 2 * version.Revision)); // seconds since midnight, (multiply by 2 to get original)

                // Shows the version tag, the build date as weekday, month, day and year, and the
                // system identifier on separate lines; the second slot is filled with an empty
                // string.
                this.dialogService.ShowMessage(string.Format("v{0} {1}\n{2:ddd, MMM d, yyyy}\n{3}", "2025.1", "",
                    buildDate, VRConsts.SystemIdentifier), "", false);
            });
            InitializeSettingsCommands();

            // PanelName, IconUrl and ShowConfigureDisplaySetting all read sharedService.PanelType,
            // so they are re-raised and the main window title is set to the new panel name.
            this.sharedService.PanelTypeSelected += (s, e) =>
            {
                RaisePropertyChanged("PanelName");
                RaisePropertyChanged("IconUrl");
                RaisePropertyChanged("ShowConfigureDisplaySetting");
                Application.Current.MainWindow.Title = PanelName;
            };

            this.sharedService.CreateLogFile();
            this.settingsService.CreateSettingsFiles();

            // Localized names are fetched from dialogService on each read, so raising them makes
            // them show the new language.
            this.dialogService.LanguageChanged += (s, e) =>
            {
                RaisePropertyChanged("PanelName");
                RaisePropertyChanged("SandboxModeName");
            };

            Messenger.Default.Register<MenuUpdateRequest>(this, request =>
            {
                // The menu is hidden only for the therapist confirmation and login views; any
                // other target shows it. The trial label and path flag are refreshed on every
                // request.
                IsSecondaryMenuVisible = request.TargetUri != "SharedViews/TherapistConfirmationView.xaml" && request.TargetUri != "Views/LoginView.xaml";

                RaisePropertyChanged(nameof(TrialDaysLeftLabel));
                RaisePropertyChanged(nameof(IsNavigatingInDefaultPath));
            });

            WindowScale = 1.1f;

            // Starts polling idle time every 15 seconds.
            idleChecker = new IdleChecker(this);

            InstanceFactory.RegisterInstance(this);
        }

        #endregion

        #region Window Commands
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand RestoreCommand { get; set; }
        public RelayCommand MaximizeCommand { get; set; }
        public RelayCommand MinimizeCommand { get; set; }
        public RelayCommand ShowVersionCommand { get; set; }
        public RelayCommand OpenSettingsPopupCommand { get; set; }
        public RelayCommand GoToTrainingRoomCommand { get; set; }
        public RelayCommand GoToSubscriptionPlanCommand { get; set; }
        public RelayCommand CommitSettingsCommand { get; set; }
        public RelayCommand CancelSettingsCommand { get; set; }
        public RelayCommand IncreaseWindowScaleCommand { get; set; }
        public RelayCommand DecreaseWindowScaleCommand { get; set; }
        public RelayCommand OpenErrorsListCommand { get; set; }

        public RelayCommand RunAdvancedSettingsForDisplayCommand { get; set; }

        /// <summary>
        /// Builds the popup, navigation and scale commands; the main constructor calls it once,
        /// after the window commands.
        /// </summary>
        private void InitializeSettingsCommands()
        {
            OpenSettingsPopupCommand = new RelayCommand(() =>
            {
                // A fresh snapshot is taken on every open, so Cancel always returns to the values
                // from the moment the popup appeared.
                windowScaleCopy = WindowScale;
                isOptimizedForTouchCopy = IsOptimizedForTouch;
                isUsingImperialUnitsCopy = IsUsingImperialUnits;
                isUsingAutoLogoutCopy = IsUsingAutoLogout;
                isNotAskingAutoNetworkSettingsCopy = IsNotAskingAutoNetworkSettings;
                _configureDisplaysAutomaticallyCopy = ConfigureDisplaysAutomatically;

                // Toggles rather than sets. Invoking the command again closes the popup without
                // writing or restoring anything, and the live properties keep any edits.
                IsSettingPopupVisible = !IsSettingPopupVisible;

                // Re-raised so the popup labels reflect the current language each time it opens.
                RaisePropertyChanged(nameof(ScaleText));
                RaisePropertyChanged(nameof(OptimizeUiForTouchText));
                RaisePropertyChanged(nameof(UseImperialUnitsText));
                RaisePropertyChanged(nameof(AutoLogoutText));
                RaisePropertyChanged(nameof(AutoNetworkSettingsText));
                RaisePropertyChanged(nameof(ConfigureDisplaysAutomaticallyText));
                RaisePropertyChanged(nameof(AdvancedSettingsText));
                RaisePropertyChanged(nameof(SaveText));
                RaisePropertyChanged(nameof(CancelText));
            });

            GoToTrainingRoomCommand = new RelayCommand(async () => { await navigationService.StartNavigateAlternativePath(); });
            GoToSubscriptionPlanCommand = new RelayCommand(async () => { await navigationService.Navigate("SharedViews/SubscriptionView.xaml", navigationService.GetNavigationPathKey(), null); });
            // Writes four per-user settings under the ID of the User registered in
            // InstanceFactory, plus the network flag as an app-wide setting. All values are stored
            // as their ToString text.
            CommitSettingsCommand = new RelayCommand(() =>
            {
                settingsService.SetUserSettingByName(InstanceFactory.GetInstance<User>().ID, "WindowScale", WindowScale.ToString());
                settingsService.SetUserSettingByName(InstanceFactory.GetInstance<User>().ID, "OptimizeForTouch", IsOptimizedForTouch.ToString());
                settingsService.SetUserSettingByName(InstanceFactory.GetInstance<User>().ID, "UseImperialUnits", IsUsingImperialUnits.ToString());
                settingsService.SetUserSettingByName(InstanceFactory.GetInstance<User>().ID, "UseAutoLogout", IsUsingAutoLogout.ToString());
                settingsService.SetAppSettingByName("IsNotAskingAutoNetworkSettings", IsNotAskingAutoNetworkSettings.ToString());

                // Stored only on the therapist panel, the only panel where the setting is shown.
                if (ShowConfigureDisplaySetting)
                {
                    settingsService.SetAppSettingByName("ConfigureDisplaysAutomatically", ConfigureDisplaysAutomatically.ToString());
                }

                // Reads UseImperialUnits back from the store just written, with a default of
                // "false" meaning metric, and registers the resulting unit system for other code
                // to fetch.
                InstanceFactory.RegisterInstance(
                    bool.Parse(settingsService.GetUserSettingByName(InstanceFactory.GetInstance<User>().ID, "UseImperialUnits", "false")) ? UnitSystems.Imperial : UnitSystems.Metric);

                IsSettingPopupVisible = false;
            });
            CancelSettingsCommand = new RelayCommand(() =>
            {
                // Restores the snapshot taken by OpenSettingsPopupCommand. Each setter raises its
                // own notification, and WindowScale also rebroadcasts WindowScaleChanged.
                WindowScale = windowScaleCopy;
                IsOptimizedForTouch = isOptimizedForTouchCopy;
                IsUsingImperialUnits = isUsingImperialUnitsCopy;
                IsUsingAutoLogout = isUsingAutoLogoutCopy;
                IsNotAskingAutoNetworkSettings = isNotAskingAutoNetworkSettingsCopy;
                ConfigureDisplaysAutomatically = _configureDisplaysAutomaticallyCopy;

                IsSettingPopupVisible = false;
            });
            IncreaseWindowScaleCommand = new RelayCommand(() =>
            {
                // The check runs before the step, so a scale of 2.0 passes and rises to about 2.1,
                // one step above the bound.
                if (WindowScale <= 2f)
                    WindowScale += .1f;
            });

            DecreaseWindowScaleCommand = new RelayCommand(() =>
            {
                // Likewise, 0.5 passes and drops to about 0.4.
                if (WindowScale >= .5f)
                    WindowScale -= .1f;
            });
            OpenErrorsListCommand = new RelayCommand(async () => { await navigationService.Navigate("Views/ErrorsListView.xaml", navigationService.GetNavigationPathKey(), null); });
            RunAdvancedSettingsForDisplayCommand = new RelayCommand(() => { DisplayApi.ShowDisplaySettings(); });
        }
        #endregion

        #region Properties for text localization
        /// <summary>
        /// Each label is looked up on every read, so raising its name is enough to refresh it.
        /// </summary>
        public string ScaleText => dialogService.GetText("scale");
        public string OptimizeUiForTouchText => dialogService.GetText("optimizeUiForTouch");
        public string UseImperialUnitsText => dialogService.GetText("useImperialUnits");
        public string AutoLogoutText => dialogService.GetText("inactiveLogout");
        public string AutoNetworkSettingsText => dialogService.GetText("doNotOfferAutomaticNetworkConfiguration");
        public string ConfigureDisplaysAutomaticallyText => dialogService.GetText("configureDisplaysAutomatically");

        public string AdvancedSettingsText => dialogService.GetText("advancedSettings");
        public string SaveText => dialogService.GetText("save");
        public string CancelText => dialogService.GetText("cancel");
        #endregion

        #region Properties
        public bool IsTherapistPanel => sharedService.PanelType == UserType.Therapist;
        public bool IsNavigatingInDefaultPath => navigationService.GetNavigationPathKey() == NavigationKeys.Default;
        public bool IsAdminRegistered => InstanceFactory.HasRegistered<Admin>();
        /// <summary>
        /// Registration is checked first, so Admin is fetched from InstanceFactory only when one
        /// exists.
        /// </summary>
        public bool IsSubscriptionPlanTrialInfoVisible => IsAdminRegistered && Admin.IsSubscriptionPlanClient;
        public Admin Admin => InstanceFactory.GetInstance<Admin>();
        /// <summary>
        /// Raised on menu updates and after login.
        /// </summary>
        public string TrialDaysLeftLabel => dialogService.GetText("trialDaysLeft").ToUpper();
        public bool ShowConfigureDisplaySetting => IsTherapistPanel;
        public bool IsMaximized => CurrentWindowState == WindowState.Maximized;

        /// <summary>
        /// Maximized gives 7 on the left, right and bottom and 0 on top. Otherwise the margin is -7
        /// on top and 0 elsewhere.
        /// </summary>
        public Thickness WindowStateMarginCorrection => IsMaximized ? new Thickness(_windowStateMarginCorrection, 0, _windowStateMarginCorrection, _windowStateMarginCorrection) : new Thickness(0, -_windowStateMarginCorrection, 0, 0);
        public int WindowChromeHeightCorrection => IsMaximized ? _chromeHeight : 3;
        public bool IsNormal => CurrentWindowState == WindowState.Normal;
        public string VersionTag => "2025.1";
        /// <summary>
        /// Builds a tag such as " ( INTERNET + LOCAL )", or an empty string when no ServerTypes is
        /// registered. A sandbox therapist service takes precedence, then a local-only logged-in
        /// therapist on the therapist panel, then the registered server type.
        /// </summary>
        public string ServerInfo
        {
            get
            {
                if (InstanceFactory.HasRegistered<ServerTypes>())
                {
                    // Stays empty for a server type other than Web or Local, which yields " (  )".
                    string setting = "";

                    ServerTypes type = InstanceFactory.GetInstance<ServerTypes>();
                    ITherapistService therapistService = InstanceFactory.GetInstance<ITherapistService>();

                    if (therapistService is SandboxTherapistService)
                    {
                        setting = "SANDBOX";
                    }
                    else if (sharedService.PanelType == UserType.Therapist && therapistService.LoggedInTherapist != null && therapistService.LoggedInTherapist.IsLocalOnly)
                    {
                        setting = "LOCAL";
                    }
                    else
                    {
                        switch (type)
                        {
                            case ServerTypes.Web:
                                setting = "INTERNET";
                                // A web server type plus an IServer registered under the name "WS"
                                // adds " + LOCAL".
                                if (InstanceFactory.HasRegistered<WebServicesClient.Server.IServer>("WS"))
                                {
                                    setting += " + LOCAL";
                                }
                                break;
                            case ServerTypes.Local:
                                setting = "LOCAL";
                                break;
                        }
                    }
                    return string.Format(" ( {0} )", setting);
                }
                return "";
            }
        }
        /// <summary>
        /// The text key is the lower-cased panel type followed by "Panel"; for example,
        /// UserType.Therapist looks up "therapistPanel" and upper-cases the result.
        /// </summary>
        public string PanelName => (dialogService.GetText(sharedService.PanelType.ToString().ToLower() + "Panel").ToUpper()) ?? "";

        public string SandboxModeName => dialogService.GetText("sandboxMode");
        public string IconUrl
        {
            get
            {
                string url = "";

                if (sharedService != null)
                {
                    // Resolved against the current working directory; a therapist panel gives the
                    // absolute form of ../../Img/Others/AppIcons/vr-therapist.ico.
                    url = Path.GetFullPath($"../../Img/Others/AppIcons/vr-{sharedService.PanelType.ToString().ToLower()}.ico");
                }

                return url;
            }
        }

        /// <summary>
        /// Also raises every property computed from the window state, so the margins and chrome
        /// height follow it.
        /// </summary>
        public WindowState CurrentWindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                RaisePropertyChanged("CurrentWindowState");
                RaisePropertyChanged("IsMaximized");
                RaisePropertyChanged("IsNormal");
                RaisePropertyChanged("WindowStateMarginCorrection");
                RaisePropertyChanged("WindowChromeHeightCorrection");
            }
        }
        /// <summary>
        /// Each set notifies bindings and sends the string "WindowScaleChanged" on the default
        /// Messenger, even when the value is unchanged.
        /// </summary>
        public float WindowScale
        {
            get
            {
                return _windowScale;
            }
            set
            {
                _windowScale = value;
                RaisePropertyChanged("WindowScale");
                Messenger.Default.Send("WindowScaleChanged");
            }
        }
        public bool IsOptimizedForTouch
        {
            get { return _isOptimizedForTouch; }
            set
            {
                _isOptimizedForTouch = value;
                RaisePropertyChanged("IsOptimizedForTouch");
            }
        }

        public bool IsSandbox
        {
            get { return _isSandbox; }
            set
            {
                _isSandbox = value;
                RaisePropertyChanged("IsSandbox");
            }
        }
        public bool IsSettingPopupVisible
        {
            get { return _isSettingPopupVisible; }
            set
            {
                _isSettingPopupVisible = value;
                RaisePropertyChanged("IsSettingPopupVisible");
            }
        }

        public bool IsSettingsButtonVisible
        {
            get { return _isSettingsButtonVisible; }
            set
            {
                _isSettingsButtonVisible = value;
                RaisePropertyChanged("IsSettingsButtonVisible");
            }
        }

        public bool ShowGoToTrainingRoomButton
        {
            get { return showGoToTrainingRoomButton; }
            set
            {
                showGoToTrainingRoomButton = value;
                RaisePropertyChanged("ShowGoToTrainingRoomButton");
            }
        }

        public bool IsErrorAlertVisible
        {
            get { return _isErrorAlertVisible; }
            set
            {
                _isErrorAlertVisible = value;
                RaisePropertyChanged("IsErrorAlertVisible");
            }
        }

        public bool IsUsingImperialUnits
        {
            get { return _isUsingImperialUnits; }
            set
            {
                _isUsingImperialUnits = value;
                RaisePropertyChanged("IsUsingImperialUnits");
            }
        }

        public bool IsUsingAutoLogout
        {
            get { return _isUsingAutoLogout; }
            set
            {
                _isUsingAutoLogout = value;
                RaisePropertyChanged("IsUsingAutoLogout");
            }
        }
        /// <summary>
        /// Backed by _isNotUsingAutoNetworkSettings and persisted under the app setting key
        /// IsNotAskingAutoNetworkSettings.
        /// </summary>
        public bool IsNotAskingAutoNetworkSettings
        {
            get { return _isNotUsingAutoNetworkSettings; }
            set
            {
                _isNotUsingAutoNetworkSettings = value;
                RaisePropertyChanged("IsNotAskingAutoNetworkSettings");
            }
        }
        public bool ConfigureDisplaysAutomatically
        {
            get { return configureDisplaysAutomatically; }
            set
            {
                configureDisplaysAutomatically = value;
                RaisePropertyChanged("ConfigureDisplaysAutomatically");
            }
        }
        public bool IsSecondaryMenuVisible
        {
            get => _isSecondaryMenuVisible;
            set
            {
                _isSecondaryMenuVisible = value;
                RaisePropertyChanged(nameof(IsSecondaryMenuVisible));
            }
        }
        #endregion

        #region User Specific Logic
        /// <summary>
        /// Loads the given user's settings into the live properties, using defaults when a key is
        /// absent: scale 0.9, touch on, metric units, auto-logout off, network prompt shown and
        /// displays configured automatically. A stored value that float.Parse or bool.Parse cannot
        /// read throws. It then re-raises the properties that depend on services changed by the
        /// login.
        /// </summary>
        public void InitializeAfterUserLogin(User user)
        {
            // The default is formatted with float ToString, the same way CommitSettingsCommand
            // writes WindowScale, so both pass through the same parse.
            WindowScale = float.Parse(settingsService.GetUserSettingByName(user.ID, "WindowScale", 0.9f.ToString()));
            IsOptimizedForTouch = bool.Parse(settingsService.GetUserSettingByName(user.ID, "OptimizeForTouch", "true"));
            IsUsingImperialUnits = bool.Parse(settingsService.GetUserSettingByName(user.ID, "UseImperialUnits", "false"));
            IsUsingAutoLogout = bool.Parse(settingsService.GetUserSettingByName(user.ID, "UseAutoLogout", "false"));
            IsNotAskingAutoNetworkSettings = bool.Parse(settingsService.GetAppSettingByName("IsNotAskingAutoNetworkSettings", "false"));

            // Only the therapist panel reads the display setting; other panels keep the current
            // value.
            if (ShowConfigureDisplaySetting)
            {
                ConfigureDisplaysAutomatically = bool.Parse(settingsService.GetAppSettingByName("ConfigureDisplaysAutomatically", "true"));
            }

            IsSettingsButtonVisible = true;
            ShowGoToTrainingRoomButton = true;

            RaisePropertyChanged("ServerInfo");
            RaisePropertyChanged("IsTherapistPanel");
            RaisePropertyChanged("IsNavigatingInDefaultPath");
            RaisePropertyChanged("ShowConfigureDisplaySetting");
            RefreshSubscriptionTrialInfo();
        }
        #endregion

        #region CommonLogic

        /// <summary>
        /// These properties depend on whether an Admin is registered, which can change at login.
        /// </summary>
        private void RefreshSubscriptionTrialInfo()
        {
            RaisePropertyChanged(nameof(IsSubscriptionPlanTrialInfoVisible));
            RaisePropertyChanged(nameof(Admin));
            RaisePropertyChanged(nameof(TrialDaysLeftLabel));
        }

        #endregion
        #region Inactive logout checker
        /// <summary>
        /// Polls session-wide input idle time on the UI dispatcher and logs out through the
        /// parent's navigation service.
        /// </summary>
        private class IdleChecker
        {
            private readonly DispatcherTimer _timer;
            private readonly MainViewModel _parent;

            public IdleChecker(MainViewModel parent)
            {
                _parent = parent;
                // Because the timer ticks every 15 seconds, logout happens at the first tick after
                // idle time passes 10 minutes, up to about 15 seconds later.
                _timer = new DispatcherTimer
                {
                    Interval = new TimeSpan(0, 0, 0, 15)
                };
                _timer.Tick += checkInactivity;
                _timer.Start();
            }

            private void checkInactivity(object sender, EventArgs e)
            {
                // Skips when auto-logout is off. It also skips when the popup is open and the
                // snapshot had it off, so while the popup is open, logout fires only if both the
                // live value and the snapshot are on.
                if (!_parent.IsUsingAutoLogout || (_parent.IsSettingPopupVisible && !_parent.isUsingAutoLogoutCopy))
                {
                    return;
                }
                if (getInactivityTime() > TimeSpan.FromMinutes(10))
                {
                    _parent.navigationService.LogoutByRestart();
                }
            }

            private TimeSpan getInactivityTime()
            {
                // GetLastInputInfo requires cbSize to hold the struct size before the call.
                LASTINPUTINFO lastInputInfo = new LASTINPUTINFO { cbSize = (uint)LASTINPUTINFO.SizeOf };
                GetLastInputInfo(ref lastInputInfo);
                // The subtraction is done in int and reinterpreted as uint, which keeps the result
                // right across tick wraparound. For example, last input at 5000 and now 8000 gives
                // 3000 ms; last input at int -4096 and now 1000 gives 5096 ms.
                return TimeSpan.FromMilliseconds(unchecked((uint)(Environment.TickCount - (int)lastInputInfo.dwTime)));
            }

            [DllImport("User32.dll")]
            private static extern bool GetLastInputInfo(ref LASTINPUTINFO lii);

            /// <summary>
            /// Matches the Win32 LASTINPUTINFO layout: two unsigned 32-bit fields.
            /// </summary>
            private struct LASTINPUTINFO
            {
                [MarshalAs(UnmanagedType.U4)]
                public uint cbSize;
                [MarshalAs(UnmanagedType.U4)]
                public uint dwTime;

                /// <summary>
                /// Computed once; 8 bytes for the two uint fields.
                /// </summary>
                public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
            }
        }
        #endregion
    }
}
