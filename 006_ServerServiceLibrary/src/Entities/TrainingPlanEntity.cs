/*
 * Stores a training plan's xSummary and ID under one of three key schemes (producer-wide, per
 * admin, or per admin and therapist) and converts it back to a TrainingPlan.
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class TrainingPlanEntity : TableEntity
    {
        public TrainingPlanEntity() { }
        /// <summary>
        /// The ID is padded to eight digits, so ID 42 gives "trainingPlan_00000042", and IDs of up
        /// to eight digits sort in numeric order.
        /// </summary>
        public TrainingPlanEntity(TrainingPlan trainingPlan)
            : base("producer", string.Format("trainingPlan_{0:00000000}", trainingPlan.ID))
        {
            AssignProperties(trainingPlan);
        }
        public TrainingPlanEntity(TrainingPlan trainingPlan, string adminID)
            : base(adminID, string.Format("trainingPlan_admin_{0:00000000}", trainingPlan.ID))
        {
            AssignProperties(trainingPlan);
        }
        public TrainingPlanEntity(TrainingPlan trainingPlan, string adminID, string therapistID)
            : base(adminID, string.Format("trainingPlan_therapist_{0}_{1:00000000}", therapistID, trainingPlan.ID))
        {
            AssignProperties(trainingPlan);
        }

        public void AssignProperties(TrainingPlan trainingPlan)
        {
            xSummary = trainingPlan.xSummary;

            Id = trainingPlan.ID;
        }
        public TrainingPlan ConvertToTrainingPlan()
        {
            // string.Empty fills the third constructor argument, which this entity does not store.
            return new TrainingPlan(Id, xSummary, string.Empty);
        }


        public int Id { get; set; }
        public string xSummary { get; set; }
    }
}
