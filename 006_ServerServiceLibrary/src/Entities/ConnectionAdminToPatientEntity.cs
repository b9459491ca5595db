/*
 * Stores the link between an admin and one patient as a table row, keyed by the admin ID and by
 * "connection_patient_" plus the patient ID. The constructor copies the patient's names and
 * encrypted data, fills the tracking dates with StaticHelpers.VeryOldDate, stamps CreationTime and
 * starts the therapist task string from DatabaseHelpers.GetInitialValue. ConvertToPatientLight
 * builds the lighter patient view and parses that task string back. WriteEntity sends the status
 * columns only for a newly built entity.
 */
using Evvanor.Common.Utility;
using static Evvanor.Common.Utility.ActiveTherapistTasks;
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class ConnectionAdminToPatientEntity : TableEntity
    {
        /// <summary>
        /// Set only by the patient constructor; a row read from the table has it false.
        /// </summary>
        bool hasJustBeenCreated;
        public ConnectionAdminToPatientEntity() { }
        /// <summary>
        /// Example: admin "A1" and patient ID "42" give partition "A1" and row
        /// "connection_patient_42".
        /// </summary>
        public ConnectionAdminToPatientEntity(string adminID, Patient p, string assignedTherapist)
            : base(adminID, string.Format("connection_patient_{0}", p.ID))
        {
            hasJustBeenCreated = true;
            var currentTime = DateTime.UtcNow;
            FirstName = p.FirstName;
            LastName = p.LastName;

            PatientId = p.ID;

            LastWorkoutTime = StaticHelpers.VeryOldDate;

            FlagDismissedTime = StaticHelpers.VeryOldDate;

            AssignedTherapistId = assignedTherapist;
            HomeTherapyActiveTo = StaticHelpers.VeryOldDate;
            LastMessageRecivedTime = StaticHelpers.VeryOldDate;
            CreationTime = currentTime;

            EncryptedInstitutionOnlyData = p.EncryptedInstitutionOnlyData;
            EncryptedSharedData = p.EncryptedSharedData;
            // The task list is stored here as a string and is only parsed back in
            // ConvertToPatientLight.
            xActiveTherapistTasks = DatabaseHelpers.GetInitialValue();
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string PatientId { get; set; }
        public string AssignedTherapistId { get; set; }

        public string EncryptedSharedData { get; set; }
        public string EncryptedInstitutionOnlyData { get; set; }


        public PatientLight ConvertToPatientLight()
        {
            return new PatientLight
            {
                FirstName = FirstName,
                LastName = LastName,
                ID = PatientId,
                HomeTherapyActiveTo = HomeTherapyActiveTo,
                LastWorkoutTime = LastWorkoutTime,
                IsFlagged = IsFlagged,
                FlagDismissedTime = FlagDismissedTime,
                IsSuspended = IsSuspended,
                AssignedTherapistId = AssignedTherapistId,
                LastMessageRecivedTime = LastMessageRecivedTime,
                CreationTime = CreationTime,
                EncryptedInstitutionOnlyData = EncryptedInstitutionOnlyData,
                EncryptedSharedData = EncryptedSharedData,
                ActiveTherapistTasks = DatabaseHelpers.ParseFromDatabase(xActiveTherapistTasks)
            };
        }

        public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
        {
            IDictionary<string, EntityProperty> properties = base.WriteEntity(operationContext);
            // For a loaded entity the therapy, workout, flag, suspension, message, creation and
            // task columns are dropped, so an update writes only the names, IDs, assigned
            // therapist and encrypted data.
            if (!hasJustBeenCreated)
            {
                properties.Remove(nameof(HomeTherapyActiveTo));
                properties.Remove(nameof(LastWorkoutTime));
                properties.Remove(nameof(IsFlagged));
                properties.Remove(nameof(FlagDismissedTime));
                properties.Remove(nameof(IsSuspended));
                properties.Remove(nameof(LastMessageRecivedTime));
                properties.Remove(nameof(CreationTime));
                properties.Remove(nameof(xActiveTherapistTasks));
            }
            return properties;
        }

        public DateTime HomeTherapyActiveTo { get; set; }
        public DateTime LastWorkoutTime { get; set; }
        /// <summary>
        /// IsFlagged and IsSuspended start false, since the constructor leaves them at their
        /// defaults.
        /// </summary>
        public bool IsFlagged { get; set; }
        public DateTime FlagDismissedTime { get; set; }
        public bool IsSuspended { get; set; }
        public DateTime LastMessageRecivedTime { get; set; }
        DateTime _creationTime;
        public DateTime CreationTime
        {
            get
            {
                // A row without a CreationTime reads back as StaticHelpers.VeryOldDate rather than
                // DateTime.MinValue.
                if (_creationTime == DateTime.MinValue)
                {
                    _creationTime = StaticHelpers.VeryOldDate;
                }
                return _creationTime;
            }
            set { _creationTime = value; }
        }

        public string xActiveTherapistTasks { get; set; }

    }
}
