/*
 * Edits a linear range parameter through the ParamViewModel base. The two constructors set up
 * different things. The parameterless one fills Model with an editable range from 0 to 200 and
 * does not register. The service constructor stores the navigation, dialog and therapist services
 * and registers the instance, but it leaves Model to be assigned later.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamLinearRangeViewModel : ParamViewModel, IViewModel
    {
        #region Services

        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Gives an unregistered instance whose parameter has no parent.
        /// </summary>
        public ParamLinearRangeViewModel() : base()
        {
            Model = new ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new ParamLinearRange { Min = 0, Max = 200, Parent = null }
            };
        }
        
        /// <summary>
        /// Base construction runs first, then the services are stored before RegisterMe.
        /// </summary>
        public ParamLinearRangeViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITherapistService therapistService) : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            RegisterMe(this);
        }

        #endregion

        #region Navigation 

        #region IViewModel Interface Impelmentation

        /// <summary>
        /// Forwards the interface call to the base implementation.
        /// </summary>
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
