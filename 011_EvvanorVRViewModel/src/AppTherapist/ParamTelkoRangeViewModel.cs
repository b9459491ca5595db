/*
 * Page model for a ParamTelkoRange parameter, built the same way as the force-range page on top of
 * ParamViewModel. It stores its services, registers itself, and forwards the IViewModel navigation
 * members to the base class.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;

using Evvanor.Common;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.SharedLocal;
using static Evvanor.VR.WebServicesClient.SharedLocal.Params.ParamZoneHR;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamTelkoRangeViewModel : ParamViewModel, IViewModel
    {
        #region Fields
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        #endregion - Constructor --------------------
        /// <summary>
        /// Constructor de binding.
        /// </summary>
        public ParamTelkoRangeViewModel()
        {
            var model = new ParamModel()
            {
                IsModificationsAllowed = true,
            };
            // The model built without services holds a range with Min 500, Max 1500 and no parent,
            // and modifications are allowed.
            var parameter = new ParamTelkoRange()
            {
                Min = 500,
                Max = 1500,
            };
            parameter.Parent = null;
            model.Parameter = parameter;
            Model = model;
        }
        /// <summary>
        /// Stores the services and registers, but leaves Model unset.
        /// </summary>
        public ParamTelkoRangeViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            RegisterMe<ParamTelkoRangeViewModel>(this);
        }
        #region Methods
        /// <summary>
        /// The explicit interface members only forward to the base class.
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
            get { return Key; }
        }
        #endregion
    }
}
