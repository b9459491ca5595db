/*
 * A view model for a screen that edits a free-text instruction model and hands it back to the
 * screen that opened it. Initialize takes the model by reference when the parameter is a
 * ParamInstructionsConfiguratorModel, so edits land on the same object the caller passed in. Back
 * and Save both navigate back with this view model's Key and differ only in the IsCanceled value
 * they leave on that shared model. The Model getter creates an empty model on demand, so bindings
 * never receive null. Services, commands and registration come only from the three-argument
 * constructor; the parameterless one only fills a sample text.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamInstructionsConfiguratorViewModel : BaseViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;
        ParamInstructionsConfiguratorModel _model;

        /// <summary>
        /// Sets only a sample instruction text; it sets no services and creates no commands.
        /// </summary>
        public ParamInstructionsConfiguratorViewModel()
        {
            Model = new ParamInstructionsConfiguratorModel("Take a hammer and use it!");
            RaisePropertyChanged(() => Model);
        }

        /// <summary>
        /// Stores the services, creates the Back and Save commands, then registers the instance
        /// through the base RegisterMe.
        /// </summary>
        public ParamInstructionsConfiguratorViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe(this);
        }

        public void Initialize(object parameter, string visualStateName = null)
        {
            // Any other parameter type, including null, leaves the current Model as it is.
            if (parameter is ParamInstructionsConfiguratorModel)
            {
                Model = ((ParamInstructionsConfiguratorModel)parameter);
                RaisePropertyChanged(() => Model);
            }

        }

        public bool IsBusy { get; set; }

        /// <summary>
        /// The text is looked up through dialogService with the "instructions" key on every read;
        /// `new` hides the base Title.
        /// </summary>
        public new string Title { get { return dialogService.GetText("instructions"); } }

        /// <summary>
        /// Always reads as empty, and the private setter discards any value given to it.
        /// </summary>
        public new string SubTitle
        {
            get
            {
                return string.Empty;
            }
            private set
            {

            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }

        /// <summary>
        /// On the first read with no model assigned, an empty-text model is created and cached.
        /// Assigning null raises the change notification, and the next read then creates a fresh
        /// empty model.
        /// </summary>
        public ParamInstructionsConfiguratorModel Model
        {
            get
            {
                if (_model != null) return _model;
                _model = new ParamInstructionsConfiguratorModel(string.Empty);
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        #region Commands

        private void InitializeCommands()
        {
            // Back sets IsCanceled to true and Save sets it to false before navigating back, so
            // whoever holds the same model can tell the two apart.
            BackCommand = new RelayCommand(async () =>
            {
                Model.IsCanceled = true;
                await navigationService.GoBack(Key);
            });

            SaveCommand = new RelayCommand(async () =>
            {
                Model.IsCanceled = false;
                await navigationService.GoBack(Key);
            });
        }

        #endregion

        /// <summary>
        /// The explicit IViewModel members forward to the base class implementations.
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


    }
}
