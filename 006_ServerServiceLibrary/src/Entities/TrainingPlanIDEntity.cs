/*
 * Every instance addresses the same row, partition "IDCounter" and row "trainingPlanID", which
 * holds one int.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class TrainingPlanIDEntity : TableEntity
    {
        public TrainingPlanIDEntity()
            : base("IDCounter", "trainingPlanID") { }


        public int ID { get; set; }
    }
}
