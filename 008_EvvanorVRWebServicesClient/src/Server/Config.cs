/*
 * Wraps one saved report configuration, linking a statistic type, a therapeutic task, a control
 * mode, a device and an optional level hash to a parent report category. Each display property is
 * computed on every read, from the parent category or from the task, control mode and
 * dialog-service lookups. Nothing is cached. The parent must be set before StatisticType, Color,
 * NumberOfDataPoints or the line-style properties are read, because they all go through it.
 * CopyFor re-parents a configuration by building a new instance with the same identifying values.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
  #region Using

  using System;
  using System.Linq;
  using System.Xml.Linq;
  using Evvanor.Common;
  using Evvanor.Common.Services;
  using Evvanor.Common.Utility;
  using Evvanor.VR.WebServicesClient.SharedLocal;
  using global::DamienG.Security.Cryptography;
  using GalaSoft.MvvmLight;

  #endregion Using

  public class Config : ObservableObject
  {
    #region Fields

    private bool _isHighlighted = false;
    private string _id;
    private IReportCategory _parent;

    private HardwareType _device;
    private string _levelId;
    private int _therapeuticTaskId;
    private int _statisticTypeId;
    private int _controlModeId;

    #endregion Fields

    #region Methods

    /// <summary>
    /// The copy is a new reference with default flags: selected (true) and not highlighted,
    /// whatever this instance holds. Because Config does not override Equals, the copy is also
    /// indexed separately in the line-style lookups.
    /// </summary>
    public Config CopyFor(IReportCategory parent)
    {
      return new Config(parent, this.Id, this.StatisticTypeId, this.TherapeuticTaskId, this.ControlModeId, this.Device, this.LevelId);
    }

    #endregion Methods

    #region Properties

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        _isSelected = value;
        RaisePropertyChanged("IsEnabled");
      }
    }

    public bool IsHighlighted
    {
      get
      {
        return _isHighlighted;
      }
      set
      {
        _isHighlighted = value;
        RaisePropertyChanged("IsHighlighted");
      }
    }

    public bool IsEnabled { get { return true; } }

    public string ControlModeLogo
    {
      get
      {
        return new ControlMode(ControlModeId).LogoPath;
      }
    }

    public bool ShowControlModeLogo
    {
      get
      {
        // Returns true only when the control mode logo differs from the statistic type's own logo,
        // so the same image is not drawn twice.
        if (this.StatisticType.LogoPath != this.ControlModeLogo)
        {
          return true;
        }

        return false;
      }
    }

    public string Level
    {
      get
      {
        // Resolves to a "position/count" string, or to the localized "custom" text, through
        // GetSelectedLevelDescription.
        return GetSelectedLevelDescription(this._levelId, this._therapeuticTaskId, this._controlModeId, this.Device);
      }
    }

    public string DeviceLogo
    {
      get
      {
        return new Device(this._device).IconPath;
      }
    }

    public string TherapeuticTaskLogo
    {
      get
      {
        return PathProvider.GetTherapeuticTaskLogoPath(this.TherapeuticTaskId);
      }
    }

    public string TherapeuticTaskName
    {
      get
      {
        var dialogService = InstanceFactory.GetInstance<IDialogService>();
        // The text key is built from the task id; for example, task 7 looks up
        // "therapeuticTask7Name".
        var ttName = dialogService.GetText("therapeuticTask" + this.TherapeuticTaskId + "Name");
        return ttName;
      }
    }

    public int NumberOfDataPoints
    {
      get
      {
        // Counts weekly reports under the matching statistic type that hold at least one result
        // for this configuration's Id. Several results for the same Id in one report still count
        // once. No match gives 0.
        var weeklyCount = Parent.StatisticTypes.Where(e => e.Id == StatisticTypeId).SelectMany(e => e.WeeklyReports).Where(e => e.ConfigResults.Any(c => c.ConfigId == Id)).Count();
        return weeklyCount;
      }
    }

    public StatisticTypeResults StatisticType
    {
      get
      {
        // Enumerable.Single throws if the parent has no statistic type with this id or has more
        // than one, so Color and ShowControlModeLogo share that requirement.
        return _parent.StatisticTypes.Single(e => e.Id == StatisticTypeId);
      }
    }

    public string Color { get { return StatisticType.Color; } }

    public string LineStyleOxy
    {
      get
      {
        // The index is this instance's position among the selected configs of the same statistic
        // type, found by reference. For example, with configs A, B and C of one type where this is
        // C, the index is 2. If this instance is not in the list, the index is -1.
        var index = _parent.ConfigsInSelectedStatisticTypes.Where(e => e.StatisticTypeId == this._statisticTypeId).ToList().IndexOf(this);
        return ColorProvider.GetOxyLineStyle(index);
      }
    }

    public string LineStyle
    {
      get
      {
        // Uses the same index rule as LineStyleOxy, so both styles stay in step for a given
        // config.
        var index = _parent.ConfigsInSelectedStatisticTypes.Where(e => e.StatisticTypeId == this._statisticTypeId).ToList().IndexOf(this);
        return ColorProvider.GetLineStyle(index);
      }
    }

    public bool IsTherapeuticTaskOfEvaluationType
    {
      get
      {
        var tt = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(_therapeuticTaskId);
        // An unknown task counts as not an evaluation. A known task element is expected to carry a
        // "type" attribute.
        if (tt == null)
        {
          return false;
        }

        return tt.Attribute("type").Value == "Evaluation";
      }
    }

    #endregion Properties

    #region Other Methods

    public override string ToString()
    {
      // For example, Id "a1" gives "CM_a1".
      return string.Format("CM_{0}", this.Id);
    }

    #endregion Other Methods

    /// <summary>
    /// New configurations start selected.
    /// </summary>
    private bool _isSelected = true;

    /// <summary>
    /// Only stores values. All lookups happen later in the getters, so Parent and StatisticTypeId
    /// can still be reassigned afterwards and the properties follow.
    /// </summary>
    public Config(IReportCategory parent, string configId, int statisticTypeId, int therapeuticTaskId, int controlModeId, HardwareType device, string levelId = null)
    {
      this._parent = parent;
      this._id = configId;
      this._statisticTypeId = statisticTypeId;
      this._therapeuticTaskId = therapeuticTaskId;
      this._controlModeId = controlModeId;
      this._device = device;
      this._levelId = levelId;
    }

    public string Id { get { return _id; } }

    public IReportCategory Parent { get { return _parent; } set { _parent = value; } }

    public HardwareType Device { get { return _device; } }

    public string LevelId { get { return _levelId; } }

    public int TherapeuticTaskId { get { return _therapeuticTaskId; } }

    public int StatisticTypeId { get { return _statisticTypeId; } set { _statisticTypeId = value; } }

    public int ControlModeId { get { return _controlModeId; } }

    /// <summary>
    /// Finds which of the task's predefined levels for this control mode and device has a parameter
    /// hash equal to selectedLevelId. It returns that level's 1-based position over the level
    /// count, and falls back to the localized "custom" text when the task defines no levels here or
    /// when no level matches.
    /// </summary>
    internal static string GetSelectedLevelDescription(string selectedLevelId, int therapeuticTaskId, int controlModeId, HardwareType deviceId)
    {
      var dialogService = InstanceFactory.GetInstance<IDialogService>();
      var xTT = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(therapeuticTaskId);
      // A null result means this task, control mode and device combination has no level set, so
      // any stored level counts as custom.
      var xLevelsId = TherapeuticTasksDatabaseHelper.GetLevelsIdFromTask(xTT, controlModeId, deviceId.ToString());
      if (xLevelsId == null)
      {
        return dialogService.GetText("custom");
      }

      var xLevels = TherapeuticTasksDatabaseHelper.GetLevelsFromTask(xTT, xLevelsId);
      // -1 marks "no match" until a level's hash equals the stored id.
      var selectedLevelNumber = -1;
      var levelCount = xLevels.Elements().Count();
      var crc = new Crc32();
      for (int i = 0; i < levelCount; i++)
      {
        var xParam = xLevels.Elements().ElementAt(i);
        // Each level element's parameters are turned into a string and CRC32-hashed in the same
        // way stored level ids are compared. The first equal hash wins.
        var levelId = crc.ComputeParamsHash(SharedLocal.Params.BaseParam.GetStringForHashEvaluation(xParam));

        if (selectedLevelId == levelId)
        {
          selectedLevelNumber = i + 1;

          break;
        }
      }

      if (selectedLevelNumber != -1)
      {
        // For example, a match on the third of five levels gives "3/5".
        return selectedLevelNumber + "/" + levelCount;
      }

      return dialogService.GetText("custom");
    }
  }
}
