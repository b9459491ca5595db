/*
 * Drives a screen for one research task assigned to a therapist. Initialize receives a
 * ResearchTaskModel (the task plus its research), builds a WorkoutTemplate from the research's
 * xWorkoutTemplate and loads a summary of the task's patient. The commands let the user go back,
 * preview the template, open the full patient record, or start the workout. Starting asks the user
 * to pick a patient panel instance, checks that the research can run on it, commits the workout,
 * then logs in and starts it through the training room service before opening a live report.
 * BackCommand cancels the CancellationTokenSource that a start creates.
 */
using System;
using System.Windows;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using System.Threading;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Navigation calls pass this view model's Key so that each screen it opens returns to it.
    /// </summary>
    public class ResearchTaskViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Rebuilt from Model.Research.xWorkoutTemplate whenever a model is loaded, and used for
        /// the compatibility check and the preview. StartWorkout builds its own separate instance
        /// from the same data.
        /// </summary>
        private WorkoutTemplate _researchWorkoutTemplate;

        #region Members
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private ITrainingRoomService trainingRoomService;
        private bool _isBusy;
        private ResearchTaskModel _model;
        private PatientLight _patient;
        /// <summary>
        /// Stays null until the first start attempt reaches LoginAndStartWorkout, which is why
        /// BackCommand cancels it with a null-conditional call.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        #endregion

        #region Constructors
        /// <summary>
        /// Design-time constructor filled with fake task and research data. Only the dialog service
        /// is resolved, so the other services and all the commands stay null here.
        /// </summary>
        public ResearchTaskViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            var fakeTask = TherapistTask.Fake();
            var fakeResearch = ResearchViewModel.FakeResearch();

            Model = new ResearchTaskModel(fakeTask, fakeResearch);
            ResearchWorkoutTemplate = new WorkoutTemplate(Model.Research.xWorkoutTemplate);
        }
        public ResearchTaskViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService,
            ITrainingRoomService trainingRoomService) : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.trainingRoomService = trainingRoomService;

            // Commands are created before the instance registers itself.
            InitializeCommands();

            RegisterMe<ResearchTaskViewModel>(this);
        }
        #endregion

        #region Events
        #endregion

        #region Properties

        /// <summary>
        /// Looks up the localized text stored under the "researchTask" key.
        /// </summary>
        public string Title => dialogService.GetText("researchTask");

        public string SubTitle => String.Empty;

        public RelayCommand BackCommand { get; set; }
        public RelayCommand StartTaskCommand { get; set; }

        public RelayCommand PreviewWorkoutTemplateCommand { get; set; }

        public RelayCommand ShowPatientDetailsCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        public ResearchTaskModel Model
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("Model"); }
        }

        public PatientLight Patient
        {
            get { return _patient; }
            set { _patient = value; RaisePropertyChanged("Patient"); }
        }

        public WorkoutTemplate ResearchWorkoutTemplate
        {
            get => _researchWorkoutTemplate;
            set { _researchWorkoutTemplate = value; RaisePropertyChanged("ResearchWorkoutTemplate"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Being async void, it lets the caller continue before Patient has loaded. Exceptions,
        /// including the one for a model of the wrong type, are raised on the synchronization
        /// context rather than returned to the caller.
        /// </summary>
        public async void Initialize(object model, string visualStateName = null)
        {
            var researchTaskRecordingModel = model as ResearchTaskModel;
            if (researchTaskRecordingModel != null)
            {
                Model = researchTaskRecordingModel;
                ResearchWorkoutTemplate = new WorkoutTemplate(Model.Research.xWorkoutTemplate);
                await loadPatientDetails();
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing template name change view model.");
            }
        }

        private async Task loadPatientDetails()
        {
            // Fetches only the light patient record for the header. ShowPatientDetailsCommand
            // fetches the full record separately.
            Patient = await therapistService.GetPatientLight(Model.Task.PatientID);
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Stops a workout start that may still be waiting in LoginAndStartWorkout.
                _cancellationTokenSource?.Cancel();
                // Sets the flag on the model object received in Initialize, and the code that
                // passed that object still holds a reference to it.
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            StartTaskCommand = new RelayCommand(async () =>
            {
                // Checked before IsBusy is set, so an incompatible template only shows a message
                // and starts nothing.
                if (!ResearchWorkoutTemplate.IsCompatibleWithDatabase)
                {
                    await dialogService.ShowMessage("workoutContainsTasksWithIncompatibleParametersSetResearchWorkout", String.Empty, true);
                    return;
                }
                try
                {
                    IsBusy = true;
                    // StartWorkout returns false when the user dismisses the panel selection, the
                    // research can't run on the chosen instance, or the start fails. In all of
                    // these cases the screen stays open.
                    if (await StartWorkout())
                    {
                        // Cleared before navigating back, so the busy indicator is off during
                        // navigation. The finally block clears it again on every path.
                        IsBusy = false;
                        await navigationService.GoBack(Key);
                    }
                }
                catch (EvvanorException) { }
                finally
                {
                    IsBusy = false;
                }
            });

            PreviewWorkoutTemplateCommand = new RelayCommand(async () =>
            {
                // Wraps the current template for the preview state with the home instance, the
                // therapist user type, an empty string and the research's preplay duration.
                var selectedTemplateModel = new WorkoutTemplateModel(ResearchWorkoutTemplate, PatientPanelInstance.HomeInstance, UserType.Therapist, "",
                    _model.Research.PreplayDuration);
                await navigationService.AwaitableNavigate(
                    "Views/WorkoutTemplateView.xaml",
                    selectedTemplateModel,
                    WorkoutTemplateVisualStates.PreviewState.ToString(),
                    Key);
            });

            ShowPatientDetailsCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusy = true;
                    // The full patient record is fetched only when this command runs. IsBusy is
                    // reset on success and also when any exception occurs.
                    var patient = new PatientManagerModel(await therapistService.GetPatient(_model.Task.PatientID));
                    await navigationService.AwaitableNavigate("Views/PatientManagerView.xaml", patient, "Preview", Key);
                    IsBusy = false;
                }
                catch (Exception)
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Returns true only after the workout has started and the live report view has been
        /// navigated to.
        /// </summary>
        private async Task<bool> StartWorkout()
        {
            var patientLight = await therapistService.GetPatientLight(_model.Task.PatientID);
            var workoutTemplate = new WorkoutTemplate(_model.Research.xWorkoutTemplate);
            PatientPanelInstance patientPanelInstanceToBeUsed;
            bool canRunResearch = false;
            // Prompts for an instance until one can run the research. The loop repeats only while
            // the subscription has more than one instance. For example, with three instances, a
            // rejected pick shows a message and prompts again. With one instance, a rejected pick
            // ends the loop with canRunResearch still false.
            do
            {
                patientPanelInstanceToBeUsed =
                    await
                        SharedMethods.ChoosePPI(patientLight, Key, workoutTemplate, PatientPanelSelectorVisualStates.StartWorkout);
                // A null choice means the selector was dismissed, so nothing is committed.
                if (patientPanelInstanceToBeUsed == null)
                {
                    return false;
                }

                if (ResearchesHelpers.CanRunResearchOnPPI(patientPanelInstanceToBeUsed, Model.Research))
                {
                    canRunResearch = true;
                    break;
                }
                await dialogService.ShowMessage("thisResearchIsNotAvailableForSelectedPatientPanelInstance", "", true);
            } while (therapistService.LoggedInTherapist.Superior.Subscription.PatientPanelInstances.Count > 1);
            
            // Reached as false only when the loop ended because the subscription has one instance
            // or none.
            if (!canRunResearch)
            {
                return false;
            }
            // The workout carries the serialized template, the current local time in ticks, the
            // therapist's admin and own IDs, the chosen instance's GlobalId and the preplay
            // duration.
            var workoutToSend = new Workout(workoutTemplate.Serialize(), DateTime.Now.Ticks, therapistService.LoggedInTherapist.AdminID,
                                therapistService.LoggedInTherapist.ID, patientPanelInstanceToBeUsed.GlobalId,
                                _model.Research.PreplayDuration);
            // Committed before the start attempt, so the workout is stored even if
            // LoginAndStartWorkout later returns false.
            await therapistService.CommitWorkouts(new System.Collections.ObjectModel.ObservableCollection<Workout> { workoutToSend }, patientLight.ID);
            _cancellationTokenSource = new CancellationTokenSource();
            // The explicit XAttribute conversions parse the text of the ResearchId and
            // ExecutionIndex attributes on the task's XData. A missing attribute makes the
            // conversion throw.
            if (await trainingRoomService.LoginAndStartWorkout(patientLight.ID, patientPanelInstanceToBeUsed.GlobalId,
                                          _cancellationTokenSource.Token, workoutToSend,
                                          (long)_model.Task.XData.Attribute("ResearchId"),
                                          (int)_model.Task.XData.Attribute("ExecutionIndex")))
            {
                // Opens the report for the same workout object in its live preview state.
                await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml",
                                                          new WorkoutReportModel(patientLight,
                                                                                 new WorkoutReport(workoutToSend),
                                                                                 0),
                                                          WorkoutReportVisualStates.LivePreview.ToString(),
                                                          Key);
                return true;
            }
            return false;
        }
        #endregion

        #region IViewModel implementation
        /// <summary>
        /// Explicit interface members forward to the base class implementations.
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
        #endregion

        #region Subclasses
        #endregion
    }

    /// <summary>
    /// Pairs a therapist task with its research. The task is fixed at construction, while the
    /// research can be replaced.
    /// </summary>
    public class ResearchTaskModel
    {
        #region Members
        private TherapistTask _task;
        private Research _research;
        #endregion

        #region Constructors
        public ResearchTaskModel(TherapistTask task, Research reseach)
        {
            _task = task;
            _research = reseach;
        }
        #endregion

        #region Events
        #endregion

        #region Properties

        public TherapistTask Task => _task;

        /// <summary>
        /// Set to true by ResearchTaskViewModel's BackCommand when the user leaves the screen.
        /// </summary>
        public bool CanceledEdit { get; set; }

        public Research Research
        {
            get { return _research; }
            set { _research = value; }
        }

        #endregion

        #region Methods
        #endregion

        #region Subclasses
        #endregion
    }
}
