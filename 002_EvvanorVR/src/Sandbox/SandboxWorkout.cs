/*
 * Holds one patient's Workout beside its full results XML, whose Resources, Tasks, Workout and
 * Summary elements are read on demand. TimePlanned serves as the workout's ID. GetWorkout returns
 * a copy whose xResults comes from the element picked by a type string, and SetXResults writes
 * back the element picked the same way. When FullXWorkoutResults is null, reads give empty values
 * and writes do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxWorkout : SandboxObjectContainer<Workout>
    {
        public string PatientId { get; }

        public XElement FullXWorkoutResults { get; set; }

        public SandboxWorkout(Workout workout, string patientId)
        {
            SetContent(workout);
            PatientId = patientId;
        }

        public SandboxWorkout(XElement xWorkout, string patientId)
        {
            // The Workout is built from the XML directly, so no CopyObject call happens here.
            _content = new Workout(xWorkout);
            PatientId = patientId;
        }

        public long WorkoutId => GetWorkoutId(_content);
        /// <summary>
        /// Finished means TimeFinished is positive; zero counts as not finished.
        /// </summary>
        public bool IsFinished => _content.TimeFinished > 0;

        public DateTime DatePlanned => new DateTime(_content.DatePlanned.Ticks);
        public DateTime DateFinished => new DateTime(_content.DateFinished.Ticks);


        public string xMetadata
        {
            get => _content.xMetadata;
            set => _content.xMetadata = value;
        }

        /// <summary>
        /// A missing results XML or Resources element gives an empty list instead of null.
        /// </summary>
        public List<XElement> Resources => FullXWorkoutResults?.Element("Resources")?.Elements().ToList() ??
                                           new List<XElement>();

        public List<XElement> AnalysisTasks => FullXWorkoutResults?.Element("Tasks")?.Elements("Task").ToList() ??
                                                   new List<XElement>();

        public string XResultsCompleted
        {
            get => FullXWorkoutResults?.Element("Workout")?.Value ?? "";
            set
            {
                var result = FullXWorkoutResults?.Element("Workout");
                // Without a Workout element the value is dropped and no element is created.
                if (result != null)
                    result.Value = value;
            }
        }

        public string XResultsSummary
        {
            get => FullXWorkoutResults?.Element("Summary")?.Value ?? "";
            set
            {
                var result = FullXWorkoutResults?.Element("Summary");
                if (result != null)
                    result.Value = value;
            }
        }

        public XElement XResultsSummaryUnzipped => CompressionUtility.Unzip(XResultsSummary);

        public byte[] XResultsSummaryCompressed
        {
            get
            {
                // An empty summary gives an empty array; otherwise the text is base64-decoded, so
                // non-base64 text throws FormatException.
                if (string.IsNullOrEmpty(XResultsSummary)) return new byte[0];
                return Convert.FromBase64String(XResultsSummary);
            }
        }

        public Workout GetWorkout(string xResultsType)
        {
            var workout = GetContent();
            // Matching is exact and case-sensitive, so only "completed", "summary" or "empty" are
            // accepted. The change lands on the copy from GetContent, so the stored workout keeps
            // its own xResults.
            switch (xResultsType)
            {
                case "completed":
                    workout.xResults = XResultsCompleted;
                    break;
                case "summary":
                    workout.xResults = XResultsSummary;
                    break;
                case "empty":
                    workout.xResults = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return workout;
        }

        public void SetXResults(string xResults, string xResultsType)
        {
            switch (xResultsType)
            {
                case "completed":
                    XResultsCompleted = xResults;
                    break;
                case "summary":
                    // Summary results go both to the stored workout and to the Summary element,
                    // while completed results go only to the XML.
                    _content.xResults = xResults;
                    XResultsSummary = xResults;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public byte[] GetResourceValue(string resourceId)
        {
            if (!Resources.Any()) return new byte[0];

            // The first direct child of Resources whose Id attribute equals resourceId is used. No
            // resources or no match gives an empty array.
            var resource = Resources.FirstOrDefault(r => r.Attribute("Id").Value.Equals(resourceId));
            if (resource == null) return new byte[0];

            return Convert.FromBase64String(resource.Value);
        }

        public static long GetWorkoutId(Workout workout)
        {
            // Two workouts with the same TimePlanned therefore share an ID.
            return workout.TimePlanned;
        }

        protected override Workout CopyObject(Workout objectToCopy)
        {
            return objectToCopy.Copy();
        }
    }
}
