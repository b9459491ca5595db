/*
 * Lets the user choose which report categories are visible. Initialize takes a
 * ReportPatientCategorySelectorModel whose presenter collection belongs to the caller, and ticks
 * IsSelected on every presenter that is currently visible. Save turns the ticks into visibility:
 * ticked presenters become visible and are unticked, the rest are hidden, then it navigates back.
 * Back navigates without touching IsVisible, so the caller sees changes only after Save. Fake
 * builds a ready instance from ReportPatientViewModel's fake presenters.
 */
#nullable disable
using System;
using System.Collections.ObjectModel;

using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;

using Evvanor.Common.Services;
using Evvanor.Common.Utility;

using VR = Evvanor.VR.Business;
using OxyPlot;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientCategorySelectorViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Used by Fake; services and commands stay unset.
        /// </summary>
        public ReportPatientCategorySelectorViewModel()
        {
            
        }
        public ReportPatientCategorySelectorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            InitializeCommands();
            RegisterMe<ReportPatientCategorySelectorViewModel>(this);
        }
        INavigationService navigationService;
        IDialogService dialogService;
        #region Properties

        /// <summary>
        /// Shares the collection of ReportPatientViewModel.Fake, so ticks made here apply to those
        /// same presenter objects.
        /// </summary>
        public static ReportPatientCategorySelectorViewModel Fake()
        {
            var testViewModel = ReportPatientViewModel.Fake();
           var model = new ReportPatientCategorySelectorModel()
            {
                CategoryPresenters = testViewModel.CategoryPresenters
            }; 
            var returnValue = new ReportPatientCategorySelectorViewModel()
            {
                Model = model
            };
            returnValue.PrepareCategoryPresenters();
            return returnValue;
        }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }

        bool _isBusy;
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

        public string SubTitle
        {
            get
            {
                return "";
            }
        }

        public string Title
        {
            get
            {
                // Joins two localized texts as "editing: visibleCategories" with the looked-up
                // words in place.
                return string.Format("{0}: {1}", dialogService.GetText("editing"), dialogService.GetText("visibleCategories"));
            }
        }

        public ReportPatientCategorySelectorModel Model {
            get {
                return _model;
            } 
            // CategoryPresenters reads through Model, so it is raised too.
            set {
                _model = value;
                RaisePropertyChanged("Model");
                RaisePropertyChanged("CategoryPresenters");
            }
        }
        ReportPatientCategorySelectorModel _model;

        public ObservableCollection<ReportPatientCategoryPresenter> CategoryPresenters
        {
            get
            {
                // Without a model each read returns a new empty collection, so changes to it are
                // not kept.
                return Model != null ? Model.CategoryPresenters : new ObservableCollection<ReportPatientCategoryPresenter>();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A param of another type throws InvalidCastException; a null param passes the cast and
        /// then fails inside PrepareCategoryPresenters.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = (ReportPatientCategorySelectorModel) param;
            PrepareCategoryPresenters();
        }

        /// <summary>
        /// Only sets ticks on visible presenters; presenters that are not visible keep whatever
        /// IsSelected value they already have.
        /// </summary>
        void PrepareCategoryPresenters()
        {
            foreach (var pre in Model.CategoryPresenters)
            {
                if (pre.IsVisible)
                {
                    pre.IsSelected = true;
                }
            }
            RaisePropertyChanged("CategoryPresenters");
        }

        void InitializeCommands()
        {
            // Leaves IsVisible as it was; ticks set by PrepareCategoryPresenters stay set.
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });
            SaveCommand = new RelayCommand(async () =>
            {
                // A visible, still-ticked presenter stays visible and is unticked; a visible but
                // unticked one is hidden; a hidden one ticked by the user becomes visible.
                foreach (var presenter in CategoryPresenters)
                {
                    if (presenter.IsSelected)
                    {
                        presenter.IsSelected = false;
                        presenter.IsVisible = true;
                    }
                    else
                    {
                        presenter.IsVisible = false;
                    }
                }
                await navigationService.GoBack(Key);
            });
        }

        #endregion
        #region IViewModel Members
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
        #endregion


    }
        /// <summary>
        /// Holds the presenter collection handed to Initialize.
        /// </summary>
        public class ReportPatientCategorySelectorModel
    {
        public ObservableCollection<ReportPatientCategoryPresenter> CategoryPresenters { get; set; }
        public ReportPatientCategorySelectorModel()
        {
        }

        /// <summary>
        /// Returns a model whose CategoryPresenters is still null.
        /// </summary>
        public static ReportPatientCategorySelectorModel Fake()
        {
            var model = new ReportPatientCategorySelectorModel()
            {
                
            };
            return model;
        }
    }
}
