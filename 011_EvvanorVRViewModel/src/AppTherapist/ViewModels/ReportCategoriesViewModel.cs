/*
 * Shows a patient's report categories to a therapist and opens the matching detail view for each
 * one. On navigation, Initialize takes a ReportCategoriesModel. LoadCategories then asks the
 * therapist service for the patient's report categories, filtered by the model's notes, and for
 * the patient's dementia category. It builds pseudo categories from parent report categories and
 * splits the results into Categories and SpecializedCategories. Every command reads Model.Patient
 * to build the next view's parameter, so Initialize must have set Model first. IsBusy joins an
 * explicit flag with the loading flag, so either one keeps the view busy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.Common;
using Evvanor.Common.Services;
using GalaSoft.MvvmLight.Command;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using System.Threading.Tasks;
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Navigation parameter for the report category view, pairing one category with the patient
    /// whose results it shows; both are fixed when it is built.
    /// </summary>
    public class ReportCategoryModel
    {
        private Patient _patient;
        private IReportCategory _reportCategory;

        public ReportCategoryModel(IReportCategory reportCategory, Patient patient)
        {
            _reportCategory = reportCategory;
            _patient = patient;
        }

        public Patient Patient
        {
            get { return _patient; }
        }

        public IReportCategory ReportCategory
        {
            get { return _reportCategory; }
        }
    }

    public class ReportCategoriesViewModel : BaseViewModel, IViewModel
    {
        #region Private Variables

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy;
        private bool _isLoadingCategories;
        private ObservableCollection<ICategory> _categories;
        private ObservableCollection<ICategory> _specializedCategories;
        private ReportCategoriesModel _model;
        #endregion

        #region Constructors

        /// <summary>
        /// Fills both lists with fake data and resolves only the dialog service; commands,
        /// navigation and therapist services stay null, so such an instance only serves binding
        /// previews.
        /// </summary>
        public ReportCategoriesViewModel() // For design time only.
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            _categories = new ObservableCollection<ICategory>(ReportCategory.GetFakeCategories());
            _specializedCategories = new ObservableCollection<ICategory>(ReportCategory.GetFakeSpecializedCategories());
        }

        /// <summary>
        /// Commands are built here so they exist before the view binds, while Model stays null
        /// until Initialize runs.
        /// </summary>
        public ReportCategoriesViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.InitializeCommands();

            // Register to messenger.
            RegisterMe<ReportCategoriesViewModel>(this);
        }

        #endregion

        #region Exposed Properties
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
                // Empty until Initialize has set the model; after that, the patient's first and
                // last names are joined by one space.
                if (this.Model != null)
                    return this.Model.Patient.FirstName + " " + this.Model.Patient.LastName;

                return "";
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand<ICategory> GoToCategoryCommand { get; set; }
        public RelayCommand GoToReportPatientCommand { get; set; }
        public RelayCommand RefreshPatientResultsCommand { get; set; }

        public bool IsBusy
        {
            // Reading ORs both flags, so the view stays busy while categories load even after
            // _isBusy is cleared; the setter changes only _isBusy.
            get { return _isBusy || IsLoadingCategories; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public ReportCategoriesModel Model
        {
            get { return _model; }
        }

        public ObservableCollection<ICategory> Categories
        {
            // Creates an empty collection on first read so bindings never get null; this lazy
            // creation raises no change notification.
            get { return _categories ?? (_categories = new ObservableCollection<ICategory>()); }
            set
            {
                _categories = value;
                RaisePropertyChanged("Categories");
            }
        }

        public ObservableCollection<ICategory> SpecializedCategories
        {
            get { return _specializedCategories ?? (_specializedCategories = new ObservableCollection<ICategory>()); }
            set
            {
                _specializedCategories = value;
                RaisePropertyChanged("SpecializedCategories");
            }
        }

        public bool IsLoadingCategories
        {
            get { return _isLoadingCategories; }
            set
            {
                _isLoadingCategories = value;
                RaisePropertyChanged("IsLoadingCategories");
                // IsBusy is computed from this flag, so its change is raised as well to keep
                // IsBusy bindings current.
                RaisePropertyChanged("IsBusy");
            }
        }
        #endregion

        #region IViewModel Members

        // Init method on navigation.
        public async void Initialize(object param, string visualStateName = null)
        {
            // Because the method is async void, callers can't await it; failures are caught below
            // and handed to ExceptionHandler.
            IsBusy = true;

            try
            {
                // A param of any other type makes this cast throw, and the catch below handles it.
                _model = (ReportCategoriesModel)param;
                await LoadCategories();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "RCVM.I(o p, s v)", param.ToString(), visualStateName);
            }

            // Runs after both success and a handled failure, so the busy flag is always cleared.
            IsBusy = false;
        }

        /// <summary>
        /// Initializes commands
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(this.Key);
            });

            GoToCategoryCommand = new RelayCommand<ICategory>(async (category) =>
            {
                // The loading flag keeps the view busy until the awaited navigation returns.
                IsLoadingCategories = true;
                // Tapping a category with no results does nothing but toggle the loading flag.
                if (category.IsAnyResultExists)
                {
                    // A dementia category opens its own score view; any other category is passed
                    // on as an IReportCategory via an as-cast.
                    if (category as DementiaCategory != null)
                    {
                        DementiaScoreModel model = new DementiaScoreModel(Model.Patient, category as DementiaCategory);
                        await navigationService.AwaitableNavigate("Views/DementiaScoreView.xaml", model, this.Key);
                    }
                    else
                    {
                        ReportCategoryModel model = new ReportCategoryModel(category as IReportCategory, Model.Patient);
                        await navigationService.AwaitableNavigate("Views/ReportCategoryView.xaml", model, this.Key);
                    }
                }
                IsLoadingCategories = false;
            });

            GoToReportPatientCommand = new RelayCommand(async () =>
            {
                IsBusy = true;

                // Gathers every IReportCategory from the main list and, from the specialized list,
                // each IReportCategory that isn't a pseudo category; a pseudo category with a
                // parent wraps a ReportCategory that already sits in one of the two lists.
                List<IReportCategory> reports = Categories.OfType<IReportCategory>().ToList();
                reports.AddRange(SpecializedCategories.Where(c => c is IReportCategory && !(c is IPseudoReportCategory)).Select(category => category as IReportCategory).ToList());
                ReportPatientModel reportPatientModel = new ReportPatientModel(Model.Patient.ID, reports);
                await navigationService.AwaitableNavigate("Views/ReportPatientView.xaml", reportPatientModel, this.Key);

                IsBusy = false;
            });

            RefreshPatientResultsCommand = new RelayCommand(async () =>
            {
                try
                {
                    // If either server call fails, the error lands in the catch below; the loading
                    // flag has already been cleared in LoadCategories and both lists are left as
                    // they were.
                    await LoadCategories(forceRefresh: true);
                    await dialogService.ShowMessage("patientResultsRefreshed", "", true);
                }
                catch (Exception ex)
                {
                    await dialogService.ShowMessage("failedToRefreshPatientResults", "operationFailed", true);

                    // Log.
                    ExceptionHandler.Handle(ex, "RPRC()", Model?.Patient?.ID);
                }
            });
        }

        /// <summary>
        /// Fetch the categories from the server.
        /// </summary>
        /// <param name="forceRefresh">If set to true, a call to the server will take place instead of using the server data contracts cache.</param>
        private async Task LoadCategories(bool forceRefresh = false)
        {
            try
            {
                IsLoadingCategories = true;

                // Needs Model set, since the patient ID and NotesToInclude come from it; the
                // dementia request starts only after this one completes.
                ObservableCollection<ReportCategory> reportCategories = await this.therapistService.GetReportCategories(Model.Patient.ID, Model.NotesToInclude, forceRefresh);
                DementiaCategory dementiaCategory = await this.therapistService.GetDementiaCategory(Model.Patient.ID);
                List<IPseudoReportCategory> pseudo = CreateSortedPseudoCategories(reportCategories);
                SortAndAddCategories(reportCategories, pseudo, dementiaCategory);
            }
            finally
            {
                IsLoadingCategories = false;
            }
        }

        /// <summary>
        /// For each pseudo type, finds the first report category whose Type equals the pseudo's
        /// parent type and wraps it. Pseudo categories with results come first, then the rest, each
        /// group keeping GetAllPseudoCategories order. Example: A with results, B without, C with
        /// results gives A, C, B.
        /// </summary>
        private List<IPseudoReportCategory> CreateSortedPseudoCategories(ObservableCollection<ReportCategory> categories)
        {
            List<IPseudoReportCategory> pseudo = new List<IPseudoReportCategory>();
            List<IPseudoReportCategory> pseudoToAdd = new List<IPseudoReportCategory>();
            foreach (PseudoCategories pseudoType in TtBasedPseudoReportCategory.GetAllPseudoCategories().ToList())
            {
                var parentCategory = categories.FirstOrDefault(c => c.Type == TtBasedPseudoReportCategory.GetParentType(pseudoType));
                TtBasedPseudoReportCategory oldStyle = CreatePseudoCategory(parentCategory, pseudoType);
                if (oldStyle.IsAnyResultExists)
                {
                    pseudo.Add(oldStyle);
                }
                else
                {
                    pseudoToAdd.Add(oldStyle);
                }
            }
            pseudo.AddRange(pseudoToAdd);
            return pseudo;
        }

        /// <summary>
        /// With a parent, the pseudo category wraps it in the Enabled visual state; without one, it
        /// is built from the pseudo type alone.
        /// </summary>
        private TtBasedPseudoReportCategory CreatePseudoCategory(ReportCategory parent, PseudoCategories pseudoType)
        {
            if (parent != null)
            {
                return new TtBasedPseudoReportCategory(parent, pseudoType, ReportCategoryVisualStates.Enabled);
            }
            else
            {
                return new TtBasedPseudoReportCategory(pseudoType);
            }
        }

        /// <summary>
        /// Report categories in the Default visual state go to the main list in server order. The
        /// rest join the dementia category and pseudo ones in the specialized list, sorted with
        /// results first, then non-dementia before dementia, then non-pseudo before pseudo, with
        /// ties keeping input order. Example: dementia (results), special X (none) and pseudo P
        /// (results) give P, dementia, X.
        /// </summary>
        private void SortAndAddCategories(ObservableCollection<ReportCategory> reportCategories, List<IPseudoReportCategory> pseudo, DementiaCategory dementiaCategory)
        {
            ObservableCollection<ICategory> mainCategories = new ObservableCollection<ICategory>();
            List<ICategory> specialCategories = new List<ICategory>();
            foreach (ReportCategory category in reportCategories)
            {
                if (category.VisualState == ReportCategoryVisualStates.Default)
                {
                    mainCategories.Add(category);
                }
                else
                {
                    specialCategories.Add(category);
                }
            }

            // Sorting by "IsAnyResultExists" and "Type is not Dementia Category".
            var orderedCategories = new List<ICategory> { dementiaCategory }.Concat(specialCategories).Concat(pseudo)
                                        .OrderByDescending(x => x.IsAnyResultExists)
                                        .ThenBy(x => x is DementiaCategory)
                                        .ThenBy(x => x is IPseudoReportCategory);

            // Both lists are replaced through their setters, so bindings get change notifications;
            // the old collections are dropped, not cleared.
            Categories = mainCategories;
            SpecializedCategories = new ObservableCollection<ICategory>(orderedCategories);
        }

        /// <summary>
        /// Explicit interface members forward to BaseViewModel so navigation hooks and Key use the
        /// base behavior.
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
        #endregion
    }

    public class ReportCategoriesModel
    {
        private Patient _patient;
        private ObservableCollection<Note> _notesToInclude;

        public ReportCategoriesModel(Patient patient, ObservableCollection<Note> notesToInclude = null)
        {
            _patient = patient;
            _notesToInclude = notesToInclude;
        }

        public Patient Patient
        {
            get { return _patient; }
        }

        public ObservableCollection<Note> NotesToInclude
        {
            get { return _notesToInclude; }
        }
    }
}
