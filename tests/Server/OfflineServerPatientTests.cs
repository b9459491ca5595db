using System;
using System.Linq;
using System.ServiceModel;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerPatientTests : OfflineServerTestBase
    {
        [Fact]
        public void PatientsAreCreatedUpdatedListedSuspendedAndKeepSettingsAgreementsAndGDPRAnExistingIdIsRefused()
        {
            var gdpr = new AgreementAcceptanceInfo { UserId = "patient1", AgreementAcceptance = new AgreementAcceptance { Type = "GDPR", Version = "1", Date = new DateTime(2024, 1, 2) } };
            Server.CreatePatientWithAgreements(Serialization.SerializeToString(NewPatient("patient1")), "patient1", AdminId, TherapistId, new[] { gdpr }, TherapistSession);
            Server.CreatePatient(Serialization.SerializeToString(NewPatient("patient2")), "patient2", AdminId, TherapistId, TherapistId, TherapistSession);

            var changed = NewPatient("patient1");
            changed.EncryptedSharedData = "shared data 2";
            Server.UpdatePatient(Serialization.SerializeToString(changed), TherapistId, AdminId, TherapistId, TherapistSession);
            var patient = Server.getPatient("patient1");
            Assert.Equal("shared data 2", patient.EncryptedSharedData);
            Assert.Equal("GDPR", patient.Agreements.Single().Type);
            Assert.Equal(TherapistId, Server.GetPatientLight(AdminId, "patient1", TherapistSession).AssignedTherapistId);

            // A suspended patient leaves the list of active patients.
            Assert.True(Server.SetPatientSusepension(AdminId, "patient2", true, TherapistSession));
            Assert.Equal(new[] { "patient1" }, Server.getPatientLights(false, TherapistId).Select(p => p.ID));
            Assert.Equal(new[] { "patient1", "patient2" }, Server.getPatientLights(true, TherapistId).Select(p => p.ID).OrderBy(id => id));

            Server.UpdatePatientSettings("patient1", "<Sound>off</Sound>", "Sound", TherapistSession);
            Assert.Equal("<Sound>off</Sound>", Server.GetPatientSettings("patient1", "Sound", TherapistSession));

            Server.DeliverAgreement(MinimalDataToIdentifyUserInDatabase.GetMinimalUserData(UserType.Patient, "patient2"), new[] { gdpr }, TherapistSession);
            Assert.Equal("1", Server.getPatient("patient2").Agreements.Single().Version);
            Server.MarkGDPRInformationAsDelivered(MinimalDataToIdentifyUserInDatabase.GetMinimalUserData(UserType.Therapist, TherapistId), TherapistSession);
            Assert.Equal("GDPR_InformationDelivered", Scalar("SELECT ActionType FROM Logs ORDER BY LogID DESC"));

            var fault = Assert.Throws<FaultException>(() => Server.CreatePatient(Serialization.SerializeToString(NewPatient("patient1")), "patient1", AdminId, TherapistId, TherapistId, TherapistSession));
            Assert.Equal(EvvanorExceptionType.ServerErrorEntityAlreadyExists, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }

        private static Patient NewPatient(string id)
        {
            return new Patient { ID = id, Password = "PatientPass1", xSettings = "<Settings><Sound>on</Sound></Settings>", EncryptedSharedData = "shared data", BirthDate = new DateTime(1950, 5, 6) };
        }
    }
}
