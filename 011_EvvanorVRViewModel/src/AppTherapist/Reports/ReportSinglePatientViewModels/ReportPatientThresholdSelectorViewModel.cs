/*
 * Drives the threshold editing dialog. Initialize takes a ReportPatientThresholdSelectorModel from
 * the caller, rebuilds the buttons from the defined thresholds and picks the one matching the
 * model's value; a value with no match is put into the last button. Typing a custom value runs
 * CustomValueChangedCommand, which parses the text into that last button and selects it.
 * SaveCommand takes the selected button's value, or the parsed text when no button is selected,
 * and rejects negatives. It then writes the value back into the same model object and navigates
 * back, so the caller sees the result through the object it passed in.
 */
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientThresholdSelectorViewModel : BaseViewModel, IViewModel
    {
        #region Lifecycle

        readonly INavigationService navigationService;
        readonly IDialogService dialogService;

        /// <summary>
        /// Leaves both services null and creates no commands; Fake builds its instance this way.
        /// </summary>
        public ReportPatientThresholdSelectorViewModel() : base() { }

        public ReportPatientThresholdSelectorViewModel(
            INavigationService navigationService,
            IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            this.InitializeCommands();

            this.RegisterMe(this);
        }

        /// <summary>
        /// Builds a design-time instance. The fake model holds 4.5, which matches no defined
        /// threshold, so CreateAllThresholdButtons writes 4.5 into the last button and selects it.
        /// That button is then flagged selected, and its value's ToString text is copied into
        /// CustomThreshold.
        /// </summary>
        public static ReportPatientThresholdSelectorViewModel Fake()
        {
            var fakeModel = ReportPatientThresholdSelectorModel.Fake();
            var vm = new ReportPatientThresholdSelectorViewModel()
            {
                Model = fakeModel
            };

            vm.CreateAllThresholdButtons();
            vm.ThresholdButtons.LastOrDefault().IsSelected = true;
            vm.CustomThreshold = vm.ThresholdButtons.LastOrDefault().ThresholdValue.ToString();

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

        /// <summary>
        /// Requires the dialogService given to the two-argument constructor.
        /// </summary>
        public string Title => $"{dialogService.GetText("editing")}: {dialogService.GetText("threshold")}";


        private ReportPatientThresholdSelectorModel _model;
        public ReportPatientThresholdSelectorModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        private ReportPatientThresholdButton _selectedThreshold;
        public ReportPatientThresholdButton SelectedThreshold
        {
            get => _selectedThreshold;
            set
            {
                _selectedThreshold = value;
                RaisePropertyChanged("SelectedThreshold");
            }
        }

        /// <summary>
        /// The last button doubles as the custom-value slot; this is null while the list is empty.
        /// </summary>
        ReportPatientThresholdButton CustomButton => ThresholdButtons.LastOrDefault();

        private string _customValue;

        /// <summary>
        /// Holds the text typed by the user, stored in _customValue; it is parsed only when a
        /// command runs.
        /// </summary>
        public string CustomThreshold
        {
            get => _customValue;
            set
            {
                _customValue = value;
                RaisePropertyChanged("CustomThreshold");
            }
        }


        private ObservableCollection<ReportPatientThresholdButton> _thresholdButtons;
        public ObservableCollection<ReportPatientThresholdButton> ThresholdButtons
        {
            // Creates an empty collection on first read, so the list is never null before the
            // buttons are built.
            get
            {
                if (_thresholdButtons == null)
                {
                    _thresholdButtons = new ObservableCollection<ReportPatientThresholdButton>();
                }
                return _thresholdButtons;
            }
            set
            {
                _thresholdButtons = value;
                RaisePropertyChanged("ThresholdButtons");
            }
        }

        #endregion
        #region Initialization

        /// <summary>
        /// param must be a ReportPatientThresholdSelectorModel with a non-null SelectedValue, or
        /// the cast or the NaN check throws. Model must be assigned before
        /// CreateAllThresholdButtons, which reads it. A NaN value leaves the custom text empty; any
        /// other value, matched or not, is shown as text in the current culture's format, e.g. 5
        /// becomes "5".
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            Model = (ReportPatientThresholdSelectorModel)param;

            CreateAllThresholdButtons();

            if (double.IsNaN(Model.SelectedValue.Value))
            {
                CustomThreshold = "";
                return;
            }
            CustomThreshold = Model.SelectedValue.Value.ToString();
        }

        void CreateAllThresholdButtons()
        {
            var allDefinedButtons = ReportPatientThresholdSelectorModel.CreateAllDefinedThresholds();

            var tempCollection = new ObservableCollection<ReportPatientThresholdButton>();
            foreach (var item in allDefinedButtons)
            {
                tempCollection.Add(new ReportPatientThresholdButton(item));
            }
            this.ThresholdButtons = tempCollection;

            // NaN is matched separately because NaN == NaN is false, so the equality search below
            // could never find the NaN button.
            if (double.IsNaN(Model.SelectedValue.Value))
            {
                var selButton = ThresholdButtons.FirstOrDefault(b => double.IsNaN(b.ThresholdValue.Value));
                SelectedThreshold = selButton;
            }
            else
            {
                // Uses exact double comparison: 5 selects the 5% button, while 7 or 4.5 finds
                // nothing and falls through.
                var selButton = ThresholdButtons.FirstOrDefault(b => b.ThresholdValue.Value == Model.SelectedValue.Value);
                if (selButton != null)
                {
                    SelectedThreshold = selButton;
                    return;
                }
                // The unmatched value replaces the last button's value in this fresh list, e.g. 7
                // turns the 20 button into 7 and selects it. The defined list is rebuilt on every
                // call, so the change does not carry over.
                ThresholdButtons.LastOrDefault().ThresholdValue.Value = Model.SelectedValue.Value;
                SelectedThreshold = ThresholdButtons.LastOrDefault();
                
            }
        }

        #endregion
        #region Utility

        void InitializeCommands()
        {
            // Leaves without touching Model, so the caller keeps its earlier value.
            this.BackCommand = new RelayCommand(async () =>
            {
                await this.navigationService.GoBack(Key);
            });

            this.CustomValueChangedCommand = new RelayCommand(() =>
            {
                foreach (var button in ThresholdButtons)
                {
                    button.IsSelected = false;
                }

                // TryParse uses the current culture and yields 0 on failure, so unparseable text
                // such as "abc" becomes 0%.
                double.TryParse(this.CustomThreshold, out double value);
                // Assigning a new value object raises the ThresholdValue change for the button's
                // bindings.
                CustomButton.ThresholdValue = new RoundedValueWithUnit(value, "%");

                this.SelectedThreshold = CustomButton;

                // CustomButton is private and computed, so these notifications prompt bindings to
                // re-read it along with the list and the selection.
                this.RaisePropertyChanged("CustomButton");
                this.RaisePropertyChanged("ThresholdButtons");
                this.RaisePropertyChanged("SelectedThreshold");
            });

            SaveCommand = new RelayCommand(async () =>
            {
                double selectedThreshold;

                // A selected button wins over the text; the text is parsed only when no button is
                // selected, and a failed parse gives 0.
                if (this.SelectedThreshold != null)
                {
                    selectedThreshold = this.SelectedThreshold.ThresholdValue.Value;
                }
                else
                {
                    double.TryParse(this.CustomThreshold, out selectedThreshold);
                }
               
                // On invalid input the dialog stays open and Model is left unchanged.
                if (!await AreDataValid(selectedThreshold))
                {
                    return;
                }

                // Writes into the object passed to Initialize, which is how the result reaches the
                // caller.
                this.Model.SelectedValue = new RoundedValueWithUnit(selectedThreshold, "%");


                await this.navigationService.GoBack(Key);
            });
        }

        /// <summary>
        /// Rejects only negative values; 0 passes, and NaN passes too because NaN &lt; 0 is false.
        /// </summary>
        async Task<bool> AreDataValid(double selectedThreshold)
        {
            if (selectedThreshold < 0)
            {
                await this.dialogService.ShowMessage("valueMustBePositive", "", true);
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
