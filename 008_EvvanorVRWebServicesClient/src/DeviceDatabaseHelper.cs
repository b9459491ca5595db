/*
 * Reads device entries and their settings from the devices XML document served by
 * DocumentProvider. Devices are matched by the HardwareType name. Settings are matched by id, with
 * the same "default" and "empty" handling as control modes but without the range variants.
 */
namespace Evvanor.VR.WebServicesClient
{
	using System.Collections.Generic;
    using System.Linq;
	using System.Xml.Linq;
	using System.Xml.XPath;

	using Evvanor.VR.Shared;

	using Server;
	using Evvanor.Common.Utility;

	public static class DeviceDatabaseHelper
    {
		public static XElement GetDeviceSettingsFromDevice(XElement xDevice, string settingsId)
		{
			// "empty" is handled before the null checks because GetEmptySettings accepts a null
			// device and then returns null.
			if (settingsId == "empty")
			{
				return XmlDatabasesHelpers.GetEmptySettings(xDevice);
			}

			if (string.IsNullOrEmpty(settingsId))
			{
				settingsId = "default";
			}

			if (xDevice == null) return null;

			var xSettingsCollections = xDevice.Element("SettingsCollections");
			if (xSettingsCollections == null) return null;

			var xSettings = xSettingsCollections.Elements("Settings")
				.FirstOrDefault(e => (string)e.Attribute("id") == settingsId);

			return xSettings;
		}

		public static List<string> GetAvailableDeviceSettingsIds(HardwareType deviceId)
		{
			XElement xDevice = GetDevice(deviceId);
			List<string> settingsIds = new List<string>();

			// Only "empty" is derived here, and only when the default Parameters has child
			// elements. An unknown device makes xDevice null, and this loop throws.
			foreach (XElement xSettings in xDevice.Descendants("Settings").ToList())
			{
				string settingsId = (string)xSettings.Attribute("id");
				settingsIds.Add(settingsId);

				if (settingsId == "default")
				{
					var xParameters = xSettings.Element("Parameters");

					if (xParameters != null && xParameters.Elements().Any())
					{
						settingsIds.Add("empty");
					}
				}
			}

			return settingsIds;
		}

		public static IEnumerable<XElement> GetAllDeviceParameters()
        {
			var xParameters = DocumentProvider.GetDocument(InstanceFactoryElements.Devices).Descendants("Parameters");
			return xParameters;
        }

		public static XElement GetDevice(HardwareType deviceId)
        {
			var xDevices = DocumentProvider.GetDocument(InstanceFactoryElements.Devices).Element("Devices");

			var xDeviceElement = xDevices?.Elements("Device")?.FirstOrDefault(e => (string)e.Attribute("id") == deviceId.ToString());

			// The id attribute is compared with the enum name from ToString. The match is returned
			// as a copy made by the XElement copy constructor, so callers may edit it without
			// touching the document.
			return xDeviceElement != null ? new XElement(xDeviceElement) : null;
		}
	}
}
