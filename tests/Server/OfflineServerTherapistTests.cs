using System.Linq;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerTherapistTests : OfflineServerTestBase
    {
        [Fact]
        public void TherapistsAreCreatedUpdatedListedAndRemovedAnExistingLoginIsRefused()
        {
            var created = new Therapist { ID = "therapist2", AdminID = AdminId, Password = "NewPass22", FirstName = "Jana", LastName = "Nova", Language = "cs", Email = "jana@example.org", Mobile = "", Phone = "" };
            Server.CreateTherapist(created, TherapistSession);
            Assert.Equal("therapist2", Server.loginTherapist("therapist2", "NewPass22").ID);

            created.LastName = "Novakova";
            Server.UpdateTherapist(created, TherapistSession);
            Assert.Equal("Novakova", Server.GetTherapist(AdminId, "therapist2", TherapistSession).LastName);
            Assert.Equal(new[] { TherapistId, "therapist2" }, Server.GetTherapists(AdminId, TherapistSession).Select(t => t.ID).OrderBy(id => id));

            Server.RemoveTherapist(AdminId, "therapist2", TherapistSession);
            Assert.Equal(new[] { TherapistId }, Server.GetTherapists(AdminId, TherapistSession).Select(t => t.ID));
            Assert.Equal("DeletedTherapist", Scalar("SELECT ActionType FROM Logs WHERE ActionParameters = 'modifiedUserID: therapist2' ORDER BY LogID DESC"));

            var fault = Assert.Throws<FaultException>(() => Server.CreateTherapist(new Therapist { ID = TherapistId, AdminID = AdminId, Password = "Other1234" }, TherapistSession));
            Assert.Equal(EvvanorExceptionType.ExistingUserLogin, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }
    }
}
