using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using static Evvanor.VR.WebServicesClient.ControlModeDatabaseHelper;
using static Evvanor.VR.WebServicesClient.TherapeuticTasksDatabaseHelper;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public static class DbEditorsHelpers
    {
		/// <summary>
		/// Caps the column count at 12: 5 control modes give 5 columns, 20 give 12.
		/// </summary>
		public static int GetMaxNumberOfCmColumns(int actualNumberOfCms)
		{
			var maxSupportedNumberOfCmColumns = 12;
			return Math.Min(actualNumberOfCms, maxSupportedNumberOfCmColumns);
		}

		/// <summary>
		/// Static and writable, so an assignment here changes the value for every caller in the
		/// process.
		/// </summary>
		public static HardwareType defaultHardware = HardwareType.ArmTrainer;

		/// <summary>
		/// The order matters. Presenter values are written first, then control modes missing from
		/// the control-mode database are removed. ActiveLife cloning runs last so it copies the
		/// final IStander elements, including any the update just changed. The result is returned
		/// unsaved.
		/// </summary>
		public static XDocument GenerateNewTTDb(List<HardwareInTTDbPresenter> hardwarePresenters)
		{
			var newTTDb = UpdateTTDb(hardwarePresenters);
			CleanTTDb(newTTDb);
			CloneIStanderSettingsToActiveLife(newTTDb);
			return newTTDb;
		}
		public static XDocument UpdateTTDb(List<HardwareInTTDbPresenter> hardwarePresenters)
		{
			var newTTDb = XDocument.Load(PathProvider.TherapeuticTasksDatabasePath);
			foreach (var hardwarePresenter in hardwarePresenters)
			{
				// Each TherapeuticTask element needs an id attribute, because the explicit int
				// cast throws on a missing one.
				var tt = newTTDb.Descendants("TherapeuticTask").FirstOrDefault(e => (int)e.Attribute("id") == hardwarePresenter.TherapeuticTaskId);

				var cm = GetControlModeFromTask(tt, hardwarePresenter.ControlModeId);
				// A control mode not yet listed under the task gets a new ControlMode element with
				// an empty Hardware child. This guarantees the device step below always has a
				// Hardware element to work in.
				if (cm == null)
				{
					cm = new XElement("ControlMode", new XAttribute("id", hardwarePresenter.ControlModeId), new XElement("Hardware"));
					tt.Element("ControlModes").Add(cm);
				}

				var hardware = cm.Element("Hardware");
				// Devices are stored as elements named after the HardwareType value, e.g.
				// <ArmTrainer> for HardwareType.ArmTrainer.
				var device = hardware.Element(hardwarePresenter.DeviceId.ToString());
				if (device == null)
				{
					device = new XElement(hardwarePresenter.DeviceId.ToString());
					hardware.Add(device);
				}
				// "disabled" removes the device element entirely. "default" drops LevelsId, so the
				// absence of the attribute means the default. Any other value is written as
				// LevelsId. After a Remove, the later attribute calls still run, but on the
				// detached element, so they no longer touch the document.
				switch (hardwarePresenter.SelectedLevelCollection)
				{
					case "disabled":
						device.Remove();
						break;

					case "default":
						device.Attribute("LevelsId")?.Remove();
						break;

					default:
						device.SetAttributeValue("LevelsId", hardwarePresenter.SelectedLevelCollection);
						break;
				}

				// Same convention as LevelsId: "default" is stored as no cmSettingsId attribute at
				// all.
				if (hardwarePresenter.SelectedControlModeSettings == "default")
				{
					device.Attribute("cmSettingsId")?.Remove();
				}
				else
				{
					device.SetAttributeValue("cmSettingsId", hardwarePresenter.SelectedControlModeSettings);
				}

				if (hardwarePresenter.SelectedDeviceSettings == "default")
				{
					device.Attribute("deviceSettingsId")?.Remove();
				}
				else
				{
					device.SetAttributeValue("deviceSettingsId", hardwarePresenter.SelectedDeviceSettings);
				}

				// debugOnly is written only for true; false and null both remove it, so the
				// attribute's presence alone marks a debug-only entry.
				if (hardwarePresenter.IsDebugOnly == true)
				{
					device.SetAttributeValue("debugOnly", true);
				}
				else
				{
					device.Attribute("debugOnly")?.Remove();
				}

				// A null friendliness leaves any existing attribute as it was rather than removing
				// it.
				if (hardwarePresenter.Friendliness != null)
				{
					device.SetAttributeValue("friendliness", hardwarePresenter.Friendliness);
				}

				// When disabling the device emptied Hardware, the edited ControlMode is dropped as
				// well, so it isn't left with no devices.
				if (!hardware.HasElements)
				{
					cm.Remove();
				}
			}
			return newTTDb;
		}

		public static void CleanTTDb(XDocument newTTDb)
		{
			RemoveControlModesThatAreNoLongerDefineInCmDb(newTTDb);
		}
		/// <summary>
		/// Loads the control-mode database from disk and removes each task's control modes whose id
		/// matches no ControlMode element there. The ToList snapshot is taken before removing,
		/// because removing nodes while lazily enumerating the same XML tree would disturb the
		/// enumeration.
		/// </summary>
		public static void RemoveControlModesThatAreNoLongerDefineInCmDb(XDocument newTTDb)
		{
			var cmDb = XDocument.Load(PathProvider.ControlModeDatabasePath);

			foreach (var te in newTTDb.Descendants("TherapeuticTask"))
			{
				foreach (var cm in GetAllControlModesFromTask(te).ToList())
				{
					var cmId = (int)cm.Attribute("id");
					if (cmDb.Descendants("ControlMode").All(e => (int)e.Attribute("id") != cmId))
					{
						cm.Remove();
					}
				}
			}
		}
		/// <summary>
		/// Existing ActiveLife elements are removed first, so running this twice gives the same
		/// result. Each IStander element is then serialised, renamed by plain text replacement and
		/// reparsed, and the copy is added under the same parent. The replacement acts on every
		/// occurrence of "IStander" in the element's XML text, not only the tag name.
		/// </summary>
		public static void CloneIStanderSettingsToActiveLife(XDocument database)
		{
			foreach (var xActiveLifeSettings in database.Descendants("ActiveLife").ToList())
			{
				xActiveLifeSettings.Remove();
			}
			foreach (var xIStanderSettings in database.Descendants("IStander").ToList())
			{
				var xActiveLifeSettings = XElement.Parse(xIStanderSettings.ToString().Replace("IStander", "ActiveLife"));
				xIStanderSettings.Parent.Add(xActiveLifeSettings);
			}
		}

		/// <summary>
		/// Loads the control-mode database and, for each presenter whose control mode has a
		/// CompatibleDevices element, makes sure a child named after device.Id exists. That child
		/// is removed again when the presenter is inactive, so its presence ends up matching
		/// IsActive. A missing control mode or CompatibleDevices element is ignored for inactive
		/// presenters. For an active one, a dialog is awaited and then an ArgumentException is
		/// thrown, abandoning the whole document.
		/// </summary>
		public static async Task<XDocument> GenerateNewCMDb(List<CMDbEditorViewModel.CMDbControlModePresenter> controlModes, Device device)
		{
			var newCMDb = XDocument.Load(PathProvider.ControlModeDatabasePath);
			foreach (var presenter in controlModes)
			{
				var compatibleDevices = GetControlMode(newCMDb, presenter.ControlMode.Id)?.Element("CompatibleDevices");
				if (compatibleDevices == null)
				{
					if (presenter.IsActive)
					{
						var message = $"Control mode {presenter.ControlMode.Id} not in database! Check it and check its compatible devices element!";
						await InstanceFactory.GetInstance<IDialogService>().ShowMessage(message, "info", false);
						throw new ArgumentException(message);
					}
				}
				else
				{
					HardwareType hardware = device.Id;
					var deviceElement = compatibleDevices.Element(hardware.ToString());
					if (deviceElement == null)
					{
						deviceElement = new XElement(hardware.ToString());
						compatibleDevices.Add(deviceElement);
					}

					if (!presenter.IsActive)
					{
						deviceElement.Remove();
					}
				}
			}
			return newCMDb;
		}
		/// <summary>
		/// Loads the task database as an XElement root and walks only its direct TherapeuticTask
		/// children. Hardware entries whose device isn't found in the control mode's definition in
		/// newCMDb are removed, and any control mode left with no hardware is dropped. It returns
		/// the root element rather than an XDocument and does not save.
		/// </summary>
		public static XElement AdjustTTDbToCmDb(XDocument newCMDb)
		{
			var newTTDb = XElement.Load(PathProvider.TherapeuticTasksDatabasePath);
			foreach (var tt in newTTDb.Elements("TherapeuticTask").ToList())
			{
				foreach (var cm in GetAllControlModesFromTask(tt).ToList())
				{
					var hardwareInTT = cm.Element("Hardware");
					var hardware = hardwareInTT.Elements().ToList();
					var newCmDefinition = GetControlMode(newCMDb, (int)cm.Attribute("id"));
					foreach (var hardwareElement in hardware)
					{
						if (GetDeviceFromControlMode(newCmDefinition, hardwareElement.Name.LocalName) == null)
						{
							hardwareElement.Remove();
						}
					}
					if (!hardwareInTT.HasElements)
					{
						cm.Remove();
					}
				}
			}
			return newTTDb;
		}

		/// <summary>
		/// Strips debugOnly from every element named after this device under any Hardware element
		/// and saves straight back to the same path. Documents already built in memory by the
		/// methods above won't include this change; ones generated afterwards will, because they
		/// load from that path.
		/// </summary>
		public static void ClearDebugOnlyFlagsForDeviceInTTDb(Device device)
		{
			var TTDb = XDocument.Load(PathProvider.TherapeuticTasksDatabasePath);
			var hardwares = TTDb.Descendants("Hardware").Elements(device.Id.ToString()).ToList();
			foreach (var hardware in hardwares)
			{
				hardware.Attribute("debugOnly")?.Remove();
			}
			TTDb.Save(PathProvider.TherapeuticTasksDatabasePath);
		}


		/// <summary>
		/// Repeats the device selector until the user cancels, which returns null, or completes a
		/// choice. For a grouped device, when sub-selection is enabled, a subdevice selector
		/// follows, and cancelling it goes back to the device selector rather than to the caller.
		/// includeAll replaces the offered devices with one Device per hardware type. Any exception
		/// is passed to ExceptionHandler and null is returned.
		/// </summary>
		public static async Task<Device> ChangeDevice(INavigationService navigationService, NavigationKeys key, bool navigateToSubDeviceSelectorIfAvailable = true, bool includeAll = false)
		{
			try
			{
				var offlineInstance = VR.WebServicesClient.Server.PatientPanelInstance.UnspecifiedOfflineInstance;
				var model = new DeviceSelectorModel(offlineInstance)
				{
					NumberOfPlayers = 1
				};
				if (includeAll)
				{
					model.AvailableDevices = new System.Collections.ObjectModel.ObservableCollection<Device>(Device.GetAllHardwareTypes().Select(t => new Device(t)));
				}
				Device device;
				while (true)
				{
					await navigationService.AwaitableNavigate("Views/DeviceSelectorView.xaml", model, key);
					if (model.CanceledEdit)
					{
						return null;
					}

					var selectedDevice = model.Device;
					device = null;

					SubdeviceSelectorModel subdeviceModel = null;
					if (navigateToSubDeviceSelectorIfAvailable && model.IsDeviceGrouped(selectedDevice))
					{
						// device was set to null just above, so the subdevice model starts with no
						// device chosen.
						subdeviceModel = new SubdeviceSelectorModel(selectedDevice, offlineInstance)
						{
							Device = device
						};
						await navigationService.AwaitableNavigate("Views/SubdevicesViews/SubdeviceSelectorView.xaml", subdeviceModel, key);
						if (subdeviceModel.CanceledEdit)
						{
							continue;
						}
					}
					device = selectedDevice;
					// When the subdevice selector ran, its chosen Device replaces the grouped
					// device that was picked first.
					if (subdeviceModel != null)
					{
						if (subdeviceModel.CanceledEdit)
						{
							continue;
						}
						device = subdeviceModel.Device;
					}
					break;
				}
				// ActiveLife can't be edited directly: a message is shown and null returned. This
				// matches CloneIStanderSettingsToActiveLife, which regenerates ActiveLife entries
				// from IStander ones.
				if (device.Id == HardwareType.ActiveLife)
				{
					await InstanceFactory.GetInstance<IDialogService>().ShowMessage("Edytowanie ActiveLife wykonuje się edytując IStander", "");
					return null;
				}
				return device;
			}
			catch (Exception exc)
			{
				ExceptionHandler.Handle(exc, "cd");
                return null;
            }
		}


		/// <summary>
		/// Siblings are the other control modes that share this one's non-empty GroupId. No GroupId
		/// gives an empty list with no message. No sibling on hardware without a parent device also
		/// gives an empty list, with an explanatory message. Otherwise a sibling is kept only if it
		/// defines every id in cmSettingIds, and rejection texts are appended to message. Example:
		/// group with cms 3, 4 and 5, controlMode 3, settings ["s1"], and 5 lacking s1: the result
		/// is [4], with message naming 5.
		/// </summary>
		public static List<int> GetSiblingsIdsForControlMode(HardwareType hardwareId, List<ControlMode> allControlModes, ControlMode controlMode, List<string> cmSettingIds, out string message)
		{
			message = string.Empty;

			if (string.IsNullOrEmpty(controlMode.GroupId))
			{
				return new List<int>();
			}

			var controlModes = allControlModes.Where(cm => cm.GroupId == controlMode.GroupId && cm.Id != controlMode.Id).Select(c => c.Id).ToList();
			if (controlModes.Count == 0 && !Device.HasParent(hardwareId))
			{
				message = $"Siblings not found for control mode {controlMode.Id}, check if cm's siblings is added to ControlModeDatabase!\n";
				return new List<int>();
			}

			var controlModesCheckedForSettings = new List<int>();
			foreach (var siblingId in controlModes)
			{
				var compatibilityResult = IsSiblingCmCompatible(controlMode, cmSettingIds, siblingId);
				if (string.IsNullOrEmpty(compatibilityResult))
				{
					controlModesCheckedForSettings.Add(siblingId);
				}
				else
				{
					message += compatibilityResult;
				}
			}
			return controlModesCheckedForSettings;
		}

		/// <summary>
		/// Returns an empty string when the sibling defines every listed settings id; otherwise it
		/// returns a message for the first missing id. An empty cmSettingIds list always counts as
		/// compatible.
		/// </summary>
		public static string IsSiblingCmCompatible(ControlMode cm, List<string> cmSettingIds, int siblingId)
		{
			var xRelativeCm = GetControlMode(siblingId);
			foreach (var cmSettingId in cmSettingIds)
			{
				if (GetControlModeSettings(xRelativeCm, cmSettingId) == null)
				{
					return $"CM {cm.Id}: \n Settings '{cmSettingId}' not found for sibling cm: {siblingId}. Cms {cm.Id} and {siblingId} won't be connected as siblings.\n\n";
				}
			}
			return "";
		}
		/// <summary>
		/// Builds one line per task that has a Hardware entry for this control mode and device: the
		/// localised task name, the id, and "(DEBUG ONLY)" when a debugOnly attribute exists with
		/// any value. Tasks without the entry are skipped, so an unused control mode yields an
		/// empty string.
		/// </summary>
		public static string GetAllTherapeuticTasksForThisControlMode(int controlModeId, Device device, IDialogService dialogService)
		{
			var tasksStr = "";
			var tasks = GetAllTherapeuticTasks();
			foreach (var task in tasks)
			{
				var hardware = GetHardwareFromTask(task, controlModeId, device.Id.ToString());
				if (hardware != null)
				{
					var id = (int)task.Attribute("id");
					var debugOnly = hardware.Attribute("debugOnly") != null ? "(DEBUG ONLY)" : "";
					tasksStr += $"{dialogService.GetText(TherapeuticTask.GetTherapeuticTaskNameId(id))} ({id}) {debugOnly}\n";
				}
			}
			return tasksStr;
		}

        /// <summary>
        /// Keeps only digits and commas, then splits on commas and drops empty pieces. "1, 2a,,3"
        /// becomes "1,2,,3" and then [1, 2, 3]. "1-2" becomes "12", since the separator is
        /// stripped. A digit run too large for int makes int.Parse throw.
        /// </summary>
        public static (string str, List<int> ids) GetIdsFromText(string IdsByText)
        {
			var str = Regex.Replace(IdsByText, "[^0-9,]", "");
			var ids = str.Split(',').Where(cm => !string.IsNullOrWhiteSpace(cm)).Select(int.Parse).ToList();
			return (str, ids);
		}

		/// <summary>
		/// Checks for duplicates first, then for ids missing from originIds; each failure shows a
		/// dialog and returns false. An empty list passes both checks and returns true.
		/// </summary>
		public static async Task<bool> CheckIdsAreOk(List<int> ids, List<int> originIds, IDialogService dialogService)
		{
			var idsDistinct = ids.Distinct().ToList();
			if (idsDistinct.Count() != ids.Count)
			{
				await dialogService.ShowMessage("Sprawdz liste - zawiera zduplikowane id. Modyfikacje nie zostaly wprowadzone!", "");
				return false;
			}
			var invalidIds = idsDistinct.Where(id => originIds.All(oid => oid != id)).ToList();
			if (invalidIds.Any())
			{
				await dialogService.ShowMessage($"Brak obiektow o id: {string.Join(", ", invalidIds)}. Modyfikacje nie zostaly wprowadzone!", "");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each Placed* property selects one combination of vertical and side flags for layout. A
		/// mode with a side flag but neither IsUpper nor IsLower matches none of them. A mode with
		/// both IsUpper and IsLower and no side matches both the upper and lower sections.
		/// </summary>
		public class ControlModePresenterEx : ControlModePresenter
		{
			public ControlModePresenterEx(ControlMode controlMode)
				: base(controlMode)
			{

			}
			public string Info => ControlMode.XControlMode.ToString();
			public bool PlacedInUpperSection => ControlMode.IsUpper && !ControlMode.IsLeft && !ControlMode.IsRight;
			public bool PlacedPlaceInFullSection => !ControlMode.IsUpper && !ControlMode.IsLower && !ControlMode.IsLeft && !ControlMode.IsRight;
			public bool PlacedInLowerSection => ControlMode.IsLower && !ControlMode.IsLeft && !ControlMode.IsRight;
			public bool PlacedInUpperRightSection => ControlMode.IsUpper && ControlMode.IsRight;
			public bool PlacedInLowerRightSection => ControlMode.IsLower && ControlMode.IsRight;
			public bool PlacedInLowerLeftSection => ControlMode.IsLower && ControlMode.IsLeft;
			public bool PlacedInUpperLeftSection => ControlMode.IsUpper && ControlMode.IsLeft;
		}

		/// <summary>
		/// Clipboard for hardware presenters. Copy snapshots each selected presenter into a new T,
		/// and PasteTo applies every still-selected copy to each origin that the copy type's
		/// IsMyMatch accepts. Copies is always replaced rather than mutated, because only the
		/// setter raises IsAnyCopy for bindings.
		/// </summary>
		public class CopiesInTTDbEditorModel<T> : ObservableObject where T : HardwareInTTDbCopyPresenter, new()
		{
			private List<T> _copies;
			public bool IsAnyCopy => Copies != null && Copies.Any();
			public List<T> Copies {
				get => _copies;
				set
				{
					_copies = value;
					RaisePropertyChanged(nameof(Copies));
					RaisePropertyChanged(nameof(IsAnyCopy));
				}
			}

			public CopiesInTTDbEditorModel()
			{
				Copies = new List<T>();
			}

			public void DeleteCopies()
			{
				Copies = new List<T>();
			}
			public void DeselectAllCopies()
			{
				foreach (var copy in Copies)
				{
					copy.IsSelected = false;
				}
			}

			public void Copy(List<HardwareInTTDbPresenter> origins)
			{
				Copies = origins.Where(cm => cm.IsSelected).Select(
					cm =>
					{
						var copy = new T();
						copy.Initialize(cm);
						return copy;
					}).ToList();
			}


			public void PasteTo(List<HardwareInTTDbPresenter> origins)
			{
				foreach (var copy in Copies.Where(c => c.IsSelected))
				{
					foreach (var origin in origins)
					{
						copy.PasteIfMatch(origin);
					}
				}
			}
		}

		/// <summary>
		/// Copies start selected, so everything just copied is pasted unless the user deselects it.
		/// Pasting assigns through the presenter's property setters, so the available-list checks,
		/// modification flags, debug-only marking and any sibling propagation all apply as if the
		/// user had edited the values.
		/// </summary>
		public abstract class HardwareInTTDbCopyPresenter : HardwareInTTDbCopy
		{
			public abstract string LogoPath { get; }
			public abstract int IdToPresent { get; }

			protected HardwareInTTDbCopyPresenter()
			{
				IsSelected = true;
			}

			public void Initialize(HardwareInTTDbPresenter origin)
			{
				SetOrigin(origin);
			}
			public void PasteIfMatch(HardwareInTTDbPresenter match)
			{
				if (!IsMyMatch(match))
				{
					return;
				}
				PasteTo(match);
			}

			protected override void SetOrigin(HardwareInTTDbPresenter origin)
			{
				base.SetOrigin(origin);
				RaisePropertyChanged(nameof(LogoPath));
				RaisePropertyChanged(nameof(IdToPresent));
			}
			protected void PasteTo(HardwareInTTDbPresenter match)
			{
				match.Friendliness = Friendliness;
				match.SelectedLevelCollection = LevelCollection;
				match.SelectedControlModeSettings = ControlModeSettings;
				match.SelectedDeviceSettings = DeviceSettings;
			}
			public abstract bool IsMyMatch(HardwareInTTDbPresenter origin);
		}
		/// <summary>
		/// Plain snapshot of one presenter's editable values and identity. The protected
		/// constructor means only subclasses can be created.
		/// </summary>
		public class HardwareInTTDbCopy : ObservableObject
		{
			//Warning!!! Make sure properties are initialized with default data!!!
			public string LevelCollection { get; set; }
			public string ControlModeSettings { get; set; }
			public string DeviceSettings { get; set; }
			public int? Friendliness { get; set; }

			public int TherapeuticTaskId;
			public int ControlModeId;
			public HardwareType DeviceId;
			public bool IsSelected
			{
				get => isSelected;
				set
				{
					isSelected = value;
					RaisePropertyChanged(nameof(IsSelected));
				}
			}
			public string Info => $"Hardware: {DeviceId}\nControlModeId: {ControlModeId}\nTherapeuticTaskId: {TherapeuticTaskId}\nLevelId: {LevelCollection}\nControlModeSettings: {ControlModeSettings}\nDeviceSettings: {DeviceSettings}\nFriendliness: {Friendliness}";

			protected bool isSelected = false;
			protected HardwareInTTDbCopy() { }

			protected virtual void SetOrigin(HardwareInTTDbPresenter origin)
			{
				DeviceId = origin.DeviceId;
				TherapeuticTaskId = origin.TherapeuticTaskId;
				ControlModeId = origin.ControlModeId;
				Friendliness = origin.Friendliness;
				LevelCollection = origin.SelectedLevelCollection;
				ControlModeSettings = origin.SelectedControlModeSettings;
				DeviceSettings = origin.SelectedDeviceSettings;
			}
		}

		/// <summary>
		/// Each setter updates this presenter, then assigns the same value to every sibling from
		/// GetSiblingsFromParent that differs. A sibling's setter pushes the value back in turn,
		/// and the inequality check is what stops this from recursing, because the originator
		/// already holds the value.
		/// </summary>
		public abstract class HardwareInTTDbPresenterWithSiblingsSupport : HardwareInTTDbPresenter
		{
			protected abstract List<HardwareInTTDbPresenterWithSiblingsSupport> GetSiblingsFromParent();

			protected HardwareInTTDbPresenterWithSiblingsSupport(int ttId, int controlModeId, HardwareType deviceId)
				: base(ttId, controlModeId, deviceId)
			{

			}
			public bool IsLevelDifferentBetweenSiblings => GetSiblingsFromParent().Any(sibling => sibling.SelectedLevelCollection != SelectedLevelCollection);
			public override int? Friendliness
			{
				get => base.Friendliness;
				set
				{
					base.Friendliness = value;
					foreach (var sibling in GetSiblingsFromParent())
					{
						if (sibling.Friendliness != Friendliness)
						{
							sibling.Friendliness = Friendliness;
						}
					}
				}
			}

			public override string SelectedLevelCollection
			{
				get => base.SelectedLevelCollection;
				set
				{
					base.SelectedLevelCollection = value;
					foreach (var sibling in GetSiblingsFromParent())
					{
						// Level collections spread only in some cases. "disabled" is pushed to
						// every sibling; any other value is taken only by siblings currently at
						// "default" or "disabled". Example: setting "L2" turns a "default" sibling
						// into "L2" but leaves an "L1" sibling alone, so
						// IsLevelDifferentBetweenSiblings becomes true.
						if (sibling.SelectedLevelCollection != value)
						{
							if (value == "disabled" || sibling.SelectedLevelCollection == "default" || sibling.SelectedLevelCollection == "disabled")
							{
								sibling.SelectedLevelCollection = value;
							}
						}
						sibling.RefreshIsLevelDifferentBetweenSiblings();
					}
					RefreshIsLevelDifferentBetweenSiblings();
				}
			}
			public override string SelectedControlModeSettings
			{
				get => base.SelectedControlModeSettings;
				set
				{
					base.SelectedControlModeSettings = value;
					foreach (var sibling in GetSiblingsFromParent())
					{
						if (sibling.SelectedControlModeSettings != value)
						{
							sibling.SelectedControlModeSettings = value;
						}
					}
				}
			}

			public override string SelectedDeviceSettings
			{
				get => base.SelectedDeviceSettings;
				set
				{
					base.SelectedDeviceSettings = value;
					foreach (var sibling in GetSiblingsFromParent())
					{
						if (sibling.SelectedDeviceSettings != value)
						{
							sibling.SelectedDeviceSettings = value;
						}
					}
				}
			}

			public void RefreshIsLevelDifferentBetweenSiblings()
			{
				RaisePropertyChanged(nameof(IsLevelDifferentBetweenSiblings));
			}

			/// <summary>
			/// Clears the debug flag here and on every sibling. IsDebugOnly isn't overridden for
			/// siblings, so this method is how that change spreads.
			/// </summary>
			public void RemoveDebugOnly()
			{
				IsDebugOnly = false;
				foreach (var sibling in GetSiblingsFromParent())
				{
					if (sibling.IsDebugOnly != false)
					{
						sibling.IsDebugOnly = false;
					}
				}
			}
		}

		/// <summary>
		/// Adds the editing rules on top of the database snapshot. "disabled" is appended to the
		/// available levels so the setter accepts it. When the task has no Hardware entry for this
		/// combination, the presenter starts disabled, with default settings, friendliness 50 and
		/// not debug-only.
		/// </summary>
		public abstract class HardwareInTTDbPresenter : HardwareInTTDb
		{
			protected bool isSelected = false;
			public abstract string LogoPath { get; }
			public abstract int IdToPresent { get; }

			protected bool _friendlinessWasModified = false;
			protected bool _levelCollectionWasModified = false;
			protected bool _controlModeSettingsWasModified = false;
			protected bool _deviceSettingsWasModified = false;

			protected HardwareInTTDbPresenter(int ttId, int controlModeId, HardwareType deviceId)
				: base(ttId, controlModeId, deviceId)
			{
				{
					availableLevelCollections.Add("disabled");
					if (xHardware == null)
					{
						selectedLevelCollection = "disabled";
						selectedControlModeSettings = "default";
						selectedDeviceSettings = "default";
						friendliness = 50;
						isDebugOnly = false;
					}
				}
			}
			public int TherapeuticTaskId => therapeuticTaskId;
			public int ControlModeId => controlModeId;
			public HardwareType DeviceId => deviceId;
			public string Info =>
				$"Hardware:\n{xHardware?.ToString() ?? "variant not added to TTDb yet"}\n\n Therapeutic Task LevelsCollection:\n{xTT.Element("LevelsCollection")}"
				+ $"\n\nControl mode:\n{xCM}\n\n Device:\n{xDevice} \n\n TherapeuticTask:\n {xTT}";

			public bool IsActive => selectedLevelCollection != "disabled";
			/// <summary>
			/// True while any of the four modification flags is set; each flag setter raises this
			/// property's change as well.
			/// </summary>
			public bool WasModified => FriendlinessWasModified || LevelCollectionWasModified || ControlModeSettingsWasModified || DeviceSettingsWasModified;

			public bool FriendlinessWasModified
			{
				get => _friendlinessWasModified;
				set
				{
					_friendlinessWasModified = value;
					RaisePropertyChanged(nameof(WasModified));
					RaisePropertyChanged(nameof(FriendlinessWasModified));
				}
			}

			public bool LevelCollectionWasModified
			{
				get => _levelCollectionWasModified;
				set
				{
					_levelCollectionWasModified = value;
					RaisePropertyChanged(nameof(WasModified));
					RaisePropertyChanged(nameof(LevelCollectionWasModified));
				}
			}

			public bool ControlModeSettingsWasModified
			{
				get => _controlModeSettingsWasModified;
				set
				{
					_controlModeSettingsWasModified = value;
					RaisePropertyChanged(nameof(WasModified));
					RaisePropertyChanged(nameof(ControlModeSettingsWasModified));
				}
			}

			public bool DeviceSettingsWasModified
			{
				get => _deviceSettingsWasModified;
				set
				{
					_deviceSettingsWasModified = value;
					RaisePropertyChanged(nameof(WasModified));
					RaisePropertyChanged(nameof(DeviceSettingsWasModified));
				}
			}

			public bool IsSelected
			{
				get => isSelected;
				set
				{
					isSelected = value;
					RaisePropertyChanged(nameof(IsSelected));
				}
			}

			/// <summary>
			/// Convert.ToInt16 turns null into 0. A value outside the short range throws, and that
			/// exception is swallowed, leaving 0: both 40000 and null store 0. The modified flag is
			/// set whenever the stored value changes, including from null to 0.
			/// </summary>
			public virtual int? Friendliness
			{
				get => friendliness;
				set
				{
					int newValue = 0;
					try
					{
						newValue = Convert.ToInt16(value);
					}
					catch { }

					if (newValue != friendliness)
					{
						FriendlinessWasModified = true;
					}
					friendliness = newValue;
					RaisePropertyChanged(nameof(Friendliness));
				}
			}
			public bool? IsDebugOnly
			{
				get => isDebugOnly;
				set
				{
					isDebugOnly = value;
					RaisePropertyChanged(nameof(IsDebugOnly));
				}
			}

			/// <summary>
			/// Values not in AvailableLevelCollections are silently ignored. Any change to a value
			/// other than "disabled" also marks the entry debug-only; disabling it doesn't.
			/// </summary>
			public virtual string SelectedLevelCollection
			{
				get => selectedLevelCollection;
				set
				{
					if (AvailableLevelCollections.All(a => a != value))
					{
						return;
					}

					if (value != selectedLevelCollection)
					{
						LevelCollectionWasModified = true;
					}
					if (value != selectedLevelCollection && value != "disabled")
					{
						IsDebugOnly = true;
					}
					selectedLevelCollection = value;
					RaisePropertyChanged(nameof(SelectedLevelCollection));
					RaisePropertyChanged(nameof(IsActive));
				}
			}
			/// <summary>
			/// Unknown ids are ignored. Any actual change marks the entry both debug-only and
			/// modified.
			/// </summary>
			public virtual string SelectedControlModeSettings
			{
				get => selectedControlModeSettings;
				set
				{
					if (AvailableControlModeSettings.All(a => a != value))
					{
						return;
					}

					if (value != selectedControlModeSettings)
					{
						IsDebugOnly = true;
						ControlModeSettingsWasModified = true;
					}
					selectedControlModeSettings = value;
					RaisePropertyChanged(nameof(SelectedControlModeSettings));
				}
			}
			public virtual string SelectedDeviceSettings
			{
				get => selectedDeviceSettings;
				set
				{
					if (AvailableDeviceSettings.All(a => a != value))
					{
						return;
					}

					if (value != selectedDeviceSettings)
					{
						IsDebugOnly = true;
						DeviceSettingsWasModified = true;
					}
					selectedDeviceSettings = value;
					RaisePropertyChanged(nameof(SelectedDeviceSettings));
				}
			}

			public List<string> AvailableLevelCollections
			{
				get => availableLevelCollections;
				set
				{
					availableLevelCollections = value;
					RaisePropertyChanged(nameof(AvailableLevelCollections));
				}
			}
			public List<string> AvailableControlModeSettings
			{
				get => availableControlModeSettings;
				set
				{
					availableControlModeSettings = value;
					RaisePropertyChanged(nameof(AvailableControlModeSettings));
				}
			}
			public List<string> AvailableDeviceSettings
			{
				get => availableDeviceSettings;
				set
				{
					availableDeviceSettings = value;
					RaisePropertyChanged(nameof(AvailableDeviceSettings));
				}
			}
			/// <summary>
			/// Resets through the property setters rather than the fields, so WasModified and each
			/// flag notify their bindings.
			/// </summary>
			public void ClearModificationFlags()
			{
				FriendlinessWasModified = false;
				LevelCollectionWasModified = false;
				ControlModeSettingsWasModified = false;
				DeviceSettingsWasModified = false;
			}
		}
		/// <summary>
		/// Snapshot of one task, control mode and device combination. The constructor looks up the
		/// three XML elements and the ids each offers, then reads the current selections from the
		/// task's Hardware entry. xHardware is null when the task has no such entry, and the
		/// presenter subclass uses that to apply its defaults.
		/// </summary>
		public class HardwareInTTDb : ObservableObject
		{
			protected int therapeuticTaskId;
			protected int controlModeId;
			protected HardwareType deviceId;
			protected XElement xTT;
			protected XElement xCM;
			protected XElement xDevice;
			protected XElement xHardware;

			//Warning!!! Make sure properties are initialized with default data!!!
			protected List<string> availableLevelCollections;
			protected List<string> availableControlModeSettings;
			protected List<string> availableDeviceSettings;

			protected string selectedLevelCollection;
			protected string selectedControlModeSettings;
			protected string selectedDeviceSettings;
			protected int? friendliness;
			protected bool? isDebugOnly;

			public HardwareInTTDb(int ttId, int controlModeId, HardwareType deviceId)
			{
				this.therapeuticTaskId = ttId;
				this.controlModeId = controlModeId;
				this.deviceId = deviceId;

				xTT = GetTherapeuticTask(ttId);
				availableLevelCollections = GetAvailableLevelsIdsFromTask(xTT);

				xCM = GetControlMode(controlModeId);
				availableControlModeSettings = GetAvailableCmSettingsIds(controlModeId);

				xDevice = DeviceDatabaseHelper.GetDevice(deviceId);
				availableDeviceSettings = DeviceDatabaseHelper.GetAvailableDeviceSettingsIds(deviceId);

				xHardware = GetHardwareFromTask(xTT, controlModeId, deviceId.ToString());
				selectedLevelCollection = GetLevelsIdFromTask(xTT, controlModeId, deviceId.ToString());
				selectedControlModeSettings = GetCmSettingsIdFromTask(xTT, controlModeId, deviceId.ToString());
				selectedDeviceSettings = GetDeviceSettingsIdFromTask(xTT, controlModeId, deviceId.ToString());
				friendliness = GetFriendlinessFromTask(xTT, controlModeId, deviceId.ToString());
				isDebugOnly = GetIsDebugOnlyFromTask(xTT, controlModeId, deviceId.ToString());
			}
		}
	}
}
