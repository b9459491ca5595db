/*
 * Keeps settings as XML attributes in two files under PathBase. App settings sit on a child
 * element named after the current panel type, and user settings sit on User elements keyed by
 * their Login attribute. Every read and write reloads the file through LoadSettings, so nothing is
 * cached between calls, and each write saves the whole file at once. A file that cannot be parsed
 * is deleted and recreated empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;

namespace Evvanor.VR.Business.Shared
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Only read for PanelType, which picks the app-settings section.
        /// </summary>
        private ISharedService sharedService;


        public SettingsService(ISharedService sharedService)
        {
            this.sharedService = sharedService;
            PathBase = Path.Combine(SoftwareLine.ProgramDataFolder, "Panel");
        }

        private SettingsService(ISharedService sharedService, string pathBase)
        {
            this.sharedService = sharedService;
            PathBase = pathBase;
        }

        public string PathBase { get; }

        public string UserSettingsPath => Path.Combine(PathBase, "userSettings.xml");
        public string AppSettingsPath => Path.Combine(PathBase, "appSettings.xml");

        public static SettingsService GetSettingsServiceForTests(ISharedService sharedService, string pathBase)
        {
            return new SettingsService(sharedService, pathBase);
        }

        /// <summary>
        /// Leaves readable files untouched; a missing or unparsable file is replaced by an empty
        /// Settings root. Write failures are reported to ExceptionHandler and swallowed, so this
        /// method does not throw for them.
        /// </summary>
        public void CreateSettingsFiles()
        {
            void CreateFolders()
            {
                if (!Directory.Exists(PathBase))
                {
                    Directory.CreateDirectory(PathBase);
                }
            }

            void CreateSettingsFile(string path)
            {
                try
                {
                    // Loading doubles as the check that the file exists and is well-formed; the
                    // loaded result is discarded.
                    XElement.Load(path);
                }
                catch
                {
                    try
                    {
                        new XElement("Settings").Save(path);
                        StaticHelpers.GrantAccessToFile(path);
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Handle(e, "CSF");
                    }
                }
            }

            // The folder must exist before either Save call can succeed.
            CreateFolders();
            CreateSettingsFile(AppSettingsPath);
            CreateSettingsFile(UserSettingsPath);
        }

        public List<string> GetAllUserSettingsLogins()
        {
            return LoadSettings(UserSettingsPath).Elements("User")
                .Select(u => u.Attribute("Login").Value).ToList();
        }

        public string GetUserSettingByName(string userLogin, string settingName, string defaultValue = null)
        {
            // An unknown login makes GetUserSettingsUser return null, and GetSetting then yields
            // defaultValue.
            return GetSetting(settingName, defaultValue, GetUserSettingsUser(userLogin));
        }

        public string GetAppSettingByName(string settingName, string defaultValue = null)
        {
            try
            {
                var xAppSettings = LoadSettings(AppSettingsPath);
                // If the file has no section for this panel type, panelSettings is null and the
                // default is returned; any exception is logged together with the arguments and
                // rethrown.
                var panelSettings = xAppSettings.Element(sharedService.PanelType.ToString());
                return GetSetting(settingName, defaultValue, panelSettings);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e, "GASBN(s sn, s dv = null", settingName, defaultValue);
                throw;
            }
        }

        public void SetUserSettingByName(string userLogin, string settingName, string value)
        {
            // Null or empty values are ignored rather than stored, so clearing a setting has to go
            // through DeleteUserSettingByName.
            if (string.IsNullOrEmpty(userLogin) || string.IsNullOrEmpty(settingName) || string.IsNullOrEmpty(value))
            {
                return;
            }

            var settingsRoot = LoadSettings(UserSettingsPath);
            // Passing the loaded root keeps the found or newly added User element inside the tree
            // that gets saved below.
            var user = GetUserSettingsUser(userLogin, settingsRoot);
            if (user == null)
            {
                user = new XElement("User", new XAttribute("Login", userLogin));
                settingsRoot.Add(user);
            }

            user.SetAttributeValue(settingName, value);
            settingsRoot.Save(UserSettingsPath);
        }

        public void DeleteUserSettingByName(string userLogin, string settingName)
        {
            if (string.IsNullOrEmpty(userLogin) || string.IsNullOrEmpty(settingName))
                return;

            var settingsRoot = LoadSettings(UserSettingsPath);
            var user = GetUserSettingsUser(userLogin, settingsRoot);
            if (user != null)
            {
                // A missing attribute is skipped but the file is still saved; an unknown user
                // leaves the file untouched.
                user.Attribute(settingName)?.Remove();
                settingsRoot.Save(UserSettingsPath);
            }
        }

        public void SetAppSettingByName(string settingName, string value)
        {

            if (string.IsNullOrEmpty(settingName) || string.IsNullOrEmpty(value))
            {
                return;
            }

            SetAppSettingByName(settingName, value, sharedService.PanelType.ToString());
        }

        /// <summary>
        /// Writes into the named panel's section, creating it on demand, so callers can change
        /// another panel type's settings.
        /// </summary>
        public void SetAppSettingByName(string settingName, string value, string panelType)
        {

            if (string.IsNullOrEmpty(settingName) || string.IsNullOrEmpty(value))
            {
                return;
            }

            var xAppSettings = LoadSettings(AppSettingsPath);
            var xPanelSettings = xAppSettings.Element(panelType);
            if (xPanelSettings == null)
            {
                xPanelSettings = new XElement(panelType);

                xAppSettings.Add(xPanelSettings);
            }

            xPanelSettings.SetAttributeValue(settingName, value);
            xAppSettings.Save(AppSettingsPath);

        }

        /// <summary>
        /// On any load failure the file is deleted and CreateSettingsFiles rebuilds it as an empty
        /// root, while the other settings file is kept if it still loads. The second Load is not
        /// guarded, so if recreation failed the exception reaches the caller.
        /// </summary>
        private XElement LoadSettings(string path)
        {
            try
            {
                return XElement.Load(path);
            }
            catch (Exception)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                CreateSettingsFiles();
                return XElement.Load(path);
            }
        }

        private static string GetSetting(string settingName, string defaultValue, XElement settingContainer)
        {
            if (settingContainer?.Attribute(settingName) == null)
            {
                return defaultValue;
            }

            return (string) settingContainer.Attribute(settingName);
        }

        private XElement GetUserSettingsUser(string userLogin, XElement xSettings = null)
        {
            // Without a supplied root the user file is read from disk. The string cast turns a
            // missing Login into null instead of throwing, and the first matching User wins.
            return (xSettings ?? LoadSettings(UserSettingsPath)).Elements("User")
                .FirstOrDefault(e => (string) e.Attribute("Login") == userLogin);
        }

    }
}
