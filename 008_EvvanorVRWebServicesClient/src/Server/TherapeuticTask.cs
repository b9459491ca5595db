using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using DamienG.Security.Cryptography;
using System.Reflection;

namespace Evvanor.VR.WebServicesClient.Server
{
    public class TherapeuticTask : ObservableObject
    {
        private int _controlModeId;
        private HardwareType hardwareType;
        private int _id;
        private List<IParam> _parameters = new List<IParam>();
        private WorkoutSegment _parent;
        private Guid _instanceId;
        private string _levelIDDuringInitialization;
        private XElement xTTElement;
        private TherapeuticTaskPlayerModes _playerMode;
        private TherapeuticTaskTypes _taskType;
        private ControlMode cachedControlMode;
        private List<ControlMode> availableControlModes;

        /// <summary>Create a new task using an existing XML template from the database</summary>
        /// <param name="xTherapeuticTask">Task that contains the information</param>
        public TherapeuticTask(WorkoutSegment parent, XElement xTherapeuticTask)
        {
            _parent = parent;
            hardwareType = parent.DeviceRequired.Id;
            _id = (int)xTherapeuticTask.Attribute("TherapeuticTaskId");
            _instanceId = (Guid)xTherapeuticTask.Attribute("InstanceId");
            _controlModeId = (int)xTherapeuticTask.Attribute("ControlModeId");
            _taskType = GetTaskType(Id);
            assignTaskMetaData(Id);
            // Load parameters
            LoadParameters(xTherapeuticTask.Element("parameters"));
            _levelIDDuringInitialization = computeLevelIDFromXElement(xTherapeuticTask.Element("parameters"));
        }

        /// <summary>Get a new TherapeuticTask using a TherapeuticTask template already saved in the database</summary>
        /// <param name="xTherapeuticTaskStatistics">XElement with the XML</param>
        /// <param name="hardwareType">Type of Device</param>
        /// <param name="therapeuticTaskId">Identifier of the TT</param>
        /// <param name="therapeuticTaskInstanceId">Identifier of that instance of TT</param>
        public TherapeuticTask(XElement xTherapeuticTaskStatistics, HardwareType hardwareType, int therapeuticTaskId, Guid therapeuticTaskInstanceId)
        {
            _id = therapeuticTaskId;
            _instanceId = therapeuticTaskInstanceId;
            _controlModeId = (int)xTherapeuticTaskStatistics.Attribute("ControlModeId");
            this.hardwareType = hardwareType;
            _taskType = GetTaskType(Id);
            assignTaskMetaData(Id);
            LoadParameters(xTherapeuticTaskStatistics.Element("parameters"));
            _levelIDDuringInitialization = computeLevelIDFromXElement(xTherapeuticTaskStatistics.Element("parameters"));
        }


        /// <summary>Create a new task using the information in the parameters not contained in the database</summary>
        /// <param name="parent">Parent of this task</param>
        /// <param name="therapeuticTaskId">Task identifier</param>
        /// <param name="controlModeId">Control mode identifier</param>
        /// <param name="targetDurationInSeconds">Duration of the TT needs to be modified</param>
        /// <param name="targetDifficultyPercent">Difficult level of the TT. I.e. 90% top difficulty, 50% medium difficulty..</param>
        /// <param name="instanceId">Guid converted to a string to know the instance of this task within a workout</param>
        public TherapeuticTask(WorkoutSegment parent, int therapeuticTaskId, int controlModeId = 0,
            int targetDurationInSeconds = -1, int targetDifficultyPercent = -1, string instanceId = null)
        {
            assignData(parent, therapeuticTaskId, controlModeId, targetDurationInSeconds, targetDifficultyPercent, instanceId);
        }

        private void assignData(WorkoutSegment parent, int therapeuticTaskId, int controlModeId = 0,
           int targetDurationInSeconds = -1, int targetDifficultyPercent = -1, string instanceId = null)
        {
            _parameters = new List<IParam>();
            _levelIDDuringInitialization = "";
            xTTElement = null;
            availableControlModes = null;
            cachedControlMode = null;

            _parent = parent;
            hardwareType = parent.DeviceRequired.Id;
            _id = therapeuticTaskId;
            if (instanceId == null)
                _instanceId = Guid.NewGuid();
            else
                _instanceId = new Guid(instanceId);
            _controlModeId = controlModeId;
            _taskType = GetTaskType(Id);
            assignTaskMetaData(Id);

            // Retrieve control modes and levels
            if (_controlModeId == 0)
            {
                List<ControlMode> availableControlModes = GetAvailableControlModes();
                if (availableControlModes.Count > 0)
                    _controlModeId = availableControlModes.First().Id;
            }
            List<XElement> levels = GetAvailableLevels(_controlModeId);

            // Load parameters
            if (targetDifficultyPercent != -1 && targetDifficultyPercent != 0 && levels.Count > 1)
            {
                int toatalNumberOfLevels = levels.Count - 1;
                int levelId = (int)Math.Round(targetDifficultyPercent * (double)toatalNumberOfLevels / 100);
                if (levelId > toatalNumberOfLevels)
                    levelId = toatalNumberOfLevels;

                if (levelId > 0)
                    LoadParameters(levels[levelId]);
                else
                    LoadParameters(levels[0]);
            }
            else
                LoadParameters(levels.FirstOrDefault());

            // Overwrite the duration of the TT if needed
            if (targetDurationInSeconds != -1)
            {
                ParamDuration paramDuration = Parameters.FirstOrDefault(e => e.Type == ParamTypes.Duration) as ParamDuration;
                if (paramDuration != null)
                    paramDuration.DurationInSeconds = targetDurationInSeconds;
            }
        }

        public void ReplaceTask(int therapeuticTaskId, int controlModeId = 0, int targetDurationInSeconds = -1, int targetDifficultyPercent = -1, string instanceId = null)
        {
            assignData(Parent, therapeuticTaskId, controlModeId, targetDurationInSeconds, targetDifficultyPercent, instanceId);
        }

        /// <summary>
        /// Ensure that this therapeutic task configuration is a valid configuration
        /// </summary>
        /// <returns>True if already compatible with the DB or successfully changed the settings to make it compatible. False if it fails compatibility</returns>
        public bool MakeCompatibleWithDatabase()
        {
            if (IsCompatibleWithDatabase())
                return true;

            IncompatibleParametersConverter.Convert(this);
            return IsCompatibleWithDatabase();
        }

        public void ChangeDevice(HardwareType newHardwareType)
        {
            hardwareType = newHardwareType;
            availableControlModes = null;
            cachedControlMode = null;
        }

        public Guid InstanceId
        {
            get { return _instanceId; }
        }

        public StatisticCategories Category
        {
            get
            {
                return StatisticHelpers.GetStatisticCategory(xTT);
            }
        }

        public List<IParam> Parameters
        {
            get
            {
                if (Parent != null)
                {
                    // Get shared parameters from the last segment
                    if (Parent.Parent != null)
                    {
                        WorkoutTemplate template = Parent.Parent;
                        WorkoutSegment segment = Parent;
                        int index = template.Segments.IndexOf(template.Segments.FirstOrDefault(e => e.Id == segment.Id));
                        if (index > 0)
                        {
                            WorkoutSegment previousSegment = template.Segments[index - 1];
                            if (previousSegment != null && previousSegment.IsConfigurationSegment)
                            {
                                foreach (TherapeuticTask ttTemp in previousSegment.Tasks)
                                {
                                    if (ttTemp != null && ttTemp.Id != Id)
                                    {
                                        foreach (IParam param in ttTemp.Parameters)
                                        {
                                            IParam foundParam = _parameters.FirstOrDefault(e => e.Id == param.Id);
                                            if (foundParam != null)
                                                foundParam.AssignParamValues(param);
                                            else if (param is ParamInstructions)
                                            {
                                                _parameters.Add(new ParamInstructions() { Parent = this });
                                                _parameters.Last().AssignParamValues(param);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // If that parameter value was already set by the user, then, take that value for all TT in that segment
                    else if (!Parent.Tasks.Contains(this) && Parent.Tasks.Any(task => task.TaskType == TaskType))
                    {
                        List<IParam> savedUserParams = WorkoutTemplateHelper.GetSharedParamsInSegment(Parent.Tasks.Where(t => t.TaskType == TaskType).ToList());
                        foreach (IParam param in _parameters)
                        {
                            if (TaskType == TherapeuticTaskTypes.Distraction || param.IsShared)
                            {
                                IParam usedParam = savedUserParams.FirstOrDefault(e => e.Id == param.Id);
                                if (usedParam != null)
                                    param.AssignParamValues(usedParam);
                            }
                        }
                    }
                }

                return new List<IParam>(_parameters.OrderByDescending(e => e.TilePriority).ThenByDescending(e => e.TileSize).ThenBy(e => e.Id));
            }
            set
            {
                _parameters = value;
            }
        }

        public WorkoutSegment Parent
        {
            get { return _parent; }
        }

        public bool IsTaskRemovable
        {
            get
            {
                return (Parent?.Parent != null && !Parent.IsConfigurationSegment) || Id == 145;
            }
        }

        public int Id
        {
            get { return _id; }
        }

        public string NameId
        {
            get { return GetTherapeuticTaskNameId(Id); }
        }

        public TherapeuticTaskTypes TaskType
        {
            get { return _taskType; }
        }

        public TherapeuticTaskPlayerModes PlayerMode
        {
            get { return _playerMode; }
        }

        /// <summary>Get player mode of a Therapeutic Task in the TT database</summary>
        /// <param name="taskId">Task identifier</param>
        /// <returns>Player mode</returns>
        public static TherapeuticTaskPlayerModes GetTaskPlayerMode(int taskId)
        {
            XElement xTask = GetXTherapeuticTaskFromDatabase(taskId);
            if (xTask == null)
                return TherapeuticTaskPlayerModes.Normal;
            return StaticHelpers.ParseEnum<TherapeuticTaskPlayerModes>((string)xTask.Attribute("playerMode"), TherapeuticTaskPlayerModes.Normal);
        }

        /// <summary>Control mode id that this task has associated</summary>
        public int ControlModeId
        {
            get { return _controlModeId; }
            set { _controlModeId = value; }
        }

        /// <summary>This task's Control Mode</summary>
        public ControlMode ControlMode
        {
            get
            {
                if (cachedControlMode == null || cachedControlMode.Id != _controlModeId)
                {
                    cachedControlMode = new ControlMode(_controlModeId, this, Variants.Therapeutic, "");
                }
                return cachedControlMode;
            }
        }

        /// <summary>Hash set as the identifier for the level</summary>
        public string LevelID
        {
            get
            {
                XElement xParameters = new XElement("parameters");
                foreach (IParam param in Parameters)
                    xParameters.Add(param.Serialize());
                Crc32 crc32 = new Crc32();
                string hashString = BaseParam.GetStringForHashEvaluation(xParameters);
                return crc32.ComputeParamsHash(hashString);
            }
        }


        /// <summary>Level hash identifier computed only from the meaningful parameters</summary>
        public string LevelIDWithoutMeaningLessParameters
        {
            get
            {
                XElement xParametersTemp = new XElement("parameters");
                foreach (IParam param in Parameters)
                {
                    XElement xParam = param.Serialize();
                    if (!BaseParam.IsParameterMeaningfulInLevelCalculation(xParam))
                    {
                        continue; // Ignore this non-meaningful parameter for calculating the level ID
                    }
                    xParametersTemp.Add(xParam);
                }
                Crc32 crc32 = new Crc32();
                string hashString = BaseParam.GetStringForHashEvaluation(xParametersTemp);
                return crc32.ComputeParamsHash(hashString);
            }
        }
        
        /// <summary>Configuration hash identifier of the TherapeuticTask</summary>
        public string ConfigCompatibleWithLegacyParameters
        {
            get
            {
                string levelId = _levelIDDuringInitialization ?? LevelID;
                Crc32 crc32 = new Crc32();
                return crc32.ComputeHash(ControlModeId.ToString() + "-" + Id.ToString() + "-" + levelId + "-" + hardwareType.ToString());
            }
        }

        /// <summary>Configuration hash identifier of the TherapeuticTask</summary>
        public string Config
        {
            get {
                Crc32 crc32 = new Crc32();
                return crc32.ComputeHash(ControlModeId.ToString() + "-" + Id.ToString() + "-" + LevelID +
                    "-" + hardwareType.ToString());
            }
        }

        /// <summary>Configuration hash identifier of the TherapeuticTask</summary>
        public string ConfigWithoutPersonalSettings
        {
            get
            {
                Crc32 crc32 = new Crc32();
                XElement xParameters = new XElement("parameters");
                foreach (IParam param in Parameters)
                {
                    XElement x = param.Serialize();
                    if (x.Attribute("Personal") == null)
                        xParameters.Add(x);
                }
                
                string levelIDNoPeronal = crc32.ComputeParamsHash(BaseParam.GetStringForHashEvaluation(xParameters));
                return crc32.ComputeHash(ControlModeId.ToString() + "-" + Id.ToString() + "-" + levelIDNoPeronal +
                    "-" + hardwareType.ToString());
            }
        }

        public HardwareType HardwareType
        {
            get { return hardwareType; }
        }

        public Device Device
        {
            get { return new Device(this.HardwareType); }
        }

        /// <summary>Get the XML definition of this TT, or null if not found</summary>
        public XElement xTT
        {
            get { return xTTElement ?? (xTTElement = GetXTherapeuticTaskFromDatabase(Id)); }
        }

        /// <summary>Get the xml from the database</summary>
        /// <param name="taskId">TT Identifier</param>
        /// <returns>Element with the XML, null if not found</returns>
        public static XElement GetXTherapeuticTaskFromDatabase(int taskId)
        {
            return TherapeuticTasksDatabaseHelper.GetTherapeuticTask(taskId);
        }

        /// <summary>Get the TT type from the Database</summary>
        /// <param name="taskId">TT Identifier</param>
        /// <returns>Type of this TT</returns>
        public static TherapeuticTaskTypes GetTaskType(int taskId)
        {
            XElement xTask = GetXTherapeuticTaskFromDatabase(taskId);
            if (xTask != null)
                return StaticHelpers.ParseEnum<TherapeuticTaskTypes>((string)xTask.Attribute("type"),
                    TherapeuticTaskTypes.Unknown);
            else
                return TherapeuticTaskTypes.Unknown;
        }

        /// <summary>Get the identifier key of the NameId for that TT</summary>
        /// <param name="taskId">Identifier</param>
        /// <returns>String with the NameId key</returns>
        public static string GetTherapeuticTaskNameId(int taskId)
        {
            return "therapeuticTask" + taskId + "Name";
        }
        

        /// <summary>Get all tasks from the database</summary>
        /// <returns>All tasks of the database</returns>
        public static IEnumerable<XElement> GetAllTasksFromDatabase()
        {
            return TherapeuticTasksDatabaseHelper.GetAllTherapeuticTasks();
        }

        /// <summary>
        /// Gives the string representation of this object
        /// </summary>
        /// <returns>String representation of this object</returns>
        public override string ToString()
        {
            return string.Format("TT: {0} | CM: {1}", Id, ControlModeId);
        }

        public TherapeuticTask Clone()
        {
            XElement xTTaskCopy = Serialize();
            xTTaskCopy.SetAttributeValue("InstanceId", Guid.NewGuid());
            return new TherapeuticTask(_parent, xTTaskCopy);
        }

        public TherapeuticTask Clone(WorkoutSegment newParent)
        {
            XElement xTTaskCopy = Serialize();
            xTTaskCopy.SetAttributeValue("InstanceId", Guid.NewGuid());
            return new TherapeuticTask(newParent, xTTaskCopy);
        }

        public XElement Serialize()
        {
            XElement xTT = new XElement("therapeuticTask");
            xTT.Add(new XAttribute("TherapeuticTaskId", Id));
            xTT.Add(new XAttribute("InstanceId", InstanceId));
            xTT.Add(new XAttribute("ControlModeId", ControlModeId));
            xTT.Add(new XAttribute("Config", Config));
            XElement xParameters = new XElement("parameters", new XAttribute("Level", LevelID));
            foreach (IParam param in Parameters)
                xParameters.Add(param.Serialize());
            xTT.Add(xParameters);
            return xTT;
        }

        /// <summary>Add a new parameter to the list</summary>
        /// <param name="param">Parameter to add</param>
        public void AddParameter(IParam param)
        {
            param.Parent = this;
            _parameters.Add(param);
        }

        /// <summary>Remove a parameter from the list of parameters</summary>
        /// <param name="param">Parameter to remove</param>
        public void RemoveParameter(IParam param)
        {
            if (param == null)
                return;
            
            List<IParam> newParameters = new List<IParam>();
            foreach (IParam paramTemp in _parameters.Where(x => x.Type != param.Type || (x.Type == param.Type && !x.IsParamEqual(param))))
            {
                newParameters.Add(paramTemp);
            }
            Parameters = newParameters;
        }

        /// <summary>Add a new parameter to the list</summary>
        /// <param name="oldParam">Old parameter that wants to replace</param>
        /// <param name="newParam">New parameter that will replace the old one</param>
        public void ReplaceParameter(IParam oldParam, IParam newParam)
        {
            RemoveParameter(oldParam);
            AddParameter(newParam);
        }

        /// <summary>Load the given parameters</summary>
        /// <param name="xParameters">XElement containing the parameters</param>
        public void LoadParameters(XElement xParameters)
        {
            List<IParam> paramsTemp = new List<IParam>();
            if (xParameters != null)
            {
                foreach (XElement xParam in xParameters.Elements())
                    paramsTemp.Add(BaseParam.CreateParamInstance(xParam, this));
            }

            _parameters = paramsTemp;
        }

        /// <summary>Get all the available control modes</summary>
        /// <returns>List of control modes available</returns>
        public List<ControlMode> GetAvailableControlModes()
        {
            if (availableControlModes == null)
            {
                var availableControlModesXML = TherapeuticTasksDatabaseHelper.GetAllControlModesFromTask(xTT)
                    .Where(xControlMode => xControlMode?.Element("Hardware")?.Element(HardwareType.ToString()) != null &&
                              (StaticHelpers.IsInternalBuild || 
                              xControlMode.Element("Hardware")?.Element(HardwareType.ToString())?.Attribute("debugOnly") == null));

                List<ControlMode> compatibleControlModes = new List<ControlMode>();
                foreach (XElement xControlMode in availableControlModesXML)
                {
                    int controlModeId = (int)xControlMode.Attribute("id");
                    string compatibleLevelIds = null;
                    XAttribute xLevelsId = xControlMode.Element("Hardware").Element(HardwareType.ToString()).Attribute("LevelsId");
                    if (xLevelsId != null)
                        compatibleLevelIds = (string)xLevelsId;

                    var cm = new ControlMode(controlModeId, this, Variants.Therapeutic, compatibleLevelIds);
                    if (cm.CompatibleHardwareTypes.Any(e => e == HardwareType))
                        compatibleControlModes.Add(cm);
                }

                availableControlModes = compatibleControlModes.OrderByDescending(e => e.IsStanding)
                    .ThenByDescending(e => e.FriendlinessWithTTAndDevice)
                    .ToList();
            }
            
            return availableControlModes;
        }

        public List<XElement> GetAvailableLevels()
        {
            return GetAvailableLevels(GetAvailableControlModes().OrderByDescending(e => e.FriendlinessWithTTAndDevice).FirstOrDefault()?.Id ?? -1);
        }
        /// <summary>Get all the available levels for the given control mode</summary>
        /// <param name="controlModeId">Control mode identifier</param>
        /// <returns>List of all the levels</returns>
        public List<XElement> GetAvailableLevels(int controlModeId)
        {
            string levelToUseId = TherapeuticTasksDatabaseHelper.GetLevelsIdFromTask(xTT, controlModeId, HardwareType.ToString());
            if (levelToUseId == null)
                return new List<XElement>();
            XElement xLevelsToUse = TherapeuticTasksDatabaseHelper.GetLevelsFromTask(xTT, levelToUseId);
            List<XElement> levels = getLevelsFromLevelsNodeInTTDatabase(xLevelsToUse);

            //We need to add settings that are common between TT, Device and Control Mode before returning the levels
            string cmSettingsId = TherapeuticTasksDatabaseHelper.GetCmSettingsIdFromTask(xTT, controlModeId, HardwareType.ToString());
            string deviceSettingsId = TherapeuticTasksDatabaseHelper.GetDeviceSettingsIdFromTask(xTT, controlModeId, HardwareType.ToString());

            //Add to all levels a new set of parameters dependent on the Control Mode
            XElement xControlMode = ControlModeDatabaseHelper.GetControlMode(controlModeId);
            XElement xCMSettings = ControlModeDatabaseHelper.GetControlModeSettings(xControlMode, cmSettingsId);

            InjectSettingsIntoLevelsCollection(xCMSettings, levels);

            //Add to all levels a new set of parameters dependent on the Device
            XElement xDevice = DeviceDatabaseHelper.GetDevice(HardwareType);
            XElement xDeviceSettings = DeviceDatabaseHelper.GetDeviceSettingsFromDevice(xDevice, deviceSettingsId);

            InjectSettingsIntoLevelsCollection(xDeviceSettings, levels);


            return levels;
        }

        /// <summary>Check if the current configured values in the parameters are allowed by the controllers</summary>
        /// <returns>True if is compatible with the DB</returns>
        public bool IsCompatibleWithDatabase()
        {
            TherapeuticTask referenceTask = new TherapeuticTask(Parent, Id, ControlModeId);
            if (Parent.DeviceRequired.Id == HardwareType.Unknown || Parameters.Count != referenceTask.Parameters.Count)
                return false;

            //If all the params are contained inside the referenceTask, then this TT is compatible with the current stored XML
            return Parameters.All(param => referenceTask.Parameters.Any(p => p.Id == param.Id));
        }

        /// <summary>Get the levels ID for the given xml levels</summary>
        /// <param name="xParameters">XElement containing the parameters</param>
        /// <returns>String with the hash with the levelID</returns>
        private string computeLevelIDFromXElement(XElement xParameters)
        {
            Crc32 crc32 = new Crc32();
            string hashString = BaseParam.GetStringForHashEvaluation(xParameters);
            return crc32.ComputeParamsHash(hashString);
        }

        private void assignTaskMetaData(int taskId)
        {
            _playerMode = GetTaskPlayerMode(taskId);
        }

        private List<XElement> getLevelsFromLevelsNodeInTTDatabase(XElement xLevels)
        {
            List<XElement> levels = new List<XElement>();
            if (xLevels != null)
            {
                foreach (XElement xLevel in xLevels.Elements())
                {
                    XElement lastLevel = levels.LastOrDefault();
                    if (lastLevel == null)
                        levels.Add(new XElement(xLevel));
                    else
                        levels.Add(getXLevelWithReplacedParamsBasedOnPreviousLevel(lastLevel, xLevel));
                }
            }

            return levels;
        }

        private XElement getXLevelWithReplacedParamsBasedOnPreviousLevel(XElement xPreviousLevel, XElement xLevel)
        {
            XElement xCopyPreviousLevel = new XElement("Level"); //Copy to avoid changing the source XML
            foreach (XElement xParamPreviousLevel in xPreviousLevel.Elements())
                xCopyPreviousLevel.Add(xParamPreviousLevel);

            foreach (XElement xParam in xLevel.Elements())
            {
                XElement xParamToReplace = null;
                var elementsWithTheSameName = xCopyPreviousLevel.Elements().Where(e => e.Name == xParam.Name);
                if (elementsWithTheSameName.Count() == 1)
                    xParamToReplace = elementsWithTheSameName.First();
                else
                    xParamToReplace = elementsWithTheSameName.First(e => (string)e.Attribute("type") == (string)xParam.Attribute("type"));
                xParamToReplace.ReplaceWith(xParam);
            }

            return xCopyPreviousLevel;
        }

        private void InjectSettingsIntoLevelsCollection(XElement settings, List<XElement> levelsCollection)
        {
            XElement xCMSettingsParams = settings?.Element("Parameters");
            if (xCMSettingsParams != null)
            {
                foreach (XElement xParam in xCMSettingsParams.Elements())
                {
                    foreach (XElement xLevel in levelsCollection)
                    {
                        if (!xLevel.Elements().Where(levelParameter => levelParameter.Name == xParam.Name && (string)levelParameter.Attribute("type") == (string)xParam.Attribute("type")).Any())
                        {
                            //No parameter found like that, then let's add it as another param
                            xLevel.Add(xParam);
                        }
                    }
                }
            }
        }


        /// <summary>Get the default statistics that must be recollected for this task</summary>
        /// <returns>List of default statisticts</returns>
        public List<StatisticInfoEx> GetStatistics()
        {
            List<StatisticInfoEx> result = new List<StatisticInfoEx>();
            //retrieve statistics info from task level statistics
            XElement xTask = GetAllTasksFromDatabase().Single(x => int.Parse(x.Attribute("id").Value) == Id);
            if (xTask.Element("Statistics") != null)
            {
                foreach (XElement xStatTask in xTask.Element("Statistics").Elements("Statistic"))
                {
                    int category = (int)xStatTask.Attribute("category");
                    int type = (int)xStatTask.Attribute("type");
                    result.Add(new StatisticInfoEx(category, type));
                }
            }

            //Add task to the list
            if (TaskType == TherapeuticTaskTypes.Therapeutic)
            {
                result.Add(new StatisticInfoEx((int)StatisticCategories.TherapeuticTask, (int)StatisticTypes.Launch));
                result.Add(new StatisticInfoEx((int)StatisticCategories.LaunchedTT, Id));
            }


            //Add category
            XElement xStatTable = SystemHelpers.GetStatisticsDatabase();
            XElement xmlCategory = xStatTable.Elements("Category").SingleOrDefault(e => (int)e.Attribute("id") == (int)Category);
            if (xmlCategory != null)
            {
                if ((string)xmlCategory.Attribute("types") == "TT") //Type TT is id 
                    result.Add(new StatisticInfoEx((int)Category, Id));
            }
            return result;
        }

        public class ReflectionHelper
        {
            public static Type GetType(string name)
            {
                Type type = Type.GetType(name);
                if (type != null)
                    return type;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type assemblyType in assembly.GetTypes())
                    {
                        if (assemblyType.Name == name)
                            return assemblyType;
                    }
                }
                return null;
            }


        }
    }
}
