/*
 * Backs a screen for editing a workout's name and description. Initialize takes the
 * WorkoutRenameModel to edit and copies its values into the bindable Name and Description
 * properties. Edits stay there until FinishCommand validates Name and writes both values back into
 * that same model object. BackCommand instead sets the model's WorkoutName to null. Either command
 * then navigates back using this view model's Key.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class WorkoutRenameViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        /// <summary>
        /// Sets only the dialog service and a model with a fixed name; the navigation and therapist
        /// services and both commands stay unset.
        /// </summary>
        public WorkoutRenameViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();

            Model = new WorkoutRenameModel();
            Model.WorkoutName = "ABC";
        }

        public WorkoutRenameViewModel(INavigationService navigationService, IDialogService dialogService,
            ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe<WorkoutRenameViewModel>(this);
        }

        public string Title { get { return dialogService.GetText("renameWorkout"); } }
        /// <summary>
        /// Shows the name stored in Model rather than the edited Name, and an empty string while no
        /// model is set.
        /// </summary>
        public string SubTitle { get { if (Model == null) { return ""; } return Model.WorkoutName; } }


        private string _description;
        public string Description { get { return _description; } set { _description = value; RaisePropertyChanged("Description"); } }

        private string _name;
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand FinishCommand { get; set; }

        private bool _isBusy;

        private WorkoutRenameModel _model;
        public WorkoutRenameModel Model { get { return _model; } set { _model = value; RaisePropertyChanged("Model"); } }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        public void Initialize(object param, string visualStateName = null)
        {
            // The check compares exact types, so only a WorkoutRenameModel itself passes and a
            // subclass instance is rejected.
            if (param.GetType() != typeof(WorkoutRenameModel)) { throw new EvvanorException("Invalid arguments when initializing workout rename view model."); }
            // Model keeps the reference passed in, so the later writes in the Finish and Back
            // handlers change that same object.
            Model = param as WorkoutRenameModel;
            Name = Model.WorkoutName;
            Description = Model.WorkoutDescription;
        }

        void InitializeCommands()
        {
            BackCommand = new RelayCommand(CancelAndGoBack);
            FinishCommand = new RelayCommand(FinishEditAndGoBackAsync);
        }

        /// <summary>
        /// The handler is async void because RelayCommand takes a plain Action; edits to Name and
        /// Description are discarded.
        /// </summary>
        private async void CancelAndGoBack()
        {
            Model.WorkoutName = null;
            await navigationService.GoBack(Key);
        }

        private async void FinishEditAndGoBackAsync()
        {
            // If validation fails, the model is left untouched and no navigation happens.
            if (await AreFieldsValuesValid())
            {
                Model.WorkoutName = Name;
                Model.WorkoutDescription = Description;
                await navigationService.GoBack(Key);
            }
        }

        private async Task<bool> AreFieldsValuesValid()
        {
            // Null, empty or whitespace-only names such as "   " fail, and the warning is awaited
            // before returning false.
            if (string.IsNullOrWhiteSpace(Name)) { await dialogService.ShowMessage("nameCannotBeEmpty", "", image: DialogImage.Warning); return false; }
            return true;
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
            get
            {
                return base.Key;
            }
        }
    }
}
