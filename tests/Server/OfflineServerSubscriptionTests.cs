using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    /// <summary>
    /// The admin's subscription, its patient-panel instances and their modules, from just behind the Sentinel check
    /// (the database is bound to the key the licence came with, hardware id 4242).
    /// </summary>
    public class OfflineServerSubscriptionTests : OfflineServerTestBase
    {
        [Fact]
        public void AModuleTakenOffAnInstanceAwaitsDeletionFromTheKeyAndThenReturnsToItsDistributor()
        {
            var session = SessionOf(Server.LoginAdmin(AdminId, AdminPassword));
            var globalId = Guid.NewGuid().ToString();
            Server.CreateDistributor(new Distributor { ID = "distributor1", Password = "DistributorPass1" }, session);
            // The subscription a licence brings: an instance with module 3 of the distributor.
            Scalar("UPDATE Admins SET xSubscription = '" + new XElement("Subscription", new XAttribute("AdminId", AdminId), new XElement("PatientPanelInstances",
                new XElement("PatientPanelInstance", new XAttribute("GlobalId", globalId),
                    new XElement("ModuleIds", new XElement("int", new XAttribute("DistributorId", "distributor1"), new XAttribute("IsDemo", false), 3))))) + "'");

            Assert.Equal(AdminId, Server.GetAdminThatUsesGivenSentinel(HardwareId, session).ID);
            Assert.Null(Server.GetAdminThatUsesGivenSentinel(HardwareId + 1, session));

            Server.RemoveModuleFromSubscription("3", false, globalId, AdminId, session);
            var xInstance = XElement.Parse(Server.GetAdminSubscription(AdminId, VRConsts.ProtocolVersion)).Descendants("PatientPanelInstance").Single();
            Assert.Empty(xInstance.Element("ModuleIds").Elements());
            Assert.Equal("3", (string)xInstance.Element("AwaitingDeletedModules").Element("Product").Attribute("id"));

            // Once the key holds nothing of it, the module is back in the distributor's inventory and the return is logged.
            Server.ReturnAllAwaitingDeletedModules(AdminId, session);
            Assert.Equal("1", (string)XElement.Parse(Server.GetDistributors(session).Single().xInventory).Element("Product").Attribute("licenses"));
            var giveback = Assert.Single(Server.GetReturnsOfProductsToDistributor("distributor1", session));
            Assert.Equal(AdminId + " 3", giveback.AdminId + " " + (string)giveback.xModulesToReturn.Element("Product").Attribute("id"));
            Assert.Empty(XElement.Parse(Server.GetAdminSubscription(AdminId, VRConsts.ProtocolVersion)).Descendants("Product"));

            // An instance the subscription does not have is refused; what needs the key is refused without one; no billing here.
            var fault = Assert.Throws<FaultException>(() => Server.RemoveModuleFromSubscription("3", false, Guid.NewGuid().ToString(), AdminId, session));
            Assert.Equal(EvvanorExceptionType.InvalidRequestData, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
            fault = Assert.Throws<FaultException>(() => Server.ActivateOfflineServer(AdminId, HardwareId, session));
            Assert.Equal(EvvanorExceptionType.NotPresent, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
            fault = Assert.Throws<FaultException>(() => Server.ReturnDeletedModulesToDistributor(AdminId, "<ModulesToReturn />", HardwareId));
            Assert.Equal(EvvanorExceptionType.InvalidSentinelKey, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
            fault = Assert.Throws<FaultException>(() => Server.GetAdminZOHOSubscription(AdminId, session));
            Assert.Equal(EvvanorExceptionType.NotAllowed, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
        }
    }
}
