/*
 * Edits a speed parameter in one of three modes (automatic, controlled by movement, controlled by
 * position) through double properties bound to sliders. Each one reads from and writes into
 * Model.Parameter cast as ParamSpeed. Every setter writes the new value into the parameter, then
 * calls the inherited UpdatePresetSelection so preset selection reflects the edited values, and
 * only then raises its notification. When the base class reports a preset change through
 * CallOnSelectedPresetOptionUpdate, all six slider properties are raised again. The IsAny flags
 * are computed from PresetOptions on every read and are only raised in Initialize, after the base
 * class has set up the model.
 */
using System;
using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.ViewModel.AppTherapist.ParamsViewModels
{
    public class ParamSpeedViewModel : ParamViewModel, IViewModel
    {
        #region constructor
        public ParamSpeedViewModel()
        {
            RegisterMe<ParamSpeedViewModel>(this);
        }

        #endregion

        #region properties

        #region helpful
        /// <summary>
        /// Null when Model is null or when its Parameter is not a ParamSpeed; in that case every
        /// slider getter returns 0 and every setter does nothing.
        /// </summary>
        private ParamSpeed Parameter =>
            (Model?.Parameter as ParamSpeed);


        /// <summary>
        /// Convert.ToInt32 turns each flag into 1 or 0, so the sum counts how many subtypes appear
        /// among the presets. Automatic plus by-position gives 1+0+1 = 2, which is true; only
        /// automatic gives 1, which is false.
        /// </summary>
        public bool IsThereMoreThanOneTypeOfSpeedInPresets =>
            (Convert.ToInt32(IsAnyAutomaticControlPreset) +
            Convert.ToInt32(IsAnyMovementControlPreset) +
            Convert.ToInt32(IsAnyPositionControlPreset)) >= 2;


        /// <summary>
        /// Each of these three flags scans PresetOptions for at least one preset of its subtype.
        /// </summary>
        public bool IsAnyAutomaticControlPreset =>
            PresetOptions.Any(p => (p as ParamSpeed).Subtype == SpeedControlSubtypes.Automatic);
        public bool IsAnyMovementControlPreset =>
            PresetOptions.Any(p => (p as ParamSpeed).Subtype == SpeedControlSubtypes.ByMovement);
        public bool IsAnyPositionControlPreset =>
            PresetOptions.Any(p => (p as ParamSpeed).Subtype == SpeedControlSubtypes.ByPosition);

        #endregion

        #region prop speed automatic value
        public double SpeedAutomaticValueForSlider
        {
            // Returns 0.0 when either the parameter or its automatic value object is missing.
            get =>
                Parameter?.SpeedAutomaticValue?.Value ?? 0.0;
            set
            {
                if (Parameter == null)
                    return;

                Parameter.SpeedAutomaticValue.Value = value;
                // The preset selection is updated after the write so it compares against the new
                // value; the slider's own notification comes last.
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(SpeedAutomaticValueForSlider));
            }
        }

        #endregion

        #region prop Speed Controlled By Movement model properties

        public double SpeedControlledByMovementMaxSpeedValueForSlider
        {
            get =>
                Parameter?.SpeedControlledByMovement?.MaxSpeed.Value ?? 0.0;
            set
            {
                if (Parameter == null)
                    return;
                Parameter.SpeedControlledByMovement.MaxSpeed.Value = value;
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(SpeedControlledByMovementMaxSpeedValueForSlider));
            }

        }
        /// <summary>
        /// The lower and upper bounds are set independently through separate properties.
        /// </summary>
        public double ModelParameterSpeedControlledByMovementRangeLowerValueForSlider
        {
            get =>
                Parameter?.SpeedControlledByMovement?.Range?.Min ?? 0;
            set
            {
                if (Parameter == null)
                    return;
                Parameter.SpeedControlledByMovement.Range.Min = value;
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(ModelParameterSpeedControlledByMovementRangeLowerValueForSlider));
            }
        }
        public double ModelParameterSpeedControlledByMovementRangeUpperValueForSlider
        {
            get =>
                Parameter?.SpeedControlledByMovement?.Range?.Max ?? 0;
            set
            {
                if (Parameter == null)
                    return;
                Parameter.SpeedControlledByMovement.Range.Max = value;
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(ModelParameterSpeedControlledByMovementRangeUpperValueForSlider));
            }
        }
        #endregion

        #region prop speed controlled by position

        public double SpeedControlledByPositionMaxSpeedValueForSlider
        {
            get =>
                Parameter?.SpeedControlledByPosition?.MaxSpeed.Value ?? 0.0;
            set
            {
                if (Parameter == null)
                    return;
                Parameter.SpeedControlledByPosition.MaxSpeed.Value = value;
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(SpeedControlledByPositionMaxSpeedValueForSlider));
            }
        }

        public double SpeedControlledByPositionPositionValueValueForSlider
        {
            get =>
                Parameter?.SpeedControlledByPosition?.PositionValue.Value ?? 0.0;
            set
            {
                if (Parameter == null)
                    return;
                Parameter.SpeedControlledByPosition.PositionValue.Value = value;
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(SpeedControlledByPositionPositionValueValueForSlider));
            }
        }

        #endregion

        #region commands


        private RelayCommand<SpeedControlSubtypes> _selectFirstPresetOfSelectedSubtypeCommand;
        /// <summary>
        /// Created on first read and then cached in the field, so every binding gets the same
        /// command instance.
        /// </summary>
        public RelayCommand<SpeedControlSubtypes> SelectFirstPresetOfSelectedSubtypeCommand =>
            _selectFirstPresetOfSelectedSubtypeCommand ?? (_selectFirstPresetOfSelectedSubtypeCommand =
            new RelayCommand<SpeedControlSubtypes>((SpeedControlSubtypes selectedSubtype) =>
           {
               // Takes the first preset of the requested subtype in PresetOptions order. If there
               // is none, the parameter is left unchanged, but UpdatePresetSelection still runs.
               IParam preset = this.PresetOptions.FirstOrDefault(p => (p as ParamSpeed).Subtype == selectedSubtype);

               if (preset != null)
                   this.Model.Parameter.AssignParamValues(preset);

               this.UpdatePresetSelection();
           }));
        
        #endregion
        #endregion properties

        #region methods

        #region public methods

        /// <summary>
        /// Builds an instance around a new default ParamSpeed with modifications allowed, without
        /// calling Initialize, so the IsAny flags are never raised.
        /// </summary>
        public static ParamSpeedViewModel Fake()
        {
            return new ParamSpeedViewModel()
            {
                Model = new Models.ParamModel()
                {
                    IsModificationsAllowed = true,

                    Parameter = new ParamSpeed()
                }
            };
        }
        /// <summary>
        /// This method hides the base Initialize rather than overriding it, so a call through a
        /// ParamViewModel reference runs only the base version and skips these four notifications.
        /// </summary>
        public new void Initialize(object parameter, string visualStateName = null)
        {
            base.Initialize(parameter, visualStateName);
            RaisePropertyChanged(nameof(IsAnyMovementControlPreset));
            RaisePropertyChanged(nameof(IsAnyAutomaticControlPreset));
            RaisePropertyChanged(nameof(IsAnyPositionControlPreset));
            RaisePropertyChanged(nameof(IsThereMoreThanOneTypeOfSpeedInPresets));
        }

        /// <summary>
        /// Raises all six slider properties so the sliders move to the values just assigned; the
        /// IsAny flags are not raised here.
        /// </summary>
        public override void CallOnSelectedPresetOptionUpdate()
        {
            RaisePropertyChanged(nameof(SpeedAutomaticValueForSlider));

            RaisePropertyChanged(nameof(SpeedControlledByMovementMaxSpeedValueForSlider));
            RaisePropertyChanged(nameof(ModelParameterSpeedControlledByMovementRangeLowerValueForSlider));
            RaisePropertyChanged(nameof(ModelParameterSpeedControlledByMovementRangeUpperValueForSlider));

            RaisePropertyChanged(nameof(SpeedControlledByPositionMaxSpeedValueForSlider));
            RaisePropertyChanged(nameof(SpeedControlledByPositionPositionValueValueForSlider));
        }

        #endregion

        #region explicit interface implementation
        /// <summary>
        /// Explicit interface members forward to the base class unchanged.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }
        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }
        NavigationKeys IViewModel.Key => base.Key;
        #endregion

        #endregion methods
    }
}
