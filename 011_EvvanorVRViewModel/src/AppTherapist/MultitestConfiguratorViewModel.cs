/*
 * Backs a preview screen that edits a MultitestConfiguratorModel which the caller passes in and
 * keeps. Initialize accepts only that type and throws EvvanorException for anything else,
 * including null. BackCommand and FinishCommand both simply navigate back. They differ only in the
 * CancelEdit value they leave on the shared model, so the outcome of the edit is reported through
 * that flag on the same object, not through a return value.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using PdfSharp.Pdf;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class MultitestConfiguratorViewModel
        : BaseViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;

        private bool _isBusy;
        private MultitestConfiguratorModel _model;

        /// <summary>
        /// Leaves both services unset and creates no commands, so Title and the commands need the
        /// other constructor.
        /// </summary>
        public MultitestConfiguratorViewModel()
        {
        }

        /// <summary>
        /// Commands are created before registration, so they exist as soon as the instance is
        /// registered.
        /// </summary>
        public MultitestConfiguratorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            InitializeCommands();
            RegisterMe<MultitestConfiguratorViewModel>(this);
        }
        /// <summary>
        /// "preview" is a text key that dialogService translates on each read.
        /// </summary>
        public string Title { get { return dialogService.GetText("preview"); } }
        public string SubTitle { get { return string.Empty; } }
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

        public MultitestConfiguratorModel Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                // Raising Model lets bindings re-read Parts after Initialize supplies a new model.
                RaisePropertyChanged("Model");
            }
        }

        public void Initialize(object model, string visualStateName = null)
        {
            // The is check is false for null as well, so a null argument also reaches the
            // exception.
            if (model is MultitestConfiguratorModel)
            {
                Model = (MultitestConfiguratorModel)model;
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing Multitest Configuration.");
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // true marks the edits as abandoned. Model must already have been set by
                // Initialize, or this line throws.
                Model.CancelEdit = true;
                await navigationService.GoBack(Key);
            });
            FinishCommand = new RelayCommand(async () =>
            {
                // false marks the edits on Model.Parts as accepted before navigating back.
                Model.CancelEdit = false;
                await navigationService.GoBack(Key);


            });
        }

        /// <summary>
        /// IViewModel is implemented explicitly, and these members forward to the base hooks and
        /// Key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return Key; } }
    }
}
