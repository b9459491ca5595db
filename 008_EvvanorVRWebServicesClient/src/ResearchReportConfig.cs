/*
 * Represents one therapeutic-task configuration (task, control mode, hardware type and level) in a
 * research report, at the root of a tree. Below it sit ResearchReportExecution by execution index,
 * then ResearchReportGroup by group id, then one ResearchReportPatient per added result.
 * AddResults fills the tree, and the average properties read it back bottom-up. The display
 * properties turn the stored ids into logos, names and level text.
 */
namespace Evvanor.VR.WebServicesClient
{
	using Server;
	
	using System;
    using System.Collections.Generic;
    using System.Linq;
	using System.Xml.Linq;

	using Common;
	using Common.Infrastructure;
	using Common.Utility;
	using Evvanor.Common.Services;

	public class ResearchReportConfig : ObservableObject
	{
		private List<ResearchReportExecution> _executions;
		private ResearchReportStatisticType _parent;
		private string _configId;

		private int _therapeuticTaskId;
		private int _controlModeId;
		private string _hardwareTypeId;
		private string _levelId;
		private bool _isSelected = true;

		public ResearchReportConfig(ResearchReportStatisticType parent, string configId, int therapeuticTaskId, int controlModeId, string hardwareTypeId, string levelId)
		{
			_executions = new List<ResearchReportExecution>();
			_parent = parent;
			_configId = configId;
			_therapeuticTaskId = therapeuticTaskId;
			_controlModeId = controlModeId;
			_hardwareTypeId = hardwareTypeId;
			_levelId = levelId;
		}

		/// <summary>
		/// Averages all v values of xConfig into one number per call; e.g. v values 2.5 and 3.5
		/// give 3.0. Values are parsed with the invariant culture, so a dot is the decimal
		/// separator. The result is filed under the execution with executionIndex, which is created
		/// on first use. The start time is the t attribute of the first v, so with no v elements
		/// First throws.
		/// </summary>
		public void AddResults(XElement xConfig, string groupId, string patientId, int executionIndex, long workoutId)
		{
			List<double> allExecutionValues = new List<double>();
			foreach (var statisticValue in xConfig.Elements("v"))
			{
				allExecutionValues.Add(Convert.ToDouble(statisticValue.Value, System.Globalization.CultureInfo.InvariantCulture));
			}

			ResearchReportExecution execution = _executions.FirstOrDefault(e => e.ExecutionIndex == executionIndex);
			if (execution == null)
			{
				execution = new ResearchReportExecution(this, executionIndex);
				_executions.Add(execution);
			}

			long therapeuticTaskTimeStarted = (long)xConfig.Elements("v").First().Attribute("t");
			execution.AddResults(allExecutionValues.Average(), groupId, patientId, workoutId, therapeuticTaskTimeStarted);
		}

		public bool IsEnabled
		{
			get
			{
				// An unselected config is always enabled. A selected one is disabled when
				// ConfigsInSelectedStatisticTypes holds exactly one config with this config's
				// statistic type id.
				if (!IsSelected)
				{
					return true;
				}

				var configs = _parent.Parent.ConfigsInSelectedStatisticTypes.Where(e => e.Parent.StatisticTypeId == Parent.StatisticTypeId).ToList();
				if(configs.Count() == 1)
                {
					return false;
				}

				return true;
			}
		}

		#region Properties

		#region configuration
		public ResearchReportStatisticType Parent
		{
			get
			{
				return _parent;
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (value == _isSelected) return;
				_isSelected = value;
				RaisePropertyChanged("IsSelected");
			}
		}

		public string ConfigId
		{
			get
			{
				return _configId;
			}
		}

		public List<ResearchReportExecution> Executions
		{
			get
			{
				return _executions;
			}
		}
		#endregion

		#region Exercise icons / tooltips
		public int TherapeuticTaskId
		{
			get
			{
				return _therapeuticTaskId;
			}
		}

		public int ControlModeId
		{
			get
			{
				return _controlModeId;
			}
		}

		public string ControlModeLogo
		{
			get
			{
				// Builds a ControlMode only to read its LogoPath. ShowControlModeLogo shows the
				// logo only when it differs from the statistic type's logo.
				return new ControlMode(ControlModeId, null, Variants.TEST, "").LogoPath;
			}
		}

		public bool ShowControlModeLogo
		{
			get
			{
				if (Parent.LogoPath != ControlModeLogo)
				{
					return true;
				}
				return false;
			}
		}

		public ResearchReportStatisticType StatisticType
        {
			get
            {
				// Single throws when no statistic type, or more than one, has this id.
				return _parent.Parent.StatisticTypes.Single(e => e.StatisticTypeId == Parent.StatisticTypeId);
            }
        }

		public string HardwareTypeId
		{
			get
			{
				return _hardwareTypeId;
			}
		}

		public HardwareType Device
		{
			get
			{
				// An id that does not parse as a HardwareType gives HardwareType.Unknown.
				return StaticHelpers.ParseEnum<HardwareType>(_hardwareTypeId, HardwareType.Unknown);
			}
		}

		public string DeviceLogo
		{
			get
			{
				return new Device(Device).IconPath;
			}
		}

		public string TherapeuticTaskLogo
		{
			get
			{
				return PathProvider.GetTherapeuticTaskLogoPath(TherapeuticTaskId);
			}
		}

		public string TherapeuticTaskName
		{
			get
			{
				// Looks up a text key built from the task id; e.g. task 7 gives
				// therapeuticTask7Name.
				return InstanceFactory.GetInstance<IDialogService>(null).GetText("therapeuticTask" + TherapeuticTaskId.ToString() + "Name");
			}
		}

		public string LevelId
		{
			get
			{
				return _levelId;
			}
		}
		public string Level
		{
			get
			{
				return Config.GetSelectedLevelDescription(_levelId, _therapeuticTaskId, _controlModeId, Device);
			}
		}

		#endregion


		public double AvgResultInConfig
		{
			get
			{
				// Unweighted mean of the execution averages: each execution counts once, however
				// many groups or patients it has. An empty Executions throws.
				return Executions.Average(e => e.AvgResultInExecution);
			}
		}

		/// <summary>
		/// Returns Int32.MinValue when no other execution has a usable relative result, so callers
		/// must treat that value as missing.
		/// </summary>
		public double AvgResultInConfigRelativelyTo(int indexOfFirstExecution)
		{
			// Skipping first execution, as our result relarively to the first execution is always 100%
			return ResearchReportGroup.AverageOmittingMissing(Executions.Where(e => e.ExecutionIndex != indexOfFirstExecution).Select(e => e.AvgResultInExececutionRelativelyTo(indexOfFirstExecution)));

		}
		#endregion
	}
}
