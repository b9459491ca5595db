using System.Collections.Generic;

namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// Settings of the panel kept on this machine: per user (by login) and per application.
    /// </summary>
    public interface ISettingsService
    {
        void CreateSettingsFiles();

        List<string> GetAllUserSettingsLogins();

        string GetUserSettingByName(string userLogin, string settingName, string defaultValue = null);

        void SetUserSettingByName(string userLogin, string settingName, string value);

        void DeleteUserSettingByName(string userLogin, string settingName);

        string GetAppSettingByName(string settingName, string defaultValue = null);

        void SetAppSettingByName(string settingName, string value);

        void SetAppSettingByName(string settingName, string value, string panelType);
    }
}
