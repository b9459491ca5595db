using System.Configuration;
using Evvanor.Common;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class PatientPanelOperationsTests : PatientPanelTestBase
    {
        [Fact]
        public void ThePanelRecordsTheGDPRInformationDeliveredAndAsksForItByMailAPanelOfAnOldProtocolIsTurnedAway()
        {
            var session = SessionOf(LoginPatient());
            Assert.Equal("true", Server.MarkGDPRInformationAsDeliveredFromPatientPanel(PatientId, session).Value);
            Assert.Equal(PatientId, Scalar("SELECT UserID FROM Logs WHERE ActionType = 'GDPR_InformationDelivered'"));

            // The GDPR document is made, but no SMTP host is set to send it; the service's settings outlive the making.
            Assert.Equal(EvvanorExceptionType.EmailNotSent, ExceptionIn(Server.SendPatientsGDPRDocumentViaMail("anna@example.org", "en", session)));
            Assert.Equal("127.0.0.1", ConfigurationManager.AppSettings["AgentIP"]);

            session.ProtocolVer = VRConsts.ProtocolVersion - 1;
            Assert.Equal(EvvanorExceptionType.TooOldClient, ExceptionIn(Server.SendEmailFromPatientPanel("anna@example.org", "Hello", "Text", session)));
        }
    }
}
