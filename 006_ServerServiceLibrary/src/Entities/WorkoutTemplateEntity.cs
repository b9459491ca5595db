/*
 * Stores a workout template's xBody and Id under a producer-wide, per-admin or
 * per-admin-and-therapist row key, following the same scheme as training plans, and converts back
 * to a WorkoutTemplate.
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class WorkoutTemplateEntity : TableEntity
    {
        #region Constructors

        public WorkoutTemplateEntity() { }

        #region Clone constructor

        /// <summary>
        /// Id 7 gives partition "producer" and row "workoutTemplate_00000007"; padding to eight
        /// digits keeps such IDs in numeric order.
        /// </summary>
        public WorkoutTemplateEntity(WorkoutTemplate workoutTemplate)
            : base("producer", string.Format("workoutTemplate_{0:00000000}", workoutTemplate.Id))
        {
            AssignProperties(workoutTemplate);
        }

        #endregion  //Clone constructor

        public WorkoutTemplateEntity(WorkoutTemplate workoutTemplate, string adminID)
			: base(adminID, string.Format("workoutTemplate_admin_{0:00000000}", workoutTemplate.Id))
        {
			AssignProperties(workoutTemplate);
        }
        /// <summary>
        /// The therapist ID comes before the padded Id, so all of one therapist's templates share a
        /// row-key prefix within the admin's partition.
        /// </summary>
        public WorkoutTemplateEntity(WorkoutTemplate workoutTemplate, string adminID, string therapistID)
            : base(adminID, string.Format("workoutTemplate_therapist_{0}_{1:00000000}", therapistID, workoutTemplate.Id))
        {
            AssignProperties(workoutTemplate);
        }

        #endregion  //Constructors

        #region Methods

        public void AssignProperties(WorkoutTemplate workoutTemplate)
        {
            xBody = workoutTemplate.xBody;

            Id = workoutTemplate.Id;
        }
        public WorkoutTemplate ConvertToWorkoutTemplate()
        {
            return new WorkoutTemplate(Id, xBody);
        }

        #endregion  //Methods

        #region Properties

        public string xBody { get; set; }
        public int Id { get; set; }

        #endregion  //Properties
    }
}
