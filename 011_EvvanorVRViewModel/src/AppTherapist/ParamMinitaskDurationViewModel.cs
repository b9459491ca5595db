/*
 * Presents the minitask duration parameter through the shared ParamViewModel base. The
 * parameterless constructor gives it a model that allows changes and starts selected at 75
 * seconds. The service constructor keeps the services and registers the instance. The IViewModel
 * members only forward to the base class.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist {
	public class ParamMinitaskDurationViewModel : ParamViewModel, IViewModel {
		INavigationService navigationService;
		IDialogService dialogService;
		ITherapistService therapistService;

		public ParamMinitaskDurationViewModel() : base() {
			Model = new ParamModel() { IsModificationsAllowed = true, Parameter = new ParamMinitaskDuration() { IsSelected = true, DurationInSeconds = 75 } };
		}

		public ParamMinitaskDurationViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService) : base() {
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			// Only this constructor registers the instance; the parameterless one builds a model
			// and does not register.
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
