/*
 * Models one control mode read from the control mode database XML. Its metadata comes from the
 * element itself: friendliness, difficulty, group, reference speed, tags and compatible hardware.
 * When it is built by id with a parent therapeutic task, it also picks up that task's per-device
 * friendliness and control mode settings. The id constructor runs assignMetadata before
 * assignCmSettings, so a task-specific friendliness replaces the general one. The XElement
 * constructor, used by GetAll, skips the task settings, so the orientation flags read false on
 * such instances. Variant and LogoPath are derived on each read from the parent task's parameters.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
  #region Using

  using System.Collections.Generic;
  using System.Linq;
  using System.Xml.Linq;
  using Evvanor.Common;
  using Evvanor.Common.Services;
  using Evvanor.Common.Utility;
  using Evvanor.VR.WebServicesClient.SharedLocal.Params;
  using global::GalaSoft.MvvmLight;

  #endregion Using

  public class ControlMode : ObservableObject
  {
    #region Fields

    private XElement xControlMode;
    private TherapeuticTask _parent;
    private string cmSettingsId = string.Empty;
    private int _refSpeed;
    /// <summary>
    /// Per-task settings element. It stays null unless the id constructor ran with a parent that
    /// has task XML and settings exist for that control mode and hardware. IsVertical and
    /// IsHorizontal then read false.
    /// </summary>
    private XElement xCmSettings;
    private int _id;
    private string levelsId = string.Empty;
    private Evvanor.Common.Utility.Variants _variant = Evvanor.Common.Utility.Variants.Default;
    private bool _isSelected;
    private int _friendlinessFor_CM_TT_Device;
    private int _difficulty;
    private int _cognitiveDifficulty;
    private List<string> tags;
    private string _groupId;
    private List<Device> _compatibleDevices;
    /// <summary>
    /// Created non-null and filled only by assignMetadata. CompatibleDevices is built from it.
    /// </summary>
    private List<HardwareType> _compatibleHardwareTypes = new List<HardwareType>();

    #endregion Fields

    #region Constructors

    public ControlMode()
    {
      this._id = 0;
    }

    public ControlMode(int id, TherapeuticTask parent = null, Evvanor.Common.Utility.Variants variant = Evvanor.Common.Utility.Variants.Default, string levelsId = "")
    {
      // With id 0 nothing is loaded, and the parent, variant and levels id are not stored either.
      // Tags stays null, so the tag-based properties must not be read on such an instance.
      if (id == 0)
      {
        return;
      }

      this._id = id;
      this._parent = parent;
      this._variant = variant;
      this.levelsId = levelsId;

      // Metadata must be assigned before the task settings, so that the task-specific friendliness
      // written by assignCmSettings overrides the general value from the Info element.
      this.xControlMode = ControlModeDatabaseHelper.GetControlMode(this.Id);
      this.assignMetadata();
      this.assignCmSettings();
    }

    /// <summary>
    /// Expects an "id" attribute; the explicit int conversion throws when it is missing. No task
    /// settings are loaded here, and LevelsId stays empty.
    /// </summary>
    public ControlMode(XElement xControlMode, TherapeuticTask parent = null, Evvanor.Common.Utility.Variants variant = Evvanor.Common.Utility.Variants.Default)
    {
      this.xControlMode = xControlMode;
      this._id = (int)xControlMode.Attribute("id");
      this._parent = parent;
      this._variant = variant;

      this.assignMetadata();
    }

    #endregion Constructors

    #region Properties

    public TherapeuticTask Parent
    {
      get { return this._parent; }
    }

    public string LevelsId
    {
      get
      {
        return this.levelsId;
      }
    }

    public string CmSettingsId
    {
      get
      {
        return this.cmSettingsId;
      }
    }

    public XElement XControlMode
    {
      get
      {
        return this.xControlMode;
      }
    }

    public Evvanor.Common.Utility.Variants Variant
    {
      get
      {
        // For this one id the stored variant is returned directly, without looking at the task
        // parameters.
        if (Id == 96)
        {
          return this._variant;
        }

        if (_parent != null)
        {
          // Among the task parameters, a changeable-direction machine range takes precedence over
          // a direction parameter.
          var paramMachineRange = _parent.Parameters.FirstOrDefault(p => p is ParamMachineRange) as ParamMachineRange;
          if (paramMachineRange != null && paramMachineRange.IsDirectionChangeable)
          {
            if (this._parent != null)
            {
              if (this._parent.HardwareType == HardwareType.JupiterAngle)
              {
                // JupiterAngle maps the lower-to-bigger-angle direction to Right. Other hardware
                // maps the same direction to Left.
                return paramMachineRange.IsWorkingFromLowerToBiggerAngle ? Variants.Right : Variants.Left;
              }
              else
              {
                return paramMachineRange.IsWorkingFromLowerToBiggerAngle ? Variants.Left : Variants.Right;
              }
            }
            else
            {
              return Variants.Left;
            }
          }

          var paramDirection = _parent.Parameters.FirstOrDefault(p => p is ParamDirection) as ParamDirection;
          if (paramDirection != null)
          {
            // "Up" maps to Left. Any other value maps to Right.
            return paramDirection.Value == "Up" ? Variants.Left : Variants.Right;
          }
        }

        return this._variant;
      }
    }

    public List<Device> CompatibleDevices
    {
      get
      {
        // Built once from the hardware types and then cached, so later changes to
        // CompatibleHardwareTypes are not reflected here.
        if (_compatibleDevices == null)
        {
          _compatibleDevices = CompatibleHardwareTypes.Select(ht => new Device(ht)).ToList();
        }

        return _compatibleDevices;
      }
    }

    public List<HardwareType> CompatibleHardwareTypes
    {
      get
      {
        // Returns the live list, not a copy.
        return _compatibleHardwareTypes;
      }
    }

    public string LogoPath
    {
      get
      {
        // The path depends on Variant, so it changes with the parent task's direction parameters.
        return PathProvider.GetControlModeLogoPath(this.Id, this.Variant);
      }
    }

    public int FriendlinessWithTTAndDevice
    {
      get
      {
        return _friendlinessFor_CM_TT_Device;
      }
    }

    public int Difficulty
    {
      get
      {
        return _difficulty;
      }
    }

    public int CognitiveDifficulty
    {
      get
      {
        return _cognitiveDifficulty;
      }
    }

    public List<string> Tags
    {
      get
      {
        return tags;
      }
    }

    public string GroupId
    {
      get
      {
        return _groupId;
      }
    }

    public int RefSpeed
    {
      get
      {
        return _refSpeed;
      }
    }

    public int Index
    {
      get
      {
        if (!string.IsNullOrEmpty(GroupId))
        {
          // A set GroupId must be numeric, or int.Parse throws. Without a group the control mode's
          // own Id is used.
          return int.Parse(this.GroupId);
        }

        return this.Id;
      }
    }

    public string CounterpartForEvaluationId
    {
      get
      {
        // Ids 144 and 146 both map to "144". Every other id maps to its GroupId, which may be
        // null.
        switch (Id)
        {
          case 144:
            return "144";

          case 146:
            return "144";

          default:
            return GroupId;
        }
      }
    }

    public bool IsVertical
    {
      get
      {
        var xIsVertical = xCmSettings?.Attribute("IsVertical");
        // A missing settings element or attribute reads false. A present attribute must hold an
        // XML boolean, or the cast throws FormatException.
        return xIsVertical != null && (bool)xIsVertical;
      }
    }

    public bool IsVerticalReversed
    {
      get
      {
        var xIsVertical = xCmSettings?.Attribute("IsVerticalReversed");
        return xIsVertical != null && (bool)xIsVertical;
      }
    }

    public bool Is1D
    {
      get
      {
        // True when exactly one axis is set. For example, horizontal only gives Is1D true and Is2D
        // false, while both axes give the reverse. With neither axis set, both properties are
        // false.
        return this.IsHorizontal && !this.IsVertical || !this.IsHorizontal && this.IsVertical;
      }
    }

    public bool Is2D { get { return this.IsHorizontal && this.IsVertical; } }

    public bool IsHorizontal
    {
      get
      {
        var xIsHorizontal = xCmSettings?.Attribute("IsHorizontal");
        return xIsHorizontal != null && (bool)xIsHorizontal;
      }
    }

    public bool IsHorizontalReversed
    {
      get
      {
        var xIsHorizontal = xCmSettings?.Attribute("IsHorizontalReversed");
        return xIsHorizontal != null && (bool)xIsHorizontal;
      }
    }

    public bool IsStanding
    {
      get
      {
        // Tag checks read the tag list filled by assignMetadata, so they need metadata to have
        // been assigned.
        return this.Tags.Contains("Standing");
      }
    }

    public bool IsSitting
    {
      get
      {
        return this.Tags.Contains("Sitting");
      }
    }

    public bool IsUpper
    {
      get
      {
        return CheckIsUpper(Tags);
      }
    }

    public bool IsLower
    {
      get
      {
        return CheckIsLower(Tags);
      }
    }

    public bool IsRight
    {
      get
      {
        return this.Tags.Contains("Right");
      }
    }

    public bool IsLeft
    {
      get
      {
        return this.Tags.Contains("Left");
      }
    }

    public int Id
    {
      get
      {
        return this._id;
      }
    }

    public bool IsSelected
    {
      get
      {
        return this._isSelected;
      }

      set
      {
        this._isSelected = value;
        this.RaisePropertyChanged("IsSelected");
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Looks in the task's entry for this control mode and uses the first descendant named after
    /// the task's hardware type. It returns that element's "friendliness" attribute, or null if any
    /// step is missing.
    /// </summary>
    public static int? GetFriendlinessForDeviceAndControlModeInTherapeuticTask(int controlModeId, TherapeuticTask therapeuticTask)
    {
      string devId = therapeuticTask.HardwareType.ToString();
      var xCM = TherapeuticTasksDatabaseHelper.GetControlModeFromTask(therapeuticTask.xTT, controlModeId);
      XAttribute xFriendliness = xCM?.Descendants(devId).FirstOrDefault()?.Attribute("friendliness");
      if (xFriendliness != null)
      {
        return (int)xFriendliness;
      }

      return null;
    }

    public static XElement GetControlModeSettingsForTherapeuticTask(TherapeuticTask therapeuticTask, XElement xControlMode)
    {
      if (xControlMode == null)
      {
        return null;
      }

      var id = (int)xControlMode.Attribute("id");
      // The settings id is chosen per control mode and hardware type within the task.
      var cmSettingsId1 = TherapeuticTasksDatabaseHelper.GetCmSettingsIdFromTask(therapeuticTask.xTT, id, therapeuticTask.HardwareType.ToString());

      if (cmSettingsId1 == null)
      {
        return null; // Means no cmSettings for this CM in this TT
      }
      var xCmSettings = ControlModeDatabaseHelper.GetControlModeSettings(xControlMode, cmSettingsId1);
      return xCmSettings;
    }

    public static bool CheckIsUpper(List<string> tags)
    {
      return tags.Contains("Upper");
    }

    public static bool CheckIsLower(List<string> tags)
    {
      return tags.Contains("Lower");
    }

    /// <summary>
    /// With includeSubdevices true, devices built from the compatible hardware types are matched by
    /// DeviceHardwareID. Otherwise the hardware types are compared directly to device.Id. The
    /// instances are built from XML only, so they carry no task settings.
    /// </summary>
    public static List<ControlMode> GetAll(Device device, bool includeSubdevices = true)
    {
      var controlModes = new List<ControlMode>();
      var xControlModes = ControlModeDatabaseHelper.GetAllControlModes();

      foreach (var xControlMode in xControlModes)
      {
        var cm = new ControlMode(xControlMode);
        if (includeSubdevices)
        {
          if (cm.CompatibleDevices.Any(e => e.DeviceHardwareID == device.DeviceHardwareID))
          {
            controlModes.Add(cm);
          }
        }
        else
        {
          if (cm.CompatibleHardwareTypes.Any(e => e == device.Id))
          {
            controlModes.Add(cm);
          }
        }
      }

      return controlModes;
    }

    /// <summary>
    /// Returns every control mode in the database, unfiltered and without task settings.
    /// </summary>
    public static List<ControlMode> GetAll()
    {
      var controlModes = new List<ControlMode>();
      var xControlModes = ControlModeDatabaseHelper.GetAllControlModes();

      foreach (var xControlMode in xControlModes)
      {
        var cm = new ControlMode(xControlMode);

        controlModes.Add(cm);
      }

      return controlModes;
    }

    private void assignCmSettings()
    {
      // Does nothing without parent task XML. A missing friendliness entry or settings entry
      // leaves the earlier values in place.
      if (_parent?.xTT != null)
      {
        var friendlinessForDeviceAndControlMode = GetFriendlinessForDeviceAndControlModeInTherapeuticTask(this.Id, _parent);
        if (friendlinessForDeviceAndControlMode != null)
        {
          _friendlinessFor_CM_TT_Device = friendlinessForDeviceAndControlMode.Value;
        }

        var cmSettings = GetControlModeSettingsForTherapeuticTask(_parent, xControlMode);

        if (cmSettings != null)
        {
          xCmSettings = cmSettings;
        }
      }
    }

    private void assignMetadata()
    {
      if (xControlMode == null)
      {
        return;
      }

      var xInfo = xControlMode.Element("Info");
      if (xInfo != null)
      {
        var xFriendliness = xInfo.Element("Friendliness");
        // The general friendliness is applied only while no value has been set yet. Numeric Info
        // elements are expected, or the int casts throw FormatException.
        if (xFriendliness != null && this._friendlinessFor_CM_TT_Device == 0)
        {
          this._friendlinessFor_CM_TT_Device = (int)xFriendliness;
        }
        var xDifficulty = xInfo.Element("Difficulty");
        if (xDifficulty != null)
        {
          this._difficulty = (int)xDifficulty;
        }
        var xCognitiveDifficulty = xInfo.Element("CognitiveDifficulty");
        if (xCognitiveDifficulty != null)
        {
          this._cognitiveDifficulty = (int)xCognitiveDifficulty;
        }
      }

      var xGroupId = xControlMode.Attribute("group");
      if (xGroupId != null)
      {
        this._groupId = (string)xGroupId;
      }

      if (xControlMode.Attribute("RefSpeed") != null)
      {
        this._refSpeed = (int)xControlMode.Attribute("RefSpeed");
      }

      // Tags are the local names of the child elements; for example, a Standing child makes
      // IsStanding true.
      this.tags = new List<string>();
      var xTags = xControlMode.Element("Tags");
      if (xTags != null)
      {
        foreach (var xElement in xTags.Elements())
        {
          this.tags.Add(xElement.Name.LocalName);
        }
      }

      var xCompatibleDevices = xControlMode.Element("CompatibleDevices");
      if (xCompatibleDevices != null)
      {
        foreach (var xElement in xCompatibleDevices.Elements())
        {
          // Each child element name under CompatibleDevices is parsed as a HardwareType name.
          HardwareType deviceType = xElement.Name.LocalName.ParseEnum<HardwareType>();
          _compatibleHardwareTypes.Add(deviceType);
        }
      }
    }

    #endregion Methods

    /// <summary>
    /// Returns an empty list without a parent task. With a parent, it first adds the statistics
    /// this control mode declares for the parent's category. It then adds one entry whose type is
    /// this control mode's Id when the statistics database marks that category's types as "CM".
    /// </summary>
    public List<StatisticInfoEx> GetStatistics()
    {
      var statistics = new List<StatisticInfoEx>();
      if (this._parent != null)
      {
        // Only the first Category element whose id matches the parent's category is used.
        var xCategory = XControlMode.Element("Statistics")
            ?.Elements("Category")
            .FirstOrDefault(e => (int)e.Attribute("id") == (int)_parent.Category);

        if (xCategory != null)
        {
          foreach (var xStatistic in xCategory.Elements("Statistic"))
          {
            var statisticCategory = (int)xStatistic.Attribute("category");

            var statisticType = (int)xStatistic.Attribute("type");

            statistics.Add(new StatisticInfoEx(statisticCategory, statisticType));
          }
        }

        // Also include statistics based on CM ID:
        var xStatCategory = SystemHelpers.GetStatisticsDatabase().Elements("Category")
          .SingleOrDefault(e => (int)e.Attribute("id") == (int)_parent.Category);
        // SingleOrDefault throws if the statistics database lists the same category id more than
        // once.
        if (xStatCategory != null && (string)xStatCategory.Attribute("types") == "CM")
        {
          statistics.Add(new StatisticInfoEx((int)_parent.Category, this.Id));
        }
      }

      return statistics;
    }

    public string Description
    {
      get
      {
        var dialogService = InstanceFactory.GetInstance<IDialogService>();

        var description = string.Empty;
        if (this.xControlMode != null)
        {
          var xName = this.xControlMode.Element("Name");
          if (xName != null)
          {
            // Yields, for example, "name (ID: 12)", with the Name tags converted to text joined by
            // " | ". Without a Name element the result is empty.
            var name = StaticHelpers.ConvertTagsToName(xName, dialogService, " | ");

            description = string.Format("{0} (ID: {1})", name, this.Id);
          }
        }

        return description;
      }
    }

    public override string ToString()
    {
      return string.Format("{0}", this.Description);
    }
  }
}
