/*
 * Wraps one therapeutic task result, together with its patient id, workout id, workout XML
 * metadata and an optional movie URI, as the common base for analysis models. The static factory
 * reads two statistic series from the result and picks a concrete subclass by task id. It then
 * passes the series and the metadata to that subclass's constructor, which stores them here.
 */
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using System;
using System.Xml.Linq;
using System.Linq;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Helpers.AnalyzeHelpers
{
    public abstract class BaseAnalyzeModel
    {
        protected string _patientId;
        protected long _workoutId;
        protected Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults _therapeuticTask;
        protected XElement _xMetaData;
        protected Uri _moviePath;
        public bool CanceledEdit { get; set; }

        /// <summary>
        /// Task id 128 yields a multitest model and task id 149 a steptest model; any other id
        /// throws ArgumentException.
        /// </summary>
        public static BaseAnalyzeModel CreateUsingAdapterToOldConstructor(Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTaskResults, Patient patient)
        {
            // Single throws unless exactly one statistic matches. These lookups run before the
            // switch, so an unsupported task with a missing series throws
            // InvalidOperationException instead of ArgumentException.
            var qx = therapeuticTaskResults.Statistics.Single(x => x.StatisticCategory == StatisticCategories._950_TherapeuticTask && x.StatisticType == 14);
            var qy = therapeuticTaskResults.Statistics.Single(x => x.StatisticCategory == StatisticCategories._950_TherapeuticTask && x.StatisticType == 15);
            // Null when no statistic is a movie; throws if more than one is.
            var moviePath = therapeuticTaskResults.Statistics.SingleOrDefault(stat => stat.IsMovie)?.MoviePath;

            switch (therapeuticTaskResults.TherapeuticTask.Id)
            {
                case 128:
                    // The series go in as qy then qx, the reverse of the steptest order below.
                    return new AnalyzeMultitestModel(new MultitestReportParts(qy.DataPoints.ToList(), qx.DataPoints.ToList(), patient.BodyWeight),
                        patient.ID, therapeuticTaskResults.WorkoutId, therapeuticTaskResults, therapeuticTaskResults.WorkoutReport.Workout.XMetadata,
                        string.IsNullOrEmpty(moviePath) ? null : new Uri(moviePath));
                case 149:
                    // The workout id here comes from WorkoutReport.WorkoutId, not from the
                    // results' own WorkoutId.
                    return new AnalyzeSteptestModel(new System.Collections.Generic.List<System.Collections.Generic.List<Evvanor.VR.WebServicesClient.Server.DataPointEx>>{ qx.DataPoints.ToList(), qy.DataPoints.ToList() },
                        patient.ID, therapeuticTaskResults.WorkoutReport.WorkoutId, therapeuticTaskResults, therapeuticTaskResults.WorkoutReport.Workout.XMetadata,
                        string.IsNullOrEmpty(moviePath) ? null : new Uri(moviePath));
                default:
                    throw new ArgumentException("Task not for analysis");
            }
        }

        /// <summary>
        /// Stores every argument as given, with no null or range checks.
        /// </summary>
        public BaseAnalyzeModel(string patientId, long workoutId, Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults therapeuticTask, XElement xMetaData, Uri moviePath = null)
        {
            _patientId = patientId;
            _workoutId = workoutId;
            _therapeuticTask = therapeuticTask;
            _xMetaData = xMetaData;
            _moviePath = moviePath;
        }        

        public string PatientId
        {
            get { return _patientId; }
        }

        public long WorkoutId
        {
            get { return _workoutId; }
        }

        public Evvanor.VR.WebServicesClient._TrainingRoom.TherapeuticTaskResults TherapeuticTask
        {
            get { return _therapeuticTask; }
        }

        /// <summary>
        /// Metadata and movie path can be replaced after construction; the ids and the task cannot.
        /// </summary>
        public XElement XMetaData
        {
            get { return _xMetaData; }
            set { _xMetaData = value; }
        }

        public Uri MoviePath
        {
            get { return _moviePath; }
            set { _moviePath = value; }
        }
    }
}
