/*
 * Builds the control-mode choices for the selected therapeutic tasks, each holding a weight of 0
 * or 1 that marks it active. Get walks every task presenter with positive weight and drops modes
 * tagged by any unselected filter. It creates one presenter per Id and Variant, activated only
 * when the mode fits the difficulty caps and the device's limb rule. After each task the list is
 * re-sorted by Index. If none of that task's kept modes is active, the friendliest usable one is
 * switched on. Weight changes notify bindings of both Weight and IsActive.
 */
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WorkoutGeneratorCode
{
    public class ControlModePresenter : ObservableObject
    {
        private ControlMode controlMode;
        private int _weight;

        public static List<ControlModePresenter> Get(List<TherapeuticTaskPresenter> therapeuticTaskPresenters, List<ControlModesFilter> filters, int PhysicalDifficulty, int CognitiveDifficulty, Device deviceToUse)
        {
            List<ControlModePresenter> controlModePresenters = new List<ControlModePresenter>();
            foreach (TherapeuticTaskPresenter presenter in therapeuticTaskPresenters)
            {
                if (presenter.Weight > 0)
                {
                    List<ControlMode> controlModesByWeightOrder = new List<ControlMode>();

                    foreach (KeyValuePair<ControlMode, Device> controlModeAndDevice in presenter.TherapeuticTask.ControlModesSelectedForGenerator)
                    {
                        bool shouldBeFiltered = false;
                        // Only unselected filters exclude anything: a mode is dropped when its
                        // Tags contain the Id of any filter that is off.
                        foreach (ControlModesFilter filter in filters.Where(e => !e.IsSelected))
                        {
                            if (controlModeAndDevice.Key.Tags.Contains(filter.Id))
                                shouldBeFiltered = true;
                        }
                        if (!shouldBeFiltered)
                        {
                            ControlMode cmToUse = controlModeAndDevice.Key;

                            controlModesByWeightOrder.Add(cmToUse);

                            // Presenters are unique by Id and Variant across all tasks, so a mode
                            // shared by two tasks keeps the weight decided when it was first seen.
                            if (!controlModePresenters.Any(e => e.ControlMode.Id == cmToUse.Id && e.ControlMode.Variant == cmToUse.Variant))
                            {
                                ControlModePresenter controlModePresenter = new ControlModePresenter(cmToUse);

                                // && binds tighter than ||, so a device with constant physical
                                // difficulty gives weight 1 whatever the other checks say.
                                // Otherwise all four must hold: within both difficulty caps, not a
                                // right or left mode on a device that works better with both
                                // limbs, and no DontSuggestInGenerator attribute.
                                if (cmToUse.Difficulty <= PhysicalDifficulty
                                        && cmToUse.CognitiveDifficulty <= CognitiveDifficulty
                                        && (!HardwareTypesHelpers.IsBetterForBothLimbsThanOne(deviceToUse.Id) || !cmToUse.IsRight && !cmToUse.IsLeft)
                                        && cmToUse.XControlMode.Attribute("DontSuggestInGenerator") == null
                                        || deviceToUse.HasConstantPhysicalDifficulty)
                                {
                                    controlModePresenter.Weight = 1;
                                }
                                else
                                    controlModePresenter.Weight = 0;

                                controlModePresenters.Add(controlModePresenter);
                            }
                        }
                    }

                    // The sort runs after each task, so later lookups and the returned list follow
                    // ControlMode.Index order.
                    controlModePresenters.Sort((a, b) => a.ControlMode.Index.CompareTo(b.ControlMode.Index));

                    bool alreadySelectedOne = false;
                    foreach (ControlMode cm in controlModesByWeightOrder)
                    {
                        // The lookup matches by Id only, so for a mode with several variants only
                        // the first presenter with that Id in Index order is checked.
                        var toFind = controlModePresenters.FirstOrDefault(e => e.ControlMode.Id == cm.Id);

                        if (toFind is not null && toFind.IsActive)
                        {
                            alreadySelectedOne = true;
                            break;
                        }
                    }

                    //Then if not already selected, we select the one that would best satisfies the needs of the user
                    if (!alreadySelectedOne)
                    {
                        // This fallback repeats only the limb rule. Difficulty caps and
                        // DontSuggestInGenerator are not applied, so it can activate a mode above
                        // the targets.
                        var usableCm = controlModesByWeightOrder.Where(e => !HardwareTypesHelpers.IsBetterForBothLimbsThanOne(deviceToUse.Id)
                                                                                            || !e.IsRight && !e.IsLeft);

                        // OrderByDescending is stable, so on equal friendliness the mode listed
                        // first by the task wins.
                        var bestCM = usableCm.OrderByDescending(e => e.FriendlinessWithTTAndDevice).FirstOrDefault();

                        if (bestCM is not null)
                        {
                            var toFind = controlModePresenters.FirstOrDefault(e => e.ControlMode.Id == bestCM.Id);

                            if (toFind is not null)
                                toFind.Weight = 1;
                        }
                    }
                }
            }

            return controlModePresenters;
        }

        public ControlModePresenter(ControlMode controlMode)
        {
            this.controlMode = controlMode;
        }

        public ControlMode ControlMode
        {
            get
            {
                return controlMode;
            }
        }
        public int Weight
        {
            get
            {
                return _weight;
            }

            // IsActive is derived from _weight, so both notifications are raised on every set.
            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
                RaisePropertyChanged("IsActive");
            }
        }

        public bool IsActive { get { return _weight > 0; } }

        /// <summary>
        /// Name use in the automated tests configuration.
        /// </summary>
        public string AutomationName
        {
            get { return $"ControlMode_{this.ControlMode.Id}"; }
        }
    }
}
