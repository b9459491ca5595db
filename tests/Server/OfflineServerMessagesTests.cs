using System;
using System.Linq;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerMessagesTests : PatientPanelTestBase
    {
        [Fact]
        public void TherapistAndPatientExchangeMessagesAndThePatientsReadingIsKept()
        {
            const string hello = "<Message From=\"therapist1\">How is the arm?</Message>";
            const string reply = "<Message From=\"patient1\">Better</Message>";
            Server.CommitMessageFromTherapist(hello, PatientId, AdminId, 1, TherapistSession);
            var patientSession = SessionOf(LoginPatient());

            var received = Server.GetMessagesFromPatient(PatientId, 10, patientSession);
            Assert.Equal(new[] { hello }, received.Elements("Item").Select(e => e.Value));
            Assert.Equal("true", Server.CommitMessageFromPatient(reply, PatientId, AdminId, 2, patientSession).Value);
            Assert.Equal(new[] { hello, reply }, Server.GetMessagesFromTherapist(PatientId, AdminId, 10, TherapistSession));

            // The patient read the therapist's message after it came.
            var info = Server.GetMessagesInfo(PatientId, patientSession);
            Assert.True((DateTime)info.Attribute("LastTimeMessageRead") >= (DateTime)info.Attribute("LastTimeMessageRecived"));

            patientSession.SessionToken = "forged";
            Assert.Equal(EvvanorExceptionType.WrongSessionInfo, ExceptionIn(Server.CommitMessageFromPatient(reply, PatientId, AdminId, 3, patientSession)));
            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM Messages"));
        }
    }
}
