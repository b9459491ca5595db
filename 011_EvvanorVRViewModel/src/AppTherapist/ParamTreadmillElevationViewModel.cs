/*
 * Binds a treadmill elevation parameter's integer value to a slider. A write through
 * ValueForSlider changes the parameter, refreshes which preset matches and notifies the view.
 * CallOnSelectedPresetOptionUpdate re-raises ValueForSlider so the slider rereads a value set from
 * a preset.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamTreadmillElevationViewModel : ParamViewModel, IViewModel
    {
        #region Factory

        public static ParamTreadmillElevationViewModel Fake()
        {

            var model =
            new ParamTreadmillElevationViewModel
            {
                Model = new ParamModel
                {
                    IsModificationsAllowed = true,
                    Parameter = new ParamTreadmillElevation { Value = 0, Parent = null }
                }
            };

            return model;
        }

        #endregion

        #region Constructors
        public ParamTreadmillElevationViewModel() : base()
        {
            RegisterMe(this);
        }

        #endregion

        #region Private Members 

        /// <summary>
        /// Null when there is no model or the model holds another parameter type; the members below
        /// check for that.
        /// </summary>
        private ParamTreadmillElevation Parameter => Model?.Parameter as ParamTreadmillElevation;

        #endregion

        #region Public Properties

        public int ValueForSlider
        {
            // Reads 0 when no elevation parameter is present.
            get { return Parameter?.Value ?? default; }
            set
            {
                // A write is dropped, with no notification, if there is no elevation parameter.
                if (Parameter == null)
                    return;

                Parameter.Value = value;
                // Runs after the value changes, so the preset selection reflects the new value
                // before the view is notified.
                UpdatePresetSelection();
                RaisePropertyChanged(nameof(ValueForSlider));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Raises only the slider property, since the value is the one thing this class binds.
        /// </summary>
        public override void CallOnSelectedPresetOptionUpdate()
        {
            RaisePropertyChanged(nameof(ValueForSlider));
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
