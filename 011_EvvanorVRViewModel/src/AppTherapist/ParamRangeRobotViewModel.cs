/*
 * Edits a robot range parameter on a therapist screen. The service-taking constructor stores the
 * three services, builds the two commands and registers the instance. The public parameterless
 * constructor instead fills Model with an editable ParamRangeRobot, and leaves the commands null
 * and the instance unregistered. Each command forwards to the inner ParamRangeRobotMove of
 * whatever Model holds when it runs.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamRangeRobotViewModel : ParamViewModel, IViewModel
    {
        
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;
        
        public ParamRangeRobotViewModel()
        {
            // Modifications are enabled, and the inner move is created from the fixed arguments 0,
            // 90, 50 and 0.
            Model = new ParamModel
	            {
	                IsModificationsAllowed = true,
	                Parameter = new ParamRangeRobot
	                {
	                    InnerParam = new ParamRangeRobotMove(0,90,50,0)
	                }
	            };
        }
        
        public ParamRangeRobotViewModel(INavigationService navigationService
            , IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe<ParamRangeRobotViewModel>(this);
        }
        
	    public RelayCommand AddToSecondaryCommand { get; set; }
	    public RelayCommand SubstractFromSecondaryCommand { get; set; }
	    
        private void InitializeCommands()
        {
             // Both commands require Model.Parameter to be a ParamRangeRobot when they execute:
             // otherwise the as cast yields null and the call through it throws.
             AddToSecondaryCommand = new RelayCommand(() =>
                {
    	            (Model.Parameter as ParamRangeRobot).InnerParam.AddToSecondary();
    	        });
    	        
            SubstractFromSecondaryCommand = new RelayCommand(() =>
                {
                    (Model.Parameter as ParamRangeRobot).InnerParam.SubtractFromSecondary();
                });
        }

        /// <summary>
        /// The explicit IViewModel members only forward to the base class, so the navigation
        /// behaviour lives there.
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
