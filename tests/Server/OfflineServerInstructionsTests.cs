using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    public class OfflineServerInstructionsTests : OfflineServerTestBase
    {
        [Fact]
        public void TheAdminsInstructionsAreCreatedUpdatedListedAndRemovedOnlyInAValidSession()
        {
            int kept = Server.CreateInstructions(AdminId, "Lift the arm", TherapistSession);
            int removed = Server.CreateInstructions(AdminId, "Sit still", TherapistSession);
            Server.UpdateInstructions(AdminId, kept.ToString(), "Lift both arms", TherapistSession);
            Server.RemoveInstructions(AdminId, removed.ToString(), TherapistSession);

            // As the parameter of instructions reads them: Instructions elements with Value and Id.
            var instructions = Assert.Single(XElement.Parse(Server.GetAdminInstructions(AdminId, TherapistSession)).Elements("Instructions"));
            Assert.Equal("Lift both arms", (string)instructions.Attribute("Value"));
            Assert.Equal(kept, (int)instructions.Attribute("Id"));

            var forged = SessionOf(Therapist);
            forged.SessionToken = "forged";
            var fault = Assert.Throws<FaultException>(() => Server.CreateInstructions(AdminId, "Jump", forged));
            Assert.Equal(EvvanorExceptionType.WrongSessionInfo, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM Instructions"));
        }
    }
}
