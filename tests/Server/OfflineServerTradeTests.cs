using System;
using System.ServiceModel;
using Evvanor.VR.Entities;
using Xunit;

namespace Evvanor.Tests.Server
{
    /// <summary>
    /// What the producer, supplier and distributor panels keep on the server: suppliers, distributors, exclusivities,
    /// the producer, orders and documents.
    /// </summary>
    public class OfflineServerTradeTests : OfflineServerTestBase
    {
        [Fact]
        public void SuppliersDistributorsAndExclusivitiesAreKeptAndAnOrderIsCreatedPaidAndListed()
        {
            var session = SessionOf(Server.LoginAdmin(AdminId, AdminPassword));

            Server.CommitProducer(new Producer { Password = "ProducerPass1", FirstName = "Pro" }, session);
            Server.CreateSupplier(new Supplier { ID = "supplier1", Password = "SupplierPass1", InstitutionName = "Supplies", xAllowedModules = "<Modules />" }, session);
            Server.CreateDistributor(new Distributor { ID = "distributor1", Password = "DistributorPass1", InstitutionName = "Dist", Country = "CZ" }, session);
            var passwordHash = Scalar("SELECT PasswordHash FROM Distributors");
            Server.UpdateDistributor(new Distributor { ID = "distributor1", InstitutionName = "Dist CZ", Country = "CZ" }, session);
            Server.CreateOrUpdateExclusivity(new Exclusivity { Country = "CZ", Module = "3", DistributorId = "distributor1" }, session);

            Assert.Equal("Pro", Scalar("SELECT FirstName FROM Producers WHERE ID = 'producer'"));
            Assert.Equal("<Modules />", Assert.Single(Server.GetSuppliers(session)).xAllowedModules);
            var distributor = Assert.Single(Server.GetDistributors(session));
            Assert.Equal("Dist CZ <xInventory />", distributor.InstitutionName + " " + distributor.xInventory);
            Assert.Equal(passwordHash, Scalar("SELECT PasswordHash FROM Distributors"));
            Assert.Equal("distributor1", Scalar("SELECT DistributorId FROM Exclusivities WHERE Country = 'CZ' AND Module = '3'"));

            // The distributor orders from the supplier; the order is paid and then listed and in the supplier's sales report.
            long orderId = Server.CreateOrder(new Order { ClientId = "distributor1", ClientType = UserType.Distributor, VendorId = "supplier1",
                VendorType = UserType.Supplier, xOrderBody = "<Products />" }, session);
            Server.OrderMarkAsPaid(new Order { OrderId = orderId }, session);

            var order = Assert.Single(Server.GetOrders("supplier1", UserType.Supplier, session, "distributor1", UserType.Distributor));
            Assert.Equal(orderId, order.OrderId);
            Assert.NotNull(order.MarkedAsPaid);
            Assert.Empty(Server.GetOrders("supplier1", UserType.Supplier, session, "someone else", UserType.Distributor));
            Assert.Equal(orderId, Assert.Single(Server.GetOrdersForSalesReport("supplier1", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), session)).OrderId);
            Assert.Equal("<Products />", Server.GetOrder("distributor1", UserType.Distributor, "supplier1", UserType.Supplier, orderId, session).xOrderBody);

            // A login already taken is refused; a removed distributor is gone.
            var fault = Assert.Throws<FaultException>(() => Server.CreateDistributor(new Distributor { ID = "distributor1", Password = "Other1" }, session));
            Assert.Equal(EvvanorExceptionType.LoginInUse, EvvanorException.GetEvvanorExceptionTypeFromFaultException(fault));
            Server.RemoveDistributor(distributor, session);
            Assert.Empty(Server.GetDistributors(session));
        }

        [Fact]
        public void APatientsDocumentIsKeptUnderItsIdCreatedOnceAndModifiedOnEverySave()
        {
            var documentId = default(DocumentId);
            Assert.Null(Server.GetDocument("patient1", documentId, TherapistSession));

            Server.SaveDocument("patient1", new Document { Content = "<Consent />" }, documentId, TherapistSession);
            var first = Server.GetDocument("patient1", documentId, TherapistSession);
            Server.SaveDocument("patient1", new Document { Content = "<Consent Signed=\"true\" />" }, documentId, TherapistSession);
            var second = Server.GetDocument("patient1", documentId, TherapistSession);

            Assert.Equal("<Consent Signed=\"true\" />", second.Content);
            Assert.Equal(first.TimeCreated, second.TimeCreated);
            Assert.True(second.TimeLastModified > first.TimeLastModified);
            Assert.Null(Server.GetDocument("patient2", documentId, TherapistSession));
        }
    }
}
