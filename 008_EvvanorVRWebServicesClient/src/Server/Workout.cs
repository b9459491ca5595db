using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A workout planned for a patient: a workout template to play on a patient-panel instance at TimePlanned
    /// (ticks, which also serve as its id), and once played its results.
    /// XML: &lt;workout Id PatientPanelInstanceId AdminID TherapistID [TimeFinished] [PreplayDuration]&gt;&lt;WorkoutTemplate .../&gt;...
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Workout
    {
        private WorkoutTemplate _workoutTemplate;

        public Workout()
        {
        }

        public Workout(string xWorkoutTemplate, long timePlanned, string adminId, string therapistId, Guid patientPanelInstanceId, PreplayDurationPreset preplayDuration)
        {
            this.xWorkoutTemplate = xWorkoutTemplate;
            TimePlanned = timePlanned;
            AdminID = adminId;
            TherapistID = therapistId;
            PatientPanelInstanceId = patientPanelInstanceId;
            PreplayDurationString = preplayDuration.ToString();
        }

        public Workout(XElement xWorkout)
        {
            TimePlanned = (long)xWorkout.Attribute("Id");
            PatientPanelInstanceId = (Guid?)xWorkout.Attribute("PatientPanelInstanceId") ?? Guid.Empty;
            AdminID = (string)xWorkout.Attribute("AdminID");
            TherapistID = (string)xWorkout.Attribute("TherapistID");
            TimeFinished = (long?)xWorkout.Attribute("TimeFinished") ?? 0;
            PreplayDurationString = (string)xWorkout.Attribute("PreplayDuration");
            xWorkoutTemplate = xWorkout.Element("WorkoutTemplate")?.ToString();
            XElement xMetadataElement = xWorkout.Elements().FirstOrDefault(e => e.Name != "WorkoutTemplate" && e.Name != "data");
            xMetadata = xMetadataElement?.ToString();
            xResultsSummary = xWorkout.Element("data")?.ToString();
        }

        [DataMember]
        public long TimePlanned { get; set; }

        [DataMember]
        public long TimeFinished { get; set; }

        [DataMember]
        public string AdminID { get; set; }

        [DataMember]
        public string TherapistID { get; set; }

        [DataMember]
        public Guid PatientPanelInstanceId { get; set; }

        [DataMember]
        public string PreplayDurationString { get; set; }

        [DataMember]
        public string xWorkoutTemplate
        {
            get { return _xWorkoutTemplate; }
            set { _xWorkoutTemplate = value; _workoutTemplate = null; }
        }
        private string _xWorkoutTemplate;

        [DataMember]
        public string xResultsSummary { get; set; }

        [DataMember]
        public string xResults { get; set; }

        [DataMember]
        public string xMetadata { get; set; }

        public long ID
        {
            get { return TimePlanned; }
        }

        public DateTime DatePlanned
        {
            get { return new DateTime(TimePlanned); }
        }

        public DateTime DateFinished
        {
            get { return new DateTime(TimeFinished); }
        }

        public bool IsFinished
        {
            get { return TimeFinished > 0; }
        }

        public PreplayDurationPreset PreplayDuration
        {
            get { return StaticHelpers.ParseEnum(PreplayDurationString, PreplayDurationPreset.None); }
        }

        /// <summary>
        /// The template read from xWorkoutTemplate, with this workout as its parent.
        /// </summary>
        public WorkoutTemplate WorkoutTemplate
        {
            get
            {
                if (_workoutTemplate == null && !string.IsNullOrEmpty(xWorkoutTemplate))
                {
                    _workoutTemplate = new WorkoutTemplate(xWorkoutTemplate, this);
                }

                return _workoutTemplate;
            }
        }

        public XElement XMetadata
        {
            get { return string.IsNullOrEmpty(xMetadata) ? null : XElement.Parse(xMetadata); }
        }

        /// <summary>
        /// True while the workout was made from an id alone (its template is still to be loaded).
        /// </summary>
        public bool IsUninitializedAndNeedsUpdatingWorkoutTemplate
        {
            get { return string.IsNullOrEmpty(xWorkoutTemplate); }
        }

        public bool IsResearchWorkout
        {
            get { return ResearchId != 0; }
        }

        /// <summary>Id of the research this workout is an execution of, or 0.</summary>
        public long ResearchId
        {
            get { return (long?)XWorkoutTemplateAttribute("ResearchId") ?? 0; }
        }

        public int ResearchExecutionIndex
        {
            get { return (int?)XWorkoutTemplateAttribute("ResearchExecutionIndex") ?? 0; }
        }

        public string Serialize()
        {
            XElement xWorkout = new XElement("workout",
                new XAttribute("Id", TimePlanned),
                new XAttribute("PatientPanelInstanceId", PatientPanelInstanceId),
                new XAttribute("AdminID", AdminID ?? string.Empty),
                new XAttribute("TherapistID", TherapistID ?? string.Empty),
                TimeFinished == 0 ? null : new XAttribute("TimeFinished", TimeFinished),
                PreplayDurationString == null ? null : new XAttribute("PreplayDuration", PreplayDurationString));
            foreach (string part in new[] { xWorkoutTemplate, xResultsSummary, xMetadata }.Where(p => !string.IsNullOrEmpty(p)))
            {
                xWorkout.Add(XElement.Parse(part));
            }

            return xWorkout.ToString();
        }

        public Workout Copy()
        {
            Workout copy = (Workout)MemberwiseClone();
            copy._workoutTemplate = null;
            return copy;
        }

        private XAttribute XWorkoutTemplateAttribute(string name)
        {
            return string.IsNullOrEmpty(xWorkoutTemplate) ? null : XElement.Parse(xWorkoutTemplate).Attribute(name);
        }

        /// <summary>
        /// A sample finished workout of a sample template with the name, for the screens' design-time data.
        /// </summary>
        public static Workout FakeWorkout(DateTime date, string workoutTemplateName, bool isFinished = true)
        {
            return new Workout(WorkoutTemplate.FakeWorkoutTemplate(workoutTemplateName).Serialize(), date.Ticks, "admin", "therapist", Guid.Empty, PreplayDurationPreset.None)
            {
                TimeFinished = isFinished ? date.Ticks : 0
            };
        }

        /// <summary>
        /// How much of the workout was done, in percent: the Completeness its results summary gives (0 when there is none).
        /// </summary>
        public int Completeness
        {
            get
            {
                if (string.IsNullOrEmpty(xResultsSummary) || !xResultsSummary.TrimStart().StartsWith("<"))
                {
                    return 0;
                }

                return (int?)XElement.Parse(xResultsSummary).DescendantsAndSelf().Attributes("Completeness").FirstOrDefault() ?? 0;
            }
        }

        /// <summary>
        /// The preplay as the workout keeps it (PreplayDurationString).
        /// </summary>
        public static string GetPreplayDurationString(PreplayDurationPreset preplayDuration)
        {
            return preplayDuration.ToString();
        }

        /// <summary>
        /// How long the preplay lasts; none for no preplay and for the one the therapist ends.
        /// </summary>
        public static int GetPreplayDurationInSeconds(PreplayDurationPreset preplayDuration)
        {
            switch (preplayDuration)
            {
                case PreplayDurationPreset.s20:
                    return 20;
                case PreplayDurationPreset.s30:
                    return 30;
                case PreplayDurationPreset.AtLeast1Minute:
                    return 60;
                case PreplayDurationPreset.Part1Minute30:
                    return 90;
                default:
                    return 0;
            }
        }

        public void ChangeXWorkoutTemplate(string newXWorkoutTemplate)
        {
            xWorkoutTemplate = newXWorkoutTemplate;
        }

        /// <summary>
        /// The day the calendar shows the workout on: the day it was done, else the day it is planned for.
        /// </summary>
        public DateTime DateInCalendar
        {
            get { return IsFinished ? DateFinished : DatePlanned; }
        }

        /// <summary>
        /// Finished, missed (planned for a day gone by) or planned.
        /// </summary>
        public WorkoutState WorkoutState
        {
            get
            {
                if (IsFinished)
                {
                    return WorkoutState.finished;
                }

                return DatePlanned.Date < DateTime.Today ? WorkoutState.missed : WorkoutState.planned;
            }
        }

        public bool IsSelected { get; set; }
    }
}
