/*
 * Parameter page for a ParamRange with X and Y minimum and maximum values. Its only command is
 * built lazily: it copies each constant value into its minimum where that minimum is flagged
 * constant, then calls the base UpdatePresetSelection. The parameterless constructor fills in
 * sample limits and a parent task without any services.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamRangeViewModel : ParamViewModel, IViewModel
    {
        

        private RelayCommand _changeCustomSettingsCommand;
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        public ParamRangeViewModel()
        {
            // Sample range with X from 10 to 90 and Y from 0 to 50.
            Model = new ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new ParamRange()
                {
                    XValueMin = 10,
                    XValueMax = 90,
                    YValueMin = 0,
                    YValueMax = 50,
                    Parent = new TherapeuticTask(new WorkoutSegment(null, new Device(HardwareType.Sigma), Guid.Empty), 112, 0) { ControlModeId = 7 }
                }
            };
        }

        public ParamRangeViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            // Unlike the other parameter pages, no InitializeCommands call is made here, because
            // the only command is created on first read.
            RegisterMe(this);
        }


        public override RelayCommand ChangeCustomSettingsCommand
        {
            get
            {
                // The first read creates the command and stores it; later reads return that same
                // instance.
                return _changeCustomSettingsCommand
                       ?? (_changeCustomSettingsCommand = new RelayCommand(
                           () =>
                           {
                               CheckParamValue();
                           }));
            }
        }

        private void CheckParamValue()
        {
            ParamRange range = Model.Parameter as ParamRange;
            if (range != null)
            {
                // When IsXValueMinConst is true the constant replaces the minimum, so XConstValue
                // 25 turns XValueMin 10 into 25; otherwise XValueMin is reassigned its own value.
                // Y follows the same rule.
                range.XValueMin = range.IsXValueMinConst ? range.XConstValue.Value : range.XValueMin;
                range.YValueMin = range.IsYValueMinConst ? range.YConstValue.Value : range.YValueMin;
            }

            // Runs even when Model.Parameter is not a ParamRange, in which case no values change
            // first.
            UpdatePresetSelection();
        }

        /// <summary>
        /// The explicit interface members forward to the base class.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }
    }
}
