/*
 * Edits a TimeSpanSelectorModel that the caller passes in and reads back after navigation. Both
 * commands go back. BackCommand first sets CanceledEdit, so the caller can tell a cancel from a
 * finish. Because the model object is shared, date changes are already in it even after a cancel,
 * and the caller must check CanceledEdit to discard them.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// Time Span Selector View Model
    /// </summary>
    public class TimeSpanSelectorViewModel : BaseViewModel, IViewModel
    {
        private bool _isBusy;
        private TimeSpanSelectorModel _model;

        private INavigationService navigationService;
        private IDialogService dialogService;

        /// <summary>
        /// The Default Constructor for Design Purpose
        /// </summary>
        public TimeSpanSelectorViewModel()
        {
        }

        /// <summary>
        /// TimeSpanSelectorViewModel constructor
        /// </summary>
        public TimeSpanSelectorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();

            RegisterMe(this);
        }

        #region Properties
        /// <summary>
        /// View Main Title
        /// </summary>
        public string Title
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// View Sub Title
        /// </summary>
        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }

        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }
        public TimeSpanSelectorModel Model { get { return _model; } set { _model = value; RaisePropertyChanged(nameof(Model)); } }
        #endregion

        #region Private functions
        /// <summary>
        /// The `is` check accepts TimeSpanSelectorModel and subclasses. Null or any other type
        /// throws EvvanorException.
        /// </summary>
        public void Initialize(object model, string visualStateName = null)
        {
            if (model is TimeSpanSelectorModel)
            {
                Model = model as TimeSpanSelectorModel;
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing add TimeSpan selector view model.");
            }

            RaisePropertyChanged(nameof(Model));
            // Title and SubTitle are raised so bindings refresh, even though both are always empty
            // here.
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(SubTitle));
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Marks the shared model as cancelled before returning, so the caller ignores the
                // edited dates.
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            FinishCommand = new RelayCommand(async () =>
            {
                // Finish leaves CanceledEdit as it was; it does not reset it to false.
                await navigationService.GoBack(Key);
            });
        }

        #endregion
    }
}
