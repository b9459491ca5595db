using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerSignInTests : PatientPanelTestBase
    {
        [Fact]
        public void ClientsOfTheServersProtocolAndOfATagSinceThePatientEncryptionPassOthersAreToldWhy()
        {
            Assert.Equal("OfflineServer", Server.GetServerName());
            Assert.True(Server.CheckAppVersion(1, VRConsts.ProtocolVersion));
            Assert.Equal("True", Server.CheckAppVersionEx(1, VRConsts.ProtocolVersion, "Therapist", "2025.1.0").Value);

            Assert.Equal(EvvanorExceptionType.ClientVersionTooLow, ExceptionIn(Server.CheckPatientPanelAppVersionEx(1, "2019.4.0", VRConsts.ProtocolVersion)));
            Assert.Equal(EvvanorExceptionType.TooOldClient, ExceptionIn(Server.CheckAppVersionEx(1, VRConsts.ProtocolVersion - 1, "Therapist", "2025.1.0")));
            Assert.Equal(EvvanorExceptionType.TooNewClient, ExceptionIn(XElement.Parse(Server.GetPatientPanelServerName(VRConsts.ProtocolVersion + 1))));
        }

        [Fact]
        public void APatientLogsInAtHomeOrByATrackerAWrongPasswordIsRefused()
        {
            var patient = LoginPatient();
            Assert.Equal(PatientId, patient.ID);
            Assert.Equal(patient.SessionToken, Scalar($"SELECT SessionToken FROM Patients WHERE PatientStringID = '{PatientId}'"));

            // The tracker gets the patient's id, the name decrypted from the patient's shared data and the institution.
            string firstName, lastName, adminId;
            Assert.Equal(PatientId, Server.LoginPatientByTracker(PatientId, PatientPassword, VRConsts.ProtocolVersion, out firstName, out lastName, out adminId));
            Assert.Equal(("Anna", "Novak", AdminId), (firstName, lastName, adminId));

            Assert.Equal(EvvanorExceptionType.LoginPasswordMissmatch, ExceptionIn(Server.LoginPatientHome(PatientId, "WrongPass1", VRConsts.ProtocolVersion)));

            // The patient's login is taken, another is free.
            Assert.True(Server.CheckLoginReservation(PatientId, TherapistSession));
            Assert.False(Server.CheckLoginReservation("patient2", TherapistSession));
        }

        [Fact]
        public void TheMobileAppChecksItsSessionAndReportsItsErrors()
        {
            Assert.True(Server.CheckSession(TherapistSession));
            Assert.False(Server.CheckSession(new SessionInfo { Type = UserType.Therapist, UserId = TherapistId, SessionToken = "forged", ProtocolVer = VRConsts.ProtocolVersion }));
            Assert.False(Server.CheckSession(new SessionInfo { Type = UserType.Therapist, UserId = "nobody", SessionToken = "forged", ProtocolVer = VRConsts.ProtocolVersion }));

            Server.LogError("Mobile app", "crashed on start");
            Assert.Contains("crashed on start", Scalar("SELECT ErrorMessage FROM Errors WHERE Method = 'LogError' AND Param1 = 'Mobile app'"));
        }
    }
}
