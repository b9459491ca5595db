/*
 * Every instance addresses the same row, partition "IDCounter" and row "workoutTemplateID", which
 * holds one int.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class WorkoutTemplateIDEntity : TableEntity
    {
        public WorkoutTemplateIDEntity()
            : base("IDCounter", "workoutTemplateID") { }

      
        public int ID { get; set; }
    }
}
