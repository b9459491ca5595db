/*
 * Presents one live patient panel instance as a bindable view model for the therapist app. The
 * constructor and UpdatePatientPanelInstance copy a snapshot of the live object into private
 * fields and merge its patients into a persistent collection. They then raise change notifications
 * so bound views re-read the values. Frame-received and stream-lost events from the live object
 * re-raise only the two video properties. The two commands ask the training room service to start
 * or stop video streaming for this panel's global id.
 */
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models.ChartModels;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Media;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientPanelInstancePresenter : ObservableObject
    {
        /// <summary>
        /// Holds a patient's identity for display; the colour is chosen once from the patient's
        /// index and never changes afterwards.
        /// </summary>
        public class PatientPresenter : IPatient
        {
            #region fields

            private Color _color;
            private readonly string _firstName;
            private readonly string _lastName;
            private readonly string _id;
            private readonly Common.Services.IDialogService _dialogService;

            #endregion fields

            public PatientPresenter(string id, string firstName, string lastName, int patientIndex)
            {
                _firstName = firstName;
                _lastName = lastName;
                _id = id;
                _color = ColorProvider.GetColor(patientIndex);
                _dialogService = InstanceFactory.GetInstance<Common.Services.IDialogService>();
            }

            /// <summary>
            /// A new brush is created on every read from the stored colour.
            /// </summary>
            public Brush Color => new SolidColorBrush(_color);

            public string FirstName => _firstName;

            public string ID => _id;

            public string LastName => _lastName;

            public string FullName
            {
                get
                {
                    // The separator is added only when both parts are non-blank, so "Ann" with a
                    // blank last name yields "Ann" rather than "Ann ".
                    string space = (!string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName)) ? " " : "";
                    return FirstName + space + LastName;
                }
            }

            public string DisplayedName
            {
                get
                {
                    // An anonymous ID such as "anonym#7" shows the localized "anonym" text
                    // followed by " 7". Other anonymous IDs, and named patients whose full name is
                    // blank, fall back to the raw ID.
                    if (IsAnonymous && ID.Split('#')[0] == "anonym")
                        return _dialogService.GetText("anonym") + " " + ID.Split('#')[1];
                    else if (IsAnonymous)
                        return ID;
                    else if (string.IsNullOrWhiteSpace(FullName))
                        return ID;

                    return FullName;
                }
            }

            public bool IsLocalOnly => User.IsUserLocalOnly(ID);

            public bool IsAnonymous => Patient.IsPatientAnonymous(ID);
        }

        #region commands

        private RelayCommand _startVideoStreamCommand;
        private RelayCommand _stopVideoStreamCommand;

        /// <summary>
        /// The command is created on first access and then cached. Any exception from the request
        /// is discarded, so a failed send never reaches the caller.
        /// </summary>
        public RelayCommand StartVideoStreamCommand =>
            _startVideoStreamCommand ?? (_startVideoStreamCommand = new RelayCommand(() =>
                                         {
                                             try
                                             {
                                                 trainingRoomService.SendVideoStreamRequestToTrainingRoom(_ppil.PatientPanelInstance.GlobalId);
                                             }
                                             catch { }
                                         }));

        public RelayCommand StopVideoStreamCommand =>
            _stopVideoStreamCommand ?? (_stopVideoStreamCommand = new RelayCommand(() =>
                                         {
                                             try
                                             {
                                                 trainingRoomService.SendStopVideoStreamRequestToTrainingRoom(_ppil.PatientPanelInstance.GlobalId);
                                             }
                                             catch { }
                                         }));

        #endregion commands

        #region ctor

        /// <summary>
        /// UpdatePatientPanelInstance must run before the event subscriptions because it assigns
        /// _ppil. The handlers are attached to the instance passed to this constructor.
        /// </summary>
        public PatientPanelInstancePresenter(PatientPanelInstanceLive ppil, ITrainingRoomService trainingRoomService)
        {
            this.trainingRoomService = trainingRoomService;
            _isBusy = false;
            _isSelected = false;
            UpdatePatientPanelInstance(ppil);
            _ppil.VideoStreamFrameReceived += (s, e) => RefreshVideoStreamProperties();
            _ppil.VideoStreamLost += (s, e) => RefreshVideoStreamProperties();
        }

        #endregion ctor

        #region properties

        /// <summary>
        /// A new chart model is built from the current _ppil on every read, so raising PlotModel
        /// after an update makes views rebuild the chart.
        /// </summary>
        public PlotModel PlotModel => new MainChartForTrainingRoomModel(_ppil).PlotModel;

        public override string ToString() => $"PATIENT_PANEL_INSTANCE_{MachineName}";

        private ITrainingRoomService trainingRoomService;

        /// <summary>
        /// This is a manually set flag; IsBusy combines it with the live instance's workout-loading
        /// state.
        /// </summary>
        private bool _isBusy;

        public bool IsBusy
        {
            // The panel reports busy while the flag is set or while a workout is loading. This is
            // why UpdatePatientPanelInstance also raises IsBusy.
            get => _isBusy || _ppil.IsLoadingWorkout;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private bool _isOnline;
        private bool _isExpired;
        private bool _isSomeoneLoggedIn;
        private bool _isSomeoneAcceptingAgreements;
        private Guid _globalId;
        private bool _isSelected;

        private string _minutesToWorkoutEnd;

        public string MinutesToWorkoutEnd { get => _minutesToWorkoutEnd; }

        /// <summary>
        /// Uses the first patient's last workout report and measures from that patient's TimeStamp
        /// to WorkoutTimeTo, truncating to whole minutes and seconds. With 5.5 minutes left it
        /// returns "5", and with 40 seconds left it returns "&lt;1" (0 minutes, 40 seconds).
        /// </summary>
        private string getMinutesToWorkoutEnd(PatientPanelInstanceLive _patientPanelInstanceLive)
        {
            if (_patientPanelInstanceLive != null && _patientPanelInstanceLive.Patients.Count > 0 && _patientPanelInstanceLive.Patients.First().WorkoutReports.Count > 0)
            {
                var patient = _patientPanelInstanceLive.Patients.First();
                var workoutReport = patient.WorkoutReports.Last();

                int ttw = workoutReport.Workout == null || workoutReport.Workout.IsFinished
                        ? 0
                        : (int)workoutReport.WorkoutTimeTo.Subtract(patient.TimeStamp).TotalMinutes;
                int ttws = workoutReport.Workout == null || workoutReport.Workout.IsFinished
                        ? 0
                        : (int)workoutReport.WorkoutTimeTo.Subtract(patient.TimeStamp).TotalSeconds;

                // An overdue workout gives negative values and also yields an empty string.
                if (ttw <= 0 && ttws <= 0)
                    return string.Empty;
                else
                    return ttw == 0 && !workoutReport.Workout.IsFinished ? "<1" : ttw.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// This is true only while an unfinished workout has at least one second left, because that
        /// is the only case that makes the text non-empty.
        /// </summary>
        public bool IsAnyWorkoutActive => !string.IsNullOrEmpty(MinutesToWorkoutEnd);

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private string _machineName;
        private string _activeHardwareId;

        private DateTime _activeTo;
        private IPEndPoint _ipEndPoint;
        private bool _isOfflineLicense;
        private ObservableCollection<PatientPresenter> _patients;
        private PatientPanelInstanceLive _ppil;

        public ObservableCollection<PatientPresenter> Patients { get => _patients; }

        public bool IsOnline { get => _isOnline; }

        public bool IsSomeoneLoggedIn { get => _isSomeoneLoggedIn; }

        public bool IsSomeoneAcceptingAgreements { get => _isSomeoneAcceptingAgreements; }

        public bool IsExpired { get => _isExpired; }

        public Guid GlobalId { get => _globalId; }

        public string MachineName => _machineName;

        public string ActiveHardwareId => _activeHardwareId;

        public bool IsOfflineLicense => _isOfflineLicense;

        public string ActiveTo
        {
            get
            {
                var dialogService = InstanceFactory.GetInstance<Common.Services.IDialogService>();

                // DateTime.MaxValue marks an unlimited licence and is shown as localized text. Any
                // other date uses the default, culture-dependent DateTime formatting.
                if (_activeTo == DateTime.MaxValue)
                    return dialogService.GetText("unlimited");

                return _activeTo.ToString();
            }
        }

        public IPEndPoint IpEndPoint => _ipEndPoint;

        #endregion properties

        #region VideoStreaming

        public byte[] VideoStreamFrame => _ppil.VideoStreamFrame;

        /// <summary>
        /// The stream counts as on whenever the live instance holds a frame, so a lost stream shows
        /// as off only once that frame is null.
        /// </summary>
        public bool IsVideoStreamOn => VideoStreamFrame != null;

        private void RefreshVideoStreamProperties()
        {
            RaisePropertyChanged(nameof(VideoStreamFrame));
            RaisePropertyChanged(nameof(IsVideoStreamOn));
        }

        #endregion VideoStreaming

        #region methods

        /// <summary>
        /// The existing collection is merged in place rather than replaced, so presenters and their
        /// colours survive updates and bound views see individual adds and removes. Patients
        /// already present keep their original names. If an ID appears twice in the live list, only
        /// the first occurrence is added.
        /// </summary>
        private ObservableCollection<PatientPresenter> getPatients(PatientPanelInstanceLive _patientPanelInstanceLive, ObservableCollection<PatientPresenter> currentPatients = null)
        {
            ObservableCollection<PatientPresenter> localPatients = currentPatients ?? new ObservableCollection<PatientPresenter>();

            foreach (var patient in _patientPanelInstanceLive.Patients)
                if (!localPatients.Any(p => p.ID == patient.ID))
                    localPatients.Add(new PatientPresenter(patient.ID, patient.FirstName, patient.LastName, patient.IndexInParentingCollection));

            // remove collection objects whose id is not in _patientPanelInstanceLive.Patients
            foreach (var patient in localPatients.Where(patient => !_patientPanelInstanceLive.Patients.Any(p => p.ID == patient.ID)).ToList())
                localPatients.Remove(patient);

            return localPatients;
        }

        public void UpdatePatientPanelInstance(PatientPanelInstanceLive ppil)
        {
            try
            {
                // Every field is reassigned from the new snapshot before any notification is
                // raised, so handlers never see a mix of old and new values.
                _ppil = ppil;
                _minutesToWorkoutEnd = getMinutesToWorkoutEnd(ppil);
                _patients = getPatients(ppil, _patients);
                _activeHardwareId = ppil.PatientPanelInstance.ActiveHardwareId;
                _globalId = ppil.PatientPanelInstance.GlobalId;
                _isExpired = ppil.PatientPanelInstance.IsExpired;
                _isOnline = ppil.IsOnline;
                _machineName = ppil.PatientPanelInstance.MachineName;
                _activeTo = ppil.PatientPanelInstance.ActiveTo;
                _isOfflineLicense = ppil.PatientPanelInstance.IsOfflineLicense;
                _ipEndPoint = ppil.IpEndPoint;
                // A panel counts as logged in when at least one patient is present, which is
                // derived from the merged collection.
                _isSomeoneLoggedIn = _patients.Count > 0;
                // A null State counts as not accepting agreements.
                _isSomeoneAcceptingAgreements = ppil.State?.IsAcceptingAgreements() ?? false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Only these properties are re-announced. The chart is rebuilt because PlotModel
            // constructs a new model on each read.
            RaisePropertyChanged(nameof(PlotModel));
            RaisePropertyChanged(nameof(Patients));
            RaisePropertyChanged(nameof(IsOnline));
            RaisePropertyChanged(nameof(IsBusy));
            RaisePropertyChanged(nameof(IsSomeoneLoggedIn));
            RaisePropertyChanged(nameof(IsSomeoneAcceptingAgreements));
            RaisePropertyChanged(nameof(IsAnyWorkoutActive));
            RaisePropertyChanged(nameof(MachineName));
            // Video properties are refreshed here as well because the frame now comes from the new
            // _ppil.
            RefreshVideoStreamProperties();
        }

        #endregion methods
    }
}
