using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using Evvanor.VR.Contracts;
using Server = Evvanor.VR.WebServicesClient.Server;
using Evvanor.Common;
using Evvanor.Common.Services;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// A date selector input view model
    /// </summary>
    public class DateSelectorViewModel : BaseViewModel, IViewModel
    {
        #region Private members
        /// <summary>
        /// Navigation service
        /// </summary>
        private INavigationService navigationService;
        /// <summary>
        /// Dialog service
        /// </summary>
        private IDialogService dialogService;

        /// <summary>
        /// Wether the view is busy or not
        /// </summary>
        private bool _isBusy;

        private DateSelectorModel _model;
        private string _text;
        #endregion

        #region Constructor
        /// <summary>
        /// Empty constructor for design purposes only
        /// </summary>
        public DateSelectorViewModel()
        {
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="navigationService">Navigation service</param>
        /// <param name="dialogService">Dialog service</param>
        public DateSelectorViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            InitializeCommands();

            RegisterMe(this);

        }
        #endregion

        #region IViewModel implementations

        /// <summary>
        /// Screen title
        /// </summary>
        public string Title { get { return string.Empty; } }

        /// <summary>
        /// Screen subtitle
        /// </summary>
        public string SubTitle { get { return string.Empty; } }

        /// <summary>
        /// Back relay command
        /// </summary>
        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Finish relay command
        /// </summary>
        public RelayCommand FinishCommand { get; set; }

        /// <summary>
        /// Wether the view is busy or not
        /// </summary>
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }

        public string Text { get { return _text; } set { _text = value; RaisePropertyChanged("Text"); } }

        public DateSelectorModel Model { get { return _model; } set { _model = value; RaisePropertyChanged("Model"); } }

        public bool IsAnyDateSelected { get { return Model.Date != DateTime.MinValue; } }
        #endregion

        #region Member functions
        /// <summary>
        /// Initializes the view model
        /// </summary>
        /// <param name="model">Args to initialize view model</param>
        /// <param name="visualStateName">Visual state name</param>
        public void Initialize(object model, string visualStateName = null)
        {
            if (model.GetType() == typeof(DateSelectorModel))
            {
                Model = (DateSelectorModel)model;
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing add date selector view model.");
            }
            RaisePropertyChanged("Model");
            RaisePropertyChanged("IsAnyDateSelected");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("SubTitle");
        }

        /// <summary>
        /// Initialize relay commands
        /// </summary>
        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                Model.CanceledEdit = true;
                Model.Date = DateTime.MinValue;
                await navigationService.GoBack(Key);
                return;
            });

            FinishCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
                return;
            });
        }
        #endregion
    }

    public class DateSelectorModel : ObservableObject
    {
        private DateTime _date;
        private DateTime _dateInitial;

        public bool CanceledEdit { get; set; }

        public DateTime Date { get { return _date; } set { _date = value; RaisePropertyChanged("Date"); } }

        public DateTime DateInitial { get { return _dateInitial; } set { _dateInitial = value; RaisePropertyChanged("DateInitial"); } }

        public DateSelectorModel(DateTime dateToBeModified)
        {
            this._date = dateToBeModified;
            this._dateInitial = new DateTime(dateToBeModified.Ticks);
        }
    }
}
