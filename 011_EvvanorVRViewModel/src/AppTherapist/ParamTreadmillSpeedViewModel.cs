/*
 * Binds a treadmill speed parameter to a speed slider and an any-value switch, keeping the preset
 * selection in step with edits. Setting ValueKmhForSlider stores the speed, refreshes the preset
 * selection and notifies the view. Clearing IsAnyValue copies the values of the first preset whose
 * IsAnyValue is false into the parameter before the selection is refreshed; the command does the
 * same on request. CallOnSelectedPresetOptionUpdate re-raises both bound properties so the view
 * rereads values applied from a preset.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;
using System.Linq;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamTreadmillSpeedViewModel : ParamViewModel, IViewModel
    {
        #region Fileds
        /// <summary>
        /// Backing field for the lazily created command; it stays null until the property is first
        /// read.
        /// </summary>
        private RelayCommand _selectFirstPresetOfSelectedSubtypeCommand;
        #endregion

        #region Factory

        public static ParamTreadmillSpeedViewModel Fake()
        {
            var model =
            new ParamTreadmillSpeedViewModel
            {
                Model = new ParamModel
                {
                    IsModificationsAllowed = true,
                    Parameter = new ParamTreadmillSpeed { ValueKmh = 10, Parent = null }
                }
            };

            return model;
        }

        #endregion

        #region Constructors
        public ParamTreadmillSpeedViewModel() : base()
        {
            RegisterMe(this);
        }

        #endregion

        #region Private Members 

        private ParamTreadmillSpeed Parameter => Model?.Parameter as ParamTreadmillSpeed;

        #endregion

        #region Public Properties
        /// <summary>
        /// Built on first access and reused after that; each PresetOptions entry is cast to
        /// ParamTreadmillSpeed, so a preset of another type throws here.
        /// </summary>
        public RelayCommand SelectFirstPresetOfSelectedSubtypeCommand => _selectFirstPresetOfSelectedSubtypeCommand ??
            (_selectFirstPresetOfSelectedSubtypeCommand = new RelayCommand(() =>
            {
                var firstNotAnyValuePreset = PresetOptions.FirstOrDefault(p => !(p as ParamTreadmillSpeed).IsAnyValue);

                // If no preset has IsAnyValue false, the parameter keeps its values, but the
                // selection is still refreshed.
                if (firstNotAnyValuePreset != null)
                {
                    Model.Parameter.AssignParamValues(firstNotAnyValuePreset);
                }
                UpdatePresetSelection();
            }
            ));
        public double ValueKmhForSlider
        {
            // Reads 0 when no speed parameter is present.
            get { return Parameter?.ValueKmh ?? default; }
            set
            {
                if (Parameter == null)
                    return;

                Parameter.ValueKmh = value;
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(ValueKmhForSlider));
            }
        }

        public bool IsAnyValue
        {
            get { return Parameter?.IsAnyValue ?? default; }
            set
            {
                // A write is dropped, with no notification, if there is no speed parameter.
                if (Parameter == null)
                    return;

                Parameter.IsAnyValue = value;

                // Only clearing the flag pulls values from a preset; setting it leaves the stored
                // speed as it was.
                if (!value)
                {
                    SelectFirstPresetOfSelectedSubtype();
                }

                // Refreshed after any preset values are copied, so the selection matches the final
                // state.
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(IsAnyValue));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Implement the refreshing of the view when a new configuration option is selected 
        /// </summary>
        public override void CallOnSelectedPresetOptionUpdate()
        {
            RaisePropertyChanged(nameof(ValueKmhForSlider));
            RaisePropertyChanged(nameof(IsAnyValue));
        }

        /// <summary>
        /// Same search as the command, but without refreshing the selection; the IsAnyValue setter
        /// refreshes afterwards.
        /// </summary>
        public void SelectFirstPresetOfSelectedSubtype()
        {
            var firstNotAnyValuePreset = PresetOptions.FirstOrDefault(p => !(p as ParamTreadmillSpeed).IsAnyValue);

            if (firstNotAnyValuePreset != null)
            {
                Model.Parameter.AssignParamValues(firstNotAnyValuePreset);
            }
        }

        #endregion

        #region Navigation 

        #region IViewModel Interface Impelmentation

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion


        #endregion
    }
}
