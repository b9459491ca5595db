using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppAdmin;
using Evvanor.VR.Business.AppDistributor;
using Evvanor.VR.Business.AppProducer;
using Evvanor.VR.Business.AppSupplier;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppDistributor;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppAdmin;
using Evvanor.VR.ViewModel.AppDistributor;
using Evvanor.VR.ViewModel.AppProducer;
using Evvanor.VR.ViewModel.AppSupplier;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using static Evvanor.Tests.ViewModel.ScreenTestHelpers;
using Entities = Evvanor.VR.Entities;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The admin, producer, supplier and distributor panels over the hosted server: each signs in on the login screen
    /// (a wrong password refused) and opens its main list from its dashboard; the admin adds a therapist.
    /// </summary>
    public class PanelScreensTests : ClientTestBase
    {
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "evvanor-panels-" + Guid.NewGuid().ToString("N"));
        private readonly ScreenNavigationService pages = new ScreenNavigationService();
        private readonly LoginViewModel login;

        public PanelScreensTests()
        {
            var server = InstanceFactory.GetInstance<IServer>();
            var session = SessionOf(base.Server.LoginAdmin(AdminId, AdminPassword));
            base.Server.CommitProducer(new Entities.Producer { Password = "ProducerPass1", FirstName = "Pro" }, session);
            base.Server.CreateSupplier(new Entities.Supplier { ID = "supplier1", Password = "SupplierPass1", InstitutionName = "Supplies", xAllowedModules = "<Modules><int>3</int></Modules>" }, session);
            base.Server.CreateDistributor(new Entities.Distributor { ID = "distributor1", Password = "DistributorPass1", InstitutionName = "Dist", Country = "CZ" }, session);
            InstanceFactory.RegisterInstance(XElement.Parse("<Modules><Module id=\"3\"><Hardware /><TherapeuticTasks /></Module></Modules>"), InstanceFactoryElements.AllModulesFromDB.ToString());

            var sharedService = InstanceFactory.GetInstance<ISharedService>();
            var settingsService = SettingsService.GetSettingsServiceForTests(sharedService, settingsFolder);
            InstanceFactory.RegisterInstance<INavigationService>(pages);
            InstanceFactory.RegisterInstance<ISettingsService>(settingsService);
            InstanceFactory.RegisterInstance<IAdminService>(new AdminService(server, Dialogs));
            InstanceFactory.RegisterInstance<IDistributorService>(new DistributorService(server, Dialogs));
            new SupplierService(server, Dialogs);
            new ProducerService(server, Dialogs);
            InstanceFactory.RegisterType<ITherapistService, TherapistService>();
            InstanceFactory.RegisterInstance<User>(null);
            InstanceFactory.RegisterInstance<MainViewModel>(null);

            login = new LoginViewModel(pages, Dialogs, sharedService, settingsService);
            login.Initialize(null);
        }

        /// <summary>
        /// Signs in on the login screen as the panel; the main window's view model is made once the panel is chosen.
        /// </summary>
        private void SignIn(UserType panel, string name, string password)
        {
            if (InstanceFactory.GetInstance<MainViewModel>() == null)
            {
                login.PanelType = panel;
                new MainViewModel(pages, InstanceFactory.GetInstance<ISharedService>(), InstanceFactory.GetInstance<ISettingsService>(), Dialogs);
            }
            login.IsAgreementChecked = true;
            login.Login = name;
            login.PasswordEncrypted = SymmetricEncryptor.Encrypt(password);
            login.LoginCommand.Execute(null);
            WaitUntil(() => !login.IsBusy);
        }

        private void SignInAfterAWrongPassword(UserType panel, string name, string password, string dashboard)
        {
            SignIn(panel, name, "WrongPass1");
            Assert.NotEmpty(Dialogs.Shown);
            Assert.Null(InstanceFactory.GetInstance<User>());

            SignIn(panel, name, password);
            Assert.Equal(dashboard, pages.Pages.Last());
        }

        [Fact]
        public void TheAdminAddsATherapistWhoCanSignInWithTheGeneratedPassword()
        {
            SignIn(UserType.Admin, AdminId, AdminPassword);
            var adminService = InstanceFactory.GetInstance<IAdminService>();
            var therapists = new TherapistsViewModel(pages, Dialogs, adminService);
            therapists.Initialize(null);
            WaitUntil(() => !therapists.IsBusy);
            Assert.Contains(therapists.Therapists, t => t.ID == TherapistId);

            string password = null;
            pages.SubPages["SharedViews/TherapistManagerView.xaml"] = model =>
            {
                var manager = new TherapistManagerViewModel(pages, Dialogs, adminService, InstanceFactory.GetInstance<ITherapistService>(), InstanceFactory.GetInstance<ISharedService>());
                manager.Initialize(model, "Create");
                var therapist = ((TherapistManagerModel)model).TherapistToManage;
                therapist.ID = "therapist2";
                therapist.FirstName = "Eva";
                therapist.LastName = "Nova";
                password = manager.Password;
                manager.PasswordConfirmation = "Other" + password;
                manager.CommitTherapistCommand.Execute(null);
                Assert.Equal("passwordsDoNotMatch", Dialogs.Shown.Last());
                manager.PasswordConfirmation = password;
                manager.CommitTherapistCommand.Execute(null);
            };
            therapists.AddTherapistCommand.Execute(null);
            WaitUntil(() => !therapists.IsBusy);

            Assert.Equal("@therapist2", therapists.SelectedTherapist.ID);
            Assert.Equal("Views/PrintOutView.xaml", pages.Pages.Last());
            Assert.Equal("Eva", base.Server.loginTherapist("@therapist2", password).FirstName);
        }

        [Fact]
        public void TheProducerSignsInAndListsItsSuppliers()
        {
            SignInAfterAWrongPassword(UserType.Producer, "producer", "ProducerPass1", "ProducerViews/ProducerDashboardView.xaml");
            var producerService = InstanceFactory.GetInstance<IProducerService>();
            new ProducerDashboardViewModel(pages, Dialogs, producerService).ManageSuppliersCommand.Execute(null);
            Assert.Equal("ProducerViews/SuppliersView.xaml", pages.Pages.Last());

            var suppliers = new SuppliersViewModel(pages, Dialogs, producerService);
            suppliers.Initialize(null);
            WaitUntil(() => suppliers.Suppliers.Any());
            Assert.Equal("supplier1", suppliers.Suppliers.Single().ID);
        }

        [Fact]
        public void TheSupplierSignsInAndListsItsDistributors()
        {
            SignInAfterAWrongPassword(UserType.Supplier, "supplier1", "SupplierPass1", "SupplierViews/SupplierDashboardView.xaml");
            var supplierService = InstanceFactory.GetInstance<ISupplierService>();
            new SupplierDashboardViewModel(Dialogs, pages, supplierService).ManageDistributorsCommand.Execute(null);
            Assert.Equal("SupplierViews/DistributorsView.xaml", pages.Pages.Last());

            var distributors = new DistributorsViewModel(pages, Dialogs, supplierService);
            distributors.Initialize(null);
            WaitUntil(() => distributors.Distributors.Any());
            Assert.Equal("distributor1", distributors.Distributors.Single().ID);
        }

        [Fact]
        public void TheDistributorSignsInAndListsItsInventory()
        {
            SignInAfterAWrongPassword(UserType.Distributor, "distributor1", "DistributorPass1", "DistributorViews/DistributorDashboardView.xaml");
            var distributorService = InstanceFactory.GetInstance<IDistributorService>();
            var inventory = new DistributorInventoryViewModel(pages, Dialogs, null, InstanceFactory.GetInstance<ITradeService>(), distributorService);
            inventory.Initialize(new DistributorInventoryModel(distributorService.LoggedInDistributor));
            Assert.Equal(0, inventory.InventoryProducts.Single(p => p.Id == 3).ProductLocalFull.Quantity);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(settingsFolder))
            {
                Directory.Delete(settingsFolder, true);
            }
        }
    }
}
