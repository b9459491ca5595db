using System;
using System.IO;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.Business
{
    public class SettingsServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "evvanor-settings-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void SettingsOfUsersAndOfThePanelAreSavedAndReadBackABrokenFileStartsAgain()
        {
            var settings = SettingsService.GetSettingsServiceForTests(new SharedService { PanelType = UserType.Therapist }, folder);
            settings.CreateSettingsFiles();

            settings.SetUserSettingByName("therapist1", "LanguageId", "cs");
            settings.SetAppSettingByName("LastLogin", "therapist1");

            var readAgain = SettingsService.GetSettingsServiceForTests(new SharedService { PanelType = UserType.Therapist }, folder);
            Assert.Equal("cs", readAgain.GetUserSettingByName("therapist1", "LanguageId"));
            Assert.Equal("therapist1", readAgain.GetAppSettingByName("LastLogin"));
            Assert.Equal(new[] { "therapist1" }, readAgain.GetAllUserSettingsLogins());
            Assert.Null(SettingsService.GetSettingsServiceForTests(new SharedService { PanelType = UserType.Admin }, folder).GetAppSettingByName("LastLogin"));

            File.WriteAllText(readAgain.UserSettingsPath, "not xml");
            Assert.Equal("en", readAgain.GetUserSettingByName("therapist1", "LanguageId", "en"));
            Assert.Empty(readAgain.GetAllUserSettingsLogins());
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
