/*
 * Shows the report categories of one research and lets the user open one of them. Navigation
 * passes a ResearchReportCategoriesModel into Initialize, which stores it and replaces Categories
 * with what the therapist service builds from the model's workout summaries. GoToCategoryCommand
 * pairs the chosen category with the stored research in a ResearchReportCategoryModel and awaits
 * navigation to the category view. BackCommand returns to the previous view. The parameterless
 * constructor only fills Categories with sample data and creates no commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	public class ResearchReportCategoriesViewModel : BaseViewModel, IViewModel
	{
		#region fields

		private readonly INavigationService navigationService;
		private readonly IDialogService dialogService;
		private readonly ITherapistService therapistService;
		private bool _isBusy;

		private bool _isLoadingCategories;
		private ObservableCollection<ResearchReportCategory> _categories;

		private ResearchReportCategoriesModel _model;

		#endregion



		#region ctors

		public ResearchReportCategoriesViewModel()
			: base()
		{
			// Only the dialog service is resolved here, so Title works; the navigation and
			// therapist services stay null and no commands exist on this instance.
			dialogService = InstanceFactory.GetInstance<IDialogService>(null);

			// The sample list holds the category view model's generated sample category plus one
			// category built directly from constructor arguments.
			Categories = new ObservableCollection<ResearchReportCategory>()
			{
				ResearchReportCategoryViewModel.FakeResearchReportCategory(),
				new ResearchReportCategory(900, 0)
			};
		}

		public ResearchReportCategoriesViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;

			// Commands must exist before the view binds to BackCommand and GoToCategoryCommand.
			InitializeCommands();

			RegisterMe<ResearchReportCategoriesViewModel>(this);
		}

		#endregion



		#region props

		public string Title
		{
			get
			{
				return dialogService.GetText("reportCategories");
			}
		}

		public string SubTitle
		{
			get
			{
				// Model stays null until Initialize runs, and in the parameterless case, so the
				// subtitle is empty then.
				if (Model == null)
				{
					return "";
				}

				return Model.Research.Name;
			}
		}

		public RelayCommand BackCommand { get; set; }
		public RelayCommand<ResearchReportCategory> GoToCategoryCommand { get; set; }

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		public ResearchReportCategoriesModel Model
		{
			get { return _model; }
		}

		public ObservableCollection<ResearchReportCategory> Categories
		{
			// Created lazily, so bindings read an empty collection rather than null before
			// Initialize assigns one.
			get { return _categories ?? (_categories = new ObservableCollection<ResearchReportCategory>()); }
			set
			{
				_categories = value;
				RaisePropertyChanged("Categories");
			}
		}

		public bool IsLoadingCategories
		{
			get { return _isLoadingCategories; }
			set
			{
				_isLoadingCategories = value;
				RaisePropertyChanged("IsLoadingCategories");
			}
		}

		#endregion



		#region public methods

		public void Initialize(Object param, string visualStateName = null)
		{
			IsBusy = true;

			try
			{
				// The parameter must be a ResearchReportCategoriesModel: any other type throws
				// InvalidCastException, and null throws on the next use of Model; both reach the
				// catch below.
				_model = (ResearchReportCategoriesModel)param;

				IsLoadingCategories = true;

				// Assigning a new collection through the setter raises the Categories
				// notification, so the view rebinds to the whole list at once.
				Categories = therapistService.GetResearchReportCategories(Model.ResearchWorkoutSummaries);

				IsLoadingCategories = false;
			}
			catch (Exception ex)
			{
				// Failures go to the shared handler with the parameter and state name, and IsBusy
				// is still cleared after the block.
				ExceptionHandler.Handle(ex, "RRCVM.I(o p, s v)", param, visualStateName);
			}

			IsBusy = false;
		}


		#endregion



		#region helper methods

		private void InitializeCommands()
		{
			BackCommand = new RelayCommand(async () =>
			{
				await navigationService.GoBack(Key);
			});


			// Needs Initialize to have run, because Model.Research is read when the command fires;
			// IsLoadingCategories stays true while navigation is awaited.
			GoToCategoryCommand = new RelayCommand<ResearchReportCategory>(async (category) =>
			{
				IsLoadingCategories = true;

				ResearchReportCategoryModel mod = new ResearchReportCategoryModel(category, Model.Research);

				await navigationService.AwaitableNavigate("Views/ResearchReportCategoryView.xaml", mod, Key);

				IsLoadingCategories = false;
			});
		}

		#endregion



		#region IViewModel methods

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
		#endregion
	}

	/// <summary>
	/// Read-only pair of a research and its workout summaries, handed to Initialize as the
	/// navigation parameter.
	/// </summary>
	public class ResearchReportCategoriesModel
	{
		#region fields

		private Research _research;
		private ObservableCollection<ResearchWorkoutSummary> _researchWorkoutSummaries;

		#endregion



		#region ctors

		public ResearchReportCategoriesModel(Research research, ObservableCollection<ResearchWorkoutSummary> researchWorkoutSummaries)
		{
			_research = research;
			_researchWorkoutSummaries = researchWorkoutSummaries;
		}

		#endregion


		#region props

		public Research Research
		{
			get { return _research; }
		}

		public ObservableCollection<ResearchWorkoutSummary> ResearchWorkoutSummaries 
		{ 
			get { return _researchWorkoutSummaries; }
		}

		#endregion
	}
}
