/*
 * Drives the time range editing dialog. Initialize takes a ReportPatientTimeRangeSelectorModel,
 * copies its ParamsList into TimeRangeButtons, marks the entry matching the model's range as
 * selected and loads the custom entry's dates into the two date pickers. Changing a picker runs
 * CustomValueChangedCommand, which moves the selection to the custom entry and gives it the picker
 * dates. SaveCommand checks that the selected range does not start after it ends, writes its dates
 * and range into the model object the caller passed, and navigates back.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientTimeRangeSelectorViewModel : BaseViewModel, IViewModel
    {
        #region Lifecycle

        readonly INavigationService navigationService;
        readonly IDialogService dialogService;

        public ReportPatientTimeRangeSelectorViewModel() : base() { }

        public ReportPatientTimeRangeSelectorViewModel(
            INavigationService navigationService,
            IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            this.InitializeCommands();

            this.RegisterMe(this);
        }

        /// <summary>
        /// Builds a design-time instance with the parameterless constructor, so it has no services
        /// or commands. The buttons come from CreateAllPossibleTimeRanges because the fake model
        /// has no ParamsList, and the pickers take the dates of the list's last entry.
        /// </summary>
        public static ReportPatientTimeRangeSelectorViewModel Fake()
        {
            var fakeModel = ReportPatientTimeRangeSelectorModel.Fake();
            var vm = new ReportPatientTimeRangeSelectorViewModel()
            {
                Model = fakeModel
            };

            vm.CreateAllTimeRangeButtons();
            vm.DatePickerTo = vm.TimeRangeButtons.LastOrDefault().DateTo;
            vm.DatePickerFrom = vm.TimeRangeButtons.LastOrDefault().DateFrom;

            return vm;
        }

        #region Commands

        public RelayCommand BackCommand { get; set; }

        public RelayCommand CustomValueChangedCommand { get; set; }

        public RelayCommand SaveCommand { get; set; }

        #endregion

        #endregion

        #region Public Properties

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string SubTitle => "";

        public string Title => $"{dialogService.GetText("editing")}: {dialogService.GetText("timeRange")}";


        private ReportPatientTimeRangeSelectorModel _model;
        public ReportPatientTimeRangeSelectorModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// Picker dates are held apart from the custom entry and copied into it only when
        /// CustomValueChangedCommand runs.
        /// </summary>
        private DateTime _datePickerFrom;
        public DateTime DatePickerFrom
        {
            get => _datePickerFrom;
            set
            {
                _datePickerFrom = value;
                RaisePropertyChanged("DatePickerFrom");
            }
        }

        private DateTime _datePickerTo;
        public DateTime DatePickerTo
        {
            get => _datePickerTo;
            set
            {
                _datePickerTo = value;
                RaisePropertyChanged("DatePickerTo");
            }
        }

        private ObservableCollection<ReportPatientTimeRange> _timeRangeButtons;
        public ObservableCollection<ReportPatientTimeRange> TimeRangeButtons
        {
            get => _timeRangeButtons;
            set
            {
                _timeRangeButtons = value;
                RaisePropertyChanged("TimeRangeButtons");
            }
        }

        private ReportPatientTimeRange _selectedTimeRange;
        public ReportPatientTimeRange SelectedTimeRange
        {
            get => _selectedTimeRange;
            set
            {
                _selectedTimeRange = value;
                RaisePropertyChanged("SelectedTimeRange");
            }
        }

        /// <summary>
        /// The first entry whose range is Custom, or null when there is none; Initialize and the
        /// custom command both require it to exist.
        /// </summary>
        public ReportPatientTimeRange CustomTimeRange => TimeRangeButtons.Where(s => s.TrendTimeRange == Evvanor.Common.Utility.TrendTimeRanges.Custom).FirstOrDefault();

        #endregion
        #region Initialization

        /// <summary>
        /// param must be the model, with a non-null ParamsList that holds an entry for
        /// Model.TrendTimeRange and a Custom entry, or a NullReferenceException follows. The copies
        /// keep the IsSelected flags they had in ParamsList, and this method sets only the matched
        /// entry's flag.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = (ReportPatientTimeRangeSelectorModel)param;

            CopyToTimeRangeButtons(Model.ParamsList);

            SelectedTimeRange = TimeRangeButtons.Where(s => s.TrendTimeRange == Model.TrendTimeRange).FirstOrDefault();
            SelectedTimeRange.IsSelected = true;

            DatePickerFrom = CustomTimeRange.DateFrom;
            DatePickerTo = CustomTimeRange.DateTo;
        }

        void CreateAllTimeRangeButtons()
        {
            var allDefinedButtons = ReportPatientTimeRange.CreateAllPossibleTimeRanges();

            var tempCollection = new ObservableCollection<ReportPatientTimeRange>(allDefinedButtons);

            this.TimeRangeButtons = tempCollection;
        }

        /// <summary>
        /// Copies each item so that selection changes and custom dates edited in the dialog do not
        /// alter the caller's list items.
        /// </summary>
        void CopyToTimeRangeButtons(System.Collections.Generic.IEnumerable<ReportPatientTimeRange> basicList)
        {
            var tempCollection = new ObservableCollection<ReportPatientTimeRange>();

            foreach (var item in basicList)
            {
                tempCollection.Add(item.Copy());
            }

            this.TimeRangeButtons = tempCollection;
        }

        #endregion
        #region Utility

        void InitializeCommands()
        {
            // Leaves without saving, so Model keeps the values it came with.
            this.BackCommand = new RelayCommand(async () =>
            {
                await this.navigationService.GoBack(Key);
            });

            this.CustomValueChangedCommand = new RelayCommand(() =>
            {
                // Clears every flag first so that only the custom entry ends up selected.
                foreach (var button in TimeRangeButtons)
                {
                    button.IsSelected = false;
                }

                this.CustomTimeRange.IsSelected = true;
                // Custom returns its stored dates, so these assignments are what its DateFrom and
                // DateTo will report.
                this.CustomTimeRange.DateFrom = DatePickerFrom;
                this.CustomTimeRange.DateTo = DatePickerTo;

                this.SelectedTimeRange = CustomTimeRange;

                // Raised so bindings refresh even when the selected object is the same custom
                // entry as before.
                this.RaisePropertyChanged("SelectedTimeRange");
                this.RaisePropertyChanged("TimeRangeButtons");
            });

            SaveCommand = new RelayCommand(async () =>
            {


                if (!await AreDataValid())
                {
                    return;
                }

                // For presets, the getters compute from DateTime.Now at this moment, e.g. saving
                // Six stores now minus six months as DateFrom and now as DateTo. Custom stores the
                // picker dates last applied.
                this.Model.DateFrom = SelectedTimeRange.DateFrom;
                this.Model.DateTo = SelectedTimeRange.DateTo;
                this.Model.TrendTimeRange = SelectedTimeRange.TrendTimeRange;

                await this.navigationService.GoBack(Key);
            });
        }

        /// <summary>
        /// Only Custom can fail here, since a preset always starts months before its end; equal
        /// dates pass. SelectedTimeRange must be set.
        /// </summary>
        async Task<bool> AreDataValid()
        {
            if (this.SelectedTimeRange.DateFrom > this.SelectedTimeRange.DateTo)
            {
                await this.dialogService.ShowMessage("invalidTimePeriod", "", true);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// These explicit interface members forward to the base class's lifecycle methods and Key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        Contracts.NavigationKeys IViewModel.Key => Key;
    }
}
