/*
 * Backs a rename dialog for a training plan. Initialize receives a TrainingPlanRenameModel, the
 * view edits its TrainingPlanName, and both commands navigate back with that same model instance
 * holding the outcome. Back clears the name to null to mean "no change". Finish refuses a blank or
 * whitespace name with a warning, and otherwise leaves the typed name in place for whoever
 * supplied the model.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
	using Evvanor.Common;
	using Evvanor.Common.Services;
	using Evvanor.VR.Contracts;
	using Evvanor.VR.Contracts.AppTherapist;
	using Evvanor.VR.WebServicesClient.Server;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Command;
	using System;
	using System.ComponentModel;

	public class TrainingPlanRenameViewModel : BaseViewModel, IViewModel
	{
		private INavigationService navigationService;
		private IDialogService dialogService;
		private ITherapistService therapistService;

		private bool _isBusy;
		private TrainingPlanRenameModel _model;


		/// <summary>
		/// Resolves only the dialog service, so Title can be read, but no commands are created and
		/// Model stays null.
		/// </summary>
		public TrainingPlanRenameViewModel()
		{
			this.dialogService = InstanceFactory.GetInstance<IDialogService>();
		}

		/// <summary>
		/// Creates BackCommand and FinishCommand before registering the instance through
		/// RegisterMe.
		/// </summary>
		public TrainingPlanRenameViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;

			this.InitializeCommands();

			this.RegisterMe<TrainingPlanRenameViewModel>(this);
		}

		public string Title
		{
			get
			{
				return dialogService.GetText("renameTrainingPlan");
			}
		}

		/// <summary>
		/// Reads through Model, so Initialize must have supplied a model first.
		/// </summary>
		public string SubTitle { get { return Model.TrainingPlanName; } }


		public RelayCommand BackCommand { get; set; }
		public RelayCommand FinishCommand { get; set; }

		public TrainingPlanRenameModel Model
		{
			get
			{
				return _model;
			}

			set
			{
				_model = value;
				this.RaisePropertyChanged("Model");
			}
		}

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}

			set
			{
				_isBusy = value;
				this.RaisePropertyChanged("IsBusy");
			}
		}

		public void Initialize(object param, string visualStateName = null)
		{
			// Requires the exact runtime type TrainingPlanRenameModel, so a subclass is rejected
			// and EvvanorException is thrown for anything else; a null param fails earlier at
			// GetType with a NullReferenceException.
			if (param.GetType() == typeof(TrainingPlanRenameModel))
				Model = param as TrainingPlanRenameModel;
			else
				throw new EvvanorException("Invalid arguments when initializing training plan rename view model.");
		}

		private void InitializeCommands()
		{
			this.BackCommand = new RelayCommand(async () =>
			{
				Model.TrainingPlanName = null; // Backing out of a name change should not change the name
				await this.navigationService.GoBack(this.Key);
			});

			this.FinishCommand = new RelayCommand(async () =>
			{
				// IsNullOrWhiteSpace catches null, "" and "   ", so a name made only of spaces is
				// refused and the user stays in the dialog.
				if (string.IsNullOrWhiteSpace(Model.TrainingPlanName))
				{
					await dialogService.ShowMessage("trainingPlanNameCannotBeEmpty", "", DialogButton.OK, DialogImage.Warning);
					return;
				}

				// else OK: Pass back the entry value to the training plans
				await this.navigationService.GoBack(this.Key);
			});
		}

		#region IViewModel implementation

		void IViewModel.OnNavigatedBack()
		{
			base.OnNavigatedBack(); // Nothing needs to be done here (like with TPE)
		}

		void IViewModel.OnNavigatingOut()
		{
			base.OnNavigatingOut(); // Nothing special to do, it's all local
		}

		NavigationKeys IViewModel.Key
		{
			get
			{
				return base.Key;
			}
		}

		#endregion
	}

	/// <summary>
	/// Parameters required to edit the rename plan dialog.
	/// </summary>
	public class TrainingPlanRenameModel : ObservableObject
	{
		private string _trainingPlanName;

		private string _trainingPlanDescription;

		/// <summary>
		/// The name starts out as the current plan name, so the dialog opens prefilled and pressing
		/// Finish without edits returns that same name.
		/// </summary>
		public TrainingPlanRenameModel(string name, string description)
		{
			this.TrainingPlanName = name;
			this.TrainingPlanDescription = description;
		}

		/// <summary>
		/// The NEW TrainingPlanName
		/// </summary>
		public string TrainingPlanName
		{
			get
			{
				return _trainingPlanName;
			}

			set
			{
				_trainingPlanName = value;
				RaisePropertyChanged("TrainingPlanName");
			}
		}

		/// <summary>
		/// The description, should only display the CURRENTLY assigned HomePP Description
		/// </summary>
		public string TrainingPlanDescription
		{
			get
			{
				return _trainingPlanDescription;
			}

			set
			{
				_trainingPlanDescription = value;
				RaisePropertyChanged("TrainingPlanDescription");
			}
		}

	}
}
