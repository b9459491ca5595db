using System;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerLogTests : PatientPanelTestBase
    {
        [Fact]
        public void LoginsAreInTheActivityLogAndAMailThatCannotGoIsInTheErrorLog()
        {
            LoginPatient();
            var log = Server.GetActivityLogMessages(UserType.Patient, PatientId, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), TherapistSession);
            var entry = Assert.Single(log);
            Assert.Equal(ActivityLogMessageType.LoggedIn.ToString(), entry.ActionType);

            // No SMTP host is set in the service's settings: the mail is not sent, and the error log says where.
            var fault = Assert.Throws<FaultException>(() => Server.SendEmail("anna@example.org", "Results", "Your results", TherapistSession));
            Assert.Equal(EvvanorExceptionType.EmailNotSent, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
            Assert.Equal("SendEmail", Scalar("SELECT Method FROM Errors"));

            // A period that ends before it starts is refused.
            fault = Assert.Throws<FaultException>(() => Server.GetActivityLogMessages(UserType.Any, null, DateTime.UtcNow, DateTime.UtcNow.AddHours(-1), TherapistSession));
            Assert.Equal(EvvanorExceptionType.BadDate, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }
    }
}
