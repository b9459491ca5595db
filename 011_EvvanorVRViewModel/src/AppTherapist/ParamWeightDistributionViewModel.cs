/*
 * Backs a screen for editing a weight distribution parameter. The parameterless constructor builds
 * an editable model with a right leg load of 100 and a left leg load of 50. The service
 * constructor stores the injected services and registers the instance through the base class.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class ParamWeightDistributionViewModel : ParamViewModel, IViewModel
	{
		private INavigationService navigationService;

		private IDialogService dialogService;

		private ITherapistService therapistService;

		public ParamWeightDistributionViewModel()
		{
			base.Model = new Evvanor.VR.ViewModel.Models.ParamModel
			{
				IsModificationsAllowed = true,
				Parameter = new Evvanor.VR.WebServicesClient.SharedLocal.Params.ParamWeightDistribution
				{
					RightLegLoad = 100f,
					LeftLegLoad = 50f
				}
			};
		}

		public ParamWeightDistributionViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			base.RegisterMe(this);
		}

		/// <summary>
		/// These IViewModel members forward to ParamViewModel, as in the telko configuration view
		/// model.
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
			get
			{
				return base.Key;
			}
		}
	}
}
