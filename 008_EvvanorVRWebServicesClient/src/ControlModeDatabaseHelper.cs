/*
 * Reads the control-mode XML database served by DocumentProvider and builds settings elements from
 * it. Control modes are found by integer id, their settings by settings id, and devices by element
 * name under CompatibleDevices. Besides the ids stored in the XML, three ids are derived from the
 * "default" settings: "empty", "withoutRange" and "fullRange". GetAvailableCmSettingsIds lists
 * them, and GetControlModeSettings builds them as detached copies, so the shared document is not
 * changed.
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

	public static class ControlModeDatabaseHelper
    {
		public static XElement GetDeviceFromControlMode(XElement controlMode, string deviceId)
        {
			// deviceId is used as a child element name, not matched against an attribute. A null
			// controlMode, or one without CompatibleDevices, gives null.
			var xCompatibleDevices = controlMode?.Element("CompatibleDevices");
			if (xCompatibleDevices == null) return null;

			var xDevice = xCompatibleDevices.Element(deviceId);
			return xDevice;
		}

		/// <summary>
		/// Collects the id of every Settings element at any depth under the control mode, in
		/// document order, and after "default" appends the derived ids it can support. Example: a
		/// default with a Range parameter, followed by "fast", gives default, empty, withoutRange,
		/// fullRange, fast. An unknown controlModeId leaves xControlMode null, and Descendants
		/// throws.
		/// </summary>
		public static List<string> GetAvailableCmSettingsIds(int controlModeId)
        {
			XElement xControlMode = GetControlMode(controlModeId);
			List<string> settingsIds = new List<string>();

			foreach (XElement xSettings in xControlMode.Descendants("Settings").ToList())
			{
				string settingsId = (string)xSettings.Attribute("id");
				settingsIds.Add(settingsId);

				if (settingsId == "default")
				{
					var xParameters = xSettings.Element("Parameters");

					if(xParameters != null && xParameters.Elements().Any())
                    {
						settingsIds.Add("empty");
					}

					// The range variants are offered only when Range exists, because
					// GetControlModeSettings reads Parameters/Range for fullRange without null
					// checks.
					if(xParameters?.Element("Range") != null)
                    {
						settingsIds.Add("withoutRange");

						settingsIds.Add("fullRange");
					}
				}
			}

			return settingsIds;
		}

		public static XElement GetControlModeSettings(XElement xControlMode, string settingsId)
		{
			XElement xSettingsCollections = GetSettingsCollectionFromControlMode(xControlMode);

			if (xSettingsCollections == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(settingsId))
			{
				settingsId = "default";
			}

			switch(settingsId)
            {
				case "empty":
					{
						return XmlDatabasesHelpers.GetEmptySettings(xControlMode);

					}
				case "withoutRange":
				case "fullRange":
                    {
						XElement xSettingsDefault = xSettingsCollections.Elements("Settings")
							.FirstOrDefault(e => (string)e.Attribute("id") == "default");

						if (xSettingsDefault == null)
						{
							return null;
						}

						// Reparsing the XML gives a deep copy, so the edits below never reach the
						// database document.
						XElement newSettings = XElement.Parse(xSettingsDefault.ToString());
						newSettings.SetAttributeValue("id", settingsId);

						if (settingsId == "withoutRange")
                        {
							var range = newSettings.Element("Parameters")?.Element("Range");
							if(range != null)
                            {
								range.Remove();
                            }

							return newSettings;
						}

						// Reaching here means fullRange. Min, MinX and MinY become 0, and Max,
						// MaxX and MaxY become 100, wherever those elements exist. Missing
						// Parameters or Range throws.
						var xRange = newSettings.Element("Parameters").Element("Range");

						xRange.Element("Min")?.SetValue(0);
						xRange.Element("MinX")?.SetValue(0);
						xRange.Element("MinY")?.SetValue(0);
						xRange.Element("Max")?.SetValue(100);
						xRange.Element("MaxX")?.SetValue(100);
						xRange.Element("MaxY")?.SetValue(100);

						return newSettings;
					}
			}
			
			// Any other id, including the "default" substituted above, returns the stored element
			// itself, not a copy. The result is null when no Settings carries that id.
			var xSettings = xSettingsCollections.Elements("Settings")
				.FirstOrDefault(e => (string)e.Attribute("id") == settingsId);

			return xSettings;
		}

		public static XElement GetSettingsCollectionFromControlMode(XElement xControlMode)
		{
			if (xControlMode == null) return null;

			var xSettingsCollections = xControlMode.Element("SettingsCollections");
			return xSettingsCollections;
		}

		public static XElement GetControlMode(int controlModeId)
        {
			var controlMode = GetAllControlModes().FirstOrDefault(e => (int)e.Attribute("id") == controlModeId);
			return controlMode;
        }

		public static XElement GetControlMode(XDocument cmDb, int controlModeId)
		{
			// Uses a caller-supplied document instead of the one DocumentProvider serves. Each
			// ControlMode needs an integer id attribute, or the cast throws.
			var controlMode = cmDb.Element("ControlModes").Elements("ControlMode").FirstOrDefault(e => (int)e.Attribute("id") == controlModeId);
			return controlMode;
		}

		public static IEnumerable<XElement> GetAllControlModes()
        {
			var document = DocumentProvider.GetDocument(InstanceFactoryElements.ControlMode);
			var xControlModes = document.Element("ControlModes").Elements("ControlMode");
			return xControlModes;
		}
	}
}
