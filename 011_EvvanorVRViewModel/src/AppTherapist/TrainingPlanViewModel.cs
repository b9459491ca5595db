using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using WSC = Evvanor.VR.WebServicesClient;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Provides a model to interact and display <see cref="WSC.Server.TrainingPlan"/> objects.
    /// </summary>
    public class TrainingPlanViewModel : BaseViewModel, IViewModel
    {
        private string _title;
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private string _subTitle;
        private bool _isBusy = false;
        private bool _openMoreOptionsMenu;

        private TrainingPlanModel _model;
        private ObservableCollection<TrainingPlanElement> _trainingPlanElements;
        private XElement _trainingPlanUsedToInitializeSerialized = null;

        /// <summary>
        /// Initializes a new instance of the TrainingPlanViewModel class.
        /// </summary>
        public TrainingPlanViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            OpenMoreOptionsMenu = true;

            Model = new TrainingPlanModel();
            generateEmptyTrainingPlan();
        }

        /// <summary>
        /// Initializes a new instance of the TrainingPlanViewModel class.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="therapistService">The therapist service.</param>
        public TrainingPlanViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        /// <summary>
        /// Returns a filled TrainingPlanViewModel.
        /// </summary>
        public static TrainingPlanViewModel FakeFilledViewModel()
        {
            var res = new TrainingPlanViewModel();
            FillWithFakeTrainingPlan(res);
            return res;
        }

        /// <summary>
        /// Returns the default <see cref="TrainingPlanViewModel"/>, with the specified <paramref name="visualState"/> on view load.
        /// </summary>
        public static TrainingPlanViewModel GetDefaultViewModelWithVisualState(string visualState)
        {
            var vm = new TrainingPlanViewModel();
            vm.TrainingPlanElements[0].IsSelected = true;
            vm.dialogService = InstanceFactory.GetInstance<IDialogService>();
            switch (StaticHelpers.ParseEnum<TrainingPlanVisualStates>(visualState, TrainingPlanVisualStates.EditAndSaveState))
            {
                case TrainingPlanVisualStates.PreviewState:
                    vm._title = vm.dialogService.GetText("previewTrainingPlan");
                    break;
                case TrainingPlanVisualStates.EditAndSaveState:
                case TrainingPlanVisualStates.EditAndCommitAsTherapistState:
                case TrainingPlanVisualStates.EditAndCommitState:
                case TrainingPlanVisualStates.EditState:
                default:
                    vm._title = vm.dialogService.GetText("editTrainingPlan");
                    break;
            }

            return vm;
        }

        private static void FillWithFakeTrainingPlan(TrainingPlanViewModel viewModel)
        {
            viewModel.TrainingPlanElements[0].IsSelected = true;
            var wt1 = WSC.Server.WorkoutTemplate.FakeWorkoutTemplate(viewModel.dialogService.GetText("upperLimbs"));
            var wt2 = WSC.Server.WorkoutTemplate.FakeWorkoutTemplate(viewModel.dialogService.GetText("lowerLimbs"));

            viewModel.TrainingPlanElements[0].WorkoutTemplates.Add(wt1);
            viewModel.TrainingPlanElements[0].WorkoutTemplates.Add(wt2);
        }

        /// <summary>
        /// Gets the display title of the view.
        /// </summary>
        public string Title => _title;

        /// <summary>
        /// Gets or sets an additional subtitle.
        /// </summary>
        public string SubTitle
        {
            get
            {
                return _subTitle;
            }
            set
            {
                _subTitle = value;
            }
        }

        /// <summary>
        /// Gets a value indicating if the loaded trainign plan is owned by the producer.
        /// </summary>
        public bool IsProducerTrainingPlanOwner => Model != null && Model.TrainingPlanOwnerType == WSC.Server.UserType.Producer;

        /// <summary>
        /// Gets or sets a value indicating wether the view model is busy.
        /// </summary>
        public bool IsBusy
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

        /// <summary>
        /// Gets the model associated with the view.
        /// </summary>
        public TrainingPlanModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// Gets or sets if the view should open the 'More Option' menu when loaded.
        /// </summary>
        public bool OpenMoreOptionsMenu
        {
            get
            {
                return _openMoreOptionsMenu;
            }

            set
            {
                _openMoreOptionsMenu = value;
                RaisePropertyChanged("OpenMoreOptionsMenu");
            }
        }

        /// <summary>
        /// Gets or sets the collection items used to compose the training plan.
        /// </summary>
        public ObservableCollection<TrainingPlanElement> TrainingPlanElements
        {
            get
            {
                if (_trainingPlanElements == null)
                    _trainingPlanElements = new ObservableCollection<TrainingPlanElement>();

                return _trainingPlanElements;
            }

            set
            {
                _trainingPlanElements = value;
                RaisePropertyChanged("TrainingPlanElements");
                RaisePropertyChanged("IsAnyTrainingPlanElementSelected");
            }
        }

        /// <summary>
        /// Gets the number of weeks in the generated training plan.
        /// </summary>
        public int NumberOfWeeks => TrainingPlanElements.Max(x => x.WeekIndex) + 1;

        /// <summary>
        /// Gets the number of workouts per week in the generated training plan.
        /// </summary>
        public int NumberOfWorkoutsPerWeek => TrainingPlanElements.Max(x => x.InWeekIndex) + 1;

        /// <summary>
        /// Gets the currently selected workout templates.
        /// </summary>
        public ObservableCollection<WSC.Server.WorkoutTemplate> WorkoutTemplates
        {
            get
            {
                var res = new ObservableCollection<WSC.Server.WorkoutTemplate>();
                foreach (var element in TrainingPlanElements.Where(x => x.IsSelected))
                {
                    foreach (var wt in element.WorkoutTemplates)
                    {
                        wt.IsSelected = false;
                        res.Add(wt);
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Gets a value indicating if any TrainingPlanElement is selected.
        /// </summary>
        public bool IsAnyTrainingPlanElementSelected => TrainingPlanElements.Where(x => x.IsSelected).Any();

        /// <summary>
        /// Gets a value indicating if the current training plan can be removed.
        /// </summary>
        public bool CanRemoveTrainingPlan
        {
            get
            {
                if (Model != null &&
                    Model.TrainingPlanOwnerType != WSC.Server.UserType.ExpertUser &&
                    Model.TrainingPlan.ID != 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a command to allow the view/viewModel to go back to the previously visited view/viewModel.
        /// </summary>
        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to add 1 to the <see cref="NumberOfWeeks"/> property.
        /// </summary>
        public RelayCommand AddWeeksNumberCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to subtract 1 from the <see cref="NumberOfWeeks"/> property.
        /// </summary>
        public RelayCommand SubtractWeeksNumberCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to add 1 to the <see cref="NumberOfWorkoutsPerWeek"/> property.
        /// </summary>
        public RelayCommand AddWorkoutsPerWeekNumberCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to subtract 1 from the <see cref="NumberOfWorkoutsPerWeek"/> property.
        /// </summary>
        public RelayCommand SubtractWorkoutsPerWeekNumberCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to add <see cref="WSC.Server.WorkoutTemplate"/>(s) to the selected <see cref="TrainingPlanElement"/>(s).
        /// </summary>
        public RelayCommand AddWorkoutTemplatesCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to edit a <see cref="WSC.Server.WorkoutTemplate"/>.
        /// </summary>
        public RelayCommand<WSC.Server.WorkoutTemplate> EditWorkoutTemplateCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to remove a <see cref="WSC.Server.WorkoutTemplate"/>.
        /// </summary>
        public RelayCommand<WSC.Server.WorkoutTemplate> RemoveWorkoutTemplateCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to remove all selected <see cref="WSC.Server.WorkoutTemplate"/>(s).
        /// </summary>
        public RelayCommand RemoveSelectedWorkoutsTemplatesCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to rename the current <see cref="TrainingPlanElement"/>.
        /// </summary>
        public RelayCommand RenameTrainingPlanCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to remove the selection from all  selected <see cref="TrainingPlanElement"/>(s).
        /// </summary>
        public RelayCommand ClearSelectedDaysCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to remove the current <see cref="TrainingPlanElement"/>.
        /// </summary>
        public RelayCommand RemoveCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to finish the current activity. This methods should be executed before navigating back.
        /// </summary>
        public RelayCommand FinishCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to commit the current <see cref="WSC.Server.TrainingPlan"/> as producer.
        /// </summary>
        public RelayCommand CommitAsProducerCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to commit the current <see cref="WSC.Server.TrainingPlan"/> as instituional.
        /// </summary>
        public RelayCommand CommitAsInstitutionalCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to commit the current <see cref="WSC.Server.TrainingPlan"/> as therapist.
        /// </summary>
        public RelayCommand CommitAsTherapistCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to allow the UI to notify the ViewModel that TrianingPlanElement(s) have been selected/deselected.
        /// </summary>
        public RelayCommand ManageSelectedTrianingPlanElementsChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets a command to save the current trianing plan.
        /// </summary>
        public RelayCommand SaveCommnad { get; set; }

        /// <summary>
        /// Gets or sets a command to export the current training plan to file.
        /// </summary>
        public RelayCommand SaveToFileCommand { get; set; }

        /// <summary>
        /// Initializes the view.
        /// </summary>
        /// <param name="param">A <see cref="TrainingPlanModel"/> object.</param>
        /// <param name="visualStateName">The visual state to use.</param>
        public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;
            Model = param as TrainingPlanModel;
            TrainingPlanElements = new ObservableCollection<TrainingPlanElement>();
            loadData();

            _trainingPlanUsedToInitializeSerialized = getTrainingPlanXElementRepresentationAtGivenTime();
            SubTitle = string.IsNullOrEmpty(Model.TrainingPlan.Name) ? dialogService.GetText("unnamed") : Model.TrainingPlan.Name;
            switch (StaticHelpers.ParseEnum<TrainingPlanVisualStates>(visualStateName, TrainingPlanVisualStates.EditAndSaveState))
            {
                case TrainingPlanVisualStates.PreviewState:
                    _title = dialogService.GetText("previewTrainingPlan");
                    break;
                case TrainingPlanVisualStates.EditAndSaveState:
                case TrainingPlanVisualStates.EditAndCommitAsTherapistState:
                case TrainingPlanVisualStates.EditAndCommitState:
                case TrainingPlanVisualStates.EditState:
                default:
                    _title = dialogService.GetText("editTrainingPlan");
                    break;
            }

            navigationService.RequestMenuRefresh();
            RaisePropertyChanged(nameof(WorkoutTemplates));
            RaisePropertyChanged(nameof(CanRemoveTrainingPlan));
            RaisePropertyChanged(nameof(IsProducerTrainingPlanOwner));
            IsBusy = false;
        }

        /// <summary>
        /// Initializes the commands used to interface the view to the viewModel.
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                if (!XNode.DeepEquals(_trainingPlanUsedToInitializeSerialized, getTrainingPlanXElementRepresentationAtGivenTime()))
                {
                    DialogResponse dr = await dialogService.ShowYesNoMessage("areYouSureToGoBackChangesWillNotBeSaved");
                    if (dr == DialogResponse.No)
                        return;
                }

                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            CommitAsTherapistCommand = new RelayCommand(async () => 
            {
                // reset training plan ID to 0, so it will considered as a new training plan
                Model.TrainingPlan.Name = string.Empty;
                Model.TrainingPlan.Description = string.Empty;
                Model.TrainingPlan.ID = 0;
                if (await commitTrainigPlan(WSC.Server.UserType.Therapist))
                    await navigationService.GoBack(Key);
            });

            CommitAsProducerCommand = new RelayCommand(async () =>
            {
                // reset training plan ID to 0, so it will considered as a new training plan
                Model.TrainingPlan.Name = string.Empty;
                Model.TrainingPlan.Description = string.Empty;
                Model.TrainingPlan.ID = 0;
                if (await commitTrainigPlan(WSC.Server.UserType.Producer))
                    await navigationService.GoBack(Key);
            });

            CommitAsInstitutionalCommand = new RelayCommand(async () =>
            {
                var password = await checkTherapistPassword();
                if (string.IsNullOrEmpty(password))
                    return;
                // reset training plan ID to 0, so it will considered as a new training plan
                Model.TrainingPlan.Name = string.Empty;
                Model.TrainingPlan.Description = string.Empty;
                Model.TrainingPlan.ID = 0;
                if (await commitTrainigPlan(WSC.Server.UserType.Institution))
                    await navigationService.GoBack(Key);
            });

            SaveCommnad = new RelayCommand(async () =>
            {
                if (await commitTrainigPlan(Model.TrainingPlanOwnerType))
                    await navigationService.GoBack(Key);
            });

            SaveToFileCommand = new RelayCommand(() =>
            {
                IsBusy = true;
                saveToFile();
                IsBusy = false;
            });

            RemoveCommand = new RelayCommand(async () =>
            {
                await removeTrianingPlan(Model.TrainingPlanOwnerType);
            });

            AddWeeksNumberCommand = new RelayCommand(() =>
            {
                addWeek();
            });

            SubtractWeeksNumberCommand = new RelayCommand(() =>
            {
                substractWeek();
            });

            AddWorkoutsPerWeekNumberCommand = new RelayCommand(() =>
            {
                addDays();
            });

            SubtractWorkoutsPerWeekNumberCommand = new RelayCommand(() =>
            {
                substarctDays();
            });

            ManageSelectedTrianingPlanElementsChangedCommand = new RelayCommand(() => 
            {
                RaisePropertyChanged(nameof(WorkoutTemplates));
                RaisePropertyChanged(nameof(IsAnyTrainingPlanElementSelected));
            });

            AddWorkoutTemplatesCommand = new RelayCommand(async () =>
            {
                await addWorkoutTemplate();
            });

            RemoveWorkoutTemplateCommand = new RelayCommand<WSC.Server.WorkoutTemplate>((wt) =>
            {
                removeWorkoutTemplate(wt);
            });

            EditWorkoutTemplateCommand = new RelayCommand<WSC.Server.WorkoutTemplate>(async (wt) =>
            {
                await editWorkoutTemplate(wt);
            });

            ClearSelectedDaysCommand = new RelayCommand(() =>
            {
                deselectSelectedDays();
            });

            RenameTrainingPlanCommand = new RelayCommand(async () =>
            {
                await renameTrainingPlan();
            });

            FinishCommand = new RelayCommand(async () =>
            {
                await assignTraininigPlanElements();
                await navigationService.GoBack(Key);
            });
        }

        private System.Xml.Linq.XElement getTrainingPlanXElementRepresentationAtGivenTime()
        {
            var trainingPlanAtGivenTime = new WSC.Server.TrainingPlan();
            foreach (var element in TrainingPlanElements.Where(x => x.HasAnyWorkoutTemplate))
            {
                foreach (var workoutTemplate in element.WorkoutTemplates)
                {
                    trainingPlanAtGivenTime.Elements.Add(new
                       WSC.Server.TrainingPlan.TrainingPlanElement(Model.TrainingPlan, element.WeekIndex, element.InWeekIndex, workoutTemplate));
                }
            }

            return trainingPlanAtGivenTime.GetXElementRepresentation(false, true);
        }

        /// <summary>
        /// Exports the training plan to file.
        /// </summary>
        private void saveToFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                FileName = @"VASTRehab " + dialogService.GetText("trainingPlan") + " " + Model.TrainingPlan.Name,
                DefaultExt = ".bin",
                Filter = "Binary files (.bin)|*.bin",
                RestoreDirectory = true
            };

            if (saveFileDialog.ShowDialog() == true)
                System.IO.File.WriteAllBytes(saveFileDialog.FileName, Model.TrainingPlan.GetEncryptedBytes());
        }

        /// <summary>
        /// Loads data from the view <see cref="Model"/>.
        /// </summary>
        private void loadData()
        {
            if (Model.TrainingPlan.Elements.Count == 0)
            {
                generateEmptyTrainingPlan();
                return;
            }
            TrainingPlanElements = loadTrainingPlan();
        }

        private ObservableCollection<TrainingPlanElement> loadTrainingPlan()
        {
            int WeeksNumber = Model.TrainingPlan.WeeksNumber;
            int WorkoutsPerWeek = Model.TrainingPlan.WorkoutsPerWeek;

            ObservableCollection<TrainingPlanElement> trainingPlanElements = new ObservableCollection<TrainingPlanElement>();
            for (int i = 0; i < WeeksNumber; i++)
            {
                for (int j = 0; j < WorkoutsPerWeek; j++)
                {
                    trainingPlanElements.Add(new TrainingPlanElement(i, j));
                }
            }

            foreach (var element in Model.TrainingPlan.Elements)
            {
                var addToW1 = trainingPlanElements.Where(x => x.InWeekIndex == element.InWeekIndex && x.WeekIndex == element.WeekIndex).FirstOrDefault();
                addToW1.WorkoutTemplates.Add(element.WorkoutTemplate);
            }

            return trainingPlanElements;
        }

        /// <summary>
        /// Generates a list of 12 <see cref="TrainingPlanElement"/>s.
        /// </summary>
        private void generateEmptyTrainingPlan()
        {
            ObservableCollection<TrainingPlanElement> trainingPlanElements = new ObservableCollection<TrainingPlanElement>();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    trainingPlanElements.Add(new TrainingPlanElement(i, j));
                }
            }

            TrainingPlanElements = trainingPlanElements;
        }

        /// <summary>
        /// Commits the <see cref="WSC.Server.TrainingPlan"/> to the server.
        /// </summary>
        /// <param name="owner">The owner to commit the training plan to.</param>
        /// <returns>A task that completes as soon as the commit is done.</returns>
        private async Task<bool> commitTrainigPlan(WSC.Server.UserType owner)
        {
            if (TrainingPlanElements.Where(x => x.HasAnyWorkoutTemplate).Count() == 0)
            {
                await dialogService.ShowMessage("trainingPlanIsEmpty", "", DialogButton.OK, DialogImage.Alert);
                return false;
            }

            await assignTraininigPlanElements();

            if (string.IsNullOrEmpty(Model.TrainingPlan.Name))
                return false;

            Common.Server.ServerTypes serverType = Common.Server.ServerTypes.WebServicesServer;

            if (Model.TrainingPlan.ID == 0 && therapistService.CompanionServer != null)
            {
                ServerSelectorModel ssm = new ServerSelectorModel();
                await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, Key);
                if (ssm.IsCanceled)
                    return false;

                serverType = ssm.ServerType;
            }

            switch (owner)
            {
                case WSC.Server.UserType.Therapist:
                case WSC.Server.UserType.ExpertUser:
                    try
                    {
                        await therapistService.CommitTrainingPlan(Model.TrainingPlan, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID, serverType);
                    }
                    catch (EvvanorException)
                    {
                        return false;
                    }

                    break;
                case WSC.Server.UserType.Institution:
                    try
                    {
                        await therapistService.CommitTrainingPlan(Model.TrainingPlan, therapistService.LoggedInTherapist.AdminID, "", serverType);
                    }
                    catch (EvvanorException)
                    {
                        return false;
                    }

                    break;
                case WSC.Server.UserType.Producer:
                    try
                    {
                        await therapistService.CommitTrainingPlan(Model.TrainingPlan, "", "", serverType);
                    }
                    catch (EvvanorException)
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        private async Task removeTrianingPlan(WSC.Server.UserType owner)
        {
            DialogResponse dr = await dialogService.ShowYesNoMessage("areYouSureToRemoveSelectedTrainingPlan?", string.Empty, Model.TrainingPlan.Name);
            if (dr == DialogResponse.No)
                return;
            try
            {
                switch (owner)
                {
                    case WSC.Server.UserType.Therapist:
                    {
                        await therapistService.RemoveTrainingPlan(Model.TrainingPlan.ID, therapistService.LoggedInTherapist.AdminID, therapistService.LoggedInTherapist.ID);
                        break;
                    }
                    case WSC.Server.UserType.Institution:
                        await therapistService.RemoveTrainingPlan(Model.TrainingPlan.ID, therapistService.LoggedInTherapist.AdminID, "");
                        break;
                    case WSC.Server.UserType.Producer:
                        await dialogService.ShowMessage("userCannotDeleteProducerTemplates", "", true);
                        break;
                }
            }
            catch (EvvanorException)
            {
                return;
            }

            await navigationService.GoBack(Key);
        }

        private async Task renameTrainingPlan()
        {
            TrainingPlanRenameModel tprm = new TrainingPlanRenameModel(Model.TrainingPlan.Name, Model.TrainingPlan.Description);

            await navigationService.AwaitableNavigate("Views/TrainingPlanRenameView.xaml", tprm, Key);

            if (string.IsNullOrEmpty(tprm.TrainingPlanName))
                return;

            Model.TrainingPlan.Name = SubTitle = tprm.TrainingPlanName;
            Model.TrainingPlan.Description = tprm.TrainingPlanDescription;

            navigationService.RequestMenuRefresh();
        }

        /// <summary>
        /// Assigns <see cref="TrainingPlanElement"/> values to the corresponding <see cref="WSC.Server.TrainingPlan.TrainingPlanElement"/> of the view <see cref="Model"/>.
        /// </summary>
        /// <returns>A task that completes as soon as the conversion is complete.</returns>
        private async Task assignTraininigPlanElements()
        {
            Model.TrainingPlan.Elements.Clear();
            foreach (var element in TrainingPlanElements.Where(x => x.HasAnyWorkoutTemplate))
            {
                foreach (var workoutTemplate in element.WorkoutTemplates)
                {
                    Model.TrainingPlan.Elements.Add(new
                       WSC.Server.TrainingPlan.TrainingPlanElement(Model.TrainingPlan, element.WeekIndex, element.InWeekIndex, workoutTemplate));
                }
            }
            Model.TrainingPlan.WeeksNumber = NumberOfWeeks;
            Model.TrainingPlan.WorkoutsPerWeek = NumberOfWorkoutsPerWeek;
            if (string.IsNullOrEmpty(Model.TrainingPlan.Name))
            {
                await renameTrainingPlan();
            }
        }

        /// <summary>
        /// Adds one week to the training plan.
        /// </summary>
        private void addWeek()
        {
            var row = NumberOfWeeks - 1;
            var targetTP = TrainingPlanElements;
            for (int i = 0; i < NumberOfWorkoutsPerWeek; i++)
            {
                targetTP.Add(new TrainingPlanElement(row + 1, i));
            }
            TrainingPlanElements = targetTP;
            RaisePropertyChanged(nameof(NumberOfWeeks));
        }

        /// <summary>
        /// Removes the last week from the training plan.
        /// </summary>
        private void substractWeek()
        {
            if (NumberOfWeeks > 1)
            {
                var row = NumberOfWeeks - 1;
                var targetTP = TrainingPlanElements;
                for (int i = 0; i < NumberOfWorkoutsPerWeek; i++)
                {
                    targetTP.Remove(new TrainingPlanElement(row, i));
                }
                TrainingPlanElements = targetTP;
                RaisePropertyChanged(nameof(NumberOfWeeks));
            }
        }

        private void addDays()
        {
            if (NumberOfWorkoutsPerWeek < 7)
            {
                var targetTP = new ObservableCollection<TrainingPlanElement>(TrainingPlanElements);
                foreach (var element in TrainingPlanElements)
                {
                    if (element.InWeekIndex == NumberOfWorkoutsPerWeek - 1)
                    {
                        targetTP.Insert(targetTP.IndexOf(element) + 1, new TrainingPlanElement(element.WeekIndex, element.InWeekIndex + 1));
                    }
                }

                TrainingPlanElements = targetTP;
                RaisePropertyChanged(nameof(NumberOfWorkoutsPerWeek));
            }
        }

        private void substarctDays()
        {
            if (NumberOfWorkoutsPerWeek > 1)
            {
                var column = NumberOfWorkoutsPerWeek - 1;
                var targetTP = TrainingPlanElements;
                for (int i = 0; i < NumberOfWeeks + 1; i++)
                {
                    targetTP.Remove(new TrainingPlanElement(i, column));
                }
                TrainingPlanElements = targetTP;
                RaisePropertyChanged(nameof(NumberOfWorkoutsPerWeek));
            }
        }

        private async Task addWorkoutTemplate()
        {
            WorkoutGeneratorViewModel.WorkoutGeneratorModel workoutGeneratorModel = new WorkoutGeneratorViewModel.WorkoutGeneratorModel(Model.PatientPanelInstanceToBeUsed);

            WorkoutTemplateModel wbm;
            do
            {
                await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml",
                    workoutGeneratorModel, WorkoutGeneratorVisualStates.ScheduleHistoryDisabled.ToString(), Key);
                if (workoutGeneratorModel.GeneratedWorkoutTemplate == null)
                    return;

                wbm = new WorkoutTemplateModel(workoutGeneratorModel.GeneratedWorkoutTemplate.Clone(), Model.PatientPanelInstanceToBeUsed, Model.TrainingPlanOwnerType);
                await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml",
                    wbm, WorkoutTemplateVisualStates.EditAndSaveState.ToString(), Key);
            }
            while (wbm.CanceledEdit);

            if (string.IsNullOrEmpty(wbm.WorkoutTemplate.Name))
            {
                WorkoutRenameModel wrm = new WorkoutRenameModel();
                await navigationService.AwaitableNavigate("Views/WorkoutRenameView.xaml", wrm, Key);
                wbm.WorkoutTemplate.Name = wrm.WorkoutName;
                wbm.WorkoutTemplate.Description = wrm.WorkoutDescription;
            }

            if (!string.IsNullOrEmpty(wbm.WorkoutTemplate.Name))
            {
                // add to each selected training plan element
                var targetTP = new ObservableCollection<TrainingPlanElement>(TrainingPlanElements);
                foreach (var element in targetTP.Where(x => x.IsSelected))
                {
                    element.WorkoutTemplates.Add(wbm.WorkoutTemplate.Clone());
                }

                TrainingPlanElements = targetTP;
                RaisePropertyChanged(nameof(WorkoutTemplates));
            }
        }

        private void removeWorkoutTemplate(WSC.Server.WorkoutTemplate wt)
        {
            var targetTP = new ObservableCollection<TrainingPlanElement>(TrainingPlanElements);
            bool removedSomething = false;

            foreach (var element in targetTP.Where(x => x.IsSelected))
            {
                foreach (var item in element.WorkoutTemplates)
                {
                    if (item.RuntimeTemplateGuid == wt.RuntimeTemplateGuid)
                    {
                        element.WorkoutTemplates.Remove(item);
                        removedSomething = true;
                        break;
                    }
                }

                if (removedSomething)
                    break;
            }
            TrainingPlanElements = targetTP;
            RaisePropertyChanged(nameof(WorkoutTemplates));
        }

        private async Task editWorkoutTemplate(WSC.Server.WorkoutTemplate wt)
        {
            WorkoutTemplateModel wbm = new WorkoutTemplateModel(wt.Clone(), Model.PatientPanelInstanceToBeUsed, Model.TrainingPlanOwnerType);

            int wtIndex = -1, elementIndex = -1;

            foreach (var element in TrainingPlanElements.Where(x => x.IsSelected))
            {
                wtIndex = element.WorkoutTemplates.IndexOf(wt);
                if (wtIndex != -1)
                {
                    elementIndex = TrainingPlanElements.IndexOf(element);
                    break;
                }
            }

            await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm, WorkoutTemplateVisualStates.EditAndSaveState.ToString(), Key);

            if (!wbm.CanceledEdit && elementIndex != -1 && wtIndex != -1)
            {
                WorkoutRenameModel wrm;
                do
                {
                    wrm = new WorkoutRenameModel() { WorkoutName = wbm.WorkoutTemplate.Name, WorkoutDescription = wbm.WorkoutTemplate.Description };
                    await navigationService.AwaitableNavigate("Views/WorkoutRenameView.xaml", wrm, Key);
                }
                while (string.IsNullOrEmpty(wrm.WorkoutName));
                wbm.WorkoutTemplate.Name = wrm.WorkoutName;
                wbm.WorkoutTemplate.Description = wrm.WorkoutDescription;

                TrainingPlanElements[elementIndex].WorkoutTemplates[wtIndex] = wbm.WorkoutTemplate;
            }

            RaisePropertyChanged(nameof(WorkoutTemplates));
        }

        private void deselectSelectedDays()
        {
            var targetTP = new ObservableCollection<TrainingPlanElement>(TrainingPlanElements);
            foreach (var element in targetTP.Where(x => x.IsSelected))
            {
                element.IsSelected = false;
            }

            TrainingPlanElements = targetTP;
            RaisePropertyChanged(nameof(WorkoutTemplates));
        }

        private async Task<string> checkTherapistPassword()
        {
            return await SharedMethods.CheckTherapistPassword(navigationService, dialogService, therapistService, Key);
        }

        #region Automatically Generated Content. Do not edit manually.

        void IViewModel.OnNavigatedBack() => base.OnNavigatedBack();
        void IViewModel.OnNavigatingOut() => base.OnNavigatingOut();
        NavigationKeys IViewModel.Key => base.Key;

        #endregion Automatically Generated Content. Do not edit manually.

        /// <summary>
        /// Provides a model to identify week index and in-week index of a unit of the <see cref="TrainingPlanViewModel.TrainingPlanElements"/> collection.
        /// </summary>
        public class TrainingPlanElement : ObservableObject, IEquatable<TrainingPlanElement>
        {
            private ObservableCollection<WSC.Server.WorkoutTemplate> _workoutTemplates;
            private int _weekIndex;
            private int _inWeekIndex;
            private bool _isSelected;

            /// <summary>
            /// Initializes a new instance of the <see cref="TrainingPlanElement"/> class.
            /// </summary>
            /// <param name="weekIndex">The week index.</param>
            /// <param name="inWeekIndex">The index of the day in the week.</param>
            public TrainingPlanElement(int weekIndex, int inWeekIndex)
            {
                _weekIndex = weekIndex;
                _inWeekIndex = inWeekIndex;
            }

            /// <summary>
            /// Gets or sets the <see cref="WSC.Server.WorkoutTemplate"/>(s) to be performed in the current training day.
            /// </summary>
            public ObservableCollection<WSC.Server.WorkoutTemplate> WorkoutTemplates
            {
                get
                {
                    if (_workoutTemplates == null)
                        _workoutTemplates = new ObservableCollection<WSC.Server.WorkoutTemplate>();

                    return _workoutTemplates;
                }
                set
                {
                    _workoutTemplates = value;
                }
            }

            /// <summary>
            /// Gets a value indicating if at least one <see cref="WSC.Server.WorkoutTemplate"/> is assigned to this training day.
            /// </summary>
            public bool HasAnyWorkoutTemplate => WorkoutTemplates.Any();

            /// <summary>
            /// Gets or sets a value indicating if the <see cref="TrainingPlanElement"/> is selected.
            /// </summary>
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }

                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }

            /// <summary>
            /// Gets the week index.
            /// </summary>
            public int WeekIndex => _weekIndex;

            /// <summary>
            /// Gets the day/workout index within the current week.
            /// </summary>
            public int InWeekIndex => _inWeekIndex;

            /// <summary>
            /// Indicates whether the current training plan element is equal to another training plan element.
            /// </summary>
            /// <param name="other">The training plan element to be compared to.</param>
            /// <returns>Return true if the training plan elements are equal, otherwise false.</returns>
            public bool Equals(TrainingPlanElement other)
            {
                return other.WeekIndex == WeekIndex && other.InWeekIndex == InWeekIndex;
            }

            /// <summary>
            /// Returns a string representation of the class.
            /// </summary>
            /// <returns>Training plan element as string.</returns>
            public override string ToString()
            {
                return string.Format("TrainingPlanElement_{0}_{1}", WeekIndex, InWeekIndex);
            }
        }
    }
}
