/*
 * View model for the research manager screen, which edits the name, description, groups,
 * executions and workout template of the Research held in a ResearchManagerModel. Initialize must
 * run before the view uses the data. It takes the model and a visual state name: Preview makes the
 * screen read-only, and any other state appends a group and turns editing on. The commands change
 * groups and executions, send the user to the workout generator and template views, load reports,
 * and commit the research. Finish validates the research, asks for confirmation, may ask which
 * server to use, writes the preplay duration into the template XML, commits, and goes back. The
 * constructor without parameters only builds a sample research and creates no commands.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Server;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchManagerViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy = false;
        private bool _isEditable = false;
        /// <summary>
        /// Every data property reads through this model. The getters fall back to null or an empty
        /// collection when it is null, but the setters assume it is set.
        /// </summary>
        private ResearchManagerModel _model = null;
        /// <summary>
        /// Holds the state name given to Initialize. It is compared with the
        /// ResearchManagerVisualState names to decide which add and remove actions are allowed.
        /// </summary>
        private string _visualState = null;
        /// <summary>
        /// Changes how RemoveResearchGroupCommand works: with no selection the last group is
        /// removed, and with a selection that group is removed and the rest are renamed.
        /// </summary>
        private ResearchGroup _selectedResearchGroup = null;

        public ResearchManagerViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            // The template's Name comes from the localized "lowerLimbs" text. The executions below
            // use the same text, so they point to this template by name.
            string designWT = @"<WorkoutTemplate Name='" + dialogService.GetText("lowerLimbs") + @"' Description='For research'>
                                    <workoutSegment HardwareType='KinectOne' Duration='5' Id='ee2cb951-5258-4f7c-8a64-69ca85dcf7e1' Type='Game'>
                                        <therapeuticTask TherapeuticTaskId='101' InstanceId='ff9aa63e-d666-4103-a5f3-3df8711a8fde' ControlModeId='11' Config='453ad37c'>
                                          <parameters Level='de4d513e'>
                                            <Duration>30</Duration>
                                            <Angle type='4'>180</Angle>
                                            <Angle type='3'>180</Angle>
                                            <Speed type=""automatic"">100</Speed>
                                          </parameters>
                                        </therapeuticTask>
                                    </workoutSegment>
                                </WorkoutTemplate>";
            // Seven groups, A through G, each described by a localized women or men label followed
            // by a number.
            string designGroups = @"<groups>
                                    <group name=""A"" description=""" + dialogService.GetText("womenGroup", dialogService.LanguageId) + @" 1""/>
                                    <group name=""B"" description=""" + dialogService.GetText("menGroup", dialogService.LanguageId) + @" 1""/>
                                    <group name=""C"" description=""" + dialogService.GetText("womenGroup", dialogService.LanguageId) + @" 2""/>
                                    <group name=""D"" description=""" + dialogService.GetText("menGroup", dialogService.LanguageId) + @" 2""/>
                                    <group name=""E"" description=""" + dialogService.GetText("womenGroup", dialogService.LanguageId) + @" 3""/>
                                    <group name=""F"" description=""" + dialogService.GetText("menGroup", dialogService.LanguageId) + @" 3""/>
                                    <group name=""G"" description=""" + dialogService.GetText("womenGroup", dialogService.LanguageId) + @" 4""/>
                            </groups>";
            // Three executions of the same template, with nextWorkoutDay set to 20, 10 and 10.
            string designExecutions = @"<executions>
                                        <execution workoutTemplateName='" + dialogService.GetText("lowerLimbs") + @"' nextWorkoutDay=""20""/>
                                        <execution workoutTemplateName='" + dialogService.GetText("lowerLimbs") + @"' nextWorkoutDay=""10""/>
                                        <execution workoutTemplateName='" + dialogService.GetText("lowerLimbs") + @"' nextWorkoutDay=""10""/>
                                      </executions>";
            Research research = new Research("Research 1", designGroups, designExecutions, 10001, designWT);
            _model = new ResearchManagerModel(research);
            // Copies the research's preplay duration so the property starts out matching the
            // sample data.
            PreplayDuration = _model.Research.PreplayDuration;
        }

        /// <summary>
        /// Runtime constructor: it keeps the three services, builds every command in
        /// InitializeCommands and registers the instance through RegisterMe.
        /// </summary>
        public ResearchManagerViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }

        #region Properties
        public string Title
        {
            get
            {
                return dialogService.GetText("researchManager");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public bool CanUserAddOrDeleteTemplate
        {
            // True unless the state passed to Initialize is the Edit or Preview name. For example,
            // before Initialize _visualState is null, so this is true, and after Initialize with
            // "Edit" it is false.
            get => _visualState!=ResearchManagerVisualState.Edit.ToString() && _visualState != ResearchManagerVisualState.Preview.ToString();
        }

        public bool CanUserAddOrRemoveDays => CanUserAddOrDeleteTemplate;

        public ResearchManagerModel Model
        {
            get => _model;
            set
            {
                _model = value;
                // The value must not be null, because its Research is read at once to refresh
                // PreplayDuration.
                PreplayDuration = _model.Research.PreplayDuration;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public string ResearchName
        {
            // Returns null when no model is set. The setter writes straight into the research and
            // raises no change notification.
            get => _model == null ? null : _model.Research.Name;
            set
            {
                _model.Research.Name = value;
            }
        }
        public string ResearchDescription
        {
            get => _model == null ? null : _model.Research.Description;
            set
            {
                _model.Research.Description = value;
            }
        }
        public ObservableCollection<ResearchGroup> ResearchGroups
        {
            get => _model == null ? null : _model.Research.ResearchGroups;
            set
            {
                _model.Research.ResearchGroups = value;
                RaisePropertyChanged(nameof(ResearchGroups));
            }
        }
        
        public ObservableCollection<ResearchExecution> ResearchExecutions 
        {
            // Returns a new empty collection when no model is set, so that IsAnyExecution can call
            // Any() without a null check. Items added to that collection are not kept anywhere.
            get => _model == null ? new ObservableCollection<ResearchExecution>() : _model.Research.ResearchExecutions;
            set
            {
                _model.Research.ResearchExecutions = value;
                RaisePropertyChanged(nameof(ResearchExecutions));
            }
        }

        /// <summary>
        /// Plain property that raises no notification. It reaches the stored template XML only when
        /// SavePreplayInResearch runs during Finish.
        /// </summary>
        public PreplayDurationPreset PreplayDuration { get; set; }

        public WorkoutTemplate ResearchWormoutTemplate
        {
            // Parses the stored XML into a new WorkoutTemplate on every read, so changes made to
            // the returned object are lost unless it is assigned back. An empty string means no
            // template.
            get => _model == null ? null : (string.IsNullOrEmpty(_model.Research.xWorkoutTemplate) ? null : new WorkoutTemplate(_model.Research.xWorkoutTemplate));
            set
            {
                if (value != null)
                {
                    _model.Research.xWorkoutTemplate = value.Serialize();
                }
                else
                {
                    // Clearing stores an empty string, which the getter maps back to null.
                    _model.Research.xWorkoutTemplate = string.Empty;
                }
                RaisePropertyChanged(nameof(ResearchWormoutTemplate));
                RaisePropertyChanged(nameof(IsWorkoutTemplateSelected));
            }
        }

        public bool IsWorkoutTemplateSelected
        {
            get => ResearchWormoutTemplate != null;
        }

        public bool IsAnyGroup
        {
            // True only when there are two or more groups. A single group gives false.
            get => ResearchGroups == null ? false : ResearchGroups.Count > 1;
        }

        public bool IsAnyExecution
        {
            get => ResearchExecutions.Any();
        }

        public bool IsAnyGroupSelected
        {
            get => _selectedResearchGroup != null;
        }

        public ResearchGroup SelectedResearchGroup
        {
            get => _selectedResearchGroup;
            set
            {
                _selectedResearchGroup = value;
                RaisePropertyChanged(nameof(SelectedResearchGroup));
                RaisePropertyChanged(nameof(IsAnyGroupSelected));
            }
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                _isEditable = value;
                RaisePropertyChanged(nameof(IsEditable));
            }
        }

        #endregion Properties

        #region Methods
        public void Initialize(object model, string visualStateName = null)
        {
            // Only a ResearchManagerModel is accepted. Any other argument, including null, throws
            // an EvvanorException.
            if (model is ResearchManagerModel)
            {
                Model = model as ResearchManagerModel;
                PreplayDuration = Model.Research.PreplayDuration;
                _visualState = visualStateName;
                if (_visualState == ResearchManagerVisualState.Preview.ToString())
                {
                    IsEditable = false;
                }
                else
                {
                    // getNextGroupName with no argument always returns "A", so the appended group
                    // is named "A" whatever groups already exist.
                    ResearchGroups.Add(new ResearchGroup(getNextGroupName(), ""));
                    IsEditable = true;
                }
                // The model was replaced, so every property the view binds to, including the
                // derived flags, is announced again.
                RaisePropertyChanged(nameof(ResearchName));
                RaisePropertyChanged(nameof(ResearchDescription));
                RaisePropertyChanged(nameof(ResearchGroups));
                RaisePropertyChanged(nameof(ResearchExecutions));
                RaisePropertyChanged(nameof(ResearchWormoutTemplate));
                RaisePropertyChanged(nameof(IsAnyGroupSelected));
                RaisePropertyChanged(nameof(IsWorkoutTemplateSelected));
                RaisePropertyChanged(nameof(IsAnyGroup));
                RaisePropertyChanged(nameof(IsAnyExecution));
                RaisePropertyChanged(nameof(CanUserAddOrRemoveDays));
                RaisePropertyChanged(nameof(CanUserAddOrDeleteTemplate));
            }
            else
                throw new EvvanorException("Invalid arguments when initializing Reseach Manager.");
        }
        #endregion

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommnad { get; set; }
        public RelayCommand AddResearchGroupCommand { get; set; }
        public RelayCommand RemoveResearchGroupCommand { get; set; }
        public RelayCommand AddExecutionCommand { get; set; }
        public RelayCommand RemoveExecutionCommand { get; set; }
        public RelayCommand SelectWorkoutTemplateCommand { get; set; }
        public RelayCommand RemoveWorkoutTemplateCommand { get; set; }
        public RelayCommand EditWorkoutTemplateCommand { get; set; }
        public RelayCommand PreviewWorkoutTemplateCommand { get; set; }
        public RelayCommand ViewReportsCommand { get; set; }
        public RelayCommand<ResearchExecution> SubstarctNextWorkoutDayCommand { get; set; }
        public RelayCommand<ResearchExecution> AddNextWorkoutDayCommand { get; set; }
        public RelayCommand ChangeVisualStateCommand { get; set; }
        public RelayCommand ManageMembersCommand { get; set; }

        private void InitializeCommands()
        {
            AddResearchGroupCommand = new RelayCommand(() =>
            {
                // The new name is the letter after the last group's first character. For example,
                // after "C" it is "D", and with no groups it is "A".
                ResearchGroups.Add(new ResearchGroup(getNextGroupName(ResearchGroups.LastOrDefault()), ""));
                RaisePropertyChanged(nameof(ResearchGroups));
                RaisePropertyChanged(nameof(IsAnyGroup));
            });
            RemoveResearchGroupCommand = new RelayCommand(() =>{
                if (SelectedResearchGroup == null)
                {
                    // Last() throws InvalidOperationException if the collection is empty.
                    ResearchGroups.Remove(ResearchGroups.Last());
                }
                else
                {
                    ResearchGroups.Remove(SelectedResearchGroup);
                    // After removing the selected group, the remaining groups are renamed A, B, C…
                    // in order. For example, removing B from A, B, C leaves A, B. This indexing
                    // needs at least one group left.
                    ResearchGroups[0].Name = getNextGroupName();
                    for (int i = 1; i<ResearchGroups.Count; i++)
                    {
                        ResearchGroups[i].Name = getNextGroupName(ResearchGroups[i-1]);
                    }
                }
                RaisePropertyChanged(nameof(ResearchGroups));
                RaisePropertyChanged(nameof(IsAnyGroup));
            });
            AddExecutionCommand = new RelayCommand(()=> {
                // The execution that was last gets a gap of 10 days, and the new last execution
                // gets 0, so the final execution always has NextWorkoutDay 0. The new execution
                // takes the name of the current template, so a template must be selected.
                if (IsAnyExecution)
                    ResearchExecutions.LastOrDefault().NextWorkoutDay = 10;
                ResearchExecutions.Add(new ResearchExecution(this.ResearchWormoutTemplate.Name,0));
                RaisePropertyChanged(nameof(ResearchExecutions));
                RaisePropertyChanged(nameof(IsAnyExecution));
            });
            RemoveExecutionCommand = new RelayCommand(()=> {
                // Removes the last execution, which throws when there are none. If any remain, the
                // new last one is reset to 0 to keep the rule that the final execution has no next
                // day.
                ResearchExecutions.Remove(ResearchExecutions.Last());
                RaisePropertyChanged(nameof(IsAnyExecution));
                if(IsAnyExecution)
                    ResearchExecutions.LastOrDefault().NextWorkoutDay = 0;
                RaisePropertyChanged(nameof(ResearchExecutions));
            });
            // Navigation happens in two steps. First the generator runs with the unspecified
            // offline panel instance. If it produced a template, a clone of it opens in the
            // template editor. Only when the edit is not cancelled are the template and preplay
            // duration stored and every execution renamed to match.
            SelectWorkoutTemplateCommand = new RelayCommand(async () => {
                PatientPanelInstance ppi = PatientPanelInstance.UnspecifiedOfflineInstance;
                WorkoutGeneratorViewModel.WorkoutGeneratorModel wgm = new WorkoutGeneratorViewModel.
                    WorkoutGeneratorModel(ppi);
                await navigationService.AwaitableNavigate("Views/WorkoutGeneratorView.xaml", wgm,
                    WorkoutGeneratorVisualStates.ScheduleHistoryDisabled.ToString(), this.Key);
                if (wgm.GeneratedWorkoutTemplate != null)
                {
                    WorkoutTemplateModel wbm = new WorkoutTemplateModel(wgm.GeneratedWorkoutTemplate.Clone(), ppi,
                        UserType.Therapist, "");
                    await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm,
                        WorkoutTemplateVisualStates.EditAndScheduleState.ToString(), this.Key);
                    if (!wbm.CanceledEdit)
                    {
                        ResearchWormoutTemplate = wbm.WorkoutTemplate;
                        PreplayDuration = wbm.PreplayDuration;
                        changeExecutionsWTName(wbm.WorkoutTemplate.Name);
                    }  
                }
            });
            RemoveWorkoutTemplateCommand = new RelayCommand(() => {
                ResearchWormoutTemplate = null;
                // The executions point to the template by name, so they are all cleared together
                // with it.
                ResearchExecutions.Clear();
            });
            EditWorkoutTemplateCommand = new RelayCommand(async () => {
                // The editor works on a clone of a freshly parsed template. The stored XML changes
                // only when the edit is not cancelled.
                WorkoutTemplateModel wbm = new WorkoutTemplateModel(ResearchWormoutTemplate.Clone(),
                    PatientPanelInstance.HomeInstance, UserType.Therapist, "", PreplayDuration);
                await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm,
                    WorkoutTemplateVisualStates.EditAndScheduleState.ToString(), this.Key);
                if (!wbm.CanceledEdit)
                {
                    ResearchWormoutTemplate = wbm.WorkoutTemplate;
                    PreplayDuration = wbm.PreplayDuration;
                    changeExecutionsWTName(wbm.WorkoutTemplate.Name);
                }
            });
            PreviewWorkoutTemplateCommand = new RelayCommand(async () => {
                // Preview passes the parsed template without cloning, because the PreviewState
                // view is opened only for viewing.
                WorkoutTemplateModel wbm = new WorkoutTemplateModel(ResearchWormoutTemplate,PatientPanelInstance.HomeInstance,
                    UserType.Therapist, "", PreplayDuration);
                await navigationService.AwaitableNavigate("Views/WorkoutTemplateView.xaml", wbm,
                    WorkoutTemplateVisualStates.PreviewState.ToString(), this.Key);
            });
            ViewReportsCommand = new RelayCommand(async () => {
                ObservableCollection<ResearchWorkoutSummary> summaries = null;
                try
                {
                    IsBusy = true;
                    // Loads the workout summaries for this research's ID. Any exception clears the
                    // busy flag and keeps the user on this screen, and otherwise the selector view
                    // opens with the research and the summaries.
                    summaries = await therapistService.GetResearchWorkoutsSummaries(this.Model.Research.ID);
                    IsBusy = false;
                }
                catch
                {
                    IsBusy = false;
                    return;
                }
                ResearchExecutionsSelectorModel model = new ResearchExecutionsSelectorModel(this.Model.Research, summaries);
                await navigationService.AwaitableNavigate("Views/ResearchExecutionsSelectorView.xaml", model, this.Key);
            });
            SubstarctNextWorkoutDayCommand = new RelayCommand<ResearchExecution>((execution) =>
            {
                // The value goes down only while it is above 1. For example, 2 becomes 1, while 1
                // stays 1 and 0 stays 0.
                if(execution.NextWorkoutDay > 1)
                    execution.NextWorkoutDay -= 1;
                RaisePropertyChanged(nameof(ResearchExecutions));
            });
            AddNextWorkoutDayCommand = new RelayCommand<ResearchExecution>((execution) =>
            {
                // There is no upper limit on the increase.
                execution.NextWorkoutDay += 1;
                RaisePropertyChanged(nameof(ResearchExecutions));
            });
            //ManageMembersCommand if not editable
            BackCommand = new RelayCommand(async () => {
                await navigationService.GoBack(this.Key);
            });
            FinishCommnad = new RelayCommand(async () => {
                try
                {
                    IsBusy = true;
                    if(!validateResearch())
                    {
                        IsBusy = false;
                        return;
                    }
                    // Commit happens only after validation passes and the user answers Yes. Each
                    // early return clears the busy flag first.
                    if(await dialogService.ShowYesNoMessage("confirmCommitResearch", String.Empty)==DialogResponse.Yes)
                    {
                        ServerTypes serverType = ServerTypes.OnlineServer;
                        // The online server is the default. The user chooses a server only for a
                        // new research (ID 0) and only when a companion server is present, and
                        // cancelling that choice leaves the screen without committing.
                        if (therapistService.CompanionServer != null && Model.Research.ID == 0) // if new research and companion exist ask for server to commit the research
                        {
                            ServerSelectorModel ssm = new ServerSelectorModel();
                            await navigationService.AwaitableNavigate("Views/ServerSelectorView.xaml", ssm, this.Key);
                            if (ssm.IsCanceled)
                            {
                                IsBusy = false;
                                return;
                            }
                            serverType = ssm.ServerType;
                        }
                        // This must run before CommitResearch so that the committed template XML
                        // carries the current PreplayDuration attribute.
                        SavePreplayInResearch(); // save preplay duration before commiting research
                        await therapistService.CommitResearch(_model.Research, serverType);
                    }    
                    else
                    {
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;
                }
                catch(EvvanorException)
                {
                    IsBusy = false;
                    //stay on the screen so the research is kept
                    return;
                }
                await navigationService.GoBack(this.Key);
            });//validate research and commit research
            // Turns on editing and switches the view to the Edit visual state.
            ChangeVisualStateCommand = new RelayCommand(() => {
                IsEditable = true;
                navigationService.ChangeVisualState(ResearchManagerVisualState.Edit.ToString());
            });
            ManageMembersCommand = new RelayCommand(async () => {
                try
                {
                    // Members are managed only while the screen is read-only. The finally block
                    // resets IsBusy on every path, this early return included.
                    if(IsEditable)
                    {
                        return;
                    }
                    IsBusy = true;
                    // The group manager receives the selected group, which may be null, together
                    // with the research ID.
                    ResearchGroupManagerModel model = new ResearchGroupManagerModel(SelectedResearchGroup, Model.Research.ID);
                    await navigationService.AwaitableNavigate("Views/ResearchGroupManagerView.xaml" ,model, this.Key);
                }
                catch (EvvanorException)
                {
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// With no group the result is "A". Otherwise the code point of the first character of the
        /// group's name goes up by one: for example, "B" gives "C". The group name must not be
        /// empty.
        /// </summary>
        private string getNextGroupName(ResearchGroup group = null)
        {
            if (group == null)
                return "A";
            else
            {
                char nameChar = group.Name[0];
                nameChar++;
                return nameChar.ToString();
            }
        }

        /// <summary>
        /// Keeps every execution pointing at the template's current name after it is chosen or
        /// renamed in the editor.
        /// </summary>
        private void changeExecutionsWTName(string WTName)
        {
            foreach(ResearchExecution execution in ResearchExecutions)
            {
                execution.WorkoutTemplateName = WTName;
            }
            RaisePropertyChanged(nameof(ResearchExecutions));
        }

        /// <summary>
        /// Checks run in a fixed order: name, description, template, then executions. Only the
        /// first failure is shown, by its message key, and false is returned.
        /// </summary>
        private bool validateResearch()
        {
            if (string.IsNullOrEmpty(ResearchName))
            {
                dialogService.ShowMessage("noResearchName", "");
                return false;
            }
            if (string.IsNullOrEmpty(ResearchDescription))
            {
                dialogService.ShowMessage("noResearchDescription", "");
                return false;
            }
            if (ResearchWormoutTemplate == null)
            {
                dialogService.ShowMessage("noWorkoutTemplate", "");
                return false;
            }
            if (!IsAnyExecution)
            {
                dialogService.ShowMessage("noResearchExecutions", "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Needs xWorkoutTemplate to hold parseable XML. validateResearch makes sure a template
        /// exists before Finish reaches this. SetAttributeValue adds the PreplayDuration attribute
        /// on the root element or replaces it, and the XML is written back as a string.
        /// </summary>
        private void SavePreplayInResearch()
        {
            XElement wtXElement = XElement.Parse(_model.Research.xWorkoutTemplate);
            wtXElement.SetAttributeValue("PreplayDuration", PreplayDuration);
            _model.Research.xWorkoutTemplate = wtXElement.ToString();
        }

        #endregion

        #region IViewModel

        /// <summary>
        /// These explicit IViewModel members pass straight to the BaseViewModel behaviour.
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
    }
}
