using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Helpers
{
    /// <summary>
    /// A user being edited in its manager screen: a snapshot of its values is taken before the edit and put back
    /// when the edit is cancelled or the server refuses it (the screens keep showing the same object).
    /// </summary>
    public class EditableUser
    {
        private Dictionary<PropertyInfo, object> snapshot;

        public EditableUser(User user)
        {
            User = user;
        }

        public User User { get; }

        public bool CanceledEdit { get; set; }

        public virtual void CreateSnapshot()
        {
            snapshot = TakeValues(User);
        }

        public virtual void RestoreToSnapshot()
        {
            PutValues(snapshot, User);
        }

        /// <summary>
        /// The values of the object's writable properties.
        /// </summary>
        protected static Dictionary<PropertyInfo, object> TakeValues(object source)
        {
            return source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p, p => p.GetValue(source));
        }

        protected static void PutValues(Dictionary<PropertyInfo, object> values, object target)
        {
            if (values == null)
            {
                return;
            }

            foreach (var value in values)
            {
                value.Key.SetValue(target, value.Value);
            }
        }
    }

    /// <summary>
    /// A patient being edited, with the entry of the patients list that shows it.
    /// </summary>
    public class EditablePatient : EditableUser
    {
        private Dictionary<PropertyInfo, object> patientLightSnapshot;

        public EditablePatient(Patient patient, PatientLight patientLight)
            : base(patient)
        {
            PatientLight = patientLight;
        }

        public Patient Patient => (Patient)User;

        public PatientLight PatientLight { get; }

        public override void CreateSnapshot()
        {
            base.CreateSnapshot();
            patientLightSnapshot = PatientLight == null ? null : TakeValues(PatientLight);
        }

        public override void RestoreToSnapshot()
        {
            base.RestoreToSnapshot();
            PutValues(patientLightSnapshot, PatientLight);
        }
    }
}
