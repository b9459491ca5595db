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
using Evvanor.VR.ViewModel;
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
        private readonly string moduleBrochurePath = Evvanor.Common.Utility.PathProvider.GetXmlBrochurePath(Path.Combine("Modules", "3.xml"));

        public PanelScreensTests()
        {
            var server = InstanceFactory.GetInstance<IServer>();
            var session = SessionOf(base.Server.LoginAdmin(AdminId, AdminPassword));
            base.Server.CommitProducer(new Entities.Producer { Password = "ProducerPass1", FirstName = "Pro" }, session);
            base.Server.CreateSupplier(new Entities.Supplier { ID = "supplier1", Password = "SupplierPass1", InstitutionName = "Supplies", xAllowedModules = "<Modules><int>3</int></Modules>" }, session);
            base.Server.CreateDistributor(new Entities.Distributor { ID = "distributor1", Password = "DistributorPass1", InstitutionName = "Dist", Country = "CZ" }, session);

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
        public void TheProducerShowsAModuleBrochureAndChangesTheModulesDatabaseTheClientsGet()
        {
            SignIn(UserType.Producer, "producer", "ProducerPass1");
            Directory.CreateDirectory(Path.GetDirectoryName(moduleBrochurePath));
            new XElement("Brochure").Save(moduleBrochurePath);
            object shown = null;
            pages.SubPages["Views/BrochurePrintOutView.xaml"] = parameter => shown = parameter;
            // A shared service of its own: the registered one retitles the main window (WPF) when the screen switches panels.
            var brochures = new BrochuresViewModel(pages, Dialogs, null, null, new SharedService());
            brochures.Initialize(null);
            Assert.Equal(new[] { "product3Name", "product4Name" }, brochures.AvailableBrochures.Where(b => b.Type == BrochureTypes.Module).Select(b => b.Name));

            brochures.SelectedBrochure = brochures.AvailableBrochures.First(b => b.Type == BrochureTypes.Module);
            brochures.FinishCommand.Execute(null);
            WaitUntil(() => shown != null);
            Assert.Equal("product3Name", ((BrochureTitlePrintOutModel)Assert.IsType<BrochureModulePrintOutModel>(shown).Pages[0]).Title);

            string edited = null;
            pages.SubPages["ProducerViews/ProductsView.xaml"] = model =>
            {
                edited = ((ProductsModel)model).XString;
                ((ProductsModel)model).XString = "<Modules><Module id=\"7\"><Hardware><Touch /></Hardware><TherapeuticTasks /></Module></Modules>";
            };
            new ProducerDashboardViewModel(pages, Dialogs, InstanceFactory.GetInstance<IProducerService>()).ManageProductsDatabaseCommand.Execute(null);
            WaitUntil(() => base.Server.GetModulesDatabase(VRConsts.ProtocolVersion).Contains("id=\"7\""));
            Assert.Contains("<Module id=\"4\">", edited);
            InstanceFactory.GetInstance<ISharedService>().RegisterServerInstance(Evvanor.Common.Server.ServerOptions.LocalServer, 10).Wait();
            Assert.Equal("7", (string)InstanceFactory.GetInstance<XElement>(InstanceFactoryElements.AllModulesFromDB.ToString()).Element("Module").Attribute("id"));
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

        [Fact]
        public void TheAdminEditsItsInstitution()
        {
            SignIn(UserType.Admin, AdminId, AdminPassword);
            var adminService = InstanceFactory.GetInstance<IAdminService>();
            pages.SubPages["SharedViews/AdminManagerView.xaml"] = model =>
            {
                var manager = new AdminManagerViewModel(pages, Dialogs, null, null, InstanceFactory.GetInstance<ISharedService>(), adminService);
                manager.Initialize(model, "Edit");
                var admin = ((AdminManagerModel)model).AdminToManage;
                admin.InstitutionName = "";
                manager.CommitAdminCommand.Execute(null);
                Assert.Equal("institutionNameCannotBeEmpty", Dialogs.Shown.Last());
                admin.InstitutionName = "Clinic Two";
                manager.CommitAdminCommand.Execute(null);
            };
            var dashboard = new AdminDashboardViewModel(pages, Dialogs, adminService, null);
            dashboard.EditInstitutionInfoCommand.Execute(null);
            WaitUntil(() => !dashboard.IsBusy);

            Assert.Equal("Clinic Two", base.Server.GetAdmin(AdminId, SessionOf(base.Server.LoginAdmin(AdminId, AdminPassword))).InstitutionName);
        }

        [Fact]
        public void TheDistributorAddsAClientInstitutionWithItsTherapist()
        {
            SignIn(UserType.Distributor, "distributor1", "DistributorPass1");
            var distributorService = InstanceFactory.GetInstance<IDistributorService>();
            string adminId = AdminId, adminPassword = null, therapistPassword = null;
            pages.SubPages["SharedViews/AdminManagerView.xaml"] = model =>
            {
                var manager = new AdminManagerViewModel(pages, Dialogs, distributorService, null, InstanceFactory.GetInstance<ISharedService>(), InstanceFactory.GetInstance<IAdminService>());
                manager.Initialize(model, "Create");
                var admin = ((AdminManagerModel)model).AdminToManage;
                admin.ID = adminId;
                admin.InstitutionName = "Rehab";
                manager.SelectedLanguage = manager.AvailableLanguages.Single();
                (adminPassword, therapistPassword) = (manager.Password, ((AdminManagerModel)model).TherapistPassword);
                manager.CommitAdminCommand.Execute(null);
            };
            var clients = new ClientsViewModel(pages, Dialogs, distributorService, InstanceFactory.GetInstance<ITradeService>());
            clients.Initialize(null);
            WaitUntil(() => clients.Admins.Any());

            // A login that is taken is refused; a new one is added with its therapist, who can sign in.
            clients.AddAdminCommand.Execute(null);
            WaitUntil(() => !clients.IsBusy);
            Assert.Equal("loginInUse", Dialogs.Shown.Last());
            adminId = "admin2";
            clients.AddAdminCommand.Execute(null);
            WaitUntil(() => !clients.IsBusy);
            Assert.Equal("Views/PrintOutView.xaml", pages.Pages.Last());

            var allClients = new ClientsViewModel(pages, Dialogs, distributorService, null) { Country = "" };
            allClients.Initialize(null);
            WaitUntil(() => allClients.Admins.Count == 2);
            Assert.Equal("Rehab", allClients.Admins.Single(a => a.ID == "admin2").InstitutionName);
            Assert.Equal("admin2", base.Server.LoginAdmin("admin2", adminPassword).ID);
            Assert.Equal("therapist@admin2", base.Server.loginTherapist("therapist@admin2", therapistPassword).ID);
            Assert.Equal(HardwareId.ToString(), Scalar("SELECT OfflineServerHardwareId FROM Admins ORDER BY OfflineServerHardwareId"));
        }

        [Fact]
        public void TheSupplierListsAndRemovesTheExclusivitiesOfItsModules()
        {
            SignIn(UserType.Supplier, "supplier1", "SupplierPass1");
            var supplierService = InstanceFactory.GetInstance<ISupplierService>();
            var exclusivity = new Exclusivity { Country = "CZ", Module = "3", DistributorId = "distributor1" };
            supplierService.CreateOrUpdateExclusivity(exclusivity).Wait();
            var exclusivities = new ExclusivitiesViewModel(pages, Dialogs, supplierService);
            exclusivities.Initialize(null);
            WaitUntil(() => !exclusivities.IsBusy);
            exclusivities.SelectedExclusivity = Assert.Single(exclusivities.Exclusivities);
            Assert.Equal("Dist", exclusivities.SelectedExclusivity.DistributorName);

            exclusivities.RemoveExclusivityCommand.Execute(null);
            exclusivities.FinishCommand.Execute(null);
            WaitUntil(() => !exclusivities.IsBusy);
            Assert.Empty(supplierService.CheckExclusivity("", "3").Result);

            // One already removed, and an unknown distributor, are refused.
            Assert.Throws<AggregateException>(() => supplierService.RemoveExclusivity(exclusivity).Wait());
            Assert.Throws<AggregateException>(() => supplierService.GetDistributor("nobody").Wait());
        }

        public override void Dispose()
        {
            base.Dispose();
            File.Delete(moduleBrochurePath);
            if (Directory.Exists(settingsFolder))
            {
                Directory.Delete(settingsFolder, true);
            }
        }
    }
}
