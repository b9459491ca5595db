/*
 * Wraps one TherapeuticTask for the UI so the user can step through or pick its control mode,
 * level and parameter presets, or swap the task itself, and each change is reported. Control modes
 * come from the task, and levels come from the task for the selected mode. A level is a stored XML
 * parameter set, and the current level is found by hashing the task's level-relevant parameters
 * and comparing the hash against each stored level. Commands call changeControlMode, changeLevel
 * or changeTherapeuticTask, then raise Changed with the instance id and the change source, then
 * raise property changes through nested Refresh methods. Popup changes send a messenger string
 * before navigating out and another after coming back.
 */
using DamienG.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Helpers.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class TherapeuticTaskFactory : ObservableObject
    {
        /// <summary>
        /// Offset kept between level steps while the parameters match no stored level; it is set
        /// back to 0 whenever a step starts from a matched level.
        /// </summary>
        int levelShift;
        /// <summary>
        /// Panel instance used to filter which tasks can run; a null value means no filtering in
        /// both IsAvailableOnSelectedPatientPanelInstance and changeTherapeuticTask.
        /// </summary>
        PatientPanelInstance _ppiToBeUsed;
        TherapeuticTask _therapeuticTask;
        /// <summary>
        /// Control modes of the current task; reloaded only when the task is replaced.
        /// </summary>
        List<ControlMode> _availableControlModes;
        /// <summary>
        /// Stored level parameter sets for the current control mode; reloaded whenever the mode or
        /// the task changes, and may stay null until the AvailableLevels getter creates an empty
        /// list.
        /// </summary>
        List<XElement> _availableLevels;

        public enum ChangeSources
        {
            Unknown,
            Parameter,
            ControlMode,
            Level,
            TherapeuticTask
        }

        /// <summary>
        /// Carries the task's instance id as a string and the kind of change; raised by the
        /// commands, ResetToDefaultValues and ChangeParameterValues.
        /// </summary>
        public event EventHandler<EventArgs<(string instanceId, ChangeSources change)>> Changed;

        /// <summary>
        /// Raised with the parameter before and after an edit or a preset step.
        /// </summary>
        public event EventHandler<TherapeuticTaskParameterHasChangedEventArgs> ParameterHasChanged;

        public NavigationKeys Key { get; set; }

        /// <summary>
        /// Commands are only built here and none runs until executed, so wiring them before the
        /// control modes load is harmless. A ControlModeId of 0 counts as unset and goes through
        /// changeControlMode(1). When no mode has Id 0, that selects the first mode and loads its
        /// first level, if it has one. SelectedLevel reads -1 in that call because AvailableLevels
        /// is still an empty list.
        /// </summary>
        public TherapeuticTaskFactory(TherapeuticTask therapeuticTask, NavigationKeys key, PatientPanelInstance ppiToBeUsed = null)
        {
            _therapeuticTask = therapeuticTask;
            _ppiToBeUsed = ppiToBeUsed;
            Key = key;
            initializeCommands();
            _availableControlModes = therapeuticTask.GetAvailableControlModes();

            // set basic stuff and load default parameters
            if (_therapeuticTask.ControlModeId == 0)
            {
                changeControlMode(1);
            }
            else
            {
                _availableLevels = therapeuticTask.GetAvailableLevels(therapeuticTask.ControlModeId);
            }
        }

        public TherapeuticTask TherapeuticTask
        {
            get { return _therapeuticTask; }
        }

        public override string ToString()
        {
            return $"TTF_{TherapeuticTask.Id}";
        }

        #region COMMANDS

        public RelayCommand SetPreviousControlModeCommand { get; set; }

        public RelayCommand SetNextControlModeCommand { get; set; }

        public RelayCommand SetHigherLevelCommand { get; set; }

        public RelayCommand SetLowerLevelCommand { get; set; }

        public RelayCommand<IParam> EditParamCommand { get; set; }

        public RelayCommand<IParam> PreviousParamPresetCommand { get; set; }

        public RelayCommand<IParam> NextParamPresetCommand { get; set; }

        public RelayCommand EditControlModeCommand { get; set; }

        public RelayCommand EditTherapeuticTaskCommand { get; set; }

        #endregion

        /// <summary>
        /// Wrap of properties from TherapeuticTask class
        /// </summary>
        public string TherapeuticTaskNameId => TherapeuticTask.NameId;

        public string TherapeuticTaskName => InstanceFactory.GetInstance<IDialogService>().GetText(TherapeuticTaskNameId);

        /// <summary>
        /// Categories in which the therapeutic task is included, separated by commas.
        /// </summary>
        public string Category
        {
            get
            {
                var dialogService = InstanceFactory.GetInstance<IDialogService>();
                // Looks up the task's XML by Id and appends the localized name of each Category,
                // each followed by ", ". The last two characters are then cut, so categories 3 and
                // 7 give the two texts joined by a single ", ". No categories, or no XML entry,
                // give an empty string.
                var str = "";
                var xTt = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(_therapeuticTask.Id);
                if (xTt != null)
                {
                    var xCategories = xTt.Element("Categories").Elements("Category");
                    foreach (var xCategory in xCategories)
                    {
                        str +=
                            $"{dialogService.GetText($"therapeuticTaskCategory{xCategory.Attribute("id").Value}Name")}, ";
                    }

                    return str.Length >= 2 ? str.Substring(0, str.Length - 2) : str;
                }

                return "";
            }
        }

        public string LogoPath => PathProvider.GetTherapeuticTaskLogoPath(TherapeuticTask.Id);

        public byte[] Image { get; set; }

        public List<ControlMode> AvailableControlModes => _availableControlModes;

        /// <summary>
        /// Creates and keeps an empty list when none is loaded, so readers never get null.
        /// </summary>
        public List<XElement> AvailableLevels => _availableLevels ?? (_availableLevels = new List<XElement>());

        /// <summary>
        /// A new ControlMode is built from the task on every read, always with Variants.Ours.
        /// </summary>
        public ControlMode SelectedControlMode => new ControlMode(
            TherapeuticTask.ControlModeId, TherapeuticTask, Variants.Ours);

        /// <summary>
        /// Evaluated on every read: null for a task without Parent, otherwise the result of calling
        /// MakeCompatibleWithDatabase on the task.
        /// </summary>
        public bool? IsCompatibleWithDatabase => TherapeuticTask.Parent != null
            ? TherapeuticTask.MakeCompatibleWithDatabase()
            : default(bool?);

        public int SelectedLevel
        {
            // Returns the 1-based position of the stored level whose level-relevant parameters
            // hash to the task's LevelIDWithoutMeaningLessParameters. For each level, only the
            // elements passing IsParameterMeaningfulInLevelCalculation are put into a fresh
            // Parameters element before hashing. The whole scan repeats on every read.
            get
            {
                var crc = new Crc32();

                var i = 1;
                foreach (var xLevel in AvailableLevels)
                {
                    var xParamsComparablePart = new XElement("Parameters");
                    foreach (var xElement in xLevel.Elements())
                    {
                        if (BaseParam.IsParameterMeaningfulInLevelCalculation(xElement))
                        {
                            xParamsComparablePart.Add(xElement);
                        }
                    }

                    // in order to select the level, we calculate the hash of the XParameters WITHOUT meaningless parameters
                    // so even if the value of a meaningless parameter is different, like "Personalizzazioni", the hash won't change
                    if (crc.ComputeParamsHash(BaseParam.GetStringForHashEvaluation(xParamsComparablePart)) ==
                        TherapeuticTask.LevelIDWithoutMeaningLessParameters) return i;
                    i++;
                }

                // Also returned for an empty level list; IsCustomLevelSet and changeLevel test for
                // this value.
                return -1;
            }
        }

        /// <summary>
        /// True when the current parameters match no stored level, including when there are no
        /// levels.
        /// </summary>
        public bool IsCustomLevelSet => SelectedLevel == -1;

        public bool CanChangeLevels => AvailableLevels.Count > 1;

        public bool CanChangeTaskByClickingOnTTLogo { get; set; } = false;

        bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsAvailableOnSelectedPatientPanelInstance
        {
            get
            {
                // Without a panel instance every task counts as available; otherwise the panel
                // decides from the task id and the device required by the task's parent.
                if (_ppiToBeUsed == null) return true;
                var ttId = _therapeuticTask.Id;
                var deviceId = _therapeuticTask.Parent.DeviceRequired.Id;
                return _ppiToBeUsed.CanRun(ttId, deviceId);
            }
        }

        private string StringInstanceId => TherapeuticTask.InstanceId.ToString();

        /// <summary>
        /// Clears the mode id so that changeControlMode(1) falls back to the first mode when no
        /// mode has Id 0. It then loads the first level outright, because changeControlMode alone
        /// tries to keep the previous level number. Throws when the chosen mode has no levels.
        /// </summary>
        public void Reset()
        {
            TherapeuticTask.ControlModeId = 0;
            changeControlMode(1);
            if (_availableLevels.Count > 0)
            {
                _therapeuticTask.LoadParameters(_availableLevels.First());
            }
            else
            {
                throw new Exception();
            }
        }

        public void RefreshGui()
        {
            RefreshTherapeuticTaskRelatedFields();
            RaisePropertyChanged(nameof(CanChangeLevels));
        }

        /// <summary> change Control Mode; nothing happens if no Control Mode is available </summary>
        void changeControlMode(int direction)
        {
            // Leaves mode, levels and parameters untouched when there is nothing to pick.
            if (!_availableControlModes.Any())
                return;

            // Read before the mode changes, because SelectedLevel scans the old mode's levels;
            // changeLevel then tries to land on the same level number in the new mode.
            var previouslySelectedLevel = SelectedLevel;
            var currentControlMode = _availableControlModes.FirstOrDefault(cm => cm.Id == TherapeuticTask.ControlModeId);
            // if not found, select the first, otherwise select the next/previous
            if (currentControlMode == null)
            {
                TherapeuticTask.ControlModeId = _availableControlModes.First().Id;
                _availableLevels = TherapeuticTask.GetAvailableLevels(TherapeuticTask.ControlModeId);
                changeLevel(0, previouslySelectedLevel);
            }
            else
            {
                var currentControlModeIndex = _availableControlModes.IndexOf(currentControlMode);
                // Steps cyclically, with Count added so the sum stays non-negative. With 3 modes,
                // index 0 and direction -1 give (3+0-1)%3 = 2, the last mode; index 2 with +1
                // gives 6%3 = 0, the first.
                _therapeuticTask.ControlModeId = _availableControlModes
                    .ElementAt((_availableControlModes.Count + currentControlModeIndex + direction) % _availableControlModes.Count)
                    .Id;
                _availableLevels = _therapeuticTask.GetAvailableLevels(_therapeuticTask.ControlModeId);
                changeLevel(0, previouslySelectedLevel);
            }
        }

        /// <summary>change Control Mode in a popup</summary>
        /// <returns>
        /// false if the procedure failed, that is no Control Mode was available OR
        /// if the user pressed cancel (in the later case, the selectedControlMode will be null)
        /// </returns>
        async System.Threading.Tasks.Task<bool> changeControlMode()
        {
            if (!_availableControlModes.Any())
                return false;
            var previouslySelectedLevel = SelectedLevel;
            // Falls back to the first mode when the current id is not among the available modes,
            // so the selector model always gets a current mode.
            var currentControlMode = _availableControlModes.FirstOrDefault(cm => cm.Id == TherapeuticTask.ControlModeId) 
                                     ?? _availableControlModes.First();
            var controlModeSelectorModel = new ControlModeSelectorModel(_availableControlModes, currentControlMode, TherapeuticTask);
            var navigationService = InstanceFactory.GetInstance<INavigationService>();
            // A model with no selection at this point returns false before any navigation; after
            // navigation, a null selection means the user cancelled.
            if (controlModeSelectorModel.SelectedControlMode == null)
                return false;
            // The same pair of messages also brackets the popups of changeTherapeuticTask and
            // EditParamCommand.
            Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingOut");
            await navigationService.AwaitableNavigate(
                "Views/ControlModeSelectorView.xaml",
                controlModeSelectorModel,
                Key);
            Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingBack");
            if (controlModeSelectorModel.SelectedControlMode == null)
                return false;
            _therapeuticTask.ControlModeId = controlModeSelectorModel.SelectedControlMode.ControlMode.Id;
            _availableLevels = _therapeuticTask.GetAvailableLevels(_therapeuticTask.ControlModeId);
            // Keeps the previous level number where possible, as in the stepping overload.
            changeLevel(0, previouslySelectedLevel);
            return true;
        }

        /// <summary>change TherapeuticTask in a popup</summary>
        /// <returns>
        /// false if no TT was suitable for this  OR
        /// if the user pressed cancel (in the later case, the SelectedTherapeuticTask will be null)
        /// </returns>
        async System.Threading.Tasks.Task<bool> changeTherapeuticTask()
        {
            var possibleTTs = new ObservableCollection<TherapeuticTaskElement>();

            var twpm = getParentWorkoutPlayerMode();

            // Candidates are the database tasks of the same type, dropping those marked debugOnly
            // outside internal builds, ordered by highest friendliness first with a missing
            // friendliness counted as 0.
            foreach (var xtt in TherapeuticTasksDatabaseHelper.GetAllTherapeuticTasks()
                         .Where(e => 
                             (string) e.Attribute("type") == _therapeuticTask.TaskType.ToString()
                             && (StaticHelpers.IsInternalBuild || e.Attribute("debugOnly") == null)
                         )
                         .OrderByDescending(e => e.Attribute("friendliness") != null ? (int)e.Attribute("friendliness") : 0))
            {
                var ttId = (int)xtt.Attribute("id");
                // This panel check passes the task's HardwareType as the device.
                if (_ppiToBeUsed == null || _ppiToBeUsed.CanRun(ttId, _therapeuticTask.HardwareType))
                {
                    var tTTE = new TherapeuticTaskElement(ttId, TherapeuticTask.Device);

                    // Keeps only tasks that offer the currently selected control mode and whose
                    // player mode fits that of the parent workout.
                    if (tTTE.ControlModesSelectedForGenerator.Any(e => e.Key.Id == SelectedControlMode.Id) &&
                        StaticHelpers.AreTTPlayerModesCompatible(tTTE.PlayerMode, twpm))
                    {
                        possibleTTs.Add(tTTE);
                    }
                }
            }

            // With no candidate, the popup is not shown and false is returned.
            if (possibleTTs.Count == 0)
                return false;
            
            // Null when the current task is not among the candidates, and passed to the selector
            // model as such.
            var tempSelectedTT = possibleTTs.FirstOrDefault(e => e.Id == TherapeuticTask.Id);

            var therapeuticTaskSelectorModel = new TherapeuticTaskSelectorModel(possibleTTs, tempSelectedTT);
            var navigationService = InstanceFactory.GetInstance<INavigationService>();
            Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingOut");

            await navigationService.AwaitableNavigate(
                "Views/TherapeuticTaskSelectorView.xaml",
                therapeuticTaskSelectorModel,
                Key);

            Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingBack");

            if (therapeuticTaskSelectorModel.SelectedTherapeuticTask == null)
                return false;

            /* If selecting another TT does not allow to conserve the current ControlMode, a compatible ControlMode is selected:
            * standing ControlModes first, then the one with the highest friendliness with TT and device */
            var targetControlModeId = _therapeuticTask.ControlModeId;
            // OrderByDescending on a bool puts standing modes first; among them, the highest
            // FriendlinessWithTTAndDevice wins.
            if (therapeuticTaskSelectorModel.SelectedTherapeuticTask.ControlModesSelectedForGenerator.All(e => e.Key.Id != targetControlModeId))
            {
                targetControlModeId = therapeuticTaskSelectorModel.SelectedTherapeuticTask.ControlModesSelectedForGenerator.Select(e => e.Key) // controlModes
                    .OrderByDescending(e => e.IsStanding) // standing controlModes
                    .ThenByDescending(e => e.FriendlinessWithTTAndDevice)
                    .First().Id;
            }

            _therapeuticTask.ReplaceTask(therapeuticTaskSelectorModel.SelectedTherapeuticTask.Id, targetControlModeId);
        
            // Levels and control modes are reloaded for the replaced task and the bindings for the
            // mode list and logo are refreshed. changeLevel(0, -1) then loads the first level, so
            // a level number from the old task is not carried over.
            _availableLevels = _therapeuticTask.GetAvailableLevels(_therapeuticTask.ControlModeId);
            _availableControlModes = _therapeuticTask.GetAvailableControlModes();
            RaisePropertyChanged(nameof(AvailableControlModes));
            RaisePropertyChanged(nameof(LogoPath));
            changeLevel(0, -1);
            return true;
        }

        /// <summary> change Level </summary>
        /// <param name="direction">
        /// if it's 0, the selected level (after we have modified selected TT and/or control mode) is loaded;
        /// If it's positive, a higher compatible level is selected; 
        /// If it's negative, a lower compatible level is selected;
        /// </param>
        /// <param name="previouslySelectedLevel"></param>
        void changeLevel(int direction, int previouslySelectedLevel)
        {
            // With no levels, the parameters stay as they are.
            if (!_availableLevels.Any())
                return;
            // An empty parameter list always gets the first level, whatever the direction.
            if (_therapeuticTask.Parameters.Count == 0) // this avoids changing different levels at launch
            {
                _therapeuticTask.LoadParameters(_availableLevels.First());
                return;
            }

            if (direction == 0)
            {
                if (previouslySelectedLevel == -1)
                {
                    _therapeuticTask.LoadParameters(_availableLevels.First());
                }
                else
                {
                    // Clamps the 1-based number to the last level: with 3 levels, previous level 4
                    // gives index 2 and previous level 2 gives index 1. Merging with
                    // loadRangeFromDatabase true takes level-relevant, Range and CarpiMiniRange
                    // parameters from the level, while all others keep their current values.
                    var pXWithDefaultValue = _availableLevels.ElementAt(Math.Min(previouslySelectedLevel, _availableLevels.Count) - 1);
                    var pX = getXParametersModifyingOnlyMeaningfulParameters(pXWithDefaultValue, _therapeuticTask, true);
                    _therapeuticTask.LoadParameters(pX);
                }
                return;
            }

            // Custom parameters have no position to step from, so SelectedLevel is -1 in the first
            // index below and levelShift picks the level. With 3 levels and levelShift 0, the
            // index is (3-1+0-1)%3 = 1, the second level. A negative levelShift first becomes its
            // positive equivalent, so -1 becomes 2 with 3 levels.
            if (IsCustomLevelSet)
            {
                var oldConfig = _therapeuticTask.Config;
                if (levelShift < 0) levelShift = _availableLevels.Count + levelShift;
                _therapeuticTask.LoadParameters(
                    _availableLevels.ElementAt(
                        (_availableLevels.Count + SelectedLevel + levelShift - 1)  
                        % _availableLevels.Count));
                // The direction is applied only when that load left Config equal to before.
                // levelShift then moves by the direction and a level is loaded again, with
                // SelectedLevel read after the first load.
                if (_therapeuticTask.Config == oldConfig)
                {
                    levelShift += direction;
                    if (levelShift < 0) levelShift = _availableLevels.Count + levelShift;
                    _therapeuticTask.LoadParameters(
                        _availableLevels.ElementAt(
                            (_availableLevels.Count + SelectedLevel + levelShift - 1)
                            % _availableLevels.Count));
                }
            }
            else
            {
                // From a matched level the step is cyclic: with 3 levels, level 3 and direction +1
                // give (3+3-1+1)%3 = 0, the first level, and level 1 with -1 gives index 2, the
                // last. Only level-relevant parameters are taken from the new level; the rest keep
                // their current values.
                levelShift = 0;
                var pXNextWithDefaultValue = _availableLevels.ElementAt(
                    (_availableLevels.Count + SelectedLevel + levelShift - 1 + direction)
                    % _availableLevels.Count);
                var pXNext = getXParametersModifyingOnlyMeaningfulParameters(
                    pXNextWithDefaultValue, _therapeuticTask);

                _therapeuticTask.LoadParameters(pXNext);
            }
        }

        /// <summary>
        /// Load the first available level, or select the first control mode if no level is available
        /// </summary>
        public bool ResetToDefaultValues()
        {
            if (AvailableLevels.Any())
            {
                // With direction 0 and -1, changeLevel loads the first level.
                changeLevel(0, -1);
                Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.Level)));
                RefreshLevelRelatedTiles();
                return true;
            }
            else
            {
                if (AvailableControlModes.Any())
                {
                    // The first mode is chosen directly here. If it also has no levels,
                    // changeLevel leaves the parameters as they are, but true is still returned.
                    _therapeuticTask.ControlModeId = AvailableControlModes.First().Id;
                    _availableLevels = _therapeuticTask.GetAvailableLevels(_therapeuticTask.ControlModeId);
                    changeLevel(0, -1);
                    Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.ControlMode)));
                    RefreshControlModeRelatedTiles();
                    return true;
                }
                else
                {
                    // something went terribly wrong!
                    return false;
                }
            }
        }

        /// <summary>Replace Parameters of a specific Preset among the ones currently loaded in the loaded TherapeuticTask 
        /// (without changing anything else) and signal the change through the Changed event of TherapeuticFactory</summary>
        public void ChangeParameterValues(IParam newPreset)
        {
            // A preset whose Id matches no loaded parameter is ignored, with no message and no
            // event.
            var supposedParameter = TherapeuticTask.Parameters.FirstOrDefault(x => x.Id == newPreset.Id);
            if (supposedParameter == null)
                return;
            supposedParameter.AssignParamValues(newPreset);
            Messenger.Default.Send("TherapeuticTaskFactoryChanged");
            Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.Parameter)));
            RefreshParameterRelatedTiles();
        }

        /// <summary>
        /// The Refresh methods nest: control mode adds AvailableLevels to the parameter refresh,
        /// which adds SelectedControlMode to the level refresh, which adds the level flags to the
        /// task fields.
        /// </summary>
        private void RefreshControlModeRelatedTiles()
        {
            RaisePropertyChanged(nameof(AvailableLevels));
            RefreshParameterRelatedTiles();
        }

        private void RefreshParameterRelatedTiles()
        {
            RaisePropertyChanged(nameof(SelectedControlMode));
            RefreshLevelRelatedTiles();
        }

        private void RefreshLevelRelatedTiles()
        {
            RaisePropertyChanged(nameof(IsCustomLevelSet));
            RaisePropertyChanged(nameof(CanChangeLevels));
            RaisePropertyChanged(nameof(SelectedLevel));
            RefreshTherapeuticTaskRelatedFields();
        }

        private void RefreshTherapeuticTaskRelatedFields()
        {
            RaisePropertyChanged(nameof(TherapeuticTask));
            RaisePropertyChanged(nameof(IsCompatibleWithDatabase));
        }

        private IParam GetFollowingPreset(IParam referencePreset, bool getPrevious)
        {
            // Options come from the loaded parameter that has the same Id as referencePreset.
            var parOptions = (TherapeuticTask.Parameters.FirstOrDefault(x => x.Id == referencePreset.Id).GetPresetOptions()).ToList();
            foreach (var parOption in parOptions)
            {
                // The first option equal to the reference fixes the position, and PreviousOf or
                // NextOf picks from there.
                if (referencePreset.IsParamEqual(parOption))
                {
                    var index = parOptions.IndexOf(parOption);
                    return getPrevious ? parOptions.PreviousOf(index) : parOptions.NextOf(index);
                }
            }
            // When no option equals the reference, a step forward yields the last option and a
            // step back yields the first, or null for an empty list.
            return !getPrevious ? parOptions.LastOrDefault() : parOptions.FirstOrDefault();
        }

        private void initializeCommands()
        {
            // Stepping commands always change the mode or level, raise Changed and refresh; the
            // popup commands do so only when the popup returned true.
            SetNextControlModeCommand = new RelayCommand(() =>
            {
                changeControlMode(1);
                Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.ControlMode)));
                RefreshControlModeRelatedTiles();
            });
            SetPreviousControlModeCommand = new RelayCommand(() =>
            {
                changeControlMode(-1);
                Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.ControlMode)));
                RefreshControlModeRelatedTiles();
            });
            EditControlModeCommand = new RelayCommand(async () =>
            {
                if (await changeControlMode())
                {
                    Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.ControlMode)));
                    RefreshControlModeRelatedTiles();
                }
            });


            SetHigherLevelCommand = new RelayCommand(() =>
            {
                changeLevel(1, SelectedLevel);
                Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.Level)));
                RefreshLevelRelatedTiles();
            });
            SetLowerLevelCommand = new RelayCommand(() =>
            {
                changeLevel(-1, SelectedLevel);
                Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.Level)));
                RefreshLevelRelatedTiles();
            });

            EditParamCommand = new RelayCommand<IParam>(async param =>
            {
                Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingOut");
                var navigationService = InstanceFactory.GetInstance<INavigationService>();
                var pEditor = new ParametersEditor(navigationService, Key);
                // Args start with the parameter as both old and new and get the current param only
                // when the editor reports a change; Changed is raised and the tiles are refreshed
                // in any case.
                var ttfParameterHasChangedEventArgs = new TherapeuticTaskParameterHasChangedEventArgs(TherapeuticTask, param, param);

                await pEditor.EditParameter(param, true);
                if (pEditor.ParameterHasChanged)
                {
                    ttfParameterHasChangedEventArgs.ChangeCurrentParam(param);
                    ParameterHasChanged?.Invoke(this, ttfParameterHasChangedEventArgs);
                }
                Messenger.Default.Send("TherapeuticTaskFactoryIsNavigatingBack");
                Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((StringInstanceId, ChangeSources.Parameter)));
                RefreshParameterRelatedTiles();
            });

            PreviousParamPresetCommand = new RelayCommand<IParam>(param =>
            {
                var previousPresetCandidate = GetFollowingPreset(param, true);
                // The args are created before ChangeParameterValues runs, so ParameterHasChanged
                // fires after Changed and the tile refresh.
                var ttfParameterHasChangedEventArgs = new TherapeuticTaskParameterHasChangedEventArgs(TherapeuticTask, param, previousPresetCandidate);
                ChangeParameterValues(previousPresetCandidate);
                ParameterHasChanged?.Invoke(this, ttfParameterHasChangedEventArgs);
            });
            NextParamPresetCommand = new RelayCommand<IParam>(param =>
            {
                var nextPresetCandidate = GetFollowingPreset(param, false);
                var ttfParameterHasChangedEventArgs = new TherapeuticTaskParameterHasChangedEventArgs(TherapeuticTask, param, nextPresetCandidate);
                ChangeParameterValues(nextPresetCandidate);
                ParameterHasChanged?.Invoke(this, ttfParameterHasChangedEventArgs);
            });

            EditTherapeuticTaskCommand = new RelayCommand(async () =>
            {
                // Does nothing unless CanChangeTaskByClickingOnTTLogo has been set, since it
                // defaults to false.
                if (!CanChangeTaskByClickingOnTTLogo)
                    return;
                // Captured before the replacement, so Changed reports the instance id as read when
                // the command started.
                var instanceIdBeforeChange = StringInstanceId;
                if (await changeTherapeuticTask())
                {
                    Changed?.Invoke(this, new EventArgs<(string instanceId, ChangeSources _)>((instanceIdBeforeChange, ChangeSources.TherapeuticTask)));
                    // AvailableLevels is raised here because the task change reloaded them;
                    // AvailableControlModes and LogoPath were already raised inside
                    // changeTherapeuticTask.
                    RaisePropertyChanged(nameof(AvailableLevels));
                    RefreshLevelRelatedTiles();
                }
            });
        }

        /// <summary>
        /// makes parameters modificable only if they are meaningFul for level calculation, 
        /// since meaningLess parameters got a different value for each level
        /// </summary>
        /// <param name="xParametersFromDatabase"></param>
        private XElement getXParametersModifyingOnlyMeaningfulParameters(
            XElement xParametersFromDatabase,
            TherapeuticTask therapeuticTask,
            bool loadRangeFromDatabase = false)
        {
            // Builds a Parameters element in the order of the database elements. An element is
            // copied from the database when it matters for level calculation, or, with
            // loadRangeFromDatabase set, when its param type is Range or CarpiMiniRange. Any other
            // element becomes the task's current param with the same Id, serialized, or the
            // database param's own serialization when the task has no such param.
            var pX = new XElement("Parameters");
            foreach (var xElement in xParametersFromDatabase.Elements())
            {
                // A param instance is made for every element, because its type and Id drive the
                // choice below.
                IParam param = BaseParam.CreateParamInstance(xElement, therapeuticTask);
                if (BaseParam.IsParameterMeaningfulInLevelCalculation(xElement) || loadRangeFromDatabase && (param.Type.ToString() == "Range" || param.Type.ToString() == "CarpiMiniRange"))
                {
                    pX.Add(xElement);
                    continue;
                }

                // load param currently present in GUI, if it's still present
                IParam parameter = null;
                parameter = therapeuticTask.Parameters.FirstOrDefault(e => e.Id == param.Id);
                if (parameter != null)
                    pX.Add(parameter.Serialize());
                else // use the Range's default value otherwise
                    pX.Add(param.Serialize());
            }
            return pX;
        }

        /// <summary> find the TherapeuticTaskPlayerMode of the WorkoutPlayer or Mission that is parent of this TTF, if it exists. Otherwise, by default set to Both</summary>
        private TherapeuticTaskPlayerModes getParentWorkoutPlayerMode()
        {
            // Starts at Both. A grandparent unfit for single player makes it Multi, and one unfit
            // for multiplayer makes it Solo; when unfit for both, the later check leaves Solo.
            // Without a Parent it stays Both.
            TherapeuticTaskPlayerModes twpm = TherapeuticTaskPlayerModes.Both;
            if (TherapeuticTask.Parent != null)
            {
                if (!TherapeuticTask.Parent.Parent.IsSuitableForSingleplayer)
                    twpm = TherapeuticTaskPlayerModes.Multi;
                if (!TherapeuticTask.Parent.Parent.IsSuitableForMultiplayer)
                    twpm = TherapeuticTaskPlayerModes.Solo;
            }
            return twpm;
        }

        /// <summary>
        /// A factory that only shows the task (the print-outs): it navigates nowhere.
        /// </summary>
        public TherapeuticTaskFactory(TherapeuticTask therapeuticTask)
            : this(therapeuticTask, NavigationKeys.Default)
        {
        }
    }
}
