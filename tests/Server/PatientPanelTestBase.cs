using System;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    /// <summary>
    /// The seeded offline server of OfflineServerTestBase with one patient, created by the therapist, whose name is
    /// kept encrypted as the clients send it; the patient panel's answers are read as the panel reads them.
    /// </summary>
    public abstract class PatientPanelTestBase : OfflineServerTestBase
    {
        protected const string PatientId = "patient1";
        protected const string PatientPassword = "PatientPass1";

        protected PatientPanelTestBase()
        {
            var patient = new Patient
            {
                ID = PatientId,
                Password = PatientPassword,
                EncryptedSharedData = PatientEncryptionUtility.EncryptSharedData(new PatientEncryptionUtility.SharedData { FirstName = "Anna", LastName = "Novak" }),
            };
            Server.CreatePatient(Serialization.SerializeToString(patient), PatientId, AdminId, TherapistId, TherapistId, TherapistSession);
        }

        /// <summary>
        /// The patient as the panel gets it from the login at home, with the session of its later calls.
        /// </summary>
        protected Patient LoginPatient()
        {
            return Serialization.FromString<Patient>(Server.LoginPatientHome(PatientId, PatientPassword, VRConsts.ProtocolVersion).ToString());
        }

        /// <summary>
        /// The kind of error of an Exception answer of the patient panel's operations.
        /// </summary>
        protected static EvvanorExceptionType ExceptionIn(XElement answer)
        {
            Assert.Equal("Exception", answer.Name.LocalName);
            return (EvvanorExceptionType)Enum.Parse(typeof(EvvanorExceptionType), answer.Value);
        }
    }
}
