/*
 * Navigates the therapeutic-task XML served by DocumentProvider. A TherapeuticTask element holds
 * ControlModes/ControlMode entries keyed by integer id, each with a Hardware element whose
 * children are named after devices, plus a LevelsCollection of Levels keyed by string id.
 * GetHardwareFromTask resolves the task, control mode and device. The attribute readers return
 * null when that combination is absent and a default when only the attribute is absent.
 */
namespace Evvanor.VR.WebServicesClient
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;

	using Evvanor.Common.Utility;
	using Evvanor.VR.Shared;

	using Server;

	public static class TherapeuticTasksDatabaseHelper
	{
		public static XElement GetLevelsFromTask(XElement xTherapeuticTask, string levelsId)
		{
			// Needs a LevelsCollection child, or Elements is called on null and throws. Returns
			// null when no Levels has levelsId.
			var xLevels = xTherapeuticTask.Element("LevelsCollection")
				.Elements("Levels")
				.FirstOrDefault(e =>(string)e.Attribute("id") == levelsId);

			return xLevels;
		}

		public static string GetLevelsIdFromTask(XElement xTherapeuticTask, int controlModeId, string deviceId)
		{
			var xHardware = GetHardwareFromTask(xTherapeuticTask, controlModeId, deviceId);
			if(xHardware == null)
            {
				return null;
            }

			// Read as LevelsId with this capitalisation; XML names are case-sensitive, so an
			// attribute spelled levelsId would not match.
			var xLevelsId = xHardware.Attribute("LevelsId");
			return (string)xLevelsId ?? "default";
		}

		public static string GetDeviceSettingsIdFromTask(XElement xTherapeuticTask, int controlModeId, string deviceId)
		{
			var xHardware = GetHardwareFromTask(xTherapeuticTask, controlModeId, deviceId);
			if (xHardware == null)
			{
				return null;
			}

			var xDeviceSettingsId = xHardware.Attribute("deviceSettingsId");
			return (string)xDeviceSettingsId ?? "default";
		}

		public static string GetCmSettingsIdFromTask(XElement xTherapeuticTask, int controlModeId, string deviceId)
		{
			var xHardware = GetHardwareFromTask(xTherapeuticTask, controlModeId, deviceId);
			if (xHardware == null)
			{
				return null;
			}

			var xCmSettingsId = xHardware.Attribute("cmSettingsId");
			return (string)xCmSettingsId ?? "default";
		}

		public static int? GetFriendlinessFromTask(XElement xTherapeuticTask, int controlModeId, string deviceId)
        {
			XElement xHardware = GetHardwareFromTask(xTherapeuticTask, controlModeId, deviceId);
			if (xHardware == null)
			{
				return null;
			}

			var xFriendliness = xHardware.Attribute("friendliness");
			// friendliness="80" gives 80, no attribute gives 50, and no hardware entry gives null.
			// A non-integer value makes the cast throw.
			return (int?)xFriendliness ?? 50;
		}

		public static bool? GetIsDebugOnlyFromTask(XElement xTherapeuticTask, int controlModeId, string deviceId)
        {
			XElement xHardware = GetHardwareFromTask(xTherapeuticTask, controlModeId, deviceId);
			if (xHardware == null)
			{
				return null;
			}

			XAttribute xDebugOnly = xHardware.Attribute("debugOnly");
			// Only the attribute's presence counts, so debugOnly="false" still gives true.
			return xDebugOnly != null;
		}

		public static XElement GetHardwareFromTask(XElement xTherapeuticTask, int controlModeId, string deviceId)
        {
			var xCompatibilities = GetControlModeFromTask(xTherapeuticTask, controlModeId);
			if (xCompatibilities == null)
			{
				return null;
			}

			var xHardware = xCompatibilities.Element("Hardware");
			if(xHardware == null)
            {
				return null;
            }

			// deviceId is the element name under Hardware, not an attribute value.
			var xChoosenDevice = xHardware.Element(deviceId);
			return xChoosenDevice;
		}

		public static XElement GetControlModeFromTask(XElement xTherapeuticTask, int controlModeId)
		{
			// Each ControlMode needs an integer id attribute, or the cast throws.
			return GetAllControlModesFromTask(xTherapeuticTask).FirstOrDefault(e => (int)e.Attribute("id") == controlModeId);
		}

		public static IEnumerable<XElement> GetAllControlModesFromTask(XElement xTherapeuticTask)
        {
			return xTherapeuticTask.Element("ControlModes").Elements("ControlMode");
        }

		public static List<string> GetAvailableLevelsIdsFromTask(XElement xTherapeuticTask)
		{
			List<string> collectionIds = new List<string>();
			// Returns the ids of all Levels in document order; a missing id attribute adds null.
			var collections = xTherapeuticTask.Element("LevelsCollection").Elements("Levels");

			foreach (XElement collection in collections)
			{
				string id = (string)collection.Attribute("id");
				collectionIds.Add(id);
			}

			return collectionIds;
		}

		public static XElement GetTherapeuticTask(int taskId)
        {
			var xTask = GetAllTherapeuticTasks().FirstOrDefault(xTherapeuticTask => (int)xTherapeuticTask.Attribute("id") == taskId);

			return xTask;
		}

		public static List<int> GetAllTherapeuticTaskIds()
        {
			// Ids come from TherapeuticTask.GetAllTasksFromDatabase rather than
			// GetAllTherapeuticTasks below, and each task needs an integer id.
			var tasks = TherapeuticTask.GetAllTasksFromDatabase();
			return tasks.Select(task => (int)task.Attribute("id")).ToList();
        }

		public static IEnumerable<XElement> GetAllTherapeuticTasks()
        {
			var xTasks = DocumentProvider.GetDocument(InstanceFactoryElements.TherapeuticTasks).Element("TherapeuticTasks").Elements("TherapeuticTask");
			return xTasks;
        }
	}
}
