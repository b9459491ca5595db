/*
 * Lets the user pick a .bin file in a save dialog and write the model's text into it. Initialize
 * takes the model and clears any earlier path. ChooseDirectoryCommand fills FilePath and shows the
 * finish button. FinishCommand then writes Model.DataToSave to that path and navigates back.
 * IsBusy is raised while the modal dialog is open.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppAdmin;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    public class DataMigrationViewModel : BaseViewModel, IViewModel
    {
        #region Constructors

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        /// <summary>
        /// Builds a model with fixed sample text and sets up no services or commands.
        /// </summary>
        public DataMigrationViewModel()
        {
            DataMigrationModel model = new DataMigrationModel("Data");
            Model = model;
        }

        /// <summary>
        /// The commands and Title read these services when they run, so all three must be non-null
        /// for Back, Finish and Title to work.
        /// </summary>
        public DataMigrationViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }

        #endregion

        #region Commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand ChooseDirectoryCommand { get; set; }

        #endregion

        #region Properties

        #region Titles

        public string Title => dialogService.GetText("dataMigration");
        public string SubTitle => string.Empty;

        #endregion

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private DataMigrationModel _model;
        public DataMigrationModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                RaisePropertyChanged(nameof(FilePath));
            }
        }

        private bool _isFinishButtonVisible;
        public bool IsFinishButtonVisible
        {
            get { return _isFinishButtonVisible; }
            set
            {
                _isFinishButtonVisible = value;
                RaisePropertyChanged(nameof(IsFinishButtonVisible));
            }
        }

        #endregion

        #region Methods

        #region IViewModel

        /// <summary>
        /// Runs on each entry. A DataMigrationModel parameter replaces Model, and any other value
        /// keeps the current one. The path and the finish button are reset every time, so a path
        /// from an earlier visit is never reused.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
            if (param is DataMigrationModel)
                Model = param as DataMigrationModel;

            FilePath = string.Empty;
            IsFinishButtonVisible = false;
        }

        #endregion

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => { await navigationService.GoBack(Key); });

            FinishCommand = new RelayCommand(async () =>
            {
                // If no path was chosen or there is no text, nothing is written and the command
                // just navigates back. Model is read as soon as a path exists, so it must be set
                // by then.
                if (!string.IsNullOrEmpty(FilePath) && !string.IsNullOrEmpty(Model.DataToSave))
                {
                    try
                    {
                        // WriteAllText creates the file or overwrites it with the whole string.
                        System.IO.File.WriteAllText(FilePath, Model.DataToSave);
                    }
                    catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException || ex is System.Security.SecurityException)
                    {
                        // Only I/O, access and security failures are caught here. The user sees a
                        // message and stays on the page, so another path can be chosen. Other
                        // exceptions propagate out of the async lambda.
                        await dialogService.ShowMessage("operationFailed", "info", true);
                        return;
                    }
                }
                await navigationService.GoBack(Key);
            });

            ChooseDirectoryCommand = new RelayCommand(() =>
            {
                // IsBusy is set before the modal dialog opens and cleared after it returns,
                // whatever the user chooses.
                IsBusy = true;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "subscription data"; // Default file name

                saveFileDialog.DefaultExt = ".bin"; // Default file extension
                saveFileDialog.Filter = "Binary files (.bin)|*.bin"; // File type filter

                // ShowDialog returns a nullable bool. Only true means a file name was confirmed.
                // False or null keeps the previous FilePath and button state.
                bool? result = saveFileDialog.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    FilePath = saveFileDialog.FileName;
                    IsFinishButtonVisible = true;
                }
                IsBusy = false;
            });
        }

        #region IViewModel

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return base.Key; } }

        #endregion

        #endregion
    }
}
