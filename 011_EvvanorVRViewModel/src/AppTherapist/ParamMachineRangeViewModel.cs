/*
 * Edits a machine range parameter made of a start and an end angle, building on the shared
 * parameter editing in ParamViewModel. The finish command checks that the two angles are at least
 * 10 apart. If they are, it navigates back with this view model's key; otherwise it shows an error
 * message and stays. The explicit IViewModel members pass navigation events and the key on to the
 * base class.
 */
using System;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamMachineRangeViewModel : ParamViewModel, IViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private readonly ITherapistService therapistService;

        /// <summary>
        /// Without services, the model is editable and defaults to -30 through 90, a span of 120
        /// that passes the finish check. No commands are set up and no registration is made on this
        /// path.
        /// </summary>
        public ParamMachineRangeViewModel()
        {
            Model = new ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new ParamMachineRange { StartAngle = -30, EndAngle = 90, Parent = null }
            };
        }

        public ParamMachineRangeViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }

        private ParamMachineRange Param
        {
            get
            {
                if (Model != null && Model.Parameter != null)
                {
                    return Model.Parameter as ParamMachineRange;
                }
                return new ParamMachineRange();
            }
        }

        public override RelayCommand FinishEditingCommand
        {
            get
            {
                // A new command is built on each read. The check uses the absolute difference, so
                // the order of the angles does not matter. For example, start 5 and end 12 differ
                // by 7 and are rejected, while a difference of exactly 10 passes. With no model,
                // the command skips the check and goes straight back.
                return new RelayCommand(async () =>
                {
                    if (Model != null)
                    {
                        ParamMachineRange range = Model.Parameter as ParamMachineRange;
                        if (Math.Abs(range.StartAngle - range.EndAngle) < 10)
                        {
                            await dialogService.ShowMessage("tooSmallDifferenceError", "", true);
                            return;
                        }
                    }
                    await InstanceFactory.GetInstance<INavigationService>().GoBack(Key);
                });
            }
        }

        #region Commands
        private void InitializeCommands()
        {
        }
        #endregion

        #region IViewModel implementation
        /// <summary>
        /// Only forwards to the base class, so navigation through the interface behaves like the
        /// base class's own handling.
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
    }
}
