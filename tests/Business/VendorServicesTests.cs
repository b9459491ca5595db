using System.Linq;
using System.Threading.Tasks;
using Evvanor.Common;
using Evvanor.VR.Business.AppAdmin;
using Evvanor.VR.Business.AppDistributor;
using Evvanor.VR.Business.AppProducer;
using Evvanor.VR.Business.AppSupplier;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using Entities = Evvanor.VR.Entities;
using EvvanorException = Evvanor.VR.Entities.EvvanorException;

namespace Evvanor.Tests.Business
{
    /// <summary>
    /// The panels of the admin, the producer, a supplier and a distributor signing in to the hosted server.
    /// </summary>
    public class VendorServicesTests : ClientTestBase
    {
        private static IServer Server => InstanceFactory.GetInstance<IServer>();

        [Fact]
        public async Task TheAdminSignsInAndListsTheTherapistsAWrongPasswordIsRefused()
        {
            var adminService = new AdminService(Server, Dialogs);
            await Assert.ThrowsAsync<EvvanorException>(() => adminService.LoginAdmin(AdminId, "WrongPass1"));
            Assert.Equal(new[] { "InvalidLoginOrPassword" }, Dialogs.Shown);

            Assert.Equal(AdminId, (await adminService.LoginAdmin(AdminId, AdminPassword)).ID);
            Assert.Contains(await adminService.GetAllTherapists(), t => t.ID == TherapistId);
        }

        [Fact]
        public async Task TheProducerAddsASupplierWhoAddsADistributorWhoReadsItsAdmin()
        {
            // The producer's account, which the producer's own installation brings.
            base.Server.CommitProducer(new Entities.Producer { Password = "ProducerPass1", FirstName = "Pro" }, SessionOf(base.Server.LoginAdmin(AdminId, AdminPassword)));

            var producer = new ProducerService(Server, Dialogs);
            await producer.Login("ProducerPass1");
            await producer.CreateSupplier(new Supplier { ID = "supplier1", Password = "SupplierPass1", InstitutionName = "Supplies", xAllowedModules = "<Modules />" });
            Assert.Equal("supplier1", Assert.Single(await producer.GetSuppliers()).ID);

            var supplier = new SupplierService(Server, Dialogs);
            await supplier.Login("supplier1", "SupplierPass1");
            await supplier.CreateDistributor(new Distributor { ID = "distributor1", Password = "DistributorPass1", InstitutionName = "Dist", Country = "CZ" });
            Assert.Equal("distributor1", Assert.Single(await supplier.GetDistributors()).ID);

            await Assert.ThrowsAsync<EvvanorException>(() => new DistributorService(Server, Dialogs).Login("distributor1", "WrongPass1"));
            Assert.Equal(new[] { "InvalidLoginOrPassword" }, Dialogs.Shown);
            var distributor = new DistributorService(Server, Dialogs);
            await distributor.Login("distributor1", "DistributorPass1");
            Assert.Equal("Clinic", (await distributor.GetAdmin(AdminId)).InstitutionName);
        }

        [Fact]
        public async Task AnOrderIsCreatedPaidAndListed()
        {
            var session = SessionOf(base.Server.LoginAdmin(AdminId, AdminPassword));
            base.Server.CreateSupplier(new Entities.Supplier { ID = "supplier1", Password = "SupplierPass1", InstitutionName = "Supplies", xAllowedModules = "<Modules />" }, session);
            base.Server.CreateDistributor(new Entities.Distributor { ID = "distributor1", Password = "DistributorPass1", InstitutionName = "Dist", Country = "CZ" }, session);
            await new DistributorService(Server, Dialogs).Login("distributor1", "DistributorPass1");

            var trade = new TradeService();
            await trade.CreateOrder(new Order { ClientId = "distributor1", ClientType = UserType.Distributor, VendorId = "supplier1", VendorType = UserType.Supplier, xOrderBody = "<Products />" });
            var order = Assert.Single(await trade.GetOrders("supplier1", UserType.Supplier, "distributor1", UserType.Distributor, OrderStatus.None));
            await trade.MarkOrderAsPaid(order);

            Assert.NotNull(Assert.Single(await trade.GetOrders("supplier1", UserType.Supplier, "", UserType.Distributor, OrderStatus.None)).MarkedAsPaid);
        }
    }
}
