/*
 * Wraps a PatientLight that is either copied from an existing one or built from a full Patient
 * plus an assigned therapist ID. In both cases the stored ID ends up in sandbox form through
 * SandboxPatient.CreateSandboxId. Date getters return new DateTime values built from ticks. The
 * active task list is changed by converting it to its database string form, editing that string,
 * and parsing the result back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.Common.Utility;
using static Evvanor.Common.Utility.ActiveTherapistTasks;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxPatientLight : SandboxObjectContainer<PatientLight>
    {
        public SandboxPatientLight(PatientLight patientLight)
        {
            SetContent(patientLight);
            _content.ID = SandboxPatient.CreateSandboxId(_content.ID);
        }

        public SandboxPatientLight(Patient patient, string assignedTherapistId)
        {
            // A single UtcNow reading is shared, so FlagDismissedTime and CreationTime are exactly
            // equal. The other three dates start at StaticHelpers.VeryOldDate.
            var now = DateTime.UtcNow;
            var patientLight = new PatientLight
            {
                LastWorkoutTime = StaticHelpers.VeryOldDate,
                FlagDismissedTime = now,
                CreationTime = now,
                HomeTherapyActiveTo = StaticHelpers.VeryOldDate,
                LastMessageRecivedTime = StaticHelpers.VeryOldDate,
            };

            SetContent(patientLight);
            AssignSharedProperties(patient, assignedTherapistId);
            // This must run after AssignSharedProperties, which overwrites ID with the patient's
            // ID as given; prefixing first would be undone.
            _content.ID = SandboxPatient.CreateSandboxId(_content.ID);
        }

        public string ID => _content.ID;

        public string AssignedTherapistId => _content.AssignedTherapistId;

        public bool IsSuspended
        {
            get => _content.IsSuspended;
            set => _content.IsSuspended = value;
        }

        public DateTime LastMessageRecivedTime
        {
            get => new DateTime(_content.LastMessageRecivedTime.Ticks);
            set => _content.LastMessageRecivedTime = value;
        }


        public DateTime LastWorkoutTime
        {
            get => new DateTime(_content.LastWorkoutTime.Ticks);
            set => _content.LastWorkoutTime = value;
        }

        public bool IsFlagged
        {
            get => _content.IsFlagged;
            set => _content.IsFlagged = value;
        }

        public DateTime FlagDismissedTime
        {
            get => new DateTime(_content.FlagDismissedTime.Ticks);
            set => _content.FlagDismissedTime = value;
        }

        public void AssignSharedProperties(Patient from, string assignedTherapistId)
        {
            // Copies the ID as given, without calling CreateSandboxId, so a direct call outside
            // the constructor leaves an unprefixed ID unless the patient's ID already had one.
            _content.ID = from.ID;
            _content.FirstName = from.FirstName;
            _content.LastName = from.LastName;
            _content.ExtId = from.ExtId;
            _content.ExtId2 = from.ExtId2;
            _content.AssignedTherapistId = assignedTherapistId;
        }

        public void UpdateActiveTherapistTasks(List<long> tasksToAdd = null, List<long> tasksToRemove = null)
        {
            // The collection is replaced with a new ObservableCollection rather than edited in
            // place, so handlers attached to the old collection see no change.
            var active = DatabaseHelpers.SerializeToDatabase(_content.ActiveTherapistTasks);
            var updated = DatabaseHelpers.UpdateList(active, tasksToAdd, tasksToRemove);
            _content.ActiveTherapistTasks = new System.Collections.ObjectModel.ObservableCollection<long>(
                DatabaseHelpers.ParseFromDatabase(updated));
        }

        protected override PatientLight CopyObject(PatientLight objectToCopy)
        {
            var result = Serialization.FromString<PatientLight>(Serialization.SerializeToString(objectToCopy));
            result.OnDeserialize();
            return result;
        }
    }
}
