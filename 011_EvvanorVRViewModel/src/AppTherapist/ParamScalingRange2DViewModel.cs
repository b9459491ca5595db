/*
 * Exposes a two-axis scaling range parameter for binding. Parameter, Range and RangeY read through
 * Model, and they give null when Model is null or holds another parameter type. The service-taking
 * constructor stores its services and registers the instance. Fake builds a sample with an X range
 * of 0 to 100 and a Y range of 10 to 90, without services or registration.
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
    public class ParamScalingRange2DViewModel : ParamViewModel
    {
    	
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

	    protected ParamScalingRange2DViewModel()
	    {
	    }
        
        public ParamScalingRange2DViewModel(INavigationService navigationService
            , IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe<ParamScalingRange2DViewModel>(this);
        }

		public static ParamScalingRange2DViewModel Fake()
		{
			// Range and RangeY use nested initializers without new, so they set Min and Max on the
			// range objects that the ParamScalingRange2D already holds. Those objects must
			// therefore be non-null after its construction.
			var res = new ParamScalingRange2DViewModel()
			{
				Model = new ParamModel
				{
					IsModificationsAllowed = true,
					Parameter = new ParamScalingRange2D
					{
						Range = {Min = 0, Max = 100},
						RangeY = {Min = 10, Max = 90},
					}
				}
			};
			
			return res;
		}
	    
        public ParamScalingRange2D Parameter { get { return (Model?.Parameter as ParamScalingRange2D); } }
		
	    public DelayableRange Range { get { return ((Model?.Parameter as ParamScalingRange2D))?.Range; } }
	    public DelayableRange RangeY { get { return (Model?.Parameter as ParamScalingRange2D)?.RangeY; } }
	    
        private void InitializeCommands()
        {
        }
    }
}
