/*
 * Edits a percentage range parameter with a minimum and a maximum. It relies on ParamViewModel for
 * the editing behaviour and supplies only a default model and construction with services. The
 * explicit IViewModel members forward navigation events and the navigation key to the base class.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamRangePercentageExViewModel : ParamViewModel, IViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private readonly ITherapistService therapistService;

        /// <summary>
        /// Without services, the model is editable and both Max and Min start at 100, so the range
        /// begins as the single point 100.
        /// </summary>
        public ParamRangePercentageExViewModel()
        {
            Model = new ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new ParamRangePercentageEx { Max = 100, Min = 100, Parent = null }
            };
        }

        public ParamRangePercentageExViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            RegisterMe(this);
        }



        #region IViewModel implementation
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
