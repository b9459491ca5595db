/*
 * Drives the therapist's training-room screen by keeping a TrainingRoomPresenter in step with the
 * training room held by ITrainingRoomService, and by turning user commands into navigation and
 * service requests. refreshData is the single refresh path. It is reached from the service's
 * login, logout, detection and loss events, from a ten-second DispatcherTimer, and from
 * Initialize, OnNavigatedBack and forced logout, and it does nothing unless this view model is the
 * current one. TrainingRoomPresenter wraps each patient panel instance in a
 * PatientPanelInstancePresenter, reorders them in place on each refresh and restores the selection
 * by GlobalId. Forced login and logout set IsBusy on the instance presenter, which the commands
 * check before starting another request.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.Contracts.AppTherapist;
using System.Threading.Tasks;
using Evvanor.VR.Business.AppTherapist;
using System.Windows.Threading;
using Evvanor.Common.Utility;
using System.Threading;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TrainingRoomViewModel : BaseViewModel, IViewModel
    {
        private readonly INavigationService navigationService;
        private readonly Common.Services.IDialogService dialogService;
        private readonly ITherapistService therapistService;
        private readonly ITrainingRoomService trainingRoomService;

        public TrainingRoomViewModel()
        {
            // Builds a presenter without any services from a subscription parsed from inline XML.
            // The first two instances each get an endpoint, a current timestamp and one patient
            // carrying a single workout report. Commands and service fields stay unset on this
            // path.
            WebServicesClient._TrainingRoom.TrainingRoom tr = new WebServicesClient._TrainingRoom.TrainingRoom(new Subscription(
                "<Subscription AdminId=\"1\">\r\n  <PatientPanelInstances>\r\n    <PatientPanelInstance GlobalId=\"38b40335-efa6-48aa-90df-8fe93ae2defd\" ActiveHardwareId=\"tz6bwyvi3s2a\" MachineName=\"M3-DESKTOP\" ActiveTo=\"2015-09-30T00:00:00Z\">\r\n      <ModuleIds>\r\n        <int>3</int>\r\n        <int>4</int>\r\n      </ModuleIds>\r\n      <AwaitingPayments />\r\n    </PatientPanelInstance>\r\n    <PatientPanelInstance GlobalId=\"38b40335-efa6-48aa-90df-8fe93ae2dedd\" ActiveHardwareId=\"tz6bwyvi3s2b\" MachineName=\"M4-DESKTOP\" ActiveTo=\"2015-09-30T00:00:00Z\">\r\n      <ModuleIds>\r\n        <int>3</int>\r\n        <int>6</int>\r\n      </ModuleIds>\r\n      <AwaitingPayments />\r\n    </PatientPanelInstance>\r\n    <PatientPanelInstance GlobalId=\"38b40335-efa6-48aa-90df-8fe93ae2deaa\" ActiveHardwareId=\"tz6bwyvi3s2c\" MachineName=\"M2-DESKTOP\" ActiveTo=\"2015-09-30T00:00:00Z\">\r\n      <ModuleIds>\r\n        <int>3</int>\r\n        <int>6</int>\r\n      </ModuleIds>\r\n      <AwaitingPayments />\r\n    </PatientPanelInstance>\r\n  </PatientPanelInstances>\r\n</Subscription>"));
            tr.PatientPanelInstances.ToList()[0].IpEndPoint = new IPEndPoint(IPAddress.Any, 21);
            tr.PatientPanelInstances.ToList()[0].TimeStamp = DateTime.Now;
            var p1 = new Evvanor.VR.WebServicesClient._TrainingRoom.PatientLive(null, "1", "John", "Doe", DateTime.Now.AddMinutes(-10));
            var w1 = new WorkoutReport(DateTime.Now.AddDays(-1).Ticks);
            w1.AddStatistics(WorkoutResultsGenerator.Generate(1, DateTime.Now.AddMinutes(-2), 100, true), DateTime.Now);
            p1.WorkoutReports.Add(w1);
            tr.PatientPanelInstances.ToList()[0].Patients.Add(p1);
            tr.PatientPanelInstances.ToList()[1].IpEndPoint = new IPEndPoint(IPAddress.Any, 25);
            tr.PatientPanelInstances.ToList()[1].TimeStamp = DateTime.Now;
            var p2 = new Evvanor.VR.WebServicesClient._TrainingRoom.PatientLive(null, "2", "Susan", "Smith", DateTime.Now.AddMinutes(-10));
            var w2 = new WorkoutReport(DateTime.Now.AddDays(-1).Ticks);
            w2.AddStatistics(WorkoutResultsGenerator.Generate(2, DateTime.Now.AddMinutes(-2), 25, true), DateTime.Now);
            p2.WorkoutReports.Add(w2);
            tr.PatientPanelInstances.ToList()[1].Patients.Add(p2);
            // The null service passed here reaches every PatientPanelInstancePresenter built for
            // these instances.
            _presenter = TrainingRoomPresenter.FakeAndWithoutCommands(tr.PatientPanelInstances.ToList());
            RaisePropertyChanged(() => Presenter);
        }

        public TrainingRoomViewModel(INavigationService navigationService, Common.Services.IDialogService dialogService, ITherapistService therapistService, ITrainingRoomService trainingRoomService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.trainingRoomService = trainingRoomService;

            InitializeCommands();

            // Every change the service reports leads to a full refresh rather than a targeted
            // update; refreshData ignores it while another view model is current.
            trainingRoomService.PatientLoggedIn += (s, e) => refreshData();
            trainingRoomService.PatientLoggedOut += (s, e) => refreshData();
            trainingRoomService.PatientPanelInstanceDetected += (s, e) => refreshData();
            trainingRoomService.PatientPanelInstanceLost += (s, e) => refreshData();

            // Polls every ten seconds, so the list also refreshes when the service raises no
            // event.
            DispatcherTimer tickTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 10) };
            tickTimer.Tick += (s, e) =>
            {
                refreshData();
            };
            tickTimer.Start();

            RegisterMe(this);
        }
        
        private string _title; public string Title { get { return _title; } set { _title = value; RaisePropertyChanged(() => Title); } }
        public string SubTitle => string.Empty;

        public RelayCommand BackCommand { get; set; }
        public RelayCommand<PatientPanelInstancePresenter> SelectionChangedCommand { get; set; }
        public RelayCommand ForceLoginCommand { get; set; }
        public RelayCommand<PatientPanelInstancePresenter> PatientPanelInstanceDoubleClickCommand { get; set; }
        public RelayCommand ForceLogoutCommand { get; set; }
        public RelayCommand GoToPatientCornerCommand { get; set; }
        public RelayCommand StartVideoStreamForAllCommand { get; set; }
        public RelayCommand StopVideoStreamForAllCommand { get; set; }
        public RelayCommand ShutdownPatientPanelsCommand { get; set; }

        public RelayCommand RefreshSubscriptionCommand { get; set; }

        private bool _isBusy; public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged(() => IsBusy); } }

        private TrainingRoomPresenter _presenter; public TrainingRoomPresenter Presenter { get { return _presenter; } set { _presenter = value; RaisePropertyChanged(() => Presenter); } }

        #region Initialization

        public void Initialize(object model, string visualStateName = null)
        {
            // Title comes from the dialog service's text lookup, and the presenter is built or
            // refreshed on the first refreshData call.
            Title = dialogService.GetText("trainingRoom");
            refreshData();
        }

        public void OnNavigatedBack()
        {
            refreshData();
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.EndNavigateAlternativePath());

            SelectionChangedCommand = new RelayCommand<PatientPanelInstancePresenter>(ppi =>
            {
                // Maps the item the view passed to the matching entry in the presenter's own
                // collection by GlobalId, so the selection points at the object that later
                // refreshes update; a null argument leaves the selection unchanged.
                if (ppi != null)
                    Presenter.SelectedInstance = Presenter.PatientPanelInstancePresenters.FirstOrDefault(e => e.GlobalId == ppi.GlobalId);
                RaisePropertyChanged(() => Presenter);
            });

            ForceLoginCommand = new RelayCommand(async () =>
            {
                // A request already running on the selected instance makes the command return
                // without doing anything.
                if (Presenter.SelectedInstance.IsBusy) return;

                await forceLogin(Presenter.SelectedInstance);
            });

            ForceLogoutCommand = new RelayCommand(async () =>
            {
                if (Presenter.SelectedInstance.IsBusy) return;

                await forceLogout(Presenter.SelectedInstance);
            });

            // On an idle, online instance, a double click opens the live patient view when someone
            // is logged in, and otherwise starts a forced login.
            PatientPanelInstanceDoubleClickCommand = new RelayCommand<PatientPanelInstancePresenter>(async (ppi) =>
            {
                if (ppi == null) return;
                if (ppi.IsBusy) return;
                if (!ppi.IsOnline) return;

                if (ppi.IsSomeoneLoggedIn)
                    await goToPatientCorner(ppi);
                else
                    await forceLogin(ppi);
            });

            GoToPatientCornerCommand = new RelayCommand(async () =>
            {
                await goToPatientCorner(Presenter.SelectedInstance);
            });

            StartVideoStreamForAllCommand = new RelayCommand(async () =>
            {
                // Reads online instances from the service's training room rather than from the
                // presenter, and awaits each request in turn, so instances are contacted one after
                // another.
                var online = trainingRoomService.TrainingRoom.PatientPanelInstances.Where(x => x.IsOnline);

                foreach (var item in online)
                    await trainingRoomService.SendVideoStreamRequestToTrainingRoom(item.PatientPanelInstance.GlobalId);
            });

            StopVideoStreamForAllCommand = new RelayCommand(async () =>
            {
                var online = trainingRoomService.TrainingRoom.PatientPanelInstances.Where(x => x.IsOnline);

                foreach (var item in online)
                    await trainingRoomService.SendStopVideoStreamRequestToTrainingRoom(item.PatientPanelInstance.GlobalId);
            });

            ShutdownPatientPanelsCommand = new RelayCommand(async () =>
            {
                // Asks for confirmation first; answering No sends nothing.
                if (await dialogService.ShowYesNoMessage("areYouSure") == Common.Services.DialogResponse.No) return;

                var online = trainingRoomService.TrainingRoom.PatientPanelInstances.Where(x => x.IsOnline);

                foreach (var item in online)
                    await trainingRoomService.SendShutdownRequestToTrainingrRoom(item.PatientPanelInstance.GlobalId);
            });

            RefreshSubscriptionCommand = new RelayCommand(async () =>
            {
                // IsBusy stays true across the admin refresh, the subscription refresh and the
                // confirmation message, and the finally block clears it even when a step throws.
                IsBusy = true;
                try
                {
                    await therapistService.RefreshAdmin();
                    trainingRoomService.RefreshSubscription();
                    await dialogService.ShowMessage("subscriptionIsNowReloaded");
                }
                catch
                {
                }
                finally
                {
                    IsBusy = false;
                }
                RaisePropertyChanged(() => Presenter);
            });
        }

        #endregion

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #region Refresh data

        private void refreshData()
        {
            try
            {
                // Timer ticks and service events keep arriving after navigating away; this check
                // stops them from rebuilding the presenter for a screen that is not shown.
                if (navigationService.CurrentViewModel != this) return;
                refreshInstances(trainingRoomService.TrainingRoom);
            }
            catch (Exception ex)
            {
                // Exceptions are reported through the shared handler with a short tag and do not
                // leave this method.
                Common.Utility.ExceptionHandler.Handle(ex, "rDTR");
            }
        }

        private async Task goToPatientCorner(PatientPanelInstancePresenter ppi)
        {
            // Copies the instance's patients so the list stays fixed while the selector page is
            // awaited.
            if (!ppi.IsSomeoneLoggedIn) return;

            var loggedInPatients = new List<PatientPanelInstancePresenter.PatientPresenter>(ppi.Patients);

            PatientPanelInstancePresenter.PatientPresenter forcedPatient;
            // With several patients logged in, the therapist picks one on the selector page, which
            // is filled with PatientLight records fetched one by one by ID. With a single patient,
            // that patient is used directly.
            if (loggedInPatients.Count > 1)
            {
                var psm = new VR.ViewModel.Models.PatientSelectorModel { PatientsToChooseFrom = new ObservableCollection<PatientLight>() };
                foreach (var p in loggedInPatients)
                    psm.PatientsToChooseFrom.Add(await therapistService.GetPatientLight(p.ID));

                await navigationService.AwaitableNavigate("Views/PatientSelectorView.xaml", psm, PatientSelectorVisualStates.SelectFromGivenList.ToString(), Key);

                // Leaving the selector without a choice cancels the navigation.
                if (psm.Patient == null) return;
                forcedPatient = loggedInPatients.First(p => p.ID == psm.Patient.ID);
            }
            else
                forcedPatient = loggedInPatients.FirstOrDefault();

            // A sandbox therapist may only open anonymous patients; any other patient shows the
            // sandbox notice instead.
            if (therapistService.LoggedInTherapist.IsSandbox && !forcedPatient.IsAnonymous)
            {
                await Business.AppTherapist.SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService, "");
                return;
            }

            try
            {
                // PatientListAtInit carries every patient logged in on the instance, so the
                // workout view knows all of them and not only the chosen one.
                var pw = new WorkoutReportModel(forcedPatient, null) { PatientListAtInit = loggedInPatients };;
                await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", pw, WorkoutReportVisualStates.LivePreview.ToString(), Key);
            }
            catch (Exception ex)
            {
                // The instance presenter is serialized into the error report along with the tag.
                ExceptionHandler.Handle(ex, "gTPC(PPIP p)", Serialization.SerializeToString(ppi));
            }
        }

        private async Task forceLogin(PatientPanelInstancePresenter ppi)
        {
            // Offline and expired instances are turned away with an info message before the
            // patient selector opens.
            if (!ppi.IsOnline)
            {
                await dialogService.ShowMessage("youCantChooseOfflineInstance", "info");
                return;
            }

            if (ppi.IsExpired)
            {
                await dialogService.ShowMessage("expired", "info");
                return;
            }

            // Navigation is awaited, so psm.Patient holds the selector's choice once it returns.
            var psm = new VR.ViewModel.Models.PatientSelectorModel();
            await navigationService.AwaitableNavigate("Views/PatientSelectorView.xaml", psm, Key);

            if (psm.Patient == null) return;

            // Set only after a patient is chosen, so cancelling the selector never marks the
            // instance busy.
            ppi.IsBusy = true;

            try
            {
                // When a companion server is set, the full patient record is fetched and committed
                // locally before the login request is sent.
                if(therapistService.CompanionServer != null)
                {
                    var patientFull = await therapistService.GetPatient(psm.Patient.ID);
                    await therapistService.CommitLocalPatient(patientFull, psm.Patient);
                }

                // The login request is cancelled if it runs longer than 15 seconds.
                await trainingRoomService.ForcedLogin(psm.Patient.ID, ppi.GlobalId, new CancellationTokenSource(TimeSpan.FromSeconds(15)).Token);
            }
            catch (EvvanorException)
            {
                // A failed login only clears the busy flag; no message is shown here.
                ppi.IsBusy = false;
                return;
            }

            ppi.IsBusy = false;
        }

        private async Task forceLogout(PatientPanelInstancePresenter ppi)
        {
            ppi.IsBusy = true;

            try
            {
                await trainingRoomService.ForcedLogout(ppi.GlobalId);
                // Refreshes right after a successful logout instead of waiting for the service
                // event or the next timer tick.
                refreshData();
            }
            catch (EvvanorException)
            {
                ppi.IsBusy = false;
                return;
            }

            ppi.IsBusy = false;
        }

        private void refreshInstances(WebServicesClient._TrainingRoom.TrainingRoom trainingRoom)
        {
            // On the first call Presenter is null, so a new presenter is built from the room's
            // instances; later calls update the existing one in place.
            Presenter = TrainingRoomPresenter.GetOrUpdatePresenter(trainingRoom, Presenter, trainingRoomService);
        }

        #endregion
    }

    public class TrainingRoomPresenter : ObservableObject
    {
        #region Create presenter

        public static TrainingRoomPresenter GetOrUpdatePresenter(WebServicesClient._TrainingRoom.TrainingRoom trainingRoom, TrainingRoomPresenter currentPresenter, ITrainingRoomService trainingRoomService)
        {
            // Instances are read from the training room only when a presenter is created; the
            // update step changes only presenters that already exist.
            TrainingRoomPresenter presenter = currentPresenter ?? new TrainingRoomPresenter(trainingRoom.PatientPanelInstances.ToList(), trainingRoomService);
            presenter.refreshInstances(trainingRoom);
            return presenter;
        }

        public static TrainingRoomPresenter FakeAndWithoutCommands(List<WebServicesClient._TrainingRoom.PatientPanelInstanceLive> ppilList)
        {
            return new TrainingRoomPresenter(ppilList, null);
        }
        #endregion

        public bool IsAnyPatientPanelDetected => _patientPanelInstancePresenters.Count > 0;
        public bool IsAnyPatientPanelSelected => SelectedInstance != null;
        /// <summary>
        /// False when nothing is selected, otherwise true when the selected instance has at least
        /// one patient.
        /// </summary>
        public bool IsAnyPatientLoggedInOnSelectedPanel => SelectedInstance == null ? false : SelectedInstance.Patients.Count > 0;

        /// <summary>
        /// Also raises the two selection-based flags, because their getters depend on
        /// SelectedInstance.
        /// </summary>
        private PatientPanelInstancePresenter _selectedInstance; public PatientPanelInstancePresenter SelectedInstance { get { return _selectedInstance; } set { _selectedInstance = value; RaisePropertyChanged("SelectedInstance"); RaisePropertyChanged("IsAnyPatientLoggedInOnSelectedPanel"); RaisePropertyChanged("IsAnyPatientPanelSelected"); } }

        private readonly ObservableCollection<PatientPanelInstancePresenter> _patientPanelInstancePresenters; public ObservableCollection<PatientPanelInstancePresenter> PatientPanelInstancePresenters { get { return _patientPanelInstancePresenters; } }

        /// <summary>
        /// Each live instance is wrapped in its own PatientPanelInstancePresenter, which gets the
        /// same service reference.
        /// </summary>
        public TrainingRoomPresenter(List<WebServicesClient._TrainingRoom.PatientPanelInstanceLive> ppilList, ITrainingRoomService trainingRoomService)
        {
            _patientPanelInstancePresenters = new ObservableCollection<PatientPanelInstancePresenter>();
            foreach (var ppil in ppilList)
            {
                _patientPanelInstancePresenters.Add(new PatientPanelInstancePresenter(ppil, trainingRoomService));
            }
            RaisePropertyChanged("PatientPanelInstancePresenters");
        }

        private void refreshInstances(WebServicesClient._TrainingRoom.TrainingRoom trainingRoom)
        {
            foreach (var ppip in PatientPanelInstancePresenters)
            {
                // Matches the room's instances to existing presenters by GlobalId; a presenter
                // with no match in the room is left unchanged.
                var ppil = trainingRoom.PatientPanelInstances.FirstOrDefault(e => e.PatientPanelInstance.GlobalId == ppip.GlobalId);
                if(ppil != null)
                    ppip.UpdatePatientPanelInstance(ppil);
            }

            // Builds the target order in three groups, each sorted by MachineName: online, then
            // offline with a non-empty ActiveHardwareId, then offline with an empty one. The
            // groups never overlap and together cover every presenter, so newList has the same
            // length as the collection.
            var newList = new ObservableCollection<PatientPanelInstancePresenter>();

            // add all online first
            foreach (var item in PatientPanelInstancePresenters.Where(e => e.IsOnline).OrderBy(e => e.MachineName))
                newList.Add(item);

            // add all offline non-empty instances
            foreach (var item in PatientPanelInstancePresenters.Where(e => !e.IsOnline && e.ActiveHardwareId != "").OrderBy(e => e.MachineName))
                newList.Add(item);

            // add all offline empty
            foreach (var item in PatientPanelInstancePresenters.Where(e => !e.IsOnline && e.ActiveHardwareId == "").OrderBy(e => e.MachineName))
                newList.Add(item);

            // Remembers the selected GlobalId because the moves below can clear the selection in
            // bound controls.
            var selectedId = SelectedInstance != null ? SelectedInstance.GlobalId : Guid.Empty;

            // Moves each item into place instead of replacing the collection, so bound views keep
            // their item objects. Example: for C(online), A(offline), B(online), the target is B,
            // C, A. At i=0, B moves from index 2 to 0, giving B, C, A, and at i=1 and i=2 each
            // item is already in place.
            for (int i = 0; i < PatientPanelInstancePresenters.Count; i++)
            {
                var oldIndex = PatientPanelInstancePresenters.IndexOf(newList[i]);
                PatientPanelInstancePresenters.Move(oldIndex, i);
            }

            // Restores the selection by looking up the remembered GlobalId in the reordered
            // collection.
            SelectedInstance = PatientPanelInstancePresenters.FirstOrDefault(e => e.GlobalId == selectedId);
            RaisePropertyChanged("PatientPanelInstancePresenters");
        }
    }
}
