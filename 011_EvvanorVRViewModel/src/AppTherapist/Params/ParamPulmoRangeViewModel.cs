/*
 * View model for a PulmoRange parameter. It keeps the shared ParamViewModel behaviour but
 * overrides the custom-settings command, so that switching to custom values keeps the range on
 * both sides of zero before the preset selection is refreshed.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamPulmoRangeViewModel : ParamViewModel, IViewModel
    {
        private RelayCommand _changeCustomSettingsCommand;

        #region Fields
        private INavigationService navigationService;
        #endregion

        /// <summary>
        /// This path sets up a sample model with a range of -20 to 80 and editing allowed.
        /// </summary>
        public ParamPulmoRangeViewModel()
        {
            this.Model = new ParamModel()
            {
                IsModificationsAllowed = true,
                Parameter = new ParamPulmoRange()
                {
                    Min = -20,
                    Max = 80,
                    Parent = null,
                },
            };
        }

        public ParamPulmoRangeViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            RegisterMe(this);
        }

        public override RelayCommand ChangeCustomSettingsCommand
        {
            get
            {
                // The command is created on first access and reused on later reads.
                if (_changeCustomSettingsCommand == null)
                {
                    _changeCustomSettingsCommand = new RelayCommand(() =>
                    {
                        if (Param != null)
                        {
                            // Min is pushed to at most -0.1 and Max to at least 0.1. For example,
                            // Min 5 and Max 60 become -0.1 to 60, and Min -20 and Max -5 become
                            // -20 to 0.1.
                            Param.Min = Math.Min(Param.Min, -0.1);
                            Param.Max = Math.Max(Param.Max, 0.1);
                        }
                        // This runs even when Param is null, so presets are refreshed for any
                        // parameter type.
                        UpdatePresetSelection();
                    });
                }
                return _changeCustomSettingsCommand;
            }
        }

        /// <summary>
        /// Null when the model holds a different parameter type.
        /// </summary>
        private ParamPulmoRange Param => Model.Parameter as ParamPulmoRange;

        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;
    }
}
