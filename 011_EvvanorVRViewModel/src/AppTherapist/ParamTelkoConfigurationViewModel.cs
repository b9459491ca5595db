/*
 * Backs a screen for editing a telko configuration parameter. It offers fixed pick lists for foot
 * angle (1 to 5) and foot position (1 to 6), and a finish command that checks a custom setting
 * before going back. The parameterless constructor builds an editable model with both legs set to
 * TelkoLegConfiguration(5, 5). The service constructor only stores the injected services and
 * registers the instance through the base class.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class ParamTelkoConfigurationViewModel : ParamViewModel, IViewModel
	{
		private INavigationService navigationService;

		private IDialogService dialogService;

		private ITherapistService therapistService;

		private ObservableCollection<int> _footAngleRange;

		private ObservableCollection<int> _footPositionRange;

		public ObservableCollection<int> FootAngleRange
		{
			get
			{
				// The list is built on the first read and cached in the field, so later reads
				// return the same collection instance.
				if (_footAngleRange == null)
				{
					_footAngleRange = new ObservableCollection<int>();
					_footAngleRange.Add(1);
					_footAngleRange.Add(2);
					_footAngleRange.Add(3);
					_footAngleRange.Add(4);
					_footAngleRange.Add(5);
					return _footAngleRange;
				}
				return _footAngleRange;
			}
		}

		public ObservableCollection<int> FootPositionRange
		{
			get
			{
				// Built lazily like FootAngleRange but with six entries, 1 through 6.
				if (_footPositionRange == null)
				{
					_footPositionRange = new ObservableCollection<int>();
					_footPositionRange.Add(1);
					_footPositionRange.Add(2);
					_footPositionRange.Add(3);
					_footPositionRange.Add(4);
					_footPositionRange.Add(5);
					_footPositionRange.Add(6);
					return _footPositionRange;
				}
				return _footPositionRange;
			}
		}

		public override RelayCommand FinishEditingCommand
		{
			get
			{
				// Each read of the property builds a new command object.
				return new RelayCommand(async () =>
				{
					if (Model != null)
					{
						Evvanor.VR.WebServicesClient.SharedLocal.Params.ParamTelkoConfiguration paramTelkoConfiguration = Model.Parameter as Evvanor.VR.WebServicesClient.SharedLocal.Params.ParamTelkoConfiguration;
						// Only a custom setting is checked: it needs both legs completed and a
						// seat position. A non-custom setting skips the check and goes straight
						// back.
						if (paramTelkoConfiguration.IsCustomSetting && (!paramTelkoConfiguration.LeftLegConfiguration.IsCompleted || !paramTelkoConfiguration.RightLegConfiguration.IsCompleted || !paramTelkoConfiguration.SeatPosition.HasValue))
						{
							// The message key is shown and the return keeps the user on this
							// screen, so an incomplete custom setup cannot be left by this
							// command.
							await dialogService.ShowMessage("deviceConfigurationError", "", true);
							return;
						}
					}
					// The navigation service is resolved through InstanceFactory here, not taken
					// from the injected field, and it goes back from this view model's Key.
					await InstanceFactory.GetInstance<INavigationService>(null).GoBack(base.Key);
				});
			}
		}

		public ParamTelkoConfigurationViewModel()
		{
			base.Model = new Evvanor.VR.ViewModel.Models.ParamModel
			{
				IsModificationsAllowed = true,
				Parameter = new Evvanor.VR.WebServicesClient.SharedLocal.Params.ParamTelkoConfiguration
				{
					LeftLegConfiguration = new Evvanor.VR.WebServicesClient.SharedLocal.Params.TelkoLegConfiguration(5, 5),
					RightLegConfiguration = new Evvanor.VR.WebServicesClient.SharedLocal.Params.TelkoLegConfiguration(5, 5)
				}
			};
		}

		public ParamTelkoConfigurationViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			base.RegisterMe(this);
		}

		/// <summary>
		/// Explicit IViewModel members pass straight through to the ParamViewModel base.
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
