/*
 * Exposes a single scaling range parameter for binding. Range reads through Model and is null when
 * Model is null or holds another parameter type. The service-taking constructor stores the
 * services and registers the instance. Fake builds a sample with a range of 0 to 100 through the
 * protected constructor, with no services.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamScalingRangeViewModel : ParamViewModel
    {
    	
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

	    protected ParamScalingRangeViewModel()
	    {
	    }
        
        public ParamScalingRangeViewModel(INavigationService navigationService
            , IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe<ParamScalingRangeViewModel>(this);
        }

		public static ParamScalingRangeViewModel Fake()
		{
			// Because the nested initializer has no new, it sets Min and Max on the Range object
			// that ParamScalingRange already holds. That object must exist after construction.
			var res = new ParamScalingRangeViewModel()
			{
				Model = new ParamModel
				{
					IsModificationsAllowed = true,
					Parameter = new ParamScalingRange
					{
						Range = {Min = 0, Max = 100},
					}
				}
			};
			
			return res;
		}
	    
	    public DelayableRange Range { get { return ((Model?.Parameter as ParamScalingRange))?.Range; } }
	    
        private void InitializeCommands()
        {
        }
    }
}
