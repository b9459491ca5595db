/*
 * Lets a therapist edit the name in a TemplateNameChangeModel received on navigation and then
 * return to the previous view. Nothing is sent to a server here: Save only checks that the name
 * isn't blank before navigating back. Back marks the model as canceled first. The result is
 * carried only by the Name and CanceledEdit values of the model object passed in.
 */
using System;
using Evvanor.Common;
using Evvanor.Common.Services;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.Shared;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TemplateNameChangeViewModel : BaseViewModel, IViewModel
    {
        #region Private Variables

        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy;
        private TemplateNameChangeModel _model;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves services, commands and Model unset, for design-time previews.
        /// </summary>
        public TemplateNameChangeViewModel() // For design time only.
        {
        }

        /// <summary>
        /// Commands are created before messenger registration, and Model stays null until
        /// Initialize.
        /// </summary>
        public TemplateNameChangeViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.InitializeCommands();

            // Register to messenger.
            RegisterMe<TemplateNameChangeViewModel>(this);
        }

        #endregion

        #region Exposed Properties

        public string Title
        {
            get { return dialogService.GetText("rename"); }
        }

        public string SubTitle
        {
            // Always empty; unlike report views, this page shows no patient line.
            get { return string.Empty; }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }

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

        public TemplateNameChangeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        #endregion

        #region IViewModel Members

        // Init method on navigation.
        public void Initialize(object model, string visualStateName = null)
        {
            // An exact type match is required, so a subclass of TemplateNameChangeModel is
            // rejected too, and a null model throws from GetType.
            if (model.GetType() == typeof(TemplateNameChangeModel))
            {
                Model = model as TemplateNameChangeModel;
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing template name change view model.");
            }
        }

        /// <summary>
        /// Initializes commands
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Flags the edit as canceled on the shared model before leaving; Save never
                // touches this flag.
                Model.CanceledEdit = true;

                await navigationService.GoBack(this.Key);
            });

            SaveCommand = new RelayCommand(async () =>
            {
                // A blank or whitespace-only name keeps the view open; a valid name stays in Model
                // exactly as typed.
                if (AreFieldsValuesValid())
                {
                    await navigationService.GoBack(this.Key);
                }
            });
        }

        private bool AreFieldsValuesValid()
        {
            bool isValid = true;
            if (string.IsNullOrWhiteSpace(Model.Name))
            {
                isValid = false;
                // The message call isn't awaited, so validation returns false right away while the
                // alert is showing.
                this.dialogService.ShowMessage("nameCannotBeEmpty", "", DialogButton.Ok, DialogImage.Alert);
            }
            return isValid;
        }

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
}
