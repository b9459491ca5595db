/*
 * Shows a patient's dementia test reports and lets the therapist go back or open a printout of one
 * report. The navigation layer passes a DementiaScoreModel to Initialize, which wraps each report
 * of the category in a DementiaReportPresenter, earliest first, for binding. BackCommand and
 * PrintCommand both hand the view model's Key to the navigation service. PrintCommand reads the
 * Model set by Initialize, so Initialize must run before printing. Fake builds an instance with a
 * sample patient and category and no services.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Evvanor.Common.Infrastructure;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using Evvanor.VR.ViewModel.ViewModels;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class DementiaScoreViewModel : BaseViewModel, IViewModel
    {
        #region Factory
        /// <summary>
        /// Uses the private constructor, so the fake has no services and no commands and is not
        /// registered; only Model is set.
        /// </summary>
        public static DementiaScoreViewModel Fake()
        {
            return new DementiaScoreViewModel()
            {
                Model = new DementiaScoreModel(Patient.Fake(), DementiaCategory.Fake)
            };
        }

        #endregion

        #region Services

        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        #endregion

        #region Private members

        private DementiaScoreModel _model;
        private bool _isBusy;

        #endregion

        #region Constructors
        public DementiaScoreViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe(this);
        }

        /// <summary>
        /// Parameterless constructor for Fake; it skips command setup and RegisterMe.
        /// </summary>
        DementiaScoreViewModel() { }

        #endregion

        #region Public properties

        public string Title => dialogService.GetText("dementiaTestExecutions");
        /// <summary>
        /// Null while no model is set; the null-conditional guards only Model, not Patient.
        /// </summary>
        public string SubTitle => Model?.Patient.DisplayedName;
        public DementiaScoreModel Model { get { return _model; } set { _model = value; RaisePropertyChanged(nameof(Model)); } }
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged(nameof(IsBusy)); } }
        public ObservableCollection<DementiaReportPresenter> DementiaReports { get; private set; }

        #region Commands

        public RelayCommand BackCommand { get; set; }

        public RelayCommand<DementiaReportPresenter> PrintCommand { get; set; }

        #endregion

        #endregion

        #region Public functions
        /// <summary>
        /// Loads the models' data
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            // The cast throws if param is another type; a null param leaves Model null, and the
            // next statement then throws.
            Model = (DementiaScoreModel)param;

            // Reports are sorted by ascending ticks, so the earliest test comes first in the list.
            DementiaReports = new ObservableCollection<DementiaReportPresenter>(Model.DementiaCategory.Reports
                .OrderBy(r => r.TimeStampTicks)
                .Select(r => new DementiaReportPresenter(r)));

            // DementiaReports has no notifying setter, so the change is raised here by hand after
            // the collection is replaced.
            RaisePropertyChanged(nameof(DementiaReports));
        }

        #endregion

        #region Commands

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => 
            {
                await navigationService.GoBack(Key);
            });

            // Builds the printout from the logged-in therapist, the current patient and the chosen
            // report, then waits for navigation to the printout view, passing Key.
            PrintCommand = new RelayCommand<DementiaReportPresenter>(async dr =>
            {
                await navigationService.AwaitableNavigate("Views/PrintOutView.xaml",
                    new PrintOutModel(new DementiaPrintOutModel(therapistService.LoggedInTherapist, Model.Patient, dr.DementiaReport, new Device(HardwareType.Spacecraft)), ReportType.None), Key);
            });
        }

        #endregion

        #region Navigation


        /// <summary>
        /// The explicit interface members forward to the base implementation.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion

        #region internal class

        public class DementiaReportPresenter : ObservableObject
        {
            public DementiaReportPresenter(DementiaReport dementiaReport)
            {
                DementiaReport = dementiaReport;
            }
            public DementiaReport DementiaReport { get; }
            /// <summary>
            /// Only the first entry of Scores is used, so an empty Scores throws; its value is
            /// divided by 100 for display.
            /// </summary>
            public double Score => DementiaReport.Scores.First().Value / 100;
            /// <summary>
            /// Ticks are turned back into a DateTime whose Kind is Unspecified.
            /// </summary>
            public DateTime TimeStamp => new DateTime(DementiaReport.TimeStampTicks);
        }

        #endregion
    }
}
