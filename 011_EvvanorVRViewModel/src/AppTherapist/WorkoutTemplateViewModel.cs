/*
 * Edits and previews a workout template: an ordered list of segments, each holding therapeutic
 * tasks that the view shows as WorkoutTemplateTTF factory objects. Initialize must run first,
 * because it fixes the visual state, creates the background factory loader and both minute
 * counters, and takes the serialized snapshot that BackCommand compares against. Selecting a
 * segment goes through SelectedWorkoutSegment, which asks PreviousSelectionManager whether the
 * factories must be rebuilt and, if so, runs loadFactoriesMethod in the background. Commands
 * navigate to other views, change Model.WorkoutTemplate in place, keep the task list and the
 * factory collection aligned index for index, and raise change notifications for every derived
 * property.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using static Evvanor.VR.ViewModel.Helpers.Utility.CircularLinkedList;
using static Evvanor.VR.ViewModel.Models.TherapeuticTaskParameterUnificationActionModel;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using static Evvanor.VR.WebServicesClient.Server.WorkoutSegment;
using Evvanor.VR.ViewModel.Helpers.Entities;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Microsoft.Win32;
using static Evvanor.Common.CommonResources;
using EventArgs = System.EventArgs;
using Evvanor.VR.ViewModel.Helpers.Utility;
using System.IO;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class WorkoutTemplateViewModel : BaseViewModel, IViewModel
    {
        #region Nested Types and Entities

        /// <summary>
        /// Read-only shape of a segment as the segment list shows it; WorkoutSegmentEx is the only
        /// implementation here, and it adds the workout's preplay setting to the loop figures.
        /// </summary>
        private interface ISegmentItemControl
        {
            WorkoutSegment.SegmentTypes Type { get; }
            Double Duration { get; }
            Boolean IsLoopsCountAvaiable { get; }
            Double LoopsCount { get; }
            Device DeviceRequired { get; }
        }

        /// <summary>
        /// Drives a button that is held down: a DispatcherTimer calls the callback with a step size
        /// taken from a schedule built in Start, so the value moves by 1s first, then by 5s, then
        /// by 10 on every later tick.
        /// </summary>
        private class SpeedingUpCounter
        {
            #region Vars

            /// <summary>
            /// DispatcherTimer raises Tick on the dispatcher thread, so the callback can change
            /// bound properties directly.
            /// </summary>
            DispatcherTimer _timer = new DispatcherTimer();
            Action<int> _onTimerTickAction;
            /// <summary>
            /// Step schedule for the current press, rebuilt on each Start; Tick walks it by index
            /// and repeats the last entry once the index passes the end.
            /// </summary>
            List<int> _minutesToAdd;
            int _currentIndexIntervals;
            int _currentIndexMinutesToAdd;
            bool _isCountingUp;
            #endregion

            #region Constructor
            public SpeedingUpCounter(Action<int> action, bool isCountingUp)
            {
                _currentIndexIntervals = 0;
                _currentIndexMinutesToAdd = 0;
                _onTimerTickAction = action;
                _timer.Tick += _timer_Tick;
                _isCountingUp = isCountingUp;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Takes the current step and advances the index, then looks at the next step to set
            /// the delay before the following tick: 200 ms while single steps continue, 400 ms once
            /// larger steps begin. The callback runs after the interval is set, so a slow callback
            /// does not alter the timing chosen here.
            /// </summary>
            private void _timer_Tick(object sender, EventArgs e)
            {
                int secondAmountToAdd;

                // Once the schedule is used up, every tick repeats its last entry (10), so a long
                // press keeps moving in steps of 10.
                if (_currentIndexMinutesToAdd < _minutesToAdd.Count)
                    secondAmountToAdd = _minutesToAdd[_currentIndexMinutesToAdd++];
                else
                    secondAmountToAdd = _minutesToAdd.Last();

                int nextSecondAmountToAdd;
                if (_currentIndexMinutesToAdd < _minutesToAdd.Count)
                    nextSecondAmountToAdd = _minutesToAdd[_currentIndexMinutesToAdd];
                else
                    nextSecondAmountToAdd = _minutesToAdd.Last();

                int interval;
                // Single steps tick faster than the coarse steps. For example, with the schedule
                // [1,1,5,...], the tick that applies the second 1 sees 5 next and waits 400 ms.
                if (nextSecondAmountToAdd == 1)
                {
                    interval = 200;
                }
                else
                {
                    interval = 400;
                }

                _timer.Interval = new TimeSpan(0, 0, 0, 0, interval);

                _onTimerTickAction.Invoke(secondAmountToAdd);
            }

            /// <summary>
            /// Builds the schedule from the value the press starts at; the caller has already
            /// applied one step before calling Start. Count up from 12: 12 % 5 = 2, so 10 - 2 = 8
            /// single steps; (12 + 8) % 10 == 0 gives four 5s; one 10 closes it: [1×8, 5×4, 10].
            /// Count down from 12: 5 + 2 = 7 single steps; (12 - 7) % 10 == 5, so three 5s, then
            /// 10.
            /// </summary>
            public void Start(int currentValue)
            {
                if (_isCountingUp)
                {
                    _minutesToAdd = new List<int>();
                    int timesToNextMinute = 10 - currentValue % 5;
                    for (int i = 0; i < timesToNextMinute; i++)
                    {
                        _minutesToAdd.Add(1);
                    }

                    int timesToAdd;
                    if ((currentValue + timesToNextMinute) % 10 == 0)
                        timesToAdd = 4;
                    else
                        timesToAdd = 3;

                    for (int i = 0; i < timesToAdd; i++)
                    {
                        _minutesToAdd.Add(5);
                    }

                    _minutesToAdd.Add(10);
                }
                else
                {
                    _minutesToAdd = new List<int>();
                    int timesToPrevMinute = 5 + currentValue % 5;
                    for (int i = 0; i < timesToPrevMinute; i++)
                    {
                        _minutesToAdd.Add(1);
                    }

                    int timesToAdd;
                    if ((currentValue - timesToPrevMinute) % 10 == 0)
                        timesToAdd = 4;
                    else
                        timesToAdd = 3;

                    for (int i = 0; i < timesToAdd; i++)
                    {
                        _minutesToAdd.Add(5);
                    }

                    _minutesToAdd.Add(10);
                }
                // The first tick comes after 500 ms, which is longer than any later interval, so a
                // short click only applies the caller's one step and Stop cancels the timer before
                // it fires.
                _timer.Interval = new TimeSpan(0, 0, 0, 0, 500);

                _currentIndexIntervals++;
                _timer.Start();
            }

            /// <summary>
            /// Resets the schedule index so that the next press starts again from the beginning of
            /// a freshly built schedule.
            /// </summary>
            public void Stop()
            {
                _timer.Stop();
                _currentIndexMinutesToAdd = 0;
                _currentIndexIntervals = 0;
            }
            #endregion



            /// <summary>
            /// Tells the commands whether a press is already running, so a repeated "pressed"
            /// signal does not restart the schedule.
            /// </summary>
            public Boolean IsEnabled => _timer.IsEnabled;
        }


        /// <summary>
        /// Holds the segment and model used for the last factory load, so that selecting the same
        /// segment again does not rebuild the task factories.
        /// </summary>
        private class PreviousSelectionManager
        {
            private WorkoutTemplateViewModel _parent;
            public PreviousSelectionManager(WorkoutTemplateViewModel parent)
            {
                _parent = parent;
            }
            #region Constructor
            public WorkoutSegment PreviouslySelectedSegment { get; set; }
            public WorkoutTemplateModel PreviouslyUsedModel { get; set; }

            /// <summary>
            /// Requests a rebuild when the task hash, the model instance or the segment Id differs
            /// from the last load. The null-conditional reads make two nulls compare equal, so
            /// clearing an already empty selection on the same model returns false. A new model
            /// instance always forces a rebuild, even for the same segment.
            /// </summary>
            public Boolean IsThereNeedToUpdateFactories(WorkoutSegment newSegment)
            {
                if (PreviouslySelectedSegment?.TasksAllInclusiveHash != newSegment?.TasksAllInclusiveHash)
                    return true;


                if (PreviouslyUsedModel != _parent.Model)
                    return true;


                if (PreviouslySelectedSegment?.Id != newSegment?.Id)
                    return true;


                return false;
            }
            #endregion
        }

        /// <summary>
        /// Bindable wrapper that pairs a segment with the workout model, because loop figures
        /// depend on the workout-wide preplay preset. Segments creates new wrappers on every read,
        /// so a wrapper holds no state of its own beyond the two references.
        /// </summary>
        public class WorkoutSegmentEx : ObservableObject, ISegmentItemControl
        {
            private WorkoutSegment _workoutSegment;
            private WorkoutTemplateModel _model;

            #region Constructor
            public WorkoutSegmentEx(WorkoutSegment ws, WorkoutTemplateModel model)
            {
                _workoutSegment = ws;
                _model = model;
            }
            #endregion

            #region Properties
            public WorkoutSegment WorkoutSegment => _workoutSegment;

            public Device DeviceRequired => _workoutSegment.DeviceRequired;

            public Double Duration => _workoutSegment.Duration;

            /// <summary>
            /// Loop counts are hidden while the preplay preset is Manual, since LoopsCount can't
            /// add a preplay time for that preset.
            /// </summary>
            public Boolean IsLoopsCountAvaiable
                => _workoutSegment.IsLoopsCountAvaiable
                && _model.PreplayDuration != PreplayDurationPreset.Manual;

            /// <summary>
            /// Writes straight through to the segment, so selection set here is the same flag that
            /// SelectedWorkoutSegment reads.
            /// </summary>
            public Boolean IsSelected
            {
                get { return _workoutSegment.IsSelected; }
                set
                {
                    _workoutSegment.IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
            public Double LoopsCount
            {
                // Returns 0 when one loop takes 0 minutes, which avoids a division by zero.
                // Otherwise each Game task adds its preplay seconds, converted to minutes, to one
                // loop. Example: Duration 20, loop 4 min, 3 Game tasks, a preset worth 20 s:
                // preplay = 3 × 20 / 60 = 1, so loops = 20 / (4 + 1) = 4.
                get
                {
                    if (_workoutSegment.OneLoopDurationInMinutes == 0) return 0;
                    var preplayDuration = 0d;

                    if (_model.PreplayDuration != PreplayDurationPreset.Manual)
                        preplayDuration = _workoutSegment.Tasks.Count(t => t.TaskType == Shared.TherapeuticTaskTypes.Game)
                        * ((Double)Workout.GetPreplayDurationInSeconds(_model.PreplayDuration)) / 60;

                    return Duration / (_workoutSegment.OneLoopDurationInMinutes + preplayDuration);
                }
            }

            public WorkoutSegment.SegmentTypes Type => _workoutSegment.Type;
            #endregion


            #region Methods
            public override String ToString()
            {
                return "WorkoutSegmentEx";
            }

            #endregion
        }

        #endregion

        #region Variables
        /// <summary>
        /// Created on first use through PreviousSelectionManagerInstance, so code that reads the
        /// property never meets a null.
        /// </summary>
        private PreviousSelectionManager _previousSelectionManagerInstance;
        /// <summary>
        /// Created in Initialize. Every factory rebuild started by the SelectedWorkoutSegment
        /// setter goes through this wrapper, so that setter depends on Initialize having run.
        /// </summary>
        private SelfCancellingAsyncTaskWrapper<Task> loadFactories;
        private ObservableCollection<WorkoutTemplateTTF> _therapeuticTaskFactories;
        /// <summary>
        /// Selection remembered by OnNavigatingOut and restored by OnNavigatedBack.
        /// </summary>
        private WorkoutSegment _tempSelectedSegment;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private ITrainingRoomService trainingRoomService;
        private String _title;
        private String _subtitle;
        private WorkoutTemplateVisualStates _visualState;
        private Boolean _isBusy;
        private WorkoutTemplateModel _model;
        /// <summary>
        /// Holds the pending "apply this parameter to similar tasks" offer. Any structural change
        /// to the task list clears it.
        /// </summary>
        private TherapeuticTaskParameterUnificationActionModel _parameterUnificationActionModel;
        /// <summary>
        /// Both counters are created in Initialize; the minute commands use them without a null
        /// check.
        /// </summary>
        private SpeedingUpCounter _timerAddMinutes;
        private SpeedingUpCounter _timerSubstractMinutes;
        private Boolean _openMoreOptionsMenu;
        /// <summary>
        /// Snapshot of the template taken in Initialize and renewed after each successful commit.
        /// BackCommand compares it with the current serialization to detect unsaved edits.
        /// </summary>
        private String _workoutTemplateUsedToInitializeSerialized;
        #endregion

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand AddWorkoutSegmentCommand { get; set; }
        public RelayCommand RemoveWorkoutSegmentCommand { get; set; }
        public RelayCommand<String> AddMinuteCommand { get; set; }
        public RelayCommand<String> SubtractMinuteCommand { get; set; }
        public RelayCommand AddTherapeuticTaskCommand { get; set; }
        public RelayCommand<WorkoutTemplateTTF> SetDefaultTTFValuesCommand { get; set; }
        public RelayCommand<WorkoutTemplateTTF> RemoveTherapeuticTaskCommand { get; set; }
        public RelayCommand<Object[]> MoveTherapeuticTaskCommand { get; set; }
        public RelayCommand<WorkoutTemplateTTF> CopyTherapeuticTaskCommand { get; set; }

        public RelayCommand<Int64> GetMoreTaskInfoCommand { get; set; }
        public RelayCommand RenameWorkoutCommand { get; set; }
        public RelayCommand CommitAsProducerWorkoutTemplateCommand { get; set; }
        public RelayCommand CommitAsAdminWorkoutTemplateCommand { get; set; }
        public RelayCommand CommitAsTherapistWorkoutTemplateCommand { get; set; }
        public RelayCommand ScheduleWorkoutCommand { get; set; }
        public RelayCommand StartWorkoutCommand { get; set; }
        public RelayCommand SaveModifiedWorkoutTemplateCommand { get; set; }
        public RelayCommand AddInstructionsCommand { get; set; }
        public RelayCommand MoveSegmentForwardCommand { get; set; }
        public RelayCommand MoveSegmentBackwardCommand { get; set; }
        public RelayCommand SaveToFileCommand { get; set; }

        public RelayCommand PreviousPreplayOptionCommand { get; set; }
        public RelayCommand NextPreplayOptionCommand { get; set; }

        public RelayCommand UnifyTasksParameterCommand { get; set; }


        #endregion

        #region Public

        /// <summary>
        /// Every PreplayDurationPreset value in declaration order. The previous and next preplay
        /// commands find the current value in this list and step to its neighbour through the
        /// circular helpers.
        /// </summary>
        public LinkedList<PreplayDurationPreset> PreplayDurationOptions =
            new LinkedList<PreplayDurationPreset>(Enum.GetValues(typeof(PreplayDurationPreset))
                                                      .Cast<PreplayDurationPreset>()
                                                      .ToList());
        #endregion

        #region  Constructors and destructors

        /// <summary>
        /// Leaves every service null; the static builders below fill in only dialogService.
        /// </summary>
        public WorkoutTemplateViewModel()
        {
            
        }

        /// <summary>
        /// Stores the services and builds the commands before registering the instance, so the
        /// commands exist as soon as it is registered.
        /// </summary>
        public WorkoutTemplateViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService, ITrainingRoomService trainingRoomService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.trainingRoomService = trainingRoomService;
            InitializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Builds a sample view model without Initialize: two Cycloid segments, the second (20
        /// minutes, five tasks) marked selected, and its factories built synchronously with the
        /// second one selected. Selection is set on the segment flags directly because the
        /// selection setter needs the loader that only Initialize creates. Any exception is shown
        /// in a message box and then rethrown.
        /// </summary>
        public static WorkoutTemplateViewModel Fake(Boolean openMoreOptionsMenu = true)
        {
            try
            {
                var template = new WorkoutTemplateViewModel
                { dialogService = InstanceFactory.GetInstance<IDialogService>(null) };
                var wt = new WorkoutTemplate();
                var segments = new List<WorkoutSegment>();

                var realSegment = new WorkoutSegment(wt, new Device(HardwareType.Cycloid), default) { Duration = 20 };
                realSegment.Tasks = new List<TherapeuticTask>
                {
                    new TherapeuticTask(realSegment, 100) {ControlModeId = 5},
                    new TherapeuticTask(realSegment,101, 11),
                    new TherapeuticTask(realSegment,102){ControlModeId = 17},
                    new TherapeuticTask(realSegment,103){ControlModeId = 18},
                    new TherapeuticTask(realSegment,104){ControlModeId = 21},
                };

                var instructionsSegment = new WorkoutSegment(wt, new Device(HardwareType.Cycloid), default) { Duration = 00 };
                instructionsSegment.Tasks = new List<TherapeuticTask>
                {
                    new TherapeuticTask(realSegment,117) {ControlModeId = 5}
                };

                segments.Add(instructionsSegment);
                segments.Add(realSegment);

                wt.Segments = segments;

                template.Model = new WorkoutTemplateModel(wt, PatientPanelInstance.HomeInstance, UserType.Patient, "", PreplayDurationPreset.TurnedOff, null);
                template.Model.SegmentIndexToBeSelected = 1;
                template.Model.WorkoutTemplate.Segments[1].IsSelected = true;
                template.TherapeuticTaskFactories = template.getTherapeuticTaskFactories(template.SelectedWorkoutSegment);
                template.TherapeuticTaskFactories[1].IsSelected = true;
                template.OpenMoreOptionsMenu = openMoreOptionsMenu;
                return template;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs Initialize on the sample model so the chosen visual state takes effect. It sets
        /// _subtitle only afterwards, because Initialize overwrites the subtitle with the template
        /// name.
        /// </summary>
        public static WorkoutTemplateViewModel GetDefaultViewModelWithVisualState(String visualState, String subTitle = "", Boolean openMoreSettingsMenu = true)
        {
            var result = Fake(openMoreSettingsMenu);
            result.Initialize(result.Model, visualState);
            result._subtitle = subTitle;
            return result;
        }

        /// <summary>
        /// Builds a preview from embedded sample XML. Patient results are generated from the sample
        /// results, their Summary value is decoded from Base64 into report categories, and these
        /// are handed both to the model and to the factory builder. The last segment is
        /// preselected.
        /// </summary>
        public static WorkoutTemplateViewModel GetViewModelWithPatientHistory(String visualState, String subTitle = "")
        {
            var ss = XElement.Parse(sampleWorkoutTemplate_2020_02_21_isaasi1982);
            var results = WorkoutResultsGenerator.GenerateAsPatientPanel(
                XElement.Parse(sampleWorkoutResults_2020_02_21_isaasi1982), ss, DateTime.Now.AddDays(-1d),
                100, "a", "t", "sample", "patient", "sample")
                .Element("patient").Element("Results").Element("Summary").Value;
            var patientResults = ReportCategory.CreateReportCategories(
                new ObservableCollection<byte[]> { Convert.FromBase64String(results) }, null);

            var model = new WorkoutTemplateModel(
                new WorkoutTemplate(ss.ToString()), PatientPanelInstance.HomeInstance,
                UserType.Patient, "", PreplayDurationPreset.TurnedOff, patientResults.ToList());
            model.SegmentIndexToBeSelected = model.WorkoutTemplate.SegmentsCount - 1;
            var template = new WorkoutTemplateViewModel
            { dialogService = InstanceFactory.GetInstance<IDialogService>(null),
                Model = model
            };
            template.Initialize(template.Model, visualState);
            template.TherapeuticTaskFactories = template.getTherapeuticTaskFactories(template.SelectedWorkoutSegment, patientResults.ToList());
            template._subtitle = subTitle;
            return template;
        }
        #endregion

        #region Methods and Operators

        /// <summary>
        /// Lazy accessor: PreviousSelectionManager needs `this`, so it is created on first use
        /// rather than in a field initializer.
        /// </summary>
        private PreviousSelectionManager PreviousSelectionManagerInstance
        {
            get
            {
                if (_previousSelectionManagerInstance == null)
                {
                    _previousSelectionManagerInstance = new PreviousSelectionManager(this);
                }

                return _previousSelectionManagerInstance;
            }
        }

        /// <summary>
        /// The selected segment is read before any await, so the factories built belong to that
        /// segment even if the selection changes while results load. A cancelled run drops its list
        /// and publishes nothing. A completed run swaps in the new factories and then notifies the
        /// selection-related properties, which the view reads together with them.
        /// </summary>
        private async Task loadFactoriesMethod(CancellationToken cancellationToken)
        {
            var selectedSegment = SelectedWorkoutSegment;
            IsBusy = true;
            await TryFillPatientResultsInModel();

            var newTherapeuticTaskFactories = await getTherapeuticTaskFactoriesAsync(selectedSegment, cancellationToken, Model.PatientResults);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            TherapeuticTaskFactories = newTherapeuticTaskFactories;
            RaisePropertyChanged("SelectedWorkoutSegment");
            RaisePropertyChanged("SelectedWorkoutSegmentEx");
            RaisePropertyChanged("IsAnyWorkoutSegmentSelected");
            RaisePropertyChanged("IsAddInstructionsButtonVisible");
            RaisePropertyChanged("Model");
            IsBusy = false;
        }

        /// <summary>
        /// Gives every factory its current index and the segment's task count, which it needs for
        /// its move controls. The factories getter calls this on every read, so positions stay
        /// right after inserts and removals.
        /// </summary>
        private void UpdateTasksPositions()
        {
            if (_therapeuticTaskFactories == null) return;
            if (SelectedWorkoutSegment == null) return;
            for (int i = 0; i < _therapeuticTaskFactories.Count; i++)
            {
                _therapeuticTaskFactories[i].UpdateMoveTaskProperties(SelectedWorkoutSegment.Tasks.Count, i);
            }
        }

        /// <summary>
        /// Runs the device → subdevice → segment creator chain. The yield at the start lets callers
        /// that do not await this method, such as Initialize, finish their own work before the
        /// first navigation.
        /// </summary>
        private async Task addWorkoutSegment()
        {
            await Task.Delay(1);
            var dsm = new DeviceSelectorModel(Model.PatientPanelInstanceToBeUsed) { NumberOfPlayers = Model.NumberOfPlayers };

            while (true)
            {
                await navigationService.AwaitableNavigate("Views/DeviceSelectorView.xaml", dsm, Key);
                // Cancelling the device picker ends the flow. If that leaves the workout with no
                // segments, the editor is also left through BackCommand.
                if (dsm.CanceledEdit)
                {
                    NavigateBackIfEmpty();
                    break;
                }

                var selectedDevice = dsm.Device;
                Device selectedSubDevice = null;

                // Inner loop: only grouped devices show the subdevice picker, which is preselected
                // with the previous choice whenever the creator sends the user back.
                while (true)
                {
                    SubdeviceSelectorModel sdsm = null;
                    if (dsm.IsDeviceGrouped(selectedDevice))
                    {
                        sdsm = new SubdeviceSelectorModel(selectedDevice, Model.PatientPanelInstanceToBeUsed)
                        {
                            Device = selectedSubDevice
                        };
                        await navigationService.AwaitableNavigate(
                            "Views/SubdevicesViews/SubdeviceSelectorView.xaml", sdsm, Key);
                        if (sdsm.CanceledEdit) break; // returns to device selector
                    }

                    // Non-grouped devices are used as they are; for grouped ones the subdevice
                    // picked replaces the device.
                    selectedSubDevice = selectedDevice;
                    if (sdsm != null)
                    {
                        if (sdsm.CanceledEdit) break; // returns to device selector
                        selectedSubDevice = sdsm.Device;
                    }

                    var model = new WorkoutSegmentCreatorModel(new WorkoutSegment(null, selectedSubDevice, default),
                        Model.PatientPanelInstanceToBeUsed, Model.NumberOfPlayers, Model.PatientResults);
                    await navigationService.AwaitableNavigate("Views/WorkoutSegmentCreatorView.xaml", model, Key);

                    // Cancelling the creator goes back one step: to the subdevice picker if the
                    // device came from a group, otherwise to the device picker.
                    if (model.CanceledEdit)
                    {
                        if (!selectedSubDevice.HasParentDevice) break; // returns to device selector
                        continue; // returns to subdevice selector
                    }

                    // The new segment is appended, then selected through the setter so that its
                    // factories are built, and the view is asked to scroll to its last task.
                    Model.WorkoutTemplate.AddSegment(model.Segment);
                    SelectedWorkoutSegment = Model.WorkoutTemplate.Segments.LastOrDefault();
                    refreshButtonsVisibility();
                    if (SelectedWorkoutSegment.Tasks != null && SelectedWorkoutSegment.Tasks.Count > 0)
                        Messenger.Default.Send(new BringTtfIntoViewRequest(SelectedWorkoutSegment.Id,
                            SelectedWorkoutSegment.Tasks.Last().InstanceId));
                    RaisePropertyChanged("Model");
                    RaisePropertyChanged("Segments");
                    RaisePropertyChanged(nameof(IsWorkoutEmpty));
                    RaisePropertyChanged(nameof(IsPreplayAvailable));
                    RaisePropertyChanged(nameof(PreplayDuration));
                    RaisePropertyChanged(nameof(SelectedPreplayDurationString));
                    return;
                }
            }
        }

        /// <summary>
        /// Reads through Segments, so every get returns a new wrapper; compare wrappers by their
        /// WorkoutSegment, not by reference.
        /// </summary>
        public WorkoutSegmentEx SelectedWorkoutSegmentEx
        {
            get { return Segments.FirstOrDefault(s => s.WorkoutSegment.IsSelected); }
            set { SelectedWorkoutSegment = value?.WorkoutSegment; }
        }

        /// <summary>
        /// Builds the factories on a thread-pool thread, checking the token before each task. A
        /// cancelled run returns a partial list, which loadFactoriesMethod then throws away.
        /// </summary>
        private async Task<ObservableCollection<WorkoutTemplateTTF>> getTherapeuticTaskFactoriesAsync(WorkoutSegment segment, CancellationToken cancellationToken, List<ReportCategory> patientResults = null)
        {

            return await Task.Run(() =>
            {
                var result = new ObservableCollection<WorkoutTemplateTTF>();

                if (segment != null)
                    for (int i = 0; i < segment.Tasks.Count; i++)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        var task = segment.Tasks[i];
                        var therapeuticTaskFactory = createTTFForWorkoutTemplate(segment, task, i, patientResults);
                        result.Add(therapeuticTaskFactory);
                    }

                return result;
            });
        }

        /// <summary>
        /// Synchronous version, used by the static builders that skip Initialize and the background
        /// loader.
        /// </summary>
        private ObservableCollection<WorkoutTemplateTTF> getTherapeuticTaskFactories(WorkoutSegment segment, List<ReportCategory> patientResults = null)
        {
            var result = new ObservableCollection<WorkoutTemplateTTF>();

            if (segment != null)
                for (int i = 0; i < segment.Tasks.Count; i++)
                {
                    var task = segment.Tasks[i];
                    var therapeuticTaskFactory = createTTFForWorkoutTemplate(segment, task, i, patientResults);
                    result.Add(therapeuticTaskFactory);
                }

            return result;
        }

        /// <summary>
        /// Makes one factory for a task, passing the view key and patient results on. The factory
        /// is preselected when its InstanceId equals Model.TaskIdToBeSelected, which is how a
        /// requested task is highlighted after a reload.
        /// </summary>
        private WorkoutTemplateTTF createTTFForWorkoutTemplate(WorkoutSegment segment, TherapeuticTask task,
            Int32 taskPositionInSegment, List<ReportCategory> patientResults)
        {
            var result = new WorkoutTemplateTTF(task, Key, Model.PatientPanelInstanceToBeUsed, patientResults);

            result.UpdateMoveTaskProperties(
                segment.Tasks.Count,
                taskPositionInSegment);
            result.CanChangeTaskByClickingOnTTLogo = true;

            if (result.TherapeuticTask.InstanceId == Model.TaskIdToBeSelected)
                result.IsSelected = true;

            return result;
        }

        public ObservableCollection<WorkoutTemplateTTF> TherapeuticTaskFactories
        {
            get
            {
                UpdateTasksPositions();
                return _therapeuticTaskFactories;
            }
            // Order matters: handlers come off the old factories before the collection is
            // replaced, and go onto the new ones after. Otherwise discarded factories would keep
            // triggering unification checks, or new ones would never trigger them. Any pending
            // unification offer belonged to the old set and is cleared.
            set
            {
                RemoveListenersForParameterChange();

                _therapeuticTaskFactories = value;
                ParameterUnificationActionModel.ClearUnificationAction();

                AddListenersForParameterChange();
                RaisePropertyChanged("TherapeuticTaskFactories");
            }
        }

        public WorkoutTemplateModel Model
        {
            get { return _model; }
            // Raises every property that reads Model, because the view binds to all of them and
            // none of them is stored separately.
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
                RaisePropertyChanged(nameof(IsWorkoutEmpty));
                RaisePropertyChanged(nameof(IsWorkoutTemplateStoredInDB));
                RaisePropertyChanged(nameof(IsPreplayAvailable));
                RaisePropertyChanged(nameof(PreplayDuration));
                RaisePropertyChanged(nameof(SelectedPreplayDurationString));
                RaisePropertyChanged(nameof(IsWorkoutAssisgnedToAny));
            }
        }

        public TherapeuticTaskParameterUnificationActionModel ParameterUnificationActionModel
        {
            get => _parameterUnificationActionModel ?? (_parameterUnificationActionModel = new TherapeuticTaskParameterUnificationActionModel());
            set => _parameterUnificationActionModel = value;
        }

        public Boolean OpenMoreOptionsMenu
        {
            get => _openMoreOptionsMenu;
            set
            {
                _openMoreOptionsMenu = value;
                RaisePropertyChanged(nameof(OpenMoreOptionsMenu));
            }
        }
        #endregion

        public String Title => _title;

        public String SubTitle => _subtitle;

        /// <summary>
        /// Builds new wrappers on every read, so raising "Segments" makes the view re-read the loop
        /// counts after a duration or preplay change. Without a template it returns an empty
        /// collection rather than null.
        /// </summary>
        public ObservableCollection<WorkoutSegmentEx> Segments
        {
            get
            {
                if (Model?.WorkoutTemplate?.Segments != null)
                {
                    var result = new ObservableCollection<WorkoutSegmentEx>();
                    foreach (var segment in Model.WorkoutTemplate.Segments)
                    {
                        result.Add(new WorkoutSegmentEx(segment, Model));
                    }

                    return result;
                }
                return new ObservableCollection<WorkoutSegmentEx>();
            }
        }

        /// <summary>
        /// Preplay is offered only when at least one task in any segment is a Game task, and either
        /// the state is one of the four start or schedule states or the template has a parent. With
        /// a null Model the Segments test compares null with true and gives false.
        /// </summary>
        public Boolean IsPreplayAvailable => (_visualState == WorkoutTemplateVisualStates.EditAndStartState
                                              || _visualState == WorkoutTemplateVisualStates.PreviewAndStartState
                                              || _visualState == WorkoutTemplateVisualStates.EditAndScheduleState
                                              || _visualState == WorkoutTemplateVisualStates.PreviewAndScheduleState

                                              || Model?.WorkoutTemplate.Parent != null
                                              ) && Model?.WorkoutTemplate.Segments.Any(s => s.Tasks.Any(t => t.TaskType == Shared.TherapeuticTaskTypes.Game)) == true;

        /// <summary>
        /// Localized label for the preset; a null Model or an unmatched preset falls back to the
        /// "turnedOff" text.
        /// </summary>
        public String SelectedPreplayDurationString
        {
            get
            {
                var option = Model?.PreplayDuration;
                if (option != null)
                {
                    switch (option)
                    {
                        case PreplayDurationPreset.TurnedOff:
                            return dialogService.GetText("turnedOff");
                        case PreplayDurationPreset.TwentySeconds:
                            return "20 s";
                        case PreplayDurationPreset.ThirtySeconds:
                            return "30 s";
                        case PreplayDurationPreset.Manual:
                            return dialogService.GetText("manual");
                        default:
                            break;
                    }
                }
                return dialogService.GetText("turnedOff");
            }
        }

        public PreplayDurationPreset PreplayDuration => Model?.PreplayDuration ?? PreplayDurationPreset.TurnedOff;

        /// <summary>
        /// Constant false, so raising it after adding instructions never shows the button.
        /// </summary>
        public Boolean IsAddInstructionsButtonVisible => false;

        /// <summary>
        /// Only the three preview states are read-only; every other state, EditAndSaveState
        /// included, allows editing.
        /// </summary>
        public Boolean IsEditable
        {
            get
            {
                switch (_visualState)
                {
                    case WorkoutTemplateVisualStates.PreviewState:
                    case WorkoutTemplateVisualStates.PreviewAndStartState:
                    case WorkoutTemplateVisualStates.PreviewAndScheduleState:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public Boolean IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public Boolean IsWorkoutEmpty => Model?.WorkoutTemplate?.Segments == null || Model.WorkoutTemplate.Segments.Count == 0;
        public Boolean IsAnyWorkoutSegmentSelected => SelectedWorkoutSegment != null;
        /// <summary>
        /// True when at least one segment holds zero tasks. verificationOK uses it to block commit,
        /// start and schedule.
        /// </summary>
        public Boolean IsAnySegmentEmpty => Model.WorkoutTemplate.Segments.Any(x => x.Tasks.Count == 0);

        public Boolean IsWorkoutCreated
        {
            get
            {
                return Model != null && Model.WorkoutTemplate != null && Model.WorkoutTemplate.Id != 0;
            }
        }

        /// <summary>
        /// A template counts as assigned when its owner is a hospital user type.
        /// </summary>
        public Boolean IsWorkoutAssisgnedToAny => Model != null && Model.Owner == UserType.Hospital;

        public Boolean IsWorkoutTemplateStoredInDB
        {
            get
            {
                if (Model == null || Model.WorkoutTemplate == null)
                {
                    return false;
                }

                return Model.WorkoutTemplate.Id != 0;
            }
        }

        /// <summary>
        /// The getter uses SingleOrDefault, so the segments must never have more than one selected
        /// flag set. The setter keeps that rule by clearing every flag before setting the new one.
        /// A null value clears nothing, but it still goes through the rebuild check, and the loader
        /// then reads whatever segment is still selected.
        /// </summary>
        public WorkoutSegment SelectedWorkoutSegment
        {
            get
            {
                return Model?.WorkoutTemplate?.Segments.SingleOrDefault(segment => segment.IsSelected);
            }
            set
            {
                if (value != null && !value.IsSelected)
                {
                    foreach (var segment in Model.WorkoutTemplate.Segments)
                    {
                        segment.IsSelected = false;
                    }

                    value.IsSelected = true;

                }

                // The previous-selection record is updated right after the load starts, so
                // choosing the same segment again before the load ends does not start a second
                // one. The view is then asked to scroll to the task to be selected.
                if (PreviousSelectionManagerInstance.IsThereNeedToUpdateFactories(value))
                {
                    loadFactories.RunTask();
                    PreviousSelectionManagerInstance.PreviouslySelectedSegment = value;
                    PreviousSelectionManagerInstance.PreviouslyUsedModel = Model;
                    if (value != null)
                        Messenger.Default.Send(new BringTtfIntoViewRequest(value.Id, Model.TaskIdToBeSelected));
                }

                RaisePropertyChanged("SelectedWorkoutSegmentTasksAmount");
            }
        }

        /// <summary>
        /// Reads the selected segment's tasks without a null check, so a segment has to be selected
        /// when this is bound.
        /// </summary>
        public Int32 SelectedWorkoutSegmentTasksAmount => SelectedWorkoutSegment.Tasks.Count;

        #region Lifecycle
        /// <summary>
        /// Order matters here. The visual state comes first, because dementia templates swap the
        /// edit states for preview states, and Model must be set before anything reads it. Clearing
        /// the selection makes the previous-selection record differ from the new model, so this
        /// line starts the first factory load. The snapshot is taken after the optional conversion,
        /// so accepting the conversion does not count as an unsaved change.
        /// </summary>
        public async void Initialize(Object param, String visualStateName = null)
        {
            var model = param as WorkoutTemplateModel;
            // Any missing or unknown state name becomes PreviewState.
            _visualState = StaticHelpers.ParseEnum<WorkoutTemplateVisualStates>(visualStateName, WorkoutTemplateVisualStates.PreviewState);

            if (model.WorkoutTemplate.IsDementiaTemplate)
            {
                switch (_visualState)
                {
                    case WorkoutTemplateVisualStates.EditAndStartState:
                        _visualState = WorkoutTemplateVisualStates.PreviewAndStartState;
                        break;
                    case WorkoutTemplateVisualStates.EditAndScheduleState:
                        _visualState = WorkoutTemplateVisualStates.PreviewAndScheduleState;
                        break;
                    case WorkoutTemplateVisualStates.EditAndSaveState:
                        _visualState = WorkoutTemplateVisualStates.PreviewState;
                        break;
                }

                navigationService.ChangeVisualState(_visualState.ToString());
            }

            Model = model ?? throw new EvvanorException("Workout base sent is null");

            loadFactories = new SelfCancellingAsyncTaskWrapper<Task>(loadFactoriesMethod);
            SelectedWorkoutSegment = null;
            RefreshSegments();

            if ((_visualState == WorkoutTemplateVisualStates.PreviewAndStartState
                || _visualState == WorkoutTemplateVisualStates.EditAndStartState
                || _visualState == WorkoutTemplateVisualStates.PreviewAndScheduleState
                || _visualState == WorkoutTemplateVisualStates.EditAndScheduleState)
                && !(Model.WorkoutTemplate.Parent?.IsResearchWorkout ?? false))
            {
                // In the start and schedule states (research workouts excepted), the converter
                // returns a converted template or null. A converted one is offered to the user; a
                // failing dialog counts as "no".
                var convertedWT = InterdeviceWorkoutTemplateConverter.GetWorkoutTemplateConvertedToSupercamera(Model.WorkoutTemplate, Model.PatientPanelInstanceToBeUsed);
                if (convertedWT != null)
                {
                    var userWantsConversion = false;
                    try
                    {
                        var response = await dialogService.ShowYesNoMessage("convertToSupercamera", string.Empty);
                        userWantsConversion = response == DialogResponse.Positive;
                    }
                    catch
                    {
                    }

                    if (userWantsConversion)
                        Model.WorkoutTemplate = convertedWT;
                }
            }

            _workoutTemplateUsedToInitializeSerialized = Model.WorkoutTemplate.Serialize();
            _title = dialogService.GetText(IsEditable ? "editWorkout" : "previewWorkout");
            _subtitle = Model.WorkoutTemplate.Name;

            // Preselects the requested segment by setting its flag directly. A configuration
            // segment gives way to its connected segment, so the task list shows the segment that
            // holds the exercises.
            if (Model.WorkoutTemplate.Segments.Any())
            {
                var segmentToSelect = Model.WorkoutTemplate.Segments[Model.SegmentIndexToBeSelected];
                if (segmentToSelect.IsConfigurationSegment)
                    segmentToSelect = Model.WorkoutTemplate.Segments.FirstOrDefault(e => e.Id == segmentToSelect.ConnectedSegmentId);

                segmentToSelect.IsSelected = true;
            }

            refreshButtonsVisibility();

            navigationService?.RequestMenuRefresh();

            // Adding counts up from the current duration and subtracting counts down; each counter
            // calls the matching duration method.
            _timerAddMinutes = new SpeedingUpCounter(addMinuteToSegment, true);
            _timerSubstractMinutes = new SpeedingUpCounter(substractMinuteFromSegment, false);

            RaisePropertyChanged("Segments");
            RaisePropertyChanged("IsEditable");

            // An empty template opens the add-segment flow at once; it is not awaited, so
            // Initialize returns first.
            if (!Model.WorkoutTemplate.Segments.Any())
            {
                addWorkoutSegment();
            }
        }
        #endregion

        /// <summary>
        /// Keeps the selection across navigation to child views. OnNavigatedBack assigns it back
        /// through the setter, which reloads the factories only if the segment or model has
        /// changed.
        /// </summary>
        public void OnNavigatingOut()
        {
            _tempSelectedSegment = SelectedWorkoutSegment;
        }

        public void OnNavigatedBack()
        {
            SelectedWorkoutSegment = _tempSelectedSegment;
        }

        #region Commands
        private void InitializeCommands()
        {
            // Asks for confirmation only when the template serializes differently from the
            // snapshot taken in Initialize or after the last commit. A "no" answer keeps the user
            // in the editor. Leaving through here marks the model CanceledEdit, unlike the start,
            // schedule and save commands.
            this.BackCommand = new RelayCommand(async () =>
            {
                if (_workoutTemplateUsedToInitializeSerialized != Model.WorkoutTemplate.Serialize())
                    if (await this.dialogService.ShowYesNoMessage("areYouSureToGoBackChangesWillNotBeSaved", "") == DialogResponse.Negative)
                        return;

                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            // IsBusy only spans loading patient results; the add-segment navigation itself runs
            // with the editor idle.
            this.AddWorkoutSegmentCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                await TryFillPatientResultsInModel();
                IsBusy = false;
                await addWorkoutSegment();
            });

            this.RemoveWorkoutSegmentCommand = new RelayCommand(async () =>
            {
                if (SelectedWorkoutSegment == null) return;
                var response = await this.dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedSegment?",
                    string.Empty);

                if (response == DialogResponse.Positive)
                    RemoveWorkoutSegment();
            });

            // Edits a clone of the selected segment in the creator view, so cancelling leaves the
            // original untouched. The result is discarded when cancelled, left without tasks, or
            // identical once serialized. Otherwise it replaces the original at the same index, is
            // attached to the template, and selected through the setter, which rebuilds the
            // factories.
            this.AddTherapeuticTaskCommand = new RelayCommand(async () =>
            {
                var originalWorkoutSegment = SelectedWorkoutSegment;
                var clonedWorkoutSegment = originalWorkoutSegment.Clone(false);


                var model = new WorkoutSegmentCreatorModel(clonedWorkoutSegment,
                    Model.PatientPanelInstanceToBeUsed, Model.NumberOfPlayers, Model.PatientResults);
                Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingOut");
                await navigationService.AwaitableNavigate("Views/WorkoutSegmentCreatorView.xaml", model, Key);

                if (model.CanceledEdit ||
                    !model.Segment.Tasks.Any() ||
                    originalWorkoutSegment.Serialize() == model.Segment.Serialize())
                    return;

                var indexOfModificatedSegment = Model.WorkoutTemplate.Segments.IndexOf(originalWorkoutSegment);
                model.Segment.Parent = Model.WorkoutTemplate;
                Model.WorkoutTemplate.Segments[indexOfModificatedSegment] = model.Segment;
                SelectedWorkoutSegment = model.Segment;
                refreshButtonsVisibility();


                if (model.Segment.Tasks.Count != 0)
                {
                    Messenger.Default.Send(new BringTtfIntoViewRequest(originalWorkoutSegment.Id,
                        model.Segment.Tasks.Last().InstanceId));
                }

                RaisePropertyChanged("Segments");
            });

            // ResetToDefaultValues returns true when it handled the reset. When it returns false,
            // the user is offered removal instead: for an Instructions task the whole selected
            // segment goes, for any other task only that task.
            this.SetDefaultTTFValuesCommand = new RelayCommand<WorkoutTemplateTTF>(async (ttf) =>
            {
                if (ttf.ResetToDefaultValues()) return;
                var currentTask =
                    SelectedWorkoutSegment.Tasks.FirstOrDefault(x => x.InstanceId == ttf.TherapeuticTask.InstanceId);

                var response = await this.dialogService.ShowYesNoMessage(string.Empty,
                    "noDefaultValuesFoundDoYouConfirmTaskDeletion", currentTask.Id);

                if (response == DialogResponse.Negative) return;

                if (ttf.TherapeuticTask.TaskType == Shared.TherapeuticTaskTypes.Instructions)
                {
                    RemoveWorkoutSegment();
                }
                else
                    RemoveTherapeuticTaskFromSegment(ttf, currentTask);
            });

            this.RemoveTherapeuticTaskCommand = new RelayCommand<WorkoutTemplateTTF>(async (ttf) =>
            {
                var therapeuticTaskToRemove =
                    SelectedWorkoutSegment.Tasks.FirstOrDefault(x => x.InstanceId == ttf.TherapeuticTask.InstanceId);

                var response = await this.dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedTask?",
                    string.Empty, therapeuticTaskToRemove.Id);

                if (response == DialogResponse.Negative) return;

                RemoveTherapeuticTaskFromSegment(ttf, therapeuticTaskToRemove);
            });

            // Expects [factory, new index]. Indices outside the task list are ignored, as is
            // moving a task onto its own index. The task list and the factory collection are moved
            // with the same indices so they stay aligned. Example: tasks A,B,C moving C to 0:
            // RemoveAt(2) then Insert(0) gives C,A,B, and Move(2,0) puts the factories in the same
            // order.
            this.MoveTherapeuticTaskCommand = new RelayCommand<Object[]>((values) =>
            {
                if (values.Length != 2) return;
                var ttf = values[0] as WorkoutTemplateTTF;
                var newPositionInSegment = Convert.ToInt32(values[1]);
                if (ttf == null) return;

                if (newPositionInSegment < 0 || newPositionInSegment >= SelectedWorkoutSegment.Tasks.Count) return;

                var thTask =
                    SelectedWorkoutSegment.Tasks.FirstOrDefault(x =>
                        x.InstanceId == ttf.TherapeuticTask.InstanceId);

                var oldPositionInSegment = SelectedWorkoutSegment.Tasks.IndexOf(thTask);
                if (oldPositionInSegment == newPositionInSegment) return;

                SelectedWorkoutSegment.Tasks.RemoveAt(oldPositionInSegment);
                SelectedWorkoutSegment.Tasks.Insert(newPositionInSegment, thTask);

                TherapeuticTaskFactories.Move(oldPositionInSegment, newPositionInSegment);

                RaisePropertyChanged("TherapeuticTaskFactories");
                RaisePropertyChanged("SelectedWorkoutSegment");
            });

            // The clone goes in at the original's index, so it appears just before the original,
            // which moves one place down. Only the new factory gets parameter listeners, since the
            // others already have them. The view is asked to scroll to the clone and then back to
            // the original.
            this.CopyTherapeuticTaskCommand = new RelayCommand<WorkoutTemplateTTF>((ttf) =>
            {
                var thTask =
                    SelectedWorkoutSegment.Tasks.FirstOrDefault(x =>
                        x.InstanceId == ttf.TherapeuticTask.InstanceId);

                if (thTask == null) return;

                var taskPositionInSegment = SelectedWorkoutSegment.Tasks.IndexOf(thTask);
                var clonedTask = thTask.Clone();

                var factoryOfClonedTask = createTTFForWorkoutTemplate(SelectedWorkoutSegment,
                    clonedTask, taskPositionInSegment, Model.PatientResults);

                SelectedWorkoutSegment.Tasks.Insert(taskPositionInSegment, clonedTask);

                taskPositionInSegment = TherapeuticTaskFactories.IndexOf(ttf);
                TherapeuticTaskFactories.Insert(taskPositionInSegment, factoryOfClonedTask);

                AddListenersForParameterChangeToTask(factoryOfClonedTask);
                ParameterUnificationActionModel.ClearUnificationAction();

                refreshButtonsVisibility();
                RaisePropertyChanged("SelectedWorkoutSegment");
                RaisePropertyChanged("TherapeuticTaskFactories");
                Messenger.Default.Send(new BringTtfIntoViewRequest(SelectedWorkoutSegment.Id, clonedTask.InstanceId));
                Messenger.Default.Send(new BringTtfIntoViewRequest(SelectedWorkoutSegment.Id, thTask.InstanceId));
                RefreshSegments();
            });

            // Looks the task up by Id, not InstanceId, so with duplicated tasks the first one with
            // that Id is shown.
            this.GetMoreTaskInfoCommand = new RelayCommand<Int64>(async (therapeuticTaskID) =>
            {
                var currentTherapeuticTask = SelectedWorkoutSegment.Tasks.FirstOrDefault(x => x.Id == therapeuticTaskID);
                var ttdm = new TherapeuticTaskDetailsModel { TherapeuticTask = currentTherapeuticTask };
                await navigationService.AwaitableNavigate("Views/TherapeuticTaskDetailsView.xaml", ttdm, Key);
            });

            // A null name after the rename view means it was cancelled; the subtitle follows the
            // new name.
            this.RenameWorkoutCommand = new RelayCommand(async () =>
            {
                var wrm = new WorkoutRenameModel()
                {
                    WorkoutName = Model.WorkoutTemplate.Name,
                    WorkoutDescription = Model.WorkoutTemplate.Description
                };

                await navigationService.AwaitableNavigate("Views/WorkoutRenameView.xaml", wrm, Key);
                if (wrm.WorkoutName == null) return;

                Model.WorkoutTemplate.Name = wrm.WorkoutName;
                Model.WorkoutTemplate.Description = wrm.WorkoutDescription;
                _subtitle = Model.WorkoutTemplate.Name;
                RaisePropertyChanged("SubTitle");
                RaisePropertyChanged("Model");
                navigationService.RequestMenuRefresh();
            });

            // The three commit commands share one loop and differ in the ids passed to
            // CommitWorkoutTemplate, plus a password check in the admin variant. The name dialog
            // result is written both to a serialized copy and to the live template. A template not
            // yet stored (Id 0) asks for a server when a companion server exists, and cancelling
            // that choice returns to the name dialog. An EvvanorException ends the command
            // quietly.
            this.CommitAsProducerWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                if (Model.WorkoutTemplate.IsDementiaTemplate) return;

                if (!await verificationOK()) return;

                var tncm = new TemplateNameChangeModel { Name = string.Empty, Description = string.Empty };
                WorkoutTemplate copiedWorkoutTemplate;
                while (true)
                {
                    await navigationService.AwaitableNavigate("Views/TemplateNameChangeView.xaml", tncm, Key);
                    if (tncm.CanceledEdit) return;
                    copiedWorkoutTemplate = new WorkoutTemplate(Model.WorkoutTemplate.Serialize());
                    Model.WorkoutTemplate.Name = copiedWorkoutTemplate.Name = tncm.Name;
                    Model.WorkoutTemplate.Description = copiedWorkoutTemplate.Description = tncm.Description;

                    IsBusy = true;
                    try
                    {
                        var serverType = ServerTypes.Producer;
                        if (Model.WorkoutTemplate.Id == 0 && therapistService.CompanionServer != null)
                        {
                            var ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                            if (ssm.IsCanceled) { IsBusy = false; continue; }

                            serverType = ssm.ServerType;
                        }

                        await therapistService.CommitWorkoutTemplate(copiedWorkoutTemplate, String.Empty, String.Empty,
                            serverType);
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }
                    break;
                }

                IsBusy = false;
                // A successful commit renews the snapshot, so BackCommand no longer treats the
                // renamed template as unsaved.
                _workoutTemplateUsedToInitializeSerialized = Model.WorkoutTemplate.Serialize();
                await this.dialogService.ShowMessage("Copy saved in producer templates", "", true);
            });

            // Same flow as the producer commit, but it first requires the therapist password and
            // passes the logged-in therapist's AdminID.
            this.CommitAsAdminWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                if (Model.WorkoutTemplate.IsDementiaTemplate) return;

                if (!await verificationOK()) return;
                if (String.IsNullOrEmpty(await checkTherapistPassword())) return;

                var tncm = new TemplateNameChangeModel { Name = string.Empty, Description = string.Empty };
                WorkoutTemplate copiedWorkoutTemplate;
                while (true)
                {
                    await navigationService.AwaitableNavigate("Views/TemplateNameChangeView.xaml", tncm, Key);
                    if (tncm.CanceledEdit) return;
                    copiedWorkoutTemplate = new WorkoutTemplate(Model.WorkoutTemplate.Serialize());
                    Model.WorkoutTemplate.Name = copiedWorkoutTemplate.Name = tncm.Name;
                    Model.WorkoutTemplate.Description = copiedWorkoutTemplate.Description = tncm.Description;

                    IsBusy = true;
                    try
                    {
                        var serverType = ServerTypes.Producer;
                        if (Model.WorkoutTemplate.Id == 0 && therapistService.CompanionServer != null)
                        {
                            var ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                            if (ssm.IsCanceled) { IsBusy = false; continue; }

                            serverType = ssm.ServerType;
                        }

                        await therapistService.CommitWorkoutTemplate(copiedWorkoutTemplate,
                            therapistService.LoggedInTherapist.AdminID, string.Empty, serverType);
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }
                    break;
                }

                IsBusy = false;
                _workoutTemplateUsedToInitializeSerialized = Model.WorkoutTemplate.Serialize();
                await this.dialogService.ShowMessage(
                    "theCopyOfThisWorkoutTemplateHasBeenSuccessfullySavedInINSTITUTIO", "", true);
            });

            // Same flow again, passing both the logged-in therapist's AdminID and ID.
            this.CommitAsTherapistWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                if (Model.WorkoutTemplate.IsDementiaTemplate) return;

                if (!await verificationOK()) return;

                var tncm = new TemplateNameChangeModel { Name = string.Empty, Description = string.Empty };
                WorkoutTemplate copiedWorkoutTemplate;
                while (true)
                {
                    await navigationService.AwaitableNavigate("Views/TemplateNameChangeView.xaml", tncm, Key);
                    if (tncm.CanceledEdit) return;
                    copiedWorkoutTemplate = new WorkoutTemplate(Model.WorkoutTemplate.Serialize());
                    Model.WorkoutTemplate.Name = copiedWorkoutTemplate.Name = tncm.Name;
                    Model.WorkoutTemplate.Description = copiedWorkoutTemplate.Description = tncm.Description;

                    IsBusy = true;
                    try
                    {
                        var serverType = ServerTypes.Producer;
                        if (Model.WorkoutTemplate.Id == 0 && therapistService.CompanionServer != null)
                        {
                            var ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                            if (ssm.IsCanceled) { IsBusy = false; continue; }

                            serverType = ssm.ServerType;
                        }

                        await therapistService.CommitWorkoutTemplate(copiedWorkoutTemplate,
                            therapistService.LoggedInTherapist.AdminID,
                            therapistService.LoggedInTherapist.ID, serverType);
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }
                    break;
                }

                IsBusy = false;
                _workoutTemplateUsedToInitializeSerialized = Model.WorkoutTemplate.Serialize();
                await this.dialogService.ShowMessage(
                    "theCopyOfThisWorkoutTemplateHasBeenSuccessfullySavedInYOURWorkou", "", true);
            });

            // Start, schedule and save only validate and leave. They do not set CanceledEdit, so
            // the edited model is handed back as it stands.
            this.ScheduleWorkoutCommand = new RelayCommand(async () =>
            {
                if (!await verificationOK()) return;

                await navigationService.GoBack(Key);
            });

            this.StartWorkoutCommand = new RelayCommand(async () =>
            {
                if (!await verificationOK()) return;

                await navigationService.GoBack(Key);
            });

            this.SaveModifiedWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                if (!await verificationOK()) return;

                await navigationService.GoBack(Key);
            });

            // The view sends "True" on press and "False" on release. A press adds one minute at
            // once and starts the counter from the new duration; a press while the counter is
            // running is ignored, so the schedule is not rebuilt. Release stops it.
            this.AddMinuteCommand = new RelayCommand<String>((param) =>
            {
                if (Convert.ToBoolean(param))
                {
                    if (!_timerAddMinutes.IsEnabled)
                    {
                        addMinuteToSegment(1);
                        _timerAddMinutes.Start(SelectedWorkoutSegment.Duration);
                    }
                }
                else
                {
                    _timerAddMinutes.Stop();
                }
            });

            // Mirror of the add command; the subtract method never lets the duration fall below 1.
            this.SubtractMinuteCommand = new RelayCommand<String>((param) =>
            {
                if (Convert.ToBoolean(param))
                {
                    if (!_timerSubstractMinutes.IsEnabled)
                    {
                        substractMinuteFromSegment(1);
                        _timerSubstractMinutes.Start(SelectedWorkoutSegment.Duration);
                    }
                }
                else
                {
                    _timerSubstractMinutes.Stop();
                }
            });

            // After the template adds an instructions task, the selection moves to the segment
            // whose Id equals the current segment's ConnectedSegmentId, if there is one.
            this.AddInstructionsCommand = new RelayCommand(() =>
            {
                var currentSegment = SelectedWorkoutSegment;
                if (currentSegment == null) return;

                Model.WorkoutTemplate.AddInstructionsTaskToSegment(currentSegment.Id);

                var correspondingSegment = Model.WorkoutTemplate.Segments.FirstOrDefault(e => e.Id == currentSegment.ConnectedSegmentId);
                if (correspondingSegment != null)
                    SelectedWorkoutSegment = correspondingSegment;

                refreshButtonsVisibility();
                RaisePropertyChanged("Model");
                RaisePropertyChanged("Segments");
                RaisePropertyChanged("SelectedWorkoutSegment");
                RaisePropertyChanged(nameof(IsWorkoutEmpty));
                RaisePropertyChanged(nameof(IsAddInstructionsButtonVisible));
            });

            this.MoveSegmentForwardCommand = new RelayCommand(() =>
            {
                moveSegment(1);
            });

            this.MoveSegmentBackwardCommand = new RelayCommand(() =>
            {
                moveSegment(-1);
            });

            // Dementia templates can't be exported.
            this.SaveToFileCommand = new RelayCommand(() =>
            {
                if (Model.WorkoutTemplate.IsDementiaTemplate) return;

                IsBusy = true;
                saveToFile();
                IsBusy = false;
            });

            // Steps to the previous preset and raises Segments, because every wrapper's loop count
            // depends on the preset.
            this.PreviousPreplayOptionCommand = new RelayCommand(() =>
            {
                Model.PreplayDuration = PreplayDurationOptions.Find(PreplayDuration).PreviousCircular().Value;
                RaisePropertyChanged("PreplayDuration");
                RaisePropertyChanged("Segments");
                RaisePropertyChanged(nameof(SelectedPreplayDurationString));
            });

            this.NextPreplayOptionCommand = new RelayCommand(() =>
            {
                Model.PreplayDuration = PreplayDurationOptions.Find(PreplayDuration).NextCircular().Value;
                RaisePropertyChanged("PreplayDuration");
                RaisePropertyChanged("Segments");
                RaisePropertyChanged(nameof(SelectedPreplayDurationString));
            });

            // Finds the tasks in the selected segment that can take the pending parameter, asks
            // the user with their count, and applies the parameter to every task that matches.
            // Failures are reported and logged. The finally block clears the offer whatever the
            // outcome: applied, declined or failed.
            this.UnifyTasksParameterCommand = new RelayCommand(async () =>
            {
                try
                {
                    try
                    {
                        var tasksInSegment = GetTasksInSelectedSegment();

                        var tasksToUnifyShortInfo =
                            ParameterUnificationActionModel.CheckWhichTasksInSegmentCouldBeUnified(tasksInSegment);

                        var question =
                            ParameterUnificationActionModel.GetQuestionForUser(dialogService, tasksToUnifyShortInfo.Count);
                        var response = await dialogService.ShowYesNoMessage(question, "", false);
                        if (response != DialogResponse.Positive) return;

                        var taskParameter = ParameterUnificationActionModel.GetCurrentParameter();

                        foreach (var task in tasksInSegment)
                        {
                            if (tasksToUnifyShortInfo.Any(info => info.Match(task)))
                                task.ChangeParameterValues(taskParameter);
                        }
                    }
                    catch (Exception ex)
                    {
                        await dialogService.ShowMessage("FailedToUnifyParameters", "", true);
                        ExceptionHandler.Handle(ex, "UPITC()");
                    }
                }
                finally
                {
                    ParameterUnificationActionModel.ClearUnificationAction();
                }
            });
        }
        #endregion

        #region Support methods
        /// <summary>
        /// Only a patient-owned template with a non-empty OwnerId loads report categories. Errors
        /// are swallowed, so Model.PatientResults keeps its earlier value.
        /// </summary>
        private async Task TryFillPatientResultsInModel()
        {
            if (Model.Owner == UserType.Patient && !String.IsNullOrEmpty(Model.OwnerId))
            {
                try
                {
                    var reportCategories = await therapistService.GetReportCategories(Model.OwnerId,
                        new ObservableCollection<Note>());
                    Model.PatientResults = reportCategories.ToList();
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void NavigateBackIfEmpty()
        {
            if (!Model.WorkoutTemplate.Segments.Any())
                BackCommand.Execute(null);
        }

        /// <summary>
        /// Writes the template's encrypted bytes to the chosen file; closing the dialog without
        /// choosing writes nothing.
        /// </summary>
        private void saveToFile()
        {
            var sfd = new SaveFileDialog()
            {
                FileName = "VASTRehab " + dialogService.GetText("workoutTemplate") + " " + Model.WorkoutTemplate.Name,
                DefaultExt = ".bin",
                Filter = "Binary files (.bin)|*.bin",
                RestoreDirectory = true,
            };

            if (sfd.ShowDialog() == true)
                File.WriteAllBytes(sfd.FileName, Model.WorkoutTemplate.GetEncryptedBytes());
        }

        /// <summary>
        /// Runs all three checks before returning, so the user sees a message for every problem,
        /// not just the first one found.
        /// </summary>
        private async Task<bool> verificationOK()
        {
            var allGood = true;

            if (IsAnySegmentEmpty)
            {
                await dialogService.ShowMessage("segmentCannotBeEmpty", "", true);
                allGood = false;
            }

            if (IsWorkoutEmpty)
            {
                await this.dialogService.ShowMessage("workoutCanNotBeEmpty");
                allGood = false;
            }

            if (!Model.WorkoutTemplate.IsCompatibleWithDatabase)
            {
                await this.dialogService.ShowMessage("workoutContainsTasksWithIncompatibleParametersSet");
                allGood = false;
            }

            return allGood;
        }

        public void RefreshSegments()
        {
            if (SelectedWorkoutSegment != null)
            {
                //передернем duration для обновления loops count
                SelectedWorkoutSegment.Duration = SelectedWorkoutSegment.Duration;
            }
            // Besides the duration refresh, raises every segment-derived property the list and the
            // preplay controls read.
            RaisePropertyChanged("Model");
            RaisePropertyChanged("Segments");
            RaisePropertyChanged("SelectedWorkoutSegmentEx");
            RaisePropertyChanged(nameof(IsWorkoutEmpty));
            RaisePropertyChanged(nameof(IsPreplayAvailable));
            RaisePropertyChanged(nameof(PreplayDuration));
            RaisePropertyChanged(nameof(SelectedPreplayDurationString));
        }

        /// <summary>
        /// Removes the segment, then refreshes the title, buttons and segment list that depend on
        /// the segment count.
        /// </summary>
        private void RemoveWorkoutSegment()
        {
            removeSelectedWorkoutSegment();
            refreshButtonsVisibility();
            RefreshSegments();
        }

        /// <summary>
        /// The index is taken before removal and used to pick the next selection: none when nothing
        /// is left; the segment that slid into the same index when one did; otherwise the one
        /// before it. Example: removing index 2 of 3 leaves 2 segments, and Min(1, 1) selects index
        /// 1. Min keeps the index in range even if the list shrank by more than one. Any exception
        /// while reselecting is swallowed.
        /// </summary>
        private void removeSelectedWorkoutSegment()
        {
            var segmentIndex = Model.WorkoutTemplate.Segments.IndexOf(SelectedWorkoutSegment);
            SelectedWorkoutSegment.Remove();
            try
            {


                if (!Model.WorkoutTemplate.Segments.Any())
                {
                    SelectedWorkoutSegment = null;
                }
                else if (Model.WorkoutTemplate.Segments.Count() <= segmentIndex)
                {
                    SelectedWorkoutSegment = Model.WorkoutTemplate.Segments[Math.Min(segmentIndex - 1, Model.WorkoutTemplate.Segments.Count() - 1)];
                }
                else
                {
                    SelectedWorkoutSegment = Model.WorkoutTemplate.Segments[segmentIndex];
                }
            }
            catch
            {
            }
        }

        private void refreshButtonsVisibility()
        {
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(SubTitle));
            RaisePropertyChanged(nameof(AreCommitAsButtonsVisible));
        }

        public Boolean AreCommitAsButtonsVisible => Model != null && !IsWorkoutEmpty;

        private async Task<String> checkTherapistPassword()
        {
            return await SharedMethods.CheckTherapistPassword(navigationService, dialogService, therapistService, Key);
        }

        /// <summary>
        /// Moves the selected segment by one place, treating a segment and its connected partner as
        /// one group, so a configuration segment always travels with the segment it is paired with.
        /// The move wraps around: with 3 groups, forward from index 2 goes to (2 + 1) % 3 = 0 and
        /// backward from 0 goes to (3 + 0 - 1) % 3 = 2. Adding Count in the backward case keeps the
        /// modulo from turning negative.
        /// </summary>
        private void moveSegment(Int32 direction)
        {
            var groupedList = new ObservableCollection<SegmentGroup>();
            var added = new List<Guid>();
            var selectedSegmentId = SelectedWorkoutSegment.Id;
            foreach (var segment in Model.WorkoutTemplate.Segments)
            {
                if (!added.Contains(segment.Id))
                {
                    var groupSegments = new List<WorkoutSegment> { segment };
                    added.Add(segment.Id);

                    // A segment with a non-empty ConnectedSegmentId is grouped with the segment
                    // whose ConnectedSegmentId points back at it. Both Ids are marked as added, so
                    // the partner is not grouped a second time.
                    if (segment.ConnectedSegmentId != Guid.Empty)
                    {
                        groupSegments.Add(Model.WorkoutTemplate.Segments.FirstOrDefault(x =>
                            x.ConnectedSegmentId == segment.Id));
                        added.Add(groupSegments.Last().Id);
                    }

                    groupedList.Add(new SegmentGroup
                    {
                        Segments = groupSegments,
                        IsGroupSelected = groupSegments.Any(x => x.Id == selectedSegmentId)
                    });
                }
            }

            var selectedIndex = groupedList.IndexOf(groupedList.FirstOrDefault(x => x.IsGroupSelected));

            if (direction > 0)
                groupedList.Move(selectedIndex, (selectedIndex + direction) % groupedList.Count);
            else
                groupedList.Move(selectedIndex, (groupedList.Count + selectedIndex + direction) % groupedList.Count);

            var result = new List<WorkoutSegment>();
            foreach (var segmentGroup in groupedList)
            {
                // When the groups are flattened again, a paired group always puts its
                // configuration segment first, whatever order the two held before.
                if (segmentGroup.Segments.Count != 1)
                {
                    result.Add(segmentGroup.Segments.FirstOrDefault(x => x.IsConfigurationSegment));
                    result.Add(segmentGroup.Segments.FirstOrDefault(x => !x.IsConfigurationSegment));
                }
                else
                    result.Add(segmentGroup.Segments.FirstOrDefault());
            }

            Model.WorkoutTemplate.Segments = result;

            RaisePropertyChanged("Model");
            RaisePropertyChanged("Segments");
            RaisePropertyChanged("SelectedWorkoutSegmentEx");
        }

        /// <summary>
        /// Called with 1 by the command and with the schedule steps by the counter; the duration
        /// has no upper limit.
        /// </summary>
        private void addMinuteToSegment(Int32 amountToAdd)
        {
            SelectedWorkoutSegment.Duration = SelectedWorkoutSegment.Duration + amountToAdd;
            RaisePropertyChanged("Model");
            RaisePropertyChanged("Segments");
            RaisePropertyChanged("SelectedWorkoutSegmentEx");
        }

        /// <summary>
        /// Never lets the duration drop below 1: 10 minus 5 gives 5, while 5 minus 5 and 3 minus 5
        /// both give 1.
        /// </summary>
        private void substractMinuteFromSegment(Int32 amountToSubtruct)
        {
            if (SelectedWorkoutSegment.Duration <= amountToSubtruct)
                SelectedWorkoutSegment.Duration = 1;
            else
                SelectedWorkoutSegment.Duration = SelectedWorkoutSegment.Duration - amountToSubtruct;


            RaisePropertyChanged("Model");
            RaisePropertyChanged("Segments");
            RaisePropertyChanged("SelectedWorkoutSegmentEx");
        }

        private void AddListenersForParameterChange()
        {
            if (_therapeuticTaskFactories == null) return;
            foreach (var task in _therapeuticTaskFactories)
            {
                AddListenersForParameterChangeToTask(task);
            }
        }

        /// <summary>
        /// ParameterHasChanged may produce a unification offer, and Changed clears it when the
        /// change is one it can't handle. The remove method below must detach exactly these two
        /// handlers.
        /// </summary>
        private void AddListenersForParameterChangeToTask(TherapeuticTaskFactory task)
        {
            task.ParameterHasChanged += CheckIfParametersCouldBeUnified;
            task.Changed += ParameterUnificationActionModel.ClearUnificationActionOnNotSupportedChange;
        }

        /// <summary>
        /// Removes the task from both the segment and the factory collection and detaches its
        /// handlers. Removing the StartRecording task also strips the plan-id parameter from every
        /// task in the connected segment, and drops the selected segment if it is now empty.
        /// </summary>
        private void RemoveTherapeuticTaskFromSegment(WorkoutTemplateTTF ttf, TherapeuticTask therapeuticTaskToRemove)
        {
            SelectedWorkoutSegment.Tasks.Remove(therapeuticTaskToRemove);
            TherapeuticTaskFactories.Remove(ttf);
            RemoveListenersForParameterChangeFromTask(ttf);
            ParameterUnificationActionModel.ClearUnificationAction();

            if (ttf.TherapeuticTask.Id == TherapeuticTasks.StartRecording)
            {
                var instructionTasks = Model.WorkoutTemplate.Segments.FirstOrDefault(e => e.Id == SelectedWorkoutSegment.ConnectedSegmentId)
                    ?.Tasks;
                if (instructionTasks != null)
                {
                    var gtpIdParam = ttf.TherapeuticTask.Parameters.FirstOrDefault(x => x.Type == ParamTypes.GalileoTherapyPlanId);
                    foreach (var thTask in instructionTasks)
                    {
                        thTask.RemoveParameter(gtpIdParam);
                    }
                }
                if (SelectedWorkoutSegment.Tasks.Count == 0)
                    removeSelectedWorkoutSegment();
            }
            refreshButtonsVisibility();
            RaisePropertyChanged("SelectedWorkoutSegment");
            RaisePropertyChanged("TherapeuticTaskFactories");
            RefreshSegments();
        }

        private void RemoveListenersForParameterChange()
        {
            if (_therapeuticTaskFactories == null) return;
            foreach (var task in _therapeuticTaskFactories)
            {
                RemoveListenersForParameterChangeFromTask(task);
            }
        }

        /// <summary>
        /// Detaches the same two handlers that AddListenersForParameterChangeToTask attaches, so a
        /// removed factory stops producing unification offers.
        /// </summary>
        private void RemoveListenersForParameterChangeFromTask(TherapeuticTaskFactory task)
        {
            task.ParameterHasChanged -= CheckIfParametersCouldBeUnified;
            task.Changed -= ParameterUnificationActionModel.ClearUnificationActionOnNotSupportedChange;
        }

        /// <summary>
        /// Ignores senders that aren't factories. On failure it logs the task's parameters and the
        /// previous preset. Each is serialized in its own try block, so a failure there can't block
        /// the report.
        /// </summary>
        private void CheckIfParametersCouldBeUnified(Object sender, TherapeuticTaskParameterHasChangedEventArgs e)
        {
            if (!(sender is TherapeuticTaskFactory ttf)) return;

            try
            {
                ParameterUnificationActionModel.UpdateUnificationAction(e, GetTasksInSelectedSegment());
            }
            catch (Exception ex)
            {
                var serializedTask = "";
                try
                {
                    serializedTask = ttf.TherapeuticTask.Serialize().Element("parameters").ToString();
                }
                catch { }
                var serializedParam = "";
                try
                {
                    serializedParam = e.PreviousParamPreset.Serialized;
                }
                catch { }
                ExceptionHandler.Handle(ex, "CIPCBU()", serializedTask, serializedParam);
            }
        }

        /// <summary>
        /// Goes through the TherapeuticTaskFactories getter, so positions are refreshed before the
        /// list is handed out.
        /// </summary>
        List<TherapeuticTaskFactory> GetTasksInSelectedSegment()
        {
            return TherapeuticTaskFactories
                .Select(workoutTemplateTtf => (TherapeuticTaskFactory)workoutTemplateTtf).ToList();
        }

        #endregion

        /// <summary>
        /// Explicit interface member that returns the base class Key.
        /// </summary>
        NavigationKeys IViewModel.Key { get => base.Key; }
    }
}
