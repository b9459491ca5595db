/*
 * Builds the derived "empty" settings for the control-mode and device helpers. It copies an
 * element's "default" Settings, renames the copy "empty" and removes the children of Parameters
 * while keeping that element's own attributes; with no default it returns null.
 */
namespace Evvanor.VR.WebServicesClient
{
	using System;
	using System.Linq;
	using System.Xml.Linq;

	internal static class XmlDatabasesHelpers
	{
		internal static XElement GetEmptySettings(XElement element)
		{
			var xSettings = element?.Element("SettingsCollections")
				?.Elements("Settings")
				.FirstOrDefault(e => (string)e.Attribute("id") == "default");
			if (xSettings == null)
			{
				return null;
			}

			var newSettings = new XElement(xSettings);
			newSettings.SetAttributeValue("id", "empty");

			XElement xParameters = newSettings.Element("Parameters");
			if(xParameters != null)
            {
				xParameters.RemoveNodes();
			}

			return newSettings;
		}
		
	}
}
