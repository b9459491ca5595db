using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Builds the XML bodies (xData) of therapist tasks.
    /// </summary>
    public static class XmlGenerators
    {
        /// <summary>
        /// The body of a research task: which research, execution and group it belongs to, whose it is, and the
        /// workout that completed it (0 until one does).
        /// </summary>
        public static XElement GenerateResearchTaskBody(long researchId, int executionIndex, string groupId, string patientId, long workoutId)
        {
            return new XElement("xData",
                new XAttribute("ResearchId", researchId),
                new XAttribute("ExecutionIndex", executionIndex),
                new XAttribute("GroupId", groupId),
                new XAttribute("PatientId", patientId),
                new XAttribute("WorkoutId", workoutId));
        }

        /// <summary>
        /// The body of an analysis task: the therapeutic task to analyse (by the time it started), its workout and patient.
        /// </summary>
        public static XElement GenerateAnalysisTaskBody(long therapeuticTaskTimeStarted, long workoutId, string patientId)
        {
            return new XElement("xData",
                new XAttribute("TherapeuticTaskTimeStarted", therapeuticTaskTimeStarted),
                new XAttribute("WorkoutId", workoutId),
                new XAttribute("PatientId", patientId));
        }

        /// <summary>
        /// The execution index of a research task, read from its body.
        /// </summary>
        public static int GetResearchExecutionIndexFromTherapistTaskXData(this string xData)
        {
            return (int)XElement.Parse(xData).Attribute("ExecutionIndex");
        }
    }
}
