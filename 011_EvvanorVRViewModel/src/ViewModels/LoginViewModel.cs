/*
 * Drives the login screen: it picks the panel (user) type, tracks the language and local server
 * choices, and signs a user in, either with credentials or into a therapist sandbox. Initialize
 * must run first: it sets the panel type, the agreements presenter and the languages, and starts a
 * 5-second timer that looks for local server hosts. A login then runs one fixed chain. It
 * registers a server, authenticates by panel type, applies language and unit settings, registers
 * per-user services and initializes MainViewModel. It then shows any agreement, password or
 * subscription prompts and finally navigates to the panel's dashboard. The panel type lives in the
 * shared service, so other components see the same value.
 */
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.Shared.Agreements;
using Evvanor.VR.Shared.Utility;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Evvanor.VR.ViewModel.ViewModels
{
	public class LoginViewModel : BaseViewModel, IViewModel
	{
		#region Setup

		public LoginViewModel()
		{
			// Resolves only the dialog and shared services; navigation and settings services stay
			// null and no commands are created, so this instance is meant for display rather than
			// for running a login.
			sharedService = InstanceFactory.GetInstance<ISharedService>();
			dialogService = InstanceFactory.GetInstance<IDialogService>();

			var recentLogins = new List<RecentLoginModel>();

			recentLogins.Add(new RecentLoginModel("test", "TT"));
			recentLogins.Add(new RecentLoginModel("test2", "TR"));
			recentLogins.Add(new RecentLoginModel("test3", "TG"));

			_recentLogins = recentLogins;
		}

		/// <summary>
		/// Main constructor: creates the commands and registers the view model. Initialize still
		/// has to be called before the screen is usable.
		/// </summary>
		public LoginViewModel(INavigationService navigationService,
			IDialogService dialogService,
			ISharedService sharedService,
			ISettingsService settingsService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.sharedService = sharedService;
			this.settingsService = settingsService;

			InitializeCommands();

			RegisterMe(this);
		}

		/// <summary>
		/// Builds a display-only instance for a given panel name. For example, "therapistPanel"
		/// becomes "therapist", then "Therapist", which parses to UserType.Therapist; a name that
		/// does not parse gives UserType.Unknown.
		/// </summary>
		public static LoginViewModel GetViewModelForBrochures(string panelName, bool hideRecentLogins = true)
		{
			var vm = new LoginViewModel();

			vm._hidePanelTypeSelectorForBrochures = true;
			if (hideRecentLogins)
			{
				vm._recentLogins = new List<RecentLoginModel>();
			}

			vm.RaisePropertyChanged("RecentLogins");
			vm.RaisePropertyChanged("AreRecentLoginsVisible");

			string panelTypeName = panelName.Replace("Panel", "");
			panelTypeName = panelTypeName.ToUpper()[0] + panelTypeName.Substring(1, panelTypeName.Length - 1);
			// The PanelType setter calls PopulateRecentLoginsList, which clears the list for
			// therapists and cannot refill it here because settingsService is null. The list is
			// therefore copied before the assignment and put back afterwards.
			var recentLoginsTemp = vm.RecentLogins.ToList();
			vm.PanelType = panelTypeName.ParseEnum<UserType>(UserType.Unknown);
			vm._recentLogins = recentLoginsTemp;

			return vm;
		}

		public string Title => string.Empty;

		public string SubTitle => string.Empty;

		public RelayCommand BackCommand { get; set; }

		public RelayCommand LoadedCommand { get; set; }

		public RelayCommand LoginCommand { get; set; }

		public RelayCommand GoToSandboxCommand { get; set; }

		public RelayCommand ManageLocalServerConnectionCommand { get; set; }

		public RelayCommand EditTTDbCommand { get; set; }

		public RelayCommand EditTTDbByControlModeCommand { get; set; }

		public RelayCommand<string> SelectRecentLoginCommand { get; set; }

		public RelayCommand<string> DeleteRecentLoginCommand { get; set; }

		public string VastPresentationImagePath => System.IO.Path.GetFullPath("../../Img/Others/VastPresentation.png");

		public string VastLogoPath => System.IO.Path.GetFullPath("../../Img/Others/logo_white_no_slogan.png");

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		#endregion Setup

		#region Properties

		public bool MayWantConnectToLocalServer => IsTherapistChecked || IsAdminChecked;

		public bool IsAdminChecked => PanelType == UserType.Admin;

		public bool IsTherapistChecked => PanelType == UserType.Therapist;

		/// <summary>
		/// Checked in LoginExecute for the panel types listed in IsAgreementOnLoginNeeded; a login
		/// stops with a warning while it is false.
		/// </summary>
		public bool IsAgreementChecked { get => _isAgreementChecked; set { _isAgreementChecked = value; RaisePropertyChanged("IsAgreementChecked"); } }

		public ObservableCollection<Language> SupportedLanguages
		{
			get
			{
				return _supportedLanguages;
			}
			set
			{
				_supportedLanguages = value;
				RaisePropertyChanged("SupportedLanguages");
			}
		}

		/// <summary>
		/// Setting a non-null language switches the dialog service's language and asks navigation
		/// to redraw the page and menu so localized text updates. Setting null only stores and
		/// raises the change.
		/// </summary>
		public Language Language
		{
			get { return _language; }
			set
			{
				_language = value;
				if (value != null)
				{
					dialogService.LanguageId = _language.Id;

					// this to force screen redraws and force the localization
					navigationService.RequestPageRefresh();
					navigationService.RequestMenuRefresh();

					// Notifies other Messenger recipients that the login view changed language.
					GalaSoft.MvvmLight.Messaging.Messenger.Default.Send("LoginViewLanguageChange");
				}
				RaisePropertyChanged("Language");
			}
		}

		/// <summary>
		/// Backed by the shared service rather than a field, so the value is shared beyond this
		/// view model. The setter reloads the recent logins and raises every property derived from
		/// the panel type.
		/// </summary>
		public UserType PanelType
		{
			get { return sharedService.PanelType; }
			set
			{
				sharedService.PanelType = value;

				PopulateRecentLoginsList();

				RaisePropertyChanged("PanelType");
				RaisePropertyChanged("IsTherapistChecked");
				RaisePropertyChanged("IsAdminChecked");
				RaisePropertyChanged("MayWantConnectToLocalServer");
				RaisePropertyChanged("IsLocalServerSelectionVisible");
				RaisePropertyChanged("IsVerticalBarVisible");
				RaisePropertyChanged("AreRecentLoginsVisible");
				RaisePropertyChanged("IsAgreementOnLoginNeeded");
			}
		}

		public ServerOptions SelectedServerOption
		{
			get { return _selectedServerOption; }
			set
			{
				_selectedServerOption = value;
				RaisePropertyChanged("SelectedServerOption");
			}
		}

		public bool ShowLocalServersOptions => false;

		/// <summary>
		/// Localized panel caption: the lower-cased enum name plus "Panel" is the text key, and the
		/// result is upper-cased.
		/// </summary>
		public string PanelName => $"{dialogService.GetText(sharedService.PanelType.ToString().ToLower() + "Panel").ToUpper()}";

		public bool AreRecentLoginsVisible => IsTherapistChecked && RecentLogins.Count > 0;

		/// <summary>
		/// Only Admin, Distributor and Supplier panels require the agreement checkbox before login.
		/// </summary>
		public bool IsAgreementOnLoginNeeded => new UserType[] { UserType.Admin, UserType.Distributor, UserType.Supplier }.Contains(sharedService.PanelType);

		public bool StoreInRecentLogins { get => _storeInRecentLogins; set { _storeInRecentLogins = value; RaisePropertyChanged("StoreInRecentLogins"); } }

		/// <summary>
		/// Returns a new collection copied from _recentLogins on every read; changes made to it do
		/// not reach the backing list, which is why PopulateRecentLoginsList raises RecentLogins
		/// explicitly.
		/// </summary>
		public ObservableCollection<RecentLoginModel> RecentLogins
		{
			get { return new ObservableCollection<RecentLoginModel>(_recentLogins); }
		}

		public string Login
		{
			get { return _login; }
			set
			{
				_login = value;
				RaisePropertyChanged("Login");
			}
		}

		/// <summary>
		/// Holds the password in encrypted form; LoginCommand decrypts it with SymmetricEncryptor
		/// just before calling LoginExecute.
		/// </summary>
		public string PasswordEncrypted { get; set; }

		/// <summary>
		/// True for brochure instances or when a panel.txt file exists in the working directory; in
		/// that case Initialize takes the panel type from the file.
		/// </summary>
		public bool IsPanelFilePresent => _hidePanelTypeSelectorForBrochures || System.IO.File.Exists("panel.txt");

		public bool IsVerticalBarVisible => AreRecentLoginsVisible;

		public bool IsInternetAvailable
		{
			get { return _isInternetAvailable; }
			set
			{
				_isInternetAvailable = value;
				RaisePropertyChanged("IsInternetAvailable");
			}
		}
		public bool IsLocalServiceAvailable
		{
			get { return _isLocalServiceAvailable; }
			set
			{
				_isLocalServiceAvailable = value;
				RaisePropertyChanged("IsLocalServiceAvailable");
			}
		}

		public ObservableCollection<string> DiscoveredServers
		{
			get
			{
				return _discoveredServers;
			}
			set
			{
				_discoveredServers = value;
				RaisePropertyChanged("DiscoveredServers");
				RaisePropertyChanged("IsLocalServerSelectionVisible");
			}
		}

		public string SelectedDiscoveredServer
		{
			get { return _selectedDiscoveredServer; }
			// Passes the chosen host to the shared service straight away. An empty or null value
			// also signals SearchForLocalServerHosts to search again.
			set
			{
				_selectedDiscoveredServer = value;
				sharedService?.SetHostNameForLocalServer(_selectedDiscoveredServer);
				RaisePropertyChanged("SelectedDiscoveredServer");
			}
		}

		/// <summary>
		/// The selector is shown only with two or more discovered servers; a single server is
		/// auto-selected without any choice offered.
		/// </summary>
		public bool IsLocalServerSelectionVisible => MayWantConnectToLocalServer && DiscoveredServers.Count > 1;

		#endregion Properties

		#region Initialization

		/// <summary>
		/// With panel.txt present its text is parsed, falling back to Therapist. Otherwise an
		/// Unknown shared panel type is turned into Therapist before it is assigned, so the
		/// setter's side effects always run with a known type.
		/// </summary>
		public void Initialize(object p, string visualStateName = null)
		{
			if (IsPanelFilePresent)
			{
				PanelType = GetPanelType().ParseEnum<UserType>(UserType.Therapist);
			}
			else
			{
				if (sharedService.PanelType == UserType.Unknown)
				{
					sharedService.PanelType = UserType.Therapist;
				}
				PanelType = sharedService.PanelType;
			}
			dialogService.Context = InstanceFactory.GetInstance<MainViewModel>();
			// Needed later by ConfirmTherapistAgreements, which reads the current agreements from
			// this presenter.
			_agreementsPresenter = InstanceFactory.GetInstance<AgreementsPresenter>();

			InitializeLanguages();

			StartListeningForLocalServers();
		}

		/// <summary>
		/// Searches once immediately and then every 5 seconds. Any previous timer is stopped first,
		/// so calling Initialize again does not leave two timers ticking.
		/// </summary>
		private void StartListeningForLocalServers()
		{
			SearchForLocalServerHosts();
			_searchForServerTimer?.Stop();
			_searchForServerTimer = new DispatcherTimer();
			_searchForServerTimer.Interval = new TimeSpan(0, 0, 0, 5);
			_searchForServerTimer.Tick += (sender, args) =>
			{
				SearchForLocalServerHosts();
			};
			_searchForServerTimer.Start();
		}

		/// <summary>
		/// Searches only for Therapist or Admin panels while no server is selected. Once a host is
		/// chosen, later ticks do nothing until the selection is cleared; an empty result leaves
		/// the current list unchanged.
		/// </summary>
		private async void SearchForLocalServerHosts()
		{
			if (MayWantConnectToLocalServer && string.IsNullOrWhiteSpace(SelectedDiscoveredServer))
			{
				var discoveredServers = await GetLocalServerHosts();
				if (discoveredServers.Any())
				{
					DiscoveredServers = new ObservableCollection<string>(discoveredServers);
					SelectedDiscoveredServer = DiscoveredServers.First();
				}
			}
		}

		/// <summary>
		/// A local server URL stored in the settings database takes priority, giving a one-item
		/// list; otherwise the shared service's discovery result is used.
		/// </summary>
		private async Task<List<string>> GetLocalServerHosts()
		{
			var localServerUrl = SettingsDbManager.GetLocalServerUrl();
			if (!string.IsNullOrWhiteSpace(localServerUrl))
				return new List<string>() { localServerUrl };
			else
				return sharedService != null ? await sharedService.FindHostNamesByDiscovery() : new List<string>();
		}

		private async void TryAutoLogin()
		{
			try
			{
				var args = CommandLineHelper.GetCommandLineArguments();
				string login = args["login"];
				string password = args["password"];
				string endpoint = args["endpoint"];
				if (login != null && password != null && endpoint != null)
				{
					if (endpoint == "internet")
					{
						SelectedServerOption = ServerOptions.InternetOnly;
					}
					else
					{
						int number = 0;

						try
						{
							number = Convert.ToInt16(endpoint);
						}
						catch { }

						switch (number)
						{
							case 0:
								SelectedServerOption = ServerOptions.DiscoverOrInternet;
								break;
							case 1:
								SelectedServerOption = ServerOptions.DiscoverOnly;
								break;
							case 2:
								SelectedServerOption = ServerOptions.LocalServer;
								break;
							default:
								SelectedServerOption = ServerOptions.DiscoverOrInternet;
								break;
						}
					}

					Login = login;
					await LoginExecute(password);
				}
			}
			catch { }
		}

		#endregion Initialization

		#region LoginExecute

		/// <summary>
		/// Login pipeline. The agreement check comes before the busy flag, so a refused login never
		/// shows as busy. The steps after LoginUser run in order: language, server warning,
		/// training room, recent login, sandbox settings, service registration, MainViewModel,
		/// agreements, password and subscription prompts, then navigation.
		/// </summary>
		private async Task LoginExecute(string password)
		{
			if (IsAgreementOnLoginNeeded && !IsAgreementChecked)
			{
				await dialogService.ShowMessage("TOUandPPMustBeAccepted", string.Empty, isWarning: true);
				return;
			}

			try
			{
				IsBusy = true;

				// Without a registered IServer no login service can be reached, so the method
				// stops here.
				if (!await RegisterServers())
				{
					IsBusy = false;
					return;
				}

				var panelType = sharedService.PanelType;

				User user;
				try
				{
					user = await LoginUser(password, panelType);
				}
				catch (EvvanorException)
				{
					IsBusy = false;
					return;
				}

				SetupLanguage(user);

				await DisplayLackOfLocalServerWarning(user);

				StartTrainingRoom(user);

				SaveLoginOnRecentLoginList(user);

				SaveSandboxSettingsOnLogin(user);

				RegisterStuffOnLogin(user);

				InitializeMainViewModel(user);

				await ConfirmTherapistAgreements(user);

				await CheckPasswordChangeNecessity(user);

				await RemindSubscriptionPlanExtension(user);

				await NavigateToNextView(panelType);
			}
			catch (Exception ex)
			{
				IsBusy = false;
				ex.Handle();
			}

			// Also reached after a handled exception, so the busy flag is cleared on every path
			// out of the try block.
			IsBusy = false;
		}

		/// <summary>
		/// A therapist is checked through its Superior admin and an admin through itself; other
		/// user types get no subscription reminder.
		/// </summary>
		private async Task RemindSubscriptionPlanExtension(User user)
		{
			Admin admin;
			if (user is Therapist therapist)
				admin = therapist.Superior;
			else if (user is Admin adminUser)
				admin = adminUser;
			else
				return;

			if (admin.ShouldBeWarnedAboutSubscriptionPlans)
				await navigationService.AwaitableNavigate("Views/SubscriptionExpirationAlertView.xaml", new SubscriptionExpirationAlertModel(admin), Key);
		}

		/// <summary>
		/// Sandbox entry for therapists. It temporarily registers SandboxTherapistService as
		/// ITherapistService and restores the regular TherapistService registration when sandbox
		/// setup is refused or fails, so later normal logins get the real service.
		/// </summary>
		private async Task GoToTherapistSandbox()
		{
			try
			{
				IsBusy = true;

				if (!await RegisterServers())
				{
					IsBusy = false;
					return;
				}

				// Throws for any non-Therapist panel; the catch below then restores the normal
				// service and handles the exception.
				CheckPanelTypeForTherapistSandbox();

				SandboxTherapistService sandboxService = await RegisterSandboxTherapistService();

				if (!await InitializeSandbox(sandboxService))
				{
					InstanceFactory.RegisterType<ITherapistService, TherapistService>();
					IsBusy = false;
					return;
				}

				var user = sandboxService.LoggedInTherapist;

				SetupLanguage(user);

				StartTrainingRoom(user);

				RegisterStuffOnLogin(user);

				InitializeMainViewModel(user);

				SetSandboxWatermark();

				await NavigateToNextView(UserType.Therapist);
			}
			catch (Exception ex)
			{
				InstanceFactory.RegisterType<ITherapistService, TherapistService>();
				ex.Handle();
			}
			finally
			{
				IsBusy = false;
			}
		}

		private async Task CheckPasswordChangeNecessity(User user)
		{
			if (user.HasPasswordExpired)
			{
				await dialogService.ShowMessage("timeToChangePassword", "", isWarning: true);
				await SharedMethods.EditUser(user, Key);
			}
		}

		/// <summary>
		/// Registers the logged-in user and a TradeService for later resolution. The unit system
		/// comes from the user's "UseImperialUnits" setting, which defaults to "false" (Metric);
		/// bool.Parse throws on any other text, which LoginExecute's outer catch handles.
		/// </summary>
		private void RegisterStuffOnLogin(User user)
		{
			InstanceFactory.RegisterInstance(user);
			InstanceFactory.RegisterType<ITradeService, TradeService>();
			InstanceFactory.RegisterInstance(
				bool.Parse(settingsService.GetUserSettingByName(user.ID, "UseImperialUnits", "false")) ?
				UnitSystems.Imperial :
				UnitSystems.Metric);
		}

		private void InitializeMainViewModel(User user)
		{
			var mainViewModel = InstanceFactory.GetInstance<MainViewModel>();
			mainViewModel.InitializeAfterUserLogin(user);
		}

		private void SetSandboxWatermark()
		{
			InstanceFactory.GetInstance<MainViewModel>().IsSandbox = true;
		}

		/// <summary>
		/// Dispatches to the panel's service. The Producer login takes only the password, while the
		/// others also send Login.
		/// </summary>
		private async Task<User> LoginUser(string password, UserType panelType)
		{
			switch (panelType)
			{
				case UserType.Admin:
					var adminService = InstanceFactory.GetInstance<IAdminService>();
					return await adminService.LoginAdmin(Login, password);

				case UserType.Distributor:
					var distributorService = InstanceFactory.GetInstance<IDistributorService>();
					return await distributorService.Login(Login, password);

				case UserType.Producer:
					var producerService = InstanceFactory.GetInstance<IProducerService>();
					return await producerService.Login(password);

				case UserType.Therapist:
					var therapistService = InstanceFactory.GetInstance<ITherapistService>();
					return await therapistService.Login(Login, password);

				case UserType.Supplier:
					var supplierService = InstanceFactory.GetInstance<ISupplierService>();
					return await supplierService.Login(Login, password);

				default:
					throw new EvvanorException("specified panel is not supported");
			}
		}

		private async Task NavigateToNextView(UserType panelType)
		{
			// Stops server discovery, which assumes Initialize created the timer. A logged-in user
			// no longer needs the login screen's search.
			_searchForServerTimer.Stop();
			switch (panelType)
			{
				case UserType.Admin:
					await navigationService.Navigate($"AdminViews/AdminDashboardView.xaml", NavigationKeys.MainNavigationKey, null);
					break;

				case UserType.Distributor:
					await navigationService.Navigate($"DistributorViews/DistributorDashboardView.xaml", NavigationKeys.MainNavigationKey, null);
					break;

				case UserType.Producer:
					await navigationService.Navigate($"ProducerViews/ProducerDashboardView.xaml", NavigationKeys.MainNavigationKey, null);
					break;

				case UserType.Therapist:
					await navigationService.Navigate($"Views/PatientsView.xaml", NavigationKeys.MainNavigationKey, null);
					break;

				case UserType.Supplier:
					await navigationService.Navigate($"SupplierViews/SupplierDashboardView.xaml", NavigationKeys.MainNavigationKey, null);
					break;

				default:
					throw new EvvanorException("specified panel is not supported");
			}
		}

		/// <summary>
		/// Runs only for therapists with an acceptance needing an update. After the confirmation
		/// view closes, it records one acceptance per current agreement with the same UTC
		/// timestamp, sends them to the service and replaces the user's local agreement list with
		/// them.
		/// </summary>
		private async Task ConfirmTherapistAgreements(User user)
		{
			if (!(user is Therapist therapist) || !user.AnyAcceptanceNeedsUpdating)
				return;

			var therapistService = InstanceFactory.GetInstance<ITherapistService>();
			await navigationService.AwaitableNavigate("SharedViews/TherapistConfirmationView.xaml", new TherapistConfirmationModel(user as Therapist), Key);
			await therapistService.UpdateTherapist();
			var agreementAcceptanceInfos = _agreementsPresenter.Agreements.Select(a => new AgreementAcceptanceInfo { AgreementAcceptance = new AgreementAcceptance { Date = DateTime.UtcNow, Type = a.Type, Version = a.Version }, UserId = user.ID }).ToList();
			await therapistService.DeliverAgreement(user, agreementAcceptanceInfos);
			user.Agreements = new ObservableCollection<AgreementAcceptance>(agreementAcceptanceInfos.Select(a => a.AgreementAcceptance));
		}

		/// <summary>
		/// Saving the user's initials under "Initial" is what makes the user appear in
		/// PopulateRecentLoginsList; DeleteRecentLoginCommand removes the same setting.
		/// </summary>
		private void SaveLoginOnRecentLoginList(User user)
		{
			if (user is Therapist && StoreInRecentLogins)
			{
				settingsService.SetUserSettingByName(user.ID, "Initial", user.Initials);
			}
		}

		private void StartTrainingRoom(User user)
		{
			if (user is Therapist)
			{
				var trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();
				trainingRoomService.Start();
			}
		}

		#endregion LoginExecute

		#region LoginExecute Private Methods

		/// <summary>
		/// Runs the time-difference check before waiting, so it happens even when registration
		/// fails. The wait is limited to 25 seconds.
		/// </summary>
		private async Task<bool> RegisterServers()
		{
			// Even if we fail, we nevertheless check for a time difference
			// between client and servers.
			sharedService.CheckForTimeDifference();

			if (!await WaitForRegisteringServer(25))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Loops until an IServer is registered. Each pass first tries Internet only; Therapist and
		/// Admin panels then retry with discovery or Internet. After a failed pass it waits 5
		/// seconds. An already registered server returns true without any attempt. The elapsed time
		/// is checked after the attempts, so a pass that starts before the limit still runs in
		/// full.
		/// </summary>
		private async Task<bool> WaitForRegisteringServer(int intervalInSeconds)
		{
			DateTime startedWaiting = DateTime.Now;
			while (!InstanceFactory.HasRegistered<IServer>())
			{
				bool serverRegistered = await sharedService.RegisterServerInstance(ServerOptions.InternetOnly, 30);
				if (!serverRegistered)
				{
					if ((sharedService.PanelType == UserType.Therapist) ||
						(sharedService.PanelType == UserType.Admin))
					{
						serverRegistered = await sharedService.RegisterServerInstance(ServerOptions.DiscoverOrInternet, 30);
					}
				}

				if ((DateTime.Now.Subtract(startedWaiting)).TotalSeconds > intervalInSeconds)
				{
					return false;
				}

				if (!serverRegistered)
				{
					await Task.Delay(5000);
				}
			}

			return true;
		}

		/// <summary>
		/// Only Admin users (their own subscription) and Therapists (their Superior's) are
		/// considered. The warning appears when the service does not report itself offline and the
		/// subscription has any patient panel instance with an offline license.
		/// </summary>
		private async Task DisplayLackOfLocalServerWarning(User user)
		{
			Admin admin;
			bool isServerOffline;
			switch (user.UserType)
			{
				case UserType.Admin:
					admin = user as Admin;
					isServerOffline = InstanceFactory.GetInstance<IAdminService>().IsServerOffline;
					break;

				case UserType.Therapist:
					admin = (user as Therapist).Superior;
					isServerOffline = InstanceFactory.GetInstance<ITherapistService>().IsServerOffline;
					break;

				default:
					return;
			}

			if (!isServerOffline)
			{
				if (admin.Subscription.PatientPanelInstances.Any(e => e.IsOfflineLicense))
				{
					await dialogService.ShowMessage("yourLocalServerIsNotAvailable", "", DialogButton.OK, DialogImage.Warning);
				}
			}
		}

		/// <summary>
		/// Uses the user's language, or "en" when it is empty. For therapists a per-user
		/// "LanguageId" setting, when present, overrides it.
		/// </summary>
		private void SetupLanguage(User user)
		{
			dialogService.LanguageId = !string.IsNullOrEmpty(user.Language) ? user.Language : "en";

			if (user.UserType == UserType.Therapist)
			{
				var language = settingsService.GetUserSettingByName(user.ID, "LanguageId");
				if (!string.IsNullOrEmpty(language))
				{
					dialogService.LanguageId = language;
				}
			}
		}

		private void CheckPanelTypeForTherapistSandbox()
		{
			if (sharedService.PanelType != UserType.Therapist)
				throw new EvvanorException("specified panel is not supported for sandbox");
		}

		private async Task<SandboxTherapistService> RegisterSandboxTherapistService()
		{
			// Not "RegisterInstance" because this is a user service which instances are unique per session, 
			// while RegisterInstance instances are valid for everyone in the app. The fact of faking the 
			// service's type has side effects: e.g. in TherapistService we check for singleton persistence
			// instances with: (GetInstance<ITherapistService>() as TherapistService) <- Strongly typed
			InstanceFactory.RegisterType<ITherapistService, SandboxTherapistService>();
			var therapistService = InstanceFactory.GetInstance<ITherapistService>();
			var sandboxTherapistService = therapistService as SandboxTherapistService;
			await sandboxTherapistService.RegisterRealServers(); // so they can be reachable for admin login validation
			return sandboxTherapistService;
		}

		/// <summary>
		/// The user may edit the login shown in the SandboxInfoView model. An empty result throws
		/// NotAllowed before the try block, so it reaches GoToTherapistSandbox's catch instead of
		/// producing the access-denied dialog below.
		/// </summary>
		private async Task<bool> InitializeSandbox(SandboxTherapistService sandboxService)
		{
			// We need to manually decrypt the value, otherwise it would be decrypted into unicode
			// and our AdminDb wouldn't recognize it.
			StringEncryptionUtility.Decrypt(settingsService.GetAppSettingByName("SandboxLogin"), out string adminLogin);
			SetSandboxLanguage(adminLogin);
			var model = new SandboxInfoModel { AdminLogin = adminLogin };
			await navigationService.AwaitableNavigate("SharedViews/SandboxInfoView.xaml", model, Key);

			if (string.IsNullOrWhiteSpace(model.AdminLogin))
			{
				throw new EvvanorException(EvvanorExceptionType.NotAllowed);
			}

			// Stored before sandbox initialization, so the entered login and current language are
			// saved even if access is then denied.
			SaveSandboxSettings(model.AdminLogin);

			try
			{
				await sandboxService.InitializeSandbox(model.AdminLogin);
				return true;
			}
			catch (EvvanorException ex)
			{
				// Only NotAllowed becomes a message and a false result, which makes the caller
				// restore the normal therapist service; any other type is rethrown.
				if (ex.Type == EvvanorExceptionType.NotAllowed)
				{
					await dialogService.ShowMessage("youHaveNoAccessToThisSandboxAccount", "sandboxAccessDenied", isWarning: true);
					return false;
				}
				else throw;
			}
		}

		/// <summary>
		/// Reads the language saved by SaveSandboxSettings under the key "sandbox@" plus the admin
		/// login; for login "clinic1" that is "sandbox@clinic1".
		/// </summary>
		private void SetSandboxLanguage(string adminLogin)
		{
			if (string.IsNullOrEmpty(adminLogin)) return;

			string userStrKey = "sandbox@" + adminLogin;
			var language = settingsService.GetUserSettingByName(userStrKey, "LanguageId");
			if (!string.IsNullOrEmpty(language))
			{
				dialogService.LanguageId = language;
			}
		}

		/// <summary>
		/// A therapist's sandbox belongs to its Superior admin and an admin's to itself, so a
		/// normal login also prepares the login that the sandbox dialog will prefill next time.
		/// </summary>
		private void SaveSandboxSettingsOnLogin(User user)
		{
			string adminLogin = "";
			switch (user)
			{
				case Therapist therapist:
					adminLogin = therapist.Superior.Login;
					break;
				case Admin admin:
					adminLogin = admin.Login;
					break;
				default:
					return;
			}
			SaveSandboxSettings(adminLogin);
		}

		/// <summary>
		/// Stores the admin login encrypted in the "SandboxLogin" app setting, which
		/// InitializeSandbox decrypts, together with the current language under "sandbox@" plus the
		/// login.
		/// </summary>
		private void SaveSandboxSettings(string adminLogin)
		{
			if (string.IsNullOrEmpty(adminLogin)) return;

			string encryptedString = StringEncryptionUtility.Encrypt(adminLogin);

			settingsService.SetAppSettingByName("SandboxLogin", encryptedString, UserType.Therapist.ToString());

			string userStrKey = "sandbox@" + adminLogin;
			settingsService.SetUserSettingByName(userStrKey, "LanguageId", dialogService.LanguageId);
		}

		/// <summary>
		/// Prefers the language matching the UI culture's two-letter code, then "en". If neither
		/// exists, Language is set to null, and the setter then only stores the value.
		/// </summary>
		private void InitializeLanguages()
		{
			var languageIds = dialogService.GetLanguages();
			SupportedLanguages = new ObservableCollection<Language>(languageIds.Select(l => new Language(l)));
			var lang = SupportedLanguages.FirstOrDefault(l => l.Id == System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
			if (lang == null)
			{
				lang = SupportedLanguages.FirstOrDefault(l => l.Id == "en");
			}
			Language = lang;
		}

		#endregion LoginExecute Private Methods

		#region Initializers

		private void InitializeCommands()
		{
			BackCommand = new RelayCommand(() => { });

			LoadedCommand = new RelayCommand(async () =>
			{
				await AskForAutoNetworkSettings();
			});

			// Compares whether a local server URL was configured before and after the dialog. When
			// that changes, it clears the selection and list so the next timer tick searches again
			// using the new source.
			ManageLocalServerConnectionCommand = new RelayCommand(async () =>
			{
				bool previousSettings = !string.IsNullOrWhiteSpace(SettingsDbManager.GetLocalServerUrl());
				await navigationService.AwaitableNavigate("Views/ManageLocalServerConnectionView.xaml",
					SelectedDiscoveredServer,
					Key);
				bool updatedSettings = !string.IsNullOrWhiteSpace(SettingsDbManager.GetLocalServerUrl());
				if (previousSettings != updatedSettings)
				{
					SelectedDiscoveredServer = "";
					DiscoveredServers = new ObservableCollection<string>();
				}
			});

			LoginCommand = new RelayCommand(async () =>
			{
				// Only a null login is caught here; any other value is sent on to LoginExecute.
				if (Login == null)
				{
					await dialogService.ShowMessage("invalidLogin", "", isWarning: true);
				}
				else
				{
					await LoginExecute(Evvanor.Common.SymmetricEncryptor.Decrypt(PasswordEncrypted));
				}
			});

			GoToSandboxCommand = new RelayCommand(async () =>
			{
				await GoToTherapistSandbox();
			});

			SelectRecentLoginCommand = new RelayCommand<string>((login) =>
			{
				Login = login;
			});

			// Asks for confirmation, then removes the login's "Initial" setting, which takes it
			// out of the reloaded recent-logins list.
			DeleteRecentLoginCommand = new RelayCommand<string>(async (login) =>
			{
				var response = await dialogService.ShowYesNoMessage("areYouSureToRemove");

				if (response == DialogResponse.No)
					return;

				settingsService.DeleteUserSettingByName(login, "Initial");
				PopulateRecentLoginsList();
			});

			EditTTDbCommand = new RelayCommand(async () =>
			{
				await navigationService.AwaitableNavigate("Views/TTDbEditorView.xaml", null, Key);
			});

			EditTTDbByControlModeCommand = new RelayCommand(async () =>
			{
				await navigationService.AwaitableNavigate("Views/TTDbEditorByControlModeView.xaml", null, Key);
			});
		}

		/// <summary>
		/// Therapist panels only. Skipped for good once the user has answered No. Otherwise, when
		/// discovery reports that it should ask, it offers to enable the network settings; the
		/// network checks run on the thread pool so the UI is not blocked.
		/// </summary>
		private async Task AskForAutoNetworkSettings()
		{
			if (PanelType != UserType.Therapist)
				return;

			// Routes PowerShell log output into the exception handler under the "PT_PowerShell"
			// tag.
			PowerShell.Log = (obj) =>
				new Exception(obj.ToString()).Handle("PT_PowerShell");

			if (bool.Parse(settingsService.GetAppSettingByName("IsNotAskingAutoNetworkSettings", "false")))
				return;

			var shouldIAskForEnable = await Task.Run(() => NetworkDiscovery.ShouldIAskForEnable);
			if (!shouldIAskForEnable)
				return;

			var response = await dialogService.ShowMetroDialogAsync("thisApplicationRequiresYourNetworkProfileToBeSetToPrivateAndNetw",
				showCancelButton: true,
				buttons: DialogButton.NoToAllYesCancel);
			switch (response)
			{
				case DialogResponse.YES:
					await Task.Run(() => NetworkDiscovery.SetEnabled());
					break;

				case DialogResponse.NO:
					settingsService.SetAppSettingByName("IsNotAskingAutoNetworkSettings", "true");
					break;

				case DialogResponse.CANCEL:
					break;

				case DialogResponse.Custom:
					break;
			}
		}

		private string GetPanelType()
		{
			var type = System.IO.File.ReadAllText("panel.txt");

			return type;
		}

		/// <summary>
		/// Therapist panels only. It rebuilds the list from every user-settings login that has a
		/// non-empty "Initial" and sorts the entries by initials with string.Compare; for example
		/// "TR" and "TG" come out as TG, TR. Without the shared or settings service the list is
		/// simply left empty.
		/// </summary>
		private void PopulateRecentLoginsList()
		{
			if (!IsTherapistChecked)
			{
				return;
			}
			_recentLogins.Clear();

			var recentLogins = new List<RecentLoginModel>();

			if (sharedService != null && settingsService != null)
			{
				var usersStrKeys = settingsService.GetAllUserSettingsLogins();

				foreach (var user in usersStrKeys)
				{
					string initial = settingsService.GetUserSettingByName(user, "Initial");
					if (!string.IsNullOrEmpty(initial))
						recentLogins.Add(new RecentLoginModel(user, initial));
				}

				var sortedRecentLogins = recentLogins.ToList();
				sortedRecentLogins.Sort((l1, l2) => string.Compare(l1.Initial, l2.Initial));

				foreach (var l in sortedRecentLogins)
				{
					_recentLogins.Add(l);
				}
			}

			RaisePropertyChanged("RecentLogins");
			RaisePropertyChanged("AreRecentLoginsVisible");
		}

		#endregion Initializers

		#region Methods

		/// <summary>
		/// Explicit IViewModel members pass straight through to the base view model.
		/// </summary>
		void IViewModel.OnNavigatedBack()
		{
			base.OnNavigatedBack();
		}

		void IViewModel.OnNavigatingOut()
		{
			base.OnNavigatingOut();
		}

		NavigationKeys IViewModel.Key => base.Key;

		#endregion Methods

		#region Fields

		private INavigationService navigationService;
		private IDialogService dialogService;
		private ISharedService sharedService;
		private ISettingsService settingsService;

		/// <summary>
		/// Defaults to true, so a therapist's initials are saved after login unless the user turns
		/// it off.
		/// </summary>
		private bool _storeInRecentLogins = true;
		private DispatcherTimer _searchForServerTimer;
		private bool _isBusy;
		private string _login;
		private bool _isInternetAvailable;
		private bool _isLocalServiceAvailable;
		/// <summary>
		/// Backing list for RecentLogins; PopulateRecentLoginsList fills it in place rather than
		/// replacing it.
		/// </summary>
		private List<RecentLoginModel> _recentLogins = new List<RecentLoginModel>();
		private bool _hidePanelTypeSelectorForBrochures;
		private bool _isAgreementChecked;
		private AgreementsPresenter _agreementsPresenter;
		private ObservableCollection<Language> _supportedLanguages;
		private Language _language;

		private ObservableCollection<string> _discoveredServers = new ObservableCollection<string>();
		private string _selectedDiscoveredServer;
		private ServerOptions _selectedServerOption;

		#endregion Fields
	}
}
