/*
 * Adds last-execution information about a therapeutic task to a task-factory view model, computed
 * from a patient's report categories. WorkoutSegmentTTF creates a TaskLastExecutionModel only when
 * patient results are supplied. In that case it also subscribes to the base Changed event, so each
 * change re-applies the current task to the model and raises PropertyChanged for the four derived
 * properties. TaskLastExecutionModel finds the report category that matches the task's category
 * and checks that the task's config occurs there. It then keeps, for each statistic type, the last
 * score component with that config.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class WorkoutSegmentTTF : TherapeuticTaskFactory
    {
        private TaskLastExecutionModel TaskLastExecutionModel { get; set; }
        
        public WorkoutSegmentTTF(TherapeuticTask therapeuticTask, Contracts.NavigationKeys key, PatientPanelInstance ppiToBeUsed = null, List<ReportCategory> patientResults = null)
            : base(therapeuticTask, key, ppiToBeUsed)
        {
            // Without patient results, no model is created and no Changed handler is attached, so
            // every last-execution property returns its empty default.
            if(patientResults != null)
            {
                TaskLastExecutionModel = new TaskLastExecutionModel(TherapeuticTask, patientResults);
                UpdateTaskLastExecutionModelBasedFields();

                Changed += UpdateTaskLastExecutionModel;
            }
        }

        /// <summary>
        /// Generates sample summary results from bundled workout resources. It builds an instance
        /// for the first element of the last workoutSegment, using that element's TherapeuticTaskId
        /// and InstanceId attributes.
        /// </summary>
        public static WorkoutSegmentTTF Fake()
        {
            var temp = System.Xml.Linq.XElement.Parse(Evvanor.Common.CommonResources.sampleWorkoutTemplate_2020_02_21_isaasi1982);
            var results = System.Xml.Linq.XElement.Parse(Evvanor.Common.CommonResources.sampleWorkoutResults_2020_02_21_isaasi1982);
            var bytes = Evvanor.Common.Utility.WorkoutResultsGenerator.GenerateAsPatientPanel(results, temp, DateTime.Now.AddDays(-1), 100, "a", "t", "sample", "patient", "sample").Element("patient").Element("Results").Element("Summary").Value;
            var categories = WebServicesClient.Server.ReportCategory.CreateReportCategories(new System.Collections.ObjectModel.ObservableCollection<byte[]> { Convert.FromBase64String(bytes) });
            new WorkoutSegment(new WorkoutTemplate(), new Device(HardwareType.VRUsb), Guid.Empty);
            var col2 = results.Elements("workoutSegment").Last().Elements().First();
            int id = (int)col2.Attribute("TherapeuticTaskId");
            Guid instanceId = (Guid)col2.Attribute("InstanceId");
            return new WorkoutSegmentTTF(new TherapeuticTask(col2.Element("statistics"), HardwareType.VRUsb, id, instanceId), Contracts.NavigationKeys.None, null, categories.ToList());
        }
        
        public System.Xml.Linq.XElement xTTToolTipHelper
        {
            get
            {
                return new System.Xml.Linq.XElement("");
            }
        }

        #region Functional Methods
        /// <summary>
        /// Hidden for the mapping task, for the Research and Walkingtransfering task types, and
        /// when no model exists. The other derived properties use this as their guard before
        /// touching the model.
        /// </summary>
        public bool IsLastExecutionInfoVisible 
        {
            get 
            {
                const int mappingTaskId = 145;
                if (TherapeuticTask.Id == mappingTaskId)
                {
                    return false;
                }

                if (TherapeuticTask.TaskType == Shared.TherapeuticTaskTypes.Research)
                {
                    return false;
                }

                if (TherapeuticTask.TaskType == Shared.TherapeuticTaskTypes.Walkingtransfering)
                {
                    return false;
                }

                if (TaskLastExecutionModel == null)
                {
                    return false;
                }

                return TaskLastExecutionModel != null;
            }
        }

        public bool IsAnyScore
        {
            get
            {
                if (!IsLastExecutionInfoVisible)
                {
                    return false;
                }

                return TaskLastExecutionModel.IsAnyScore;
            }
        }

        /// <summary>
        /// Returns a new collection on each read, so bindings get a snapshot rather than the
        /// model's own list.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TaskLastScoreInfo> TaskLastScores
        {
            get
            {
                if (!IsLastExecutionInfoVisible)
                {
                    return new System.Collections.ObjectModel.ObservableCollection<TaskLastScoreInfo>();
                }

                return new System.Collections.ObjectModel.ObservableCollection<TaskLastScoreInfo> (TaskLastExecutionModel.TaskLastScores);
            }
        }

        /// <summary>
        /// Counts whole calendar days between today and the first score's date, ignoring time of
        /// day, so a score from the previous evening gives 1. int.MinValue marks the hidden case.
        /// If the info is visible but there are no scores, the model's LastPerformed is
        /// DateTime.MinValue and the result is the number of days since year 1.
        /// </summary>
        public int LastPerformed
        {
            get
            {
                if (!IsLastExecutionInfoVisible)
                {
                    return int.MinValue;
                }

                return (DateTime.Now.Date - TaskLastExecutionModel.LastPerformed.Date).Days; 
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Changed handler: passes the current TherapeuticTask to the model, which rebuilds its
        /// scores, and then notifies bindings.
        /// </summary>
        private void UpdateTaskLastExecutionModel(object sender, EventArgs e)
        {
            TaskLastExecutionModel.UpdateTherapeuticTask(TherapeuticTask);
            UpdateTaskLastExecutionModelBasedFields();
        }

        private void UpdateTaskLastExecutionModelBasedFields()
        {
            RaisePropertyChanged("IsLastExecutionInfoVisible");
            RaisePropertyChanged("IsAnyScore");
            RaisePropertyChanged("LastPerformed");
            RaisePropertyChanged("TaskLastScores");
        }
        #endregion
    }

    public class TaskLastExecutionModel
    {
        private List<TaskLastScoreInfo> _taskLastScores;

        #region Properties
        private WebServicesClient.Server.TherapeuticTask Task { get; set; }
        private List<WebServicesClient.Server.ReportCategory> PatientResults { get; set; }
        /// <summary>
        /// Never returns null, because a null backing list is replaced by an empty one when read.
        /// </summary>
        public List<TaskLastScoreInfo> TaskLastScores
        {
            get
            {
                if(_taskLastScores == null)
                {
                    _taskLastScores = new List<TaskLastScoreInfo>();
                }

                return _taskLastScores;
            }

            set
            {
                _taskLastScores = value;
            }
        }
        public bool IsAnyScore 
        {
            get
            {
                return TaskLastScores.Any();
            }
        }
        /// <summary>
        /// Date of the first stored score, which follows the order in which StatisticTypes was
        /// walked; DateTime.MinValue when there are no scores.
        /// </summary>
        public DateTime LastPerformed 
        {
            get
            {
                if (!IsAnyScore)
                {
                    return DateTime.MinValue;
                }

                return TaskLastScores.First().Date; 
            }
        }
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// patientResults must not be null. Categories whose Type casts to 900 are dropped. An
        /// empty list leaves PatientResults null, which later yields no scores.
        /// </summary>
        public TaskLastExecutionModel(WebServicesClient.Server.TherapeuticTask task, List<WebServicesClient.Server.ReportCategory> patientResults)
        {
            if(patientResults.Any())
            {
                PatientResults = patientResults.Where(c => (int)c.Type != 900).ToList();
            }

            UpdateTherapeuticTask(task);
        }
        #endregion

        #region Functional Methods
        public void UpdateTherapeuticTask(WebServicesClient.Server.TherapeuticTask task)
        {
            Task = task;
            UpdateTaskLastScores();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Always starts from an empty list. It stops early with no scores when there are no
        /// results, when no category matches Task.Category, or when that category has no config
        /// whose Id equals Task.Config. Otherwise each statistic type adds its last same-config
        /// score component, paired with a StatisticBaseInfo built from its parent type and id.
        /// Types without such components are skipped.
        /// </summary>
        private void UpdateTaskLastScores()
        {
            TaskLastScores = new List<TaskLastScoreInfo>();

            if(PatientResults == null)
            {
                return;
            }

            var taskCategory =  PatientResults.FirstOrDefault(c => c.Type == Task.Category);
            if(taskCategory == null)
            {
                return;
            }

            if(taskCategory.AllConfigs.All(c => c.Id != Task.Config))
            {
                return;
            }

            foreach (var statistic in taskCategory.StatisticTypes)
            {
                var scoreComponents = statistic.GetSameConfigScoreComponents(Task.Config);

                if (scoreComponents.Any())
                {
                    var taskLastScore = new TaskLastScoreInfo
                    {
                        Score = scoreComponents.Last(),
                        Statistic = new StatisticBaseInfo(statistic.ParentType, statistic.Id)
                    };

                    TaskLastScores.Add(taskLastScore);
                }
            }
        }
        #endregion
    }
}
