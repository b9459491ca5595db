using System.Linq;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerLoginTests : OfflineServerTestBase
    {
        [Fact]
        public void TherapistLogsInWithTheLicencePasswordAndGetsASessionAWrongPasswordIsRefused()
        {
            Assert.Equal(TherapistId, Therapist.ID);
            Assert.Equal(AdminId, Therapist.AdminID);
            Assert.False(string.IsNullOrEmpty(Therapist.SessionToken));
            Assert.Equal(Therapist.SessionToken, Scalar($"SELECT SessionToken FROM Therapists WHERE TherapistStringID = '{TherapistId}'"));
            Assert.Equal("LoggedIn", Scalar($"SELECT ActionType FROM Logs WHERE UserID = '{TherapistId}'"));

            // The session lets the therapist in, a made-up one does not.
            Assert.Equal(TherapistId, Server.GetTherapist(AdminId, TherapistId, TherapistSession).ID);
            var forged = SessionOf(Therapist);
            forged.SessionToken = "forged";
            var refusal = Assert.Throws<FaultException>(() => Server.GetTherapist(AdminId, TherapistId, forged));
            Assert.Equal(EvvanorExceptionType.WrongSessionInfo, EvvanorException.GetEvvanorExceptionTypeFromFaultException(refusal));

            // A wrong password is refused with the fault of a login/password mismatch.
            var fault = Assert.Throws<FaultException>(() => Server.loginTherapist(TherapistId, "WrongPass1"));
            Assert.Equal(EvvanorExceptionType.LoginPasswordMissmatch, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }

        [Fact]
        public void WithoutASentinelKeyTheLoginIsRefusedWheneverItChecksTheKey()
        {
            // LoginTherapist checks the key on about every second call (by the clock's ticks; under Mono on every call).
            var refusals = Enumerable.Range(0, 20).Select(_ => Record.Exception(() => Server.LoginTherapist(TherapistId, TherapistPassword)))
                .OfType<EvvanorException>().ToList();

            Assert.NotEmpty(refusals);
            Assert.All(refusals, e => Assert.Equal(EvvanorExceptionType.BadVersion, e.Type));
        }
    }
}
