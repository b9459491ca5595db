/*
 * Lets the user choose a date range, collects the workouts in it through ExportDataHelper as XML,
 * and saves that XML to a file picked in a Windows save dialog. Setting either date also raises
 * change notifications for DaysCount and IsDaysCountPositive, which the export command checks
 * before it starts. An export sets IsBusy, creates a new helper, awaits its XML and saves it
 * unless the helper was canceled in the meantime. CancelExportCommand and navigating away both go
 * through cancel(), which cancels the current helper and clears IsBusy. Only the constructor that
 * takes services creates the commands.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using System.Xml.Linq;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Threading.Tasks;

using Evvanor.VR.ViewModel.ViewModels;
using System;
using Evvanor.Common.Utility;
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ExportDataViewModel : BaseViewModel, IViewModel
    {
        #region Fields
        private INavigationService navigationService;
        private IDialogService dialogService;
        private bool _isBusy;
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Helper for the export that is running or ran last. It is replaced on every run and kept
        /// in a field so cancel() can reach it.
        /// </summary>
        private ExportDataHelper _exportHelper;
        #endregion

        #region Constructor
        /// <summary>
        /// Takes only the dialog service from InstanceFactory and sets a 30-day range. It creates
        /// no commands and leaves navigationService null.
        /// </summary>
        public ExportDataViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            StartDate = DateTime.Today.AddDays(-30);
            EndDate = DateTime.Today;
        }
        public ExportDataViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();
            // By default the range covers the last three days and ends today.
            StartDate = DateTime.Today.AddDays(-3);
            EndDate = DateTime.Today;

            RegisterMe<ExportDataViewModel>(this);
        }
        #endregion

        #region Properties
        public RelayCommand BackCommand { get; set; }
        public RelayCommand StartDateCustomCommand { get; set; }
        public RelayCommand EndDateCustomCommand { get; set; }
        public RelayCommand ExportDataCommand { get; set; }
        public RelayCommand CancelExportCommand { get; set; }

        public string Title
        {
            get
            {
                // Looked up by text key each time the property is read.
                return dialogService.GetText("exportToExcel");
            }
        }
        public string SubTitle
        {
            get { return ""; }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                this.RaisePropertyChanged(() => IsBusy);
            }
        }
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                this.RaisePropertyChanged(() => StartDate);
                // DaysCount and IsDaysCountPositive are computed from both dates, so setting
                // either date must raise all three notifications.
                this.RaisePropertyChanged(() => DaysCount);
                this.RaisePropertyChanged(() => IsDaysCountPositive);
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                this.RaisePropertyChanged(() => EndDate);
                this.RaisePropertyChanged(() => DaysCount);
                this.RaisePropertyChanged(() => IsDaysCountPositive);
            }
        }

        public int DaysCount
        {
            get
            {
                // The date difference is rounded to the nearest whole day with banker's rounding.
                // For example, today minus 3 days to today gives 3, a difference of 2.6 days gives
                // 3, and 2.5 days gives 2.
                return (int)Math.Round((EndDate - StartDate).TotalDays);
            }
        }

        public bool IsDaysCountPositive
        {
            get
            {
                // Zero counts as valid, so a range that starts and ends on the same day can be
                // exported.
                return DaysCount >= 0;
            }
        }

        public ExportDataHelper ExportHelper
        {
            get => _exportHelper;
            private set
            {
                _exportHelper = value;
                this.RaisePropertyChanged(() => ExportHelper);
            }
        }
        #endregion
        #region Methods
        public void Initialize(object param, string visualStateName = null)
        {
        }
        public void OnNavigatingOut()
        {
            // Leaving the page stops any export in progress.
            cancel();
        }
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));

            ExportDataCommand = new RelayCommand(async () =>
            {
                // A range whose end is before its start is ignored without any message.
                if (!IsDaysCountPositive) return;
                IsBusy = true;
                try
                {
                    // Each run gets a new helper, and the previous one is dropped.
                    ExportHelper = new ExportDataHelper(StartDate, EndDate);

                    XElement xResults = await ExportHelper.GetWorkoutsAsXElement();
                    // If cancel() ran while the workouts were being gathered, the result is thrown
                    // away and no file is saved.
                    if (!ExportHelper.WasCanceled)
                        await saveXResultsToFile(xResults);
                }
                catch (Exception ex)
                {
                    // The user is told the operation failed, and the exception then goes to the
                    // shared handler.
                    await dialogService.ShowMessage("operationFailed", "info", true);
                    ExceptionHandler.Handle(ex, nameof(ExportDataCommand));
                }
                // Runs both after success and after a caught exception, because it sits outside
                // the try block.
                IsBusy = false;
            });
            CancelExportCommand = new RelayCommand(() => cancel());
            StartDateCustomCommand = new RelayCommand(async () =>
            {
                // The selector starts at today minus 3 days, not at the current StartDate. Its
                // result is applied only after the awaited navigation returns and only if the edit
                // was not canceled.
                var model = new DateSelectorModel(DateTime.Today.AddDays(-3));
                model.DateInitial = new DateTime(2017, 1, 1);
                await navigationService.AwaitableNavigate("SharedViews/DateSelectorView.xaml", model, Key);
                if (!model.CanceledEdit)
                {
                    StartDate = model.Date;
                }
            });
            EndDateCustomCommand = new RelayCommand(async () =>
            {
                // Same flow as the start date, but the selector starts at today.
                var model = new DateSelectorModel(DateTime.Today);
                model.DateInitial = new DateTime(2017, 1, 1);
                await navigationService.AwaitableNavigate("SharedViews/DateSelectorView.xaml", model, Key);
                if (!model.CanceledEdit)
                {
                    EndDate = model.Date;
                }
            });



        }

        private void cancel()
        {
            // If no export has run yet, only IsBusy is cleared.
            ExportHelper?.Cancel();
            IsBusy = false;
        }

        private async Task saveXResultsToFile(XElement xResults)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "Xml (*.xml)|*.xml";
            // The default name carries the current time to the second, with hyphens in place of
            // colons, which Windows file names cannot contain.
            sfd.FileName = string.Format("vr-export-{0:yyyy-MM-dd HH-mm-ss}", DateTime.Now);
            sfd.Title = "Export data";
            // ShowDialog returns a nullable bool, so both false and null count as cancel; nothing
            // is saved and no message is shown.
            if (sfd.ShowDialog() == true)
            {
                xResults.Save(sfd.FileName);
                await dialogService.ShowMessage("operationSuccessfullyCompleted", "info", true);
            }
        }

        /// <summary>
        /// The explicit interface members forward to the base class implementation.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }
        NavigationKeys IViewModel.Key
        {
            get { return Key; }
        }

        #endregion
    }

}
