using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.Common.Utility;
using System;

namespace Evvanor.VR.WorkoutGeneratorCode
{
    /// <summary>
    /// Wrapper for TherapeuticTask adding selection support, specific for the Workout Generator.
    /// </summary>
    public class TherapeuticTaskPresenter : ObservableObject
    {
        private int _weight;

        /// <summary>
        /// Creates a list of announces 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cognitiveDifficulty">Filters all TherapeuticTask to difficulty smaller than cognitiveDifficulty</param>
        /// <param name="physicalDifficulty">Filters all TherapeuticTask to difficulty smaller than physicalDifficulty</param>
        /// <param name="filters">Possible choice for filtering the type of announces: by type/category/module/tag</param>
        /// <param name="playerMode">Disable announces by type</param>
        /// <returns>The list of announces</returns>
        public static List<TherapeuticTaskPresenter> Get(Device device , int cognitiveDifficulty, int physicalDifficulty, Func<int, HardwareType, bool> canRun, 
            IEnumerable<string> filters = null, TherapeuticTaskPlayerModes playerMode = TherapeuticTaskPlayerModes.Exercise)
        {
            var presenters = Get(device, cognitiveDifficulty, physicalDifficulty, canRun, filters);
            presenters.RemoveAll(x => x.TherapeuticTask.PlayerMode != playerMode);
            return presenters;
        }

        public static List<TherapeuticTaskPresenter> Get(Device device, int cognitiveDifficulty, int physicalDifficulty, 
            Func<int, HardwareType, bool> canRun, IEnumerable<string> filters)
        {
            var therapeuticTasks = WebServicesClient.Server.TherapeuticTask.GetAllTasksFromDatabase();
            return CreateTherapeuticTaskPresenterList(therapeuticTasks, device, cognitiveDifficulty, physicalDifficulty, canRun, filters);
        }

        /// <summary>
        /// Constructor for TherapeuticTaskPresenter
        /// </summary>
        /// <param name="id">Id of the wrapped TherapeuticTask</param>
        /// <param name="deviceToUse"></param>
        public TherapeuticTaskPresenter(int id, Device deviceToUse)
        {
            this.TherapeuticTask = new TherapeuticTaskElement(id, deviceToUse);
        }

        /// <summary>
        /// Gets the TherapeuticTask wrapped by the Presenter
        /// </summary>
        public TherapeuticTaskElement TherapeuticTask { get; }

        public string AutomationName
        {
            get { return string.Format("TherapeuticTaskElement_{0}", TherapeuticTask.Id); }
        }

        /// <summary>
        /// Weight of the TherapeuticTask.
        /// If difficulty is greater than asked difficulty, the weight is 0, otherwise 1.
        /// </summary>
        public int Weight
        {
            set
            {
                _weight = value;
                this.RaisePropertyChanged("Weight");
                this.RaisePropertyChanged("IsActive");
            }
            get
            {
                return _weight;
            }
        }

        public bool IsActive
        {
            get { return _weight > 0; }
        }

        /// <summary>
        /// Updates the weight of the TherapeuticTask using both cognitive and physical difficulty
        /// Both the cognitive and the physical difficulty of the task must be below the input difficulties
        /// for the weight to be positive
        /// </summary>
        /// <param name="cognitiveDifficulty">Comparison difficulty</param>
        public void UpdateWeight(int cognitiveDifficulty, int physicalDifficulty)
        {
            if (TherapeuticTask.CognitiveDifficulty <= cognitiveDifficulty
                && TherapeuticTask.PhysicalDifficulty <= physicalDifficulty
                && (TherapeuticTask.DeviceToUse.HasConstantPhysicalDifficulty || TherapeuticTask.ControlModesSelectedForGenerator.Keys.Any(e => e.Difficulty <= physicalDifficulty)))
            {
                Weight = 1;
            }
            else
            {
                Weight = 0;
            }
        }

        /// <summary>
        /// Retrieves the list of possible exercices for the current category
        /// </summary>
        /// <returns></returns>
        private static List<TherapeuticTaskPresenter> CreateTherapeuticTaskPresenterList(IEnumerable<XElement> xTherapeuticTasks,
            Device device, int cognitiveDifficulty, int physicalDifficulty, Func<int, HardwareType, bool> canRun, IEnumerable<string> filters)
        {
            if (filters == null) filters = new List<string>();
            List<TherapeuticTaskPresenter> therapeuticTaskPresenterList = new List<TherapeuticTaskPresenter>();
            foreach (var xTherapeuticTask in xTherapeuticTasks.ToList())
            {
                if(!StaticHelpers.IsInternalBuild)
                {
                    var debugAttr = xTherapeuticTask.Attribute("debugOnly");
                    if (debugAttr != null && (bool) debugAttr)
                        continue;
                }

                int id = (int) xTherapeuticTask.Attribute("id");
                if (canRun(id, device.Id))
                {
                    TherapeuticTaskPresenter newTherapeuticTaskPresenter = new TherapeuticTaskPresenter(id, device);
                    //Skip walk backward testing interference
                    if (newTherapeuticTaskPresenter.TherapeuticTask.Id == 155) continue;
                    if ( !newTherapeuticTaskPresenter.TherapeuticTask.ControlModesSelectedForGenerator.Any(e => e.Key.Tags.Any(t => !filters.Any() || filters.Contains(t)) || e.Key.Tags.Count == 0)
                        || (ExerciseCategory)newTherapeuticTaskPresenter.TherapeuticTask.Category == ExerciseCategory.Locomotion)
                        continue;
                    switch (newTherapeuticTaskPresenter.TherapeuticTask.TaskType)
                    {
                        case TherapeuticTaskTypes.Exercise:
                            newTherapeuticTaskPresenter.UpdateWeight(cognitiveDifficulty, physicalDifficulty);
                            therapeuticTaskPresenterList.Add(newTherapeuticTaskPresenter);
                            break;
                        case TherapeuticTaskTypes.Intervention:
                            newTherapeuticTaskPresenter.Weight = 0;
                            therapeuticTaskPresenterList.Add(newTherapeuticTaskPresenter);
                            break;
                    }
                }
            }
            return therapeuticTaskPresenterList;
        }

        public string ModuleId
        {
            get
            {
                return GetModuleIdsToString(this.TherapeuticTask.Id,this.TherapeuticTask.DeviceToUse.Id);
            }
        }

        public string ManyModulesMarker
        {
            get
            {
                var allModules = GetModuleIds( this.TherapeuticTask.Id, this.TherapeuticTask.DeviceToUse.Id);
                if (allModules.Count > 1)
                {
                   return allModules.Count.ToString();
                }
                return "";
            }
        }

        public bool IsInAnyModule
        {
            get
            {
                return !string.IsNullOrEmpty(this.ModuleId);
            }
        }

        /// <summary>
        /// Creates a list of announces 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="cognitiveDifficulty">Filters all TherapeuticTask to difficulty smaller than cognitiveDifficulty</param>
        /// <param name="physicalDifficulty">Filters all TherapeuticTask to difficulty smaller than physicalDifficulty</param>
        /// <param name="filters">Possible choice for filtering the type of announces: by type/category/module/tag</param>
        /// <returns>The list of announces</returns>
        public static List<TherapeuticTaskPresenter> Get(IEnumerable<int> therapeuticTaskIds,Device device, int cognitiveDifficulty, int physicalDifficulty,
            Func<int, HardwareType, bool> canRun, IEnumerable<string> filters = null, TherapeuticTaskPlayerModes playerMode = TherapeuticTaskPlayerModes.Exercise)
        {
            var therapeuticTasks = WebServicesClient.Server.TherapeuticTask.GetAllTasksFromDatabase().Where(task => therapeuticTaskIds.Contains((int) task.Attribute("id"))).ToList();

            var presenters = CreateTherapeuticTaskPresenterList(therapeuticTasks, device, cognitiveDifficulty, physicalDifficulty, canRun, filters);
            presenters.RemoveAll(x => x.TherapeuticTask.PlayerMode != playerMode);
            return presenters;
        }

        public static List<int> GetModuleIds(int ttId,HardwareType deviceId)
        {
            return Module.AllAvailableModules.Where(e => e.Devices.Any(d=>d.Id==deviceId)).ToList()
                .Where(module => module.TherapeuticTasksIds.Contains(ttId)).Select(m => m.Id).Distinct().ToList();
        } 

        public string GetModuleIdsToString(int ttId, HardwareType deviceId)
        {
            var ids = GetModuleIds(ttId, deviceId);
            return string.Join(",", ids);
        }

    }
}
