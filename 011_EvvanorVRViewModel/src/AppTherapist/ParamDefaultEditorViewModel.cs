/*
 * Editing view model for a single parameter, built on ParamViewModel and exposed to navigation
 * through IViewModel. The parameterless constructor gives it a ParamModel holding a ParamPercent.
 * The service constructor stores the navigation, dialog and therapist services and registers the
 * instance.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
	using Evvanor.Common.Services;
	using Evvanor.VR.Business.AppTherapist;
	using Evvanor.VR.Contracts;
	using Evvanor.VR.Contracts.AppTherapist;
	using Evvanor.VR.WebServicesClient.Server;
	using Evvanor.VR.WebServicesClient.SharedLocal.Params;
	using GalaSoft.MvvmLight.Command;

	public class ParamDefaultEditorViewModel : ParamViewModel, IViewModel
	{
		private INavigationService navigationService;
		private IDialogService dialogService;
		private ITherapistService therapistService;

		public ParamDefaultEditorViewModel()
		{
			// The view should be created in the STATE of being created statically, not a created NEW training plan
			Model = new global::Evvanor.VR.ViewModel.Models.ParamModel() { Parameter = new ParamPercent() };
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one assigns no Model.
		/// </summary>
		public ParamDefaultEditorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;

			this.RegisterMe<ParamDefaultEditorViewModel>(this);
		}

		#region IViewModel implemetation

		/// <summary>
		/// The explicit IViewModel members only forward to the ParamViewModel base members, so
		/// navigation behaviour is whatever the base class defines.
		/// </summary>
		void IViewModel.OnNavigatedBack() { base.OnNavigatedBack(); }
		void IViewModel.OnNavigatingOut() { base.OnNavigatingOut(); }
		NavigationKeys IViewModel.Key { get { return base.Key; } }

		#endregion
	}
}
