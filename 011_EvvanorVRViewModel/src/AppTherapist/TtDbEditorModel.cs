/*
 * Builds the editing model for one therapeutic task. The constructor loads the task's XML, gathers
 * its level collection ids, and creates one presenter for each pairing of a control mode with a
 * compatible device. Selection methods set IsSelected on those presenters, and
 * AssignLevelIdToSelected copies the chosen level collection id onto the selected ones. Save hands
 * every presenter to GenerateNewTTDb and writes the returned document to the therapeutic tasks
 * database path. Each presenter keeps a reference back to this model so it can find its siblings
 * in the shared AvailableControlModes list.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static Evvanor.VR.ViewModel.AppTherapist.DbEditorsHelpers;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    ///     <br />
    ///     Editor of TT.
    ///     <br />
    /// </summary>
    ///
    public class TTDbEditorModel : ObservableObject
    {
        private string _selectedTtLevelCollectionId;

        private XElement xTT;
        private Device _device;

        public List<HardwareInTTDbPresenterByCm> AvailableControlModes { get; } = new List<HardwareInTTDbPresenterByCm>();

        /// <param name="message">summary of found incorrect TT.xml items</param>
        public TTDbEditorModel(Device device, int therapeuticTaskId, out string message)
        {
            message = string.Empty;
            _device = device;

            SelectedTherapeuticTask = new TherapeuticTaskPresenter(therapeuticTaskId, device);
            // xTT must be loaded before FillAvailableLevelCollectionIds, which reads it.
            xTT = TherapeuticTasksDatabaseHelper.GetTherapeuticTask(therapeuticTaskId);
            FillAvailableLevelCollectionIds();

            var possibleDevices = new List<Device>();

            // For a subdevice, every member of the group that contains it becomes a candidate, so
            // the control modes of sibling subdevices are offered as well.
            if (device.HasParentDevice)
            {
                var possibleGroup = Device.GetSubdeviceGroups().SingleOrDefault(group => group.Devices.Contains(device));

                foreach (var subdevice in possibleGroup.Devices)
                {
                    possibleDevices.Add(subdevice);
                }
            }
            else
            {
                possibleDevices.Add(device);
            }

            var controlModes = ControlMode.GetAll(device);

            // A presenter is created for each pair whose device id appears in CompatibleDevices. A
            // mode that is compatible with two subdevices of a group therefore yields two
            // presenters with the same control mode id. Their warning messages are concatenated
            // into message.
            foreach (var cm in controlModes)
            {
                foreach (var subDevice in possibleDevices)
                {
                    if (cm.CompatibleDevices.Any(e => e.Id == subDevice.Id))
                    {
                        var availableControlModesByDevice = new HardwareInTTDbPresenterByCm(this, therapeuticTaskId, cm, subDevice.Id, controlModes, out var localMessage);
                        AvailableControlModes.Add(availableControlModesByDevice);
                        message += localMessage;
                    }
                }
            }

            // Orders the presenters by control mode Index instead of the order GetAll returned
            // them in. List.Sort is not stable, so two presenters of the same mode may end up in
            // either order.
            AvailableControlModes.Sort((a, b) => a.ControlModePresenter.ControlMode.Index.CompareTo(b.ControlModePresenter.ControlMode.Index));
        }

        public List<string> AvailableTTLevelCollectionIds { get; private set; }

        public string XLevelsCollections
        {
            // Returns the task's LevelsCollection element as XML text.
            get => xTT.Element("LevelsCollection").ToString();
        }

        public Device Device { get => _device; }

        public TherapeuticTaskPresenter SelectedTherapeuticTask { get; }
        public int TherapeuticTaskId { get => SelectedTherapeuticTask.TherapeuticTask.Id; }
        public string SelectedTTLevelCollectionId { get => _selectedTtLevelCollectionId; set { _selectedTtLevelCollectionId = value; RaisePropertyChanged("SelectedTTLevelCollectionId"); } }

        public void SelectFromList(List<int> idsToSelect)
        {
            // Clearing first makes the selection match idsToSelect exactly. First throws if an id
            // has no presenter. When presenters share an id, only the first one found is selected.
            DeselectAll();

            foreach (var id in idsToSelect)
            {
                var acm = AvailableControlModes.First(cm => cm.IdToPresent == id);
                acm.IsSelected = true;
            }
        }

        /// <summary>
        /// Selects all control modes that fits in legacy TT hardware
        /// </summary>
        public void SelectAllActive()
        {
            DeselectAll();

            foreach (var cm in AvailableControlModes.Where(cm => cm.IsActive))
            {
                cm.IsSelected = true;
            }
        }

        public void DeselectAll()
        {
            foreach (var hw in AvailableControlModes)
            {
                hw.IsSelected = false;
            }
        }

        public void AssignLevelIdToSelected()
        {
            foreach (var selectedCm in GetSelectedPresenters())
            {
                // The value is copied onto each selected presenter, so changing
                // SelectedTTLevelCollectionId later does not affect presenters that were already
                // assigned.
                selectedCm.SelectedLevelCollection = SelectedTTLevelCollectionId;
            }
        }

        public void Save()
        {
            // All presenters are passed to GenerateNewTTDb, whether selected or not.
            GenerateNewTTDb(AvailableControlModes.Select(cm => (HardwareInTTDbPresenter)cm).ToList()).Save(PathProvider.TherapeuticTasksDatabasePath);
        }

        private void FillAvailableLevelCollectionIds()
        {
            AvailableTTLevelCollectionIds = TherapeuticTasksDatabaseHelper.GetAvailableLevelsIdsFromTask(xTT);
            AvailableTTLevelCollectionIds.Add("disabled");

            SelectedTTLevelCollectionId = AvailableTTLevelCollectionIds.FirstOrDefault();
        }

        private List<HardwareInTTDbPresenterByCm> GetSelectedPresenters()
        {
            return AvailableControlModes.Where(p => p.IsSelected).ToList();
        }

        public void ClearDebugOnlyFlags()
        {
            foreach (var cm in AvailableControlModes)
            {
                cm.RemoveDebugOnly();
            }
        }
    }

    public class HardwareInTTDbPresenterByCm : HardwareInTTDbPresenterWithSiblingsSupport
    {
        private ControlModePresenterEx controlModePresenter;
        private bool isHighlighted;
        private List<int> controlModeSiblingsIds;
        private TTDbEditorModel parent;

        /// <summary>
        /// The base constructor runs first, so AvailableControlModeSettings is ready when sibling
        /// ids are computed. Those ids are computed once and kept for the lifetime of the
        /// presenter.
        /// </summary>
        public HardwareInTTDbPresenterByCm(TTDbEditorModel parent, int ttId, ControlMode controlMode, HardwareType deviceId, List<ControlMode> allCms, out string message) : base(ttId, controlMode.Id, deviceId)
        {
            this.parent = parent;
            controlModePresenter = new ControlModePresenterEx(controlMode);
            controlModeSiblingsIds = GetSiblingsIdsForControlMode(deviceId, allCms, controlMode, AvailableControlModeSettings, out message);
        }

        public ControlModePresenterEx ControlModePresenter { get => controlModePresenter; }

        public bool IsHighlighted { get => isHighlighted; set { isHighlighted = value; RaisePropertyChanged("IsHighlighted"); } }

        /// <summary>
        /// The logo is chosen by control mode id, always in the CeilingMirror variant.
        /// </summary>
        public override string LogoPath => PathProvider.GetControlModeLogoPath(controlModeId, Variants.CeilingMirror);

        public override int IdToPresent => controlModeId;

        public bool PlacedInUpperSection { get => ControlModePresenter.PlacedInUpperSection; }
        public bool PlacedPlaceInFullSection { get => ControlModePresenter.PlacedPlaceInFullSection; }

        public bool PlacedInLowerSection { get => ControlModePresenter.PlacedInLowerSection; }

        public bool PlacedInUpperRightSection { get => ControlModePresenter.PlacedInUpperRightSection; }

        public bool PlacedInLowerRightSection { get => ControlModePresenter.PlacedInLowerRightSection; }

        public bool PlacedInLowerLeftSection { get => ControlModePresenter.PlacedInLowerLeftSection; }

        public bool PlacedInUpperLeftSection { get => ControlModePresenter.PlacedInUpperLeftSection; }

        protected override List<HardwareInTTDbPresenterWithSiblingsSupport> GetSiblingsFromParent()
        {
            // Siblings are looked up in the parent's list on every call, so presenters added after
            // this one are included. Because matching is by control mode id alone, every device
            // variant of a sibling mode is returned.
            return parent.AvailableControlModes.Where(cm => controlModeSiblingsIds.Any(id => cm.controlModeId == id)).Select(sibling => (HardwareInTTDbPresenterWithSiblingsSupport)sibling).ToList();
        }
    }

    public class HardwareInTtDbCopyByCm : HardwareInTTDbCopyPresenter
    {
        public override string LogoPath => PathProvider.GetControlModeLogoPath(ControlModeId, Variants.CeilingMirror);

        public override int IdToPresent => ControlModeId;

        /// <summary>
        /// A copy matches any origin with the same control mode id, whatever its device.
        /// </summary>
        public override bool IsMyMatch(HardwareInTTDbPresenter origin)
        {
            return origin.ControlModeId == ControlModeId;
        }
    }
}
