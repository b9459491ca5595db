/*
 * Loads a therapeutic task's XML by id, reads its player mode, category, difficulties,
 * friendliness and type, and records which control modes can run on one given device.
 * GetTotalScoreForGenerator adds several point rules into one score for ranking the task with a
 * given control mode. The dictionary of modes is filled once in the constructor and read by
 * ControlModePresenter.Get.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WorkoutGeneratorCode
{
    public class TherapeuticTaskElement : ObservableObject
    {
        private XElement xTherapeuticTask;
        private TherapeuticTaskTypes _taskType;
        private TherapeuticTaskPlayerModes _playerMode;
        int id;

        private int _cognitiveDifficulty;
        private int _physicalDifficulty;
        private int _friendliness;
        private StatisticCategories _category;
        private bool _isSelected;
        private Dictionary<ControlMode, Device> _controlModesSelectedForGenerator = new Dictionary<ControlMode, Device>();

        public TherapeuticTaskElement(int id, Device deviceToUse)
        {
            this.id = id;
            this.DeviceToUse = deviceToUse;

            // When no XML is found, the constructor stops early, leaving every number at 0, the
            // enums at their defaults and the control-mode dictionary empty.
            xTherapeuticTask = TherapeuticTask.GetXTherapeuticTaskFromDatabase(id);

            if (xTherapeuticTask == null)
                return;

            _playerMode = StaticHelpers.ParseEnum((string)xTherapeuticTask.Attribute("playerMode"), TherapeuticTaskPlayerModes.Unknown);

            // Only the first Category is read. A missing Categories, Category or id throws, unlike
            // the optional attributes below, which leave 0 when absent.
            var attributeValue = (int)xTherapeuticTask.Element("Categories").Element("Category").Attribute("id");
            _category = (StatisticCategories)attributeValue;

            XAttribute cognitiveDifficulty = xTherapeuticTask.Attribute("cognitiveDifficulty");
            if (cognitiveDifficulty != null)
                _cognitiveDifficulty = (int)cognitiveDifficulty;

            XAttribute physicalDifficulty = xTherapeuticTask.Attribute("physicalDifficulty");
            if (physicalDifficulty != null)
                _physicalDifficulty = (int)physicalDifficulty;

            XAttribute friendliness = xTherapeuticTask.Attribute("friendliness");
            if (friendliness != null)
                _friendliness = (int)friendliness;

            XAttribute type = xTherapeuticTask.Attribute("type");
            if (type != null)
                _taskType = StaticHelpers.ParseEnum<TherapeuticTaskTypes>((string)type);

            // Without a ControlModes element the task offers no control modes to the generator.
            if (xTherapeuticTask.Element("ControlModes") == null)
                return;

            GetFirstInstancesOfControlModesInTaskForDevice(deviceToUse);
        }

        public StatisticCategories Category { get { return _category; } }

        public Dictionary<ControlMode, Device> ControlModesSelectedForGenerator { get { return _controlModesSelectedForGenerator; } }

        public int Id
        {
            get { return id; }
        }
        public string LogoPath { get { return PathProvider.GetTherapeuticTaskLogoPath(id); } }
        public TherapeuticTaskTypes TaskType { get { return _taskType; } }
        public TherapeuticTaskPlayerModes PlayerMode { get { return _playerMode; } }

        /// <summary>
        /// Get the global score, higher is better
        /// </summary>
        public int GetTotalScoreForGenerator(ControlMode controlMode, bool shouldBeCognitive, int targetPhysicalDifficultyForWorkout, int targetCognitiveDifficultyForWorkout)
        {
            int cognitivityPoints = GetPointsForMatchingCognitivityRequest(shouldBeCognitive);
            int friendlinessPointsWithDevice = (GetFriendlinessWhenUsedWithControlMode(controlMode) * 5);
            int difficultyPoints = GetPointsForMatchingDifficulty(controlMode);
            int difficultyBeyondExpectationPoints = GetPointsForBeingManuallySelected(targetPhysicalDifficultyForWorkout, targetCognitiveDifficultyForWorkout);

            // Example: friendliness 10, cognitive request met (100), device friendliness 3 × 5 =
            // 15, physical 2 + 1 and cognitive 1 + 1 giving (3 + 2) × 5 = 25, and not above the
            // targets (0). That gives 10 + 100 + 15 + 25 + 0 = 150.
            return Friendliness + cognitivityPoints + friendlinessPointsWithDevice + difficultyPoints + difficultyBeyondExpectationPoints;
        }

        public int Friendliness { get { return _friendliness; } }

        private int GetFriendlinessWhenUsedWithControlMode(ControlMode controlMode)
        {
            // The device is matched by hardware ID, then its Id names the child of the task's
            // Hardware element. Any missing step returns 0.
            Device correspondingDevice = controlMode.CompatibleDevices.FirstOrDefault(e => e.DeviceHardwareID == DeviceToUse.DeviceHardwareID);

            if (correspondingDevice is not null)
            {
                XElement xControlMode = TherapeuticTasksDatabaseHelper.GetControlModeFromTask(this.xTherapeuticTask, controlMode.Id);

                if (xControlMode is not null)
                {
                    var xHardware = xControlMode.Element("Hardware");

                    if (xHardware is not null)
                    {
                        var xDevice = xHardware.Element(correspondingDevice.Id.ToString());
                        if (xDevice is not null)
                        {
                            var xFriendliness = xDevice.Attribute("friendliness");
                            if (xFriendliness is not null)
                                return (int)xFriendliness;
                        }
                    }
                }
            }

            return 0;
        }

        public int CognitiveDifficulty { get { return _cognitiveDifficulty; } }
        public int PhysicalDifficulty { get { return _physicalDifficulty; } }

        public int GetPointsForMatchingCognitivityRequest(bool shallTaskBeCognitive)
        {
            int pointsForMatchingCognitiveRequest = 100;

            //Points if requirements is well met
            if (shallTaskBeCognitive && this.CognitiveDifficulty > 1)
                return pointsForMatchingCognitiveRequest;

            // An unset CognitiveDifficulty of 0 meets neither request, so it earns no points
            // either way.
            if (!shallTaskBeCognitive && this.CognitiveDifficulty == 1)
                return pointsForMatchingCognitiveRequest;

            return 0;
        }
        public int GetPointsForMatchingDifficulty(ControlMode controlMode)
        {
            int points = 0;

            // Task and control-mode difficulties are summed before scaling. Physical 2 + 1 and
            // cognitive 1 + 1 give 15 + 10 = 25 points.
            int difficultyOfTask = this.PhysicalDifficulty + controlMode.Difficulty;
            int cognitiveDifficultyOfTask = this.CognitiveDifficulty + controlMode.CognitiveDifficulty;

            points += difficultyOfTask * 5;
            points += cognitiveDifficultyOfTask * 5;

            return points;
        }
        public int GetPointsForBeingManuallySelected(int targetPhysicalDifficultyForWorkout, int targetCognitiveDifficultyForWorkout)
        {
            int points = 0;

            // A strictly greater physical or cognitive difficulty than the workout target earns a
            // flat 200. Equal to the target earns nothing.
            if (this.PhysicalDifficulty > targetPhysicalDifficultyForWorkout
                || this.CognitiveDifficulty > targetCognitiveDifficultyForWorkout)
            {
                return 200;
            }

            return points;
        }

        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; RaisePropertyChanged("IsSelected"); } }

        public Device DeviceToUse { get; }

        public override string ToString()
        {
            return string.Format("TTId: {0} | Friendliness: {1} | CogniDifficulty: {2} | PhysDifficulty: {3}", this.Id, this.Friendliness, this.CognitiveDifficulty, this.PhysicalDifficulty);
        }

        /// <summary>
        /// Each control mode in the task is kept only when one of its Hardware entries matches the
        /// device's hardware ID.
        /// </summary>
        private void GetFirstInstancesOfControlModesInTaskForDevice(Device deviceToUse)
        {
            var xControlModes = TherapeuticTasksDatabaseHelper.GetAllControlModesFromTask(xTherapeuticTask);

            foreach (XElement xControlMode in xControlModes)
            {
                var device = GetFirstEntryInControlModeMatchingDevice(xControlMode, deviceToUse);
                if (device is not null)
                {
                    AddControlModes((int)xControlMode.Attribute("id"), device);
                }
            }
        }

        private Device GetFirstEntryInControlModeMatchingDevice(XElement xControlMode, Device deviceToUse)
        {
            // Assumes each control mode has a Hardware element. Entries marked debugOnly count
            // only in internal builds, and names that do not parse become HardwareType.Unknown.
            // Sorting by enum value makes the lowest hardware type win when several share the same
            // hardware ID.
            return xControlMode.Element("Hardware").Elements()
                .Where(xHardware => StaticHelpers.IsInternalBuild || xHardware.Attribute("debugOnly") == null)
                .Select(filteredHardware => StaticHelpers.ParseEnum(filteredHardware.Name.LocalName, HardwareType.Unknown))
                .OrderBy(hardwareType => hardwareType)
                .Select(hardwareType => new Device(hardwareType))
                .FirstOrDefault(device => device.DeviceHardwareID == deviceToUse.DeviceHardwareID);
        }

        private void AddControlModes(int controlModeId, Device device)
        {
            //If we can reverse the controlMode, we also have to add reverse variant
            List<ControlMode> fakeControlModes = new List<ControlMode>();
            // Reversible devices get separate Straight and Reverse variants. Others get a single
            // Both variant.
            if (device.HasReversableDirection)
            {
                fakeControlModes.Add(new ControlMode(controlModeId, null, Variants.Straight, ""));
                fakeControlModes.Add(new ControlMode(controlModeId, null, Variants.Reverse, ""));
            }
            else
            {
                fakeControlModes.Add(new ControlMode(controlModeId, null, Variants.Both, ""));
            }

            foreach (ControlMode fakeCM in fakeControlModes)
            {
                // A variant is kept only when the device's hardware type is among its compatible
                // hardware types.
                if (fakeCM.CompatibleHardwareTypes.Any(e => e == device.Id))
                {
                    _controlModesSelectedForGenerator.Add(fakeCM, device);
                }
            }
        }
    }
}
