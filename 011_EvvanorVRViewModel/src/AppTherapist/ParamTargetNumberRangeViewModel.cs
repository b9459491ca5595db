/*
 * Presents the target number range parameter through the shared ParamViewModel base, in the same
 * shape as the other parameter view models. The service constructor stores three services and
 * registers itself, and the IViewModel members forward to the base.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist{
	public class ParamTargetNumberRangeViewModel: ParamViewModel, IViewModel {
		INavigationService navigationService;
		IDialogService dialogService;
		ITherapistService therapistService;

		public ParamTargetNumberRangeViewModel() : base(){
			Model = new ParamModel() { Parameter = new ParamTargetNumberRange() };
			// Marks the second preset as chosen, so the base must have built at least two
			// PresetOptions before this line runs.
			PresetOptions[1].IsSelected = true;
		}

		public ParamTargetNumberRangeViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService) : base() {
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			RegisterMe(this);
		}

		#region IViewModel
		void IViewModel.OnNavigatedBack() {
			base.OnNavigatedBack();
		}

		void IViewModel.OnNavigatingOut() {
			base.OnNavigatingOut();
		}

		NavigationKeys IViewModel.Key => base.Key;
		#endregion
	}
}
