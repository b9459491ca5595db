using System;
using System.IO;
using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppAdmin;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using static Evvanor.Tests.ViewModel.ScreenTestHelpers;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The login screen of each panel over the hosted server, with the services the program registers; the main
    /// window's view model is made after the screen's arrival, as its panel-title handler needs WPF.
    /// </summary>
    public class LoginViewModelTests : ClientTestBase
    {
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "evvanor-login-" + Guid.NewGuid().ToString("N"));
        private readonly INavigationService navigation;
        private readonly ScreenNavigationService pages = new ScreenNavigationService();
        private readonly LoginViewModel login;

        public LoginViewModelTests()
        {
            navigation = pages;
            var sharedService = InstanceFactory.GetInstance<ISharedService>();
            var settingsService = SettingsService.GetSettingsServiceForTests(sharedService, settingsFolder);
            InstanceFactory.RegisterInstance<INavigationService>(navigation);
            InstanceFactory.RegisterInstance<ISettingsService>(settingsService);
            InstanceFactory.RegisterInstance<IAdminService>(new AdminService(InstanceFactory.GetInstance<IServer>(), Dialogs));
            InstanceFactory.RegisterType<ITherapistService, TherapistService>();
            InstanceFactory.RegisterInstance<User>(null);
            InstanceFactory.RegisterInstance<MainViewModel>(null);

            login = new LoginViewModel(navigation, Dialogs, sharedService, settingsService);
            login.Initialize(null);
        }

        private void SignIn(UserType panel, string name, string password)
        {
            login.PanelType = panel;
            if (panel == UserType.Admin)
            {
                // The main window's view model, made once the panel is chosen: its panel-title handler needs WPF.
                var sharedService = InstanceFactory.GetInstance<ISharedService>();
                new MainViewModel(navigation, sharedService, InstanceFactory.GetInstance<ISettingsService>(), Dialogs);
            }
            login.IsAgreementChecked = true;
            login.Login = name;
            login.PasswordEncrypted = SymmetricEncryptor.Encrypt(password);
            login.LoginCommand.Execute(null);
            WaitUntil(() => !login.IsBusy);
        }

        [Fact]
        public void AnEmptyLoginIsShownAsInvalid()
        {
            login.LoginCommand.Execute(null);

            Assert.Equal(new[] { "invalidLogin" }, Dialogs.Shown);
            Assert.Null(InstanceFactory.GetInstance<User>());
        }

        [Fact]
        public void TheTherapistIsRefusedWithoutTheLicenceKeyTheAdminSignsIn()
        {
            SignIn(UserType.Therapist, TherapistId, TherapistPassword);
            Assert.Contains("operationFailedDoYouWantToTryAgain", Dialogs.Shown);
            Assert.Null(InstanceFactory.GetInstance<User>());

            Dialogs.Shown.Clear();
            SignIn(UserType.Admin, AdminId, AdminPassword);
            Assert.Empty(Dialogs.Shown);
            Assert.Equal(AdminId, InstanceFactory.GetInstance<User>().ID);
            Assert.True(InstanceFactory.HasRegistered<ITradeService>());
            Assert.Equal("AdminViews/AdminDashboardView.xaml", pages.Pages.Last());
        }

        [Fact]
        public void AfterASandboxLeftWithoutAnInstitutionTheTherapistSignsInToTheServer()
        {
            pages.SubPages["SharedViews/SandboxInfoView.xaml"] = p => ((SandboxInfoModel)p).AdminLogin = "";
            login.PanelType = UserType.Therapist;
            login.GoToSandboxCommand.Execute(null);
            WaitUntil(() => !login.IsBusy);
            Assert.IsType<TherapistService>(InstanceFactory.GetInstance<ITherapistService>());

            SignIn(UserType.Therapist, TherapistId, TherapistPassword);
            Assert.Contains("operationFailedDoYouWantToTryAgain", Dialogs.Shown);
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
