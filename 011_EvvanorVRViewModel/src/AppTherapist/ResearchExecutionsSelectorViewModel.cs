/*
 * Builds a selection grid for a research study in which each row is a patient and each column is
 * one execution index, and each cell wraps at most one workout summary. Initialize receives the
 * study model and fillPlaceHolders turns its input summaries into cells, row headers and column
 * headers, preselecting only patients whose every cell holds every result type seen anywhere.
 * Toggling row or column headers and then running UpdatePlaceHoldersSelectionsCommand recomputes
 * which cells are selected. FinishCommand hands the selected summaries to the report categories
 * view. Commands and the navigation and therapist services exist only when the three-argument
 * constructor is used; the parameterless constructor and the static builders fill the grid from
 * locally generated summaries instead.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ResearchExecutionsSelectorViewModel : BaseViewModel, IViewModel
    {

        /// <summary>
        /// Set only by the three-argument constructor; the parameterless constructor leaves it
        /// null.
        /// </summary>
        INavigationService navigationService;
        /// <summary>
        /// Set by both constructors, because Title reads it even on instances built without
        /// dependency injection.
        /// </summary>
        IDialogService dialogService;
        ITherapistService therapistService;

        bool _isBusy;
        /// <summary>
        /// Count of distinct workout+section+config keys across every cell, computed by
        /// fillPlaceHolders and used as the bar for preselecting a patient.
        /// </summary>
        int _numberOfUniqueResultTypes;

        /// <summary>
        /// Holds the research and its input summaries; replaced by Initialize, and read again by
        /// the commands, so every rebuild of the grid starts from it.
        /// </summary>
        ResearchExecutionsSelectorModel _model;
        ObservableCollection<ExecutionPlaceHolder> _executionsPlaceHolders;
        bool _isLoadingCategories;

        ObservableCollection<PatientHeader> _patientsList;
        ObservableCollection<ExecutionHeaders> _headers;

        /// <summary>
        /// Returns an instance built by the parameterless constructor, which already holds
        /// generated summaries and a filled grid.
        /// </summary>
        public static ResearchExecutionsSelectorViewModel FakeResearchExecutionsSelector()
        {
            return new ResearchExecutionsSelectorViewModel();
        }

        /// <summary>
        /// Creates no commands and no navigation or therapist service; it only builds a grid from
        /// generated summaries so the view has data to show.
        /// </summary>
        public ResearchExecutionsSelectorViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            // Fourteen ids; the outer loop below indexes this list from 0 to 13, so both must keep
            // the same length.
            List<string> patients = new List<string>() { "ann", "john", "elena", "danny", "mark", "bilbo", "frodo", "sam", "bob", "anna", "bill", "stu", "poly", "silva" };
            // Two execution elements with nextWorkoutDay values 10 and 0, which are the day
            // offsets ExecutionPlaceHolder.Text adds up.
            string executions = "<executions>\r\n  <execution workoutTemplateName='Workout' nextWorkoutDay='10' />\r\n  <execution workoutTemplateName='Workout' nextWorkoutDay='0' />\r\n</executions>";
            Research research = new Research("Research", "", executions, 123, "");
            ObservableCollection<ResearchWorkoutSummary> summaries = new ObservableCollection<ResearchWorkoutSummary>();
            Random rnd = new Random();
            // Yields 14 patients with 3 summaries each (42 in all), with the first seven in group
            // A and the rest in group B.
            for (int p = 0; p < 14; p++)
            {
                for (int i = 0; i < 3; i++)
                {
                    ResearchWorkoutSummary summary = new ResearchWorkoutSummary();
                    summary.PatientId = patients[p];
                    // Random.Next excludes its upper bound, so deviations fall in -3 to 2.
                    summary.DeviationFromPlan = rnd.Next(-3, 3);
                    summary.ExecutionIndex = i;
                    summary.GroupId = p < 7 ? "A" : "B";
                    summaries.Add(summary);
                }
            }

            _model = new ResearchExecutionsSelectorModel(research, summaries);

            fillPlaceHolders(_model.InputList);
        }


        /// <summary>
        /// Rebuilds the whole grid from the given summaries; it reads _model.Research, so _model
        /// must be set first, as both Initialize and RemovePatientCommand do.
        /// </summary>
        void fillPlaceHolders(ObservableCollection<ResearchWorkoutSummary> inputList)
        {
            ObservableCollection<ExecutionPlaceHolder> placeHolders = new ObservableCollection<ExecutionPlaceHolder>();
            ObservableCollection<PatientHeader> patientsList = new ObservableCollection<PatientHeader>();
            ObservableCollection<ExecutionHeaders> headers = new ObservableCollection<ExecutionHeaders>();

            // GroupBy keeps the order in which each patient id first appears, so rows follow the
            // input order.
            foreach (IGrouping<string, ResearchWorkoutSummary> u in inputList.GroupBy(q => q.PatientId))
            {
                // Every patient gets exactly ExecutionsCount cells even when summaries are
                // missing; a missing index yields a cell wrapping null, which Text shows as "-".
                // When a patient has two summaries with the same index, only the first is used.
                for (int k = 0; k < _model.Research.ExecutionsCount; k++)
                {
                    ExecutionPlaceHolder executionHolder = new ExecutionPlaceHolder(u.FirstOrDefault(e => e.ExecutionIndex == k), k, u.Key, _model.Research);
                    placeHolders.Add(executionHolder);
                }
                // The row's group is taken from the patient's first summary.
                patientsList.Add(new PatientHeader(u.Key, u.First().GroupId));
            }
            // Example: if one cell has keys {a, b} and another {b, c}, the count is 3.
            NumberOfUniqueResultTypes = placeHolders.SelectMany(e => e.UniqueConfigs).Distinct().Count();

            foreach (PatientHeader patientHeader in patientsList)
            {
                bool isSelect = false;
                // A lazy query that is re-run by All and by the loop below; both see the same
                // cells because the list does not change in between.
                var patientResults = placeHolders.Where(e => e.PatientId == patientHeader.PatientId);
                // A cell without a summary or without results has a count of 0, so its patient
                // stays unselected unless no cell anywhere has results, in which case every count
                // is 0 and every patient is selected. Example: with 5 result types overall, a
                // patient whose cells hold 5, 5 and 3 is left unselected.
                if (patientResults.All(e => e.UniqueConfigsCount == NumberOfUniqueResultTypes))
                {
                    isSelect = true;
                }

                patientHeader.IsSelected = isSelect;
                foreach (ExecutionPlaceHolder placeHolder in patientResults)
                {
                    placeHolder.IsSelected = isSelect;
                }
            }

            // The collections are built locally and assigned whole, so each bound property raises
            // a single change notification.
            ExecutionsPlaceHolders = placeHolders;
            PatientsList = patientsList;
            // Column headers start selected, so after a rebuild only the row headers and cells
            // carry the completeness-based choice.
            for (int k = 0; k < Model.Research.ExecutionsCount; k++)
            {

                headers.Add(new ExecutionHeaders(k));
            }
            Headers = headers;

        }


        /// <summary>
        /// Pairs a patient id with a set of summaries; the research argument is not kept.
        /// </summary>
        public class ExecutionsGroup
        {
            string _patientId;

            IEnumerable<ResearchWorkoutSummary> _executions;

            public ExecutionsGroup(string patientId, IEnumerable<ResearchWorkoutSummary> executions, Research research)
            {
                _patientId = patientId;
                _executions = executions;
            }

            public string PatientId { get { return _patientId; } }

            public IEnumerable<ResearchWorkoutSummary> Executions { get { return _executions; } }


        }

        /// <summary>
        /// Column header for one execution index; its IsSelected is read by
        /// UpdatePlaceHoldersSelectionsCommand.
        /// </summary>
        public class ExecutionHeaders : GalaSoft.MvvmLight.ObservableObject
        {
            int _executionIndex;

            bool _isSelected = true;

            public ExecutionHeaders(int executionIndex)
            {
                _executionIndex = executionIndex;
            }

            public int ExecutionIndex { get { return _executionIndex; } }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }

            public string Title
            {
                get
                {
                    // Resolves the dialog service on every read to fetch localized text.
                    IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();

                    // Shows a one-based number: index 0 gives the "execution" text followed by 1.
                    return $"{dialogService.GetText("execution")} {ExecutionIndex + 1}";
                }
            }
        }


        /// <summary>
        /// Row header for one patient, carrying the group id from the patient's first summary and a
        /// selection flag combined with the column flag per cell.
        /// </summary>
        public class PatientHeader : GalaSoft.MvvmLight.ObservableObject
        {
            string _patientId;
            string _groupId;

            bool _isSelected = true;

            public PatientHeader(string patientId, string groupId)
            {
                _patientId = patientId;
                _groupId = groupId;
            }

            public string PatientId { get { return _patientId; } }
            public string GroupId { get { return _groupId; } }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }


        }

        /// <summary>
        /// One grid cell: a patient's summary at one execution index, or null when the patient has
        /// none there.
        /// </summary>
        public class ExecutionPlaceHolder : GalaSoft.MvvmLight.ObservableObject
        {
            ResearchWorkoutSummary workoutSummary;
            int executionIndex;
            string patientId;

            Research research;

            int _uniqueConfigsCount;

            bool _isSelected = true;

            /// <summary>
            /// Starts as an empty list, so a cell without results reports no keys and a count of 0.
            /// </summary>
            IEnumerable<string> _uniqueConfigs = new List<string>();
            public ExecutionPlaceHolder(ResearchWorkoutSummary workoutSummary, int executionIndex, string patientId, Research research)
            {
                this.workoutSummary = workoutSummary;
                this.executionIndex = executionIndex;
                this.patientId = patientId;
                this.research = research;

                // Early returns leave UniqueConfigs empty and UniqueConfigsCount at 0, which keeps
                // the patient from being preselected.
                if (workoutSummary == null || workoutSummary.xResultsSummary == null)
                {
                    return;
                }

                List<string> uniqueList = new List<string>();

                string xml = CompressionUtility.UnzipToString(workoutSummary.xResultsSummary);
                if (string.IsNullOrEmpty(xml))
                {
                    return;
                }
                // The decompressed results are read as three nested levels: workout elements,
                // their sections, and the result elements inside each section.
                XElement xElement = XElement.Parse(xml);
                foreach (XElement workout in xElement.Elements())
                {
                    string workoutName = workout.Name.LocalName;
                    foreach (XElement section in workout.Elements())
                    {
                        string sectionName = section.Name.LocalName;
                        foreach (XElement result in section.Elements())
                        {
                            string config = "";
                            // A result is identified by its wops attribute when present, otherwise
                            // by its element name with every "CFG_" removed; example:
                            // <W><S><CFG_Abc/></S></W> yields the key "W+S+Abc".
                            if (result.Attribute("wops") == null)
                            {
                                config = result.Name.LocalName.Replace("CFG_", "");
                            }
                            else
                            {
                                config = (string)result.Attribute("wops");
                            }
                            string unique = $"{workoutName}+{sectionName}+{config}";
                            uniqueList.Add(unique);
                        }
                    }
                }
                // Duplicate keys are removed so the count measures how many different result types
                // the cell holds.
                _uniqueConfigs = uniqueList.Distinct();
                _uniqueConfigsCount = _uniqueConfigs.Count();


            }

            public IEnumerable<string> UniqueConfigs { get { return _uniqueConfigs; } }

            public int UniqueConfigsCount { get { return _uniqueConfigsCount; } }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }

            /// <summary>
            /// Cell label: "-" for no summary, "OK" for the first execution, otherwise the planned
            /// day total plus the deviation, followed by the deviation.
            /// </summary>
            public string Text
            {
                get
                {

                    if (workoutSummary == null)
                    {
                        return "-";
                    }
                    if (executionIndex == 0)
                    {
                        return "OK";
                    }
                    int sumOfWorkoutDays = 0;
                    int n = 0;
                    // Adds the nextWorkoutDay of the first executionIndex executions. Example:
                    // offsets 10 and 0, index 1, deviation -2 give a sum of 10 and the text "8
                    // (-2)". If there are fewer executions than the index, all of them are summed.
                    foreach (ResearchExecution e in research.ResearchExecutions)
                    {
                        sumOfWorkoutDays += e.NextWorkoutDay;
                        n++;
                        if (n == executionIndex)
                        {
                            break;
                        }
                    }
                    return string.Format("{0} ({1})", sumOfWorkoutDays + workoutSummary.DeviationFromPlan, workoutSummary.DeviationFromPlan);
                }
            }

            public int ExecutionIndex
            {
                get { return executionIndex; }
            }

            public string PatientId
            {
                get { return patientId; }
            }

            public ResearchWorkoutSummary WorkoutSummary { get { return workoutSummary; } }

            /// <summary>
            /// Percentage of the template's tasks found in this cell's results; it decompresses and
            /// parses both XML documents on every read.
            /// </summary>
            public int Completeness
            {
                get
                {
                    if (workoutSummary == null || workoutSummary.xResultsSummary == null)
                    {
                        return 0;
                    }
                    string xml = CompressionUtility.UnzipToString(workoutSummary.xResultsSummary);
                    if (string.IsNullOrEmpty(xml))
                    {
                        return 0;
                    }
                    XElement executionXml = XElement.Parse(xml);

                    XElement templateXml = XElement.Parse(research.xWorkoutTemplate);
                    Evvanor.VR.WebServicesClient.Server.WorkoutTemplate workoutTemplate = new WorkoutTemplate(research.xWorkoutTemplate, null);

                    int totalCount = 0;
                    int execCount = 0;
                    // Tasks in Recovery segments are left out of both the total and the found
                    // count.
                    foreach (var segment in workoutTemplate.Segments.Where(e => e.Type != WorkoutSegment.SegmentTypes.Recovery))
                    {
                        foreach (var t in segment.Tasks)
                        {
                            totalCount++;
                            // A task counts as found if any element named CFG_ followed by its
                            // config appears at any depth, or failing that, any element whose wops
                            // attribute equals the task's config without personal settings.
                            bool isFound = executionXml.Descendants($"CFG_{t.Config}").Any();
                            if (isFound)
                            {
                                execCount++;
                            }
                            else
                            {
                                foreach (XElement element in executionXml.Descendants())
                                {
                                    if (element.Attribute("wops") != null && (string)element.Attribute("wops") == t.ConfigWithoutPersonalSettings)
                                    {
                                        execCount++;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Avoids dividing by zero when the template has no counted tasks.
                    if (totalCount == 0)
                    {
                        return 0;
                    }
                    // Integer division truncates: 2 of 3 tasks found gives 66.
                    return 100 * execCount / totalCount;
                }
            }
        }


        #region ** regioned [Properties] **

        public string Title
        {
            get
            {
                return dialogService.GetText("reportCategories");
            }
        }

        /// <summary>
        /// Falls back to an empty string before a model is present.
        /// </summary>
        public string SubTitle
        {
            get
            {
                if (Model == null)
                {
                    return "";
                }
                return Model.Research.Name;
            }
        }

        /// <summary>Back button command</summary>
        public RelayCommand BackCommand { get; set; }

        /// <summary>Finish command for de report</summary>
        public RelayCommand FinishCommand { get; set; }

        /// <summary>UpdatePlaceHoldersSelectionsCommand</summary>
        public RelayCommand UpdatePlaceHoldersSelectionsCommand { get; set; }
        /// <summary>Show Workout Details Command</summary>
        public RelayCommand<ExecutionPlaceHolder> ShowWorkoutDetailsCommand { get; set; }

        /// <summary>Remove Patient Command</summary>
        public RelayCommand<PatientHeader> RemovePatientCommand { get; set; }


        /// <summary>Status for databinding busy screen</summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }




        public ResearchExecutionsSelectorModel Model
        {
            get { return _model; }
        }


        /// <summary>
        /// The getter creates an empty collection on first read so bindings never receive null; the
        /// setter replaces the whole collection.
        /// </summary>
        public ObservableCollection<ExecutionPlaceHolder> ExecutionsPlaceHolders
        {
            get
            {
                if (_executionsPlaceHolders == null)
                {
                    _executionsPlaceHolders = new ObservableCollection<ExecutionPlaceHolder>();
                }
                return _executionsPlaceHolders;
            }
            set
            {
                _executionsPlaceHolders = value;
                RaisePropertyChanged("ExecutionsPlaceHolders");
            }
        }

        public bool IsLoadingCategories
        {
            get { return _isLoadingCategories; }
            set
            {
                _isLoadingCategories = value;
                RaisePropertyChanged("IsLoadingCategories");
            }
        }


        /// <summary>
        /// Created lazily like ExecutionsPlaceHolders; replaced as a whole by fillPlaceHolders.
        /// </summary>
        public ObservableCollection<PatientHeader> PatientsList
        {
            get
            {
                if (_patientsList == null)
                {
                    _patientsList = new ObservableCollection<PatientHeader>();
                }
                return _patientsList;
            }
            set
            {
                _patientsList = value;
                RaisePropertyChanged("PatientsList");
            }
        }

        /// <summary>
        /// Created lazily; holds one header per execution index after each rebuild.
        /// </summary>
        public ObservableCollection<ExecutionHeaders> Headers
        {
            get
            {
                if (_headers == null)
                {
                    _headers = new ObservableCollection<ExecutionHeaders>();
                }
                return _headers;
            }
            set
            {
                _headers = value;
                RaisePropertyChanged("Headers");
            }
        }

        public int NumberOfUniqueResultTypes
        {
            get { return _numberOfUniqueResultTypes; }
            set
            {
                _numberOfUniqueResultTypes = value;
                RaisePropertyChanged("NumberOfUniqueResultTypes");
            }
        }


        #endregion **endregion **

        #region ** regioned [Methods public] **

        /// <summary>
        /// Expects param to be a ResearchExecutionsSelectorModel; a wrong type or a failure while
        /// building the grid goes to ExceptionHandler instead of reaching the caller.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;

            try
            {
                _model = (ResearchExecutionsSelectorModel)param;
                fillPlaceHolders(_model.InputList);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "RRCVM.I(o p, s v)", param?.ToString(), visualStateName);
            }

            // Reached after the catch returns, so the busy flag is cleared on failure as well.
            IsBusy = false;
        }

        #endregion **endregion **

        #region ** regioned [Methods private] **

        /// <summary>
        /// Called only from the three-argument constructor, since the commands rely on the services
        /// that constructor stores.
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(this.Key));

            FinishCommand = new RelayCommand(async () =>
            {
                // Collects, in grid order, the summaries of selected cells, skipping cells that
                // have no summary.
                var excutionSummaries = ExecutionsPlaceHolders.Where(e => e.IsSelected).Where(e => e.WorkoutSummary != null).Select(e => e.WorkoutSummary);
                Model.OutputList = new ObservableCollection<ResearchWorkoutSummary>(excutionSummaries);

                if (Model.OutputList == null)
                    return;

                // The report categories model receives the same research and the collected
                // summaries.
                ResearchReportCategoriesModel model = new ResearchReportCategoriesModel(Model.Research, Model.OutputList);

                await navigationService.AwaitableNavigate("Views/ResearchReportCategoriesView.xaml", model, this.Key);
            });

            ShowWorkoutDetailsCommand = new RelayCommand<ExecutionPlaceHolder>(
                async (execution) =>
                {
                    // Runs only after the user confirms.
                    if (await dialogService.ShowYesNoMessage("showdetails") == DialogResponse.Yes)
                    {
                        IsBusy = true;
                        try
                        {

                            PatientLight patient = await therapistService.GetPatientLight(execution.PatientId);

                            // The workout id is read from the root of the decompressed results; a
                            // cell without a summary throws here, and the catch below only clears
                            // the busy flag.
                            long workoutId = (long)CompressionUtility.Unzip(execution.WorkoutSummary.xResultsSummary).Attribute("workoutId");

                            WorkoutReport workout = new WorkoutReport(await therapistService.GetPatientWorkout(execution.PatientId, workoutId));

                            WorkoutReportModel reportModel = new WorkoutReportModel(patient, workout);
                            // Opens the workout report view in its Report visual state.
                            await navigationService.AwaitableNavigate("Views/WorkoutReportView.xaml", reportModel, WorkoutReportVisualStates.Report.ToString(), this.Key);
                            IsBusy = false;
                        }
                        catch (Exception e)
                        {
                            IsBusy = false;
                        }

                    }
                });


            // After confirmation, removes the patient from the research group on the server and
            // then from the local input, and rebuilds the grid.
            RemovePatientCommand = new RelayCommand<PatientHeader>(
              async (patient) =>
              {
                  if (await dialogService.ShowYesNoMessage("removePatientFromResearch") == DialogResponse.Yes)
                  {
                      IsBusy = true;
                      try
                      {
                          // The server call and local removal happen only if the patient has at
                          // least one summary in the input.
                          var workoutSummary = Model.InputList.FirstOrDefault(e => e.PatientId == patient.PatientId);
                          if (workoutSummary != null)
                          {
                              await therapistService.RemovePatientFromResearchGroup(Model.Research.ID, patient.PatientId);
                              // ToList takes a snapshot because removing items from the collection
                              // while enumerating it directly would throw.
                              foreach (var summary in Model.InputList.Where(e => e.PatientId == patient.PatientId).ToList())
                              {
                                  Model.InputList.Remove(summary);
                              }
                              // Rebuilding recomputes the result-type count and the preselection
                              // for the remaining patients.
                              fillPlaceHolders(Model.InputList);
                              IsBusy = false;

                          }
                      }
                      catch (Exception e)
                      {
                          IsBusy = false;
                      }
                  }
              });

            // A cell is selected only when both its column header and its row header are selected;
            // this replaces the completeness-based preselection. First throws if a cell has no
            // matching header, which holds after fillPlaceHolders because headers and cells are
            // built together.
            UpdatePlaceHoldersSelectionsCommand = new RelayCommand(() =>
            {
                foreach (ExecutionPlaceHolder placeHolder in ExecutionsPlaceHolders)
                {
                    ExecutionHeaders header = Headers.First(e => e.ExecutionIndex == placeHolder.ExecutionIndex);
                    PatientHeader patientHeader = PatientsList.First(e => e.PatientId == placeHolder.PatientId);
                    placeHolder.IsSelected = header.IsSelected && patientHeader.IsSelected;
                }
                // Raised on the whole collection so views bound to it re-read the cells.
                RaisePropertyChanged("ExecutionsPlaceHolders");
            });

        }

        /// <summary>
        /// Builds an instance with a small, fixed set of patients and a partly deselected grid,
        /// without commands or services.
        /// </summary>
        public static ResearchExecutionsSelectorViewModel GetViewModelForBrochure()
        {
            var model = new ResearchExecutionsSelectorViewModel();
            // Clears the input of the model built by the constructor; that model is then replaced
            // below.
            model.Model.InputList.Clear();

            string executions = "<executions>\r\n  <execution workoutTemplateName='Workout' nextWorkoutDay='10' />\r\n  <execution workoutTemplateName='Workout' nextWorkoutDay='0' />\r\n</executions>";
            Research research = new Research("Research", "", executions, 123, "");
            ObservableCollection<ResearchWorkoutSummary> summaries = new ObservableCollection<ResearchWorkoutSummary>();
            Random rnd = new Random();
            // Two execution indices for four patients, pat, cat, mat and hat, added in that order,
            // with groups alternating A and B.
            for (int i = 0; i < 2; i++)
            {
                ResearchWorkoutSummary summaryPatient1G1 = new ResearchWorkoutSummary();
                summaryPatient1G1.PatientId = "pat";
                summaryPatient1G1.DeviationFromPlan = rnd.Next(-3, 3);
                summaryPatient1G1.ExecutionIndex = i;
                summaryPatient1G1.GroupId = "A";

                ResearchWorkoutSummary summaryPatient2G2 = new ResearchWorkoutSummary();
                summaryPatient2G2.PatientId = "cat";
                summaryPatient2G2.DeviationFromPlan = rnd.Next(-3, 3);
                summaryPatient2G2.ExecutionIndex = i;
                summaryPatient2G2.GroupId = "B";
                summaries.Add(summaryPatient1G1);
                summaries.Add(summaryPatient2G2);

                ResearchWorkoutSummary summaryPatient3G1 = new ResearchWorkoutSummary();
                summaryPatient3G1.PatientId = "mat";
                summaryPatient3G1.DeviationFromPlan = rnd.Next(-3, 3);
                summaryPatient3G1.ExecutionIndex = i;
                summaryPatient3G1.GroupId = "A";

                ResearchWorkoutSummary summaryPatient4G2 = new ResearchWorkoutSummary();
                summaryPatient4G2.PatientId = "hat";
                summaryPatient4G2.DeviationFromPlan = rnd.Next(-3, 3);
                summaryPatient4G2.ExecutionIndex = i;
                summaryPatient4G2.GroupId = "B";

                summaries.Add(summaryPatient3G1);
                summaries.Add(summaryPatient4G2);
            }

            model._model = new ResearchExecutionsSelectorModel(research, summaries);

            model.fillPlaceHolders(model.Model.InputList);


            // Rows keep first-appearance order, so indices 2 and 3 are mat and hat.
            model.PatientsList[2].IsSelected = false;
            model.PatientsList[3].IsSelected = false;
            // Applies the same header rule as UpdatePlaceHoldersSelectionsCommand, which this
            // instance lacks.
            foreach (var x in model.ExecutionsPlaceHolders)
            {
                ExecutionHeaders header = model.Headers.First(e => e.ExecutionIndex == x.ExecutionIndex);
                PatientHeader patientHeader = model.PatientsList.First(e => e.PatientId == x.PatientId);
                x.IsSelected = header.IsSelected && patientHeader.IsSelected;
            }

            return model;
        }


        #endregion

        #region ** IViewModel Interface **

        /// <summary>
        /// Both IViewModel navigation callbacks and Key simply pass through to the base class.
        /// </summary>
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
            get { return base.Key; }
        }

        #endregion

        #region VRViewModel constructor & IoC

        /// <summary>
        /// Used by dependency injection; the services are stored before InitializeCommands so the
        /// command bodies can use them, and then the instance passes itself to RegisterMe.
        /// </summary>
        public ResearchExecutionsSelectorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }

        #endregion
    }
}
