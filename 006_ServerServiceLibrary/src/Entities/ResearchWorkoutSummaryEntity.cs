/*
 * Stores the results of one execution of a study by one patient, in the admin's partition. The row
 * key joins research id, patient id and execution index, for example "researchResults_12_p1_3".
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ResearchWorkoutSummaryEntity : TableEntity
    {
        public ResearchWorkoutSummaryEntity() : base()
        { }

        public ResearchWorkoutSummaryEntity(string adminID, 
            long researchId, string patientId, int executionIndex, string groupId, byte[] xResults, int deviationFromPlan)
            : base(adminID, "researchResults" + "_" + researchId + "_" + patientId + "_" + executionIndex)
        {
            ExecutionIndex = executionIndex;
            this.xResults = xResults;
            DeviationFromPlan = deviationFromPlan;
            GroupId = groupId;
            PatientId = patientId;
        }

        /// <summary>
        /// Refreshes the results, deviation and patient id only; GroupId, ExecutionIndex and the
        /// keys keep their current values.
        /// </summary>
        public void AssignProperties(ResearchWorkoutSummary researchWorkoutSummary)
        {
            xResults = researchWorkoutSummary.xResultsSummary;
            DeviationFromPlan = researchWorkoutSummary.DeviationFromPlan;
            PatientId = researchWorkoutSummary.PatientId;
        }

        public ResearchWorkoutSummary ConvertToResearchWorkoutSummary()
        {
            // The constructor takes its arguments in a different order from this class's own:
            // results, execution index, group, patient, deviation.
            return new ResearchWorkoutSummary(xResults, ExecutionIndex, GroupId, PatientId, DeviationFromPlan);
        }


        //xml
        public byte[] xResults { get; set; }

        public int DeviationFromPlan { get; set; }

        public string GroupId { get; set; }

        public string PatientId { get; set; }

        public int ExecutionIndex { get; set; }
    }
}
