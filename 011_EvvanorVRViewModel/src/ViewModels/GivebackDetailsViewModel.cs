/*
 * Shows one giveback record: Initialize stores the passed Giveback in GivebackItem, whose setter
 * raises a change so the view rebinds, and BackCommand navigates back with this view model's key.
 * Title comes from the dialog service text "returnDetails". Fake builds a design-time instance
 * holding a fake giveback and no services.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;

using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class GivebackDetailsViewModel : BaseViewModel, IViewModel
    {
        #region Members

        private INavigationService navigationService;
        private IDialogService dialogService;

        #endregion Members


        #region Visual State Management

        private Boolean _isBusy;

        /// <summary>
        /// Backing field for GivebackItem; it is set only through the property so the change is
        /// raised.
        /// </summary>
        private Giveback _givebackItem;

        public Boolean IsBusy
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

        public Evvanor.VR.WebServicesClient.Server.Giveback GivebackItem
        {
            get
            {
                return _givebackItem;
            }
            set
            {
                _givebackItem = value;
                RaisePropertyChanged("GivebackItem");
            }
        }

        #endregion Visual State Management   
        #region Commands

        public RelayCommand BackCommand { get; set; }

        #endregion Commands

        #region  Properties


        public String SubTitle
        {
            get { return ""; }
        }

        public String Title
        {
            get { return dialogService.GetText("returnDetails"); }
        }
        #endregion  Properties

        #region Ctor

        /// <summary>
        /// This ctor needs to stay here so design tab in Visual Studio works properly.
        /// You can assign a fake VM to this data context.
        /// </summary>
        public GivebackDetailsViewModel()
        {
        }

        /// <summary>
        /// Commands are created here, so an instance built by the parameterless constructor has no
        /// BackCommand.
        /// </summary>
        public GivebackDetailsViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            InitializeCommands();
            RegisterMe<GivebackDetailsViewModel>(this);
        }

        #endregion Ctor
        #region Private Methods

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(base.Key);
            });
        }
        #endregion Private Methods  
        #region IViewModel Members


        public void Initialize(Object param, String visualStateName = null)
        {
            // Direct cast: an argument of another type throws InvalidCastException, while null is
            // accepted and sets the item to null. visualStateName is ignored.
            GivebackItem = (Evvanor.VR.WebServicesClient.Server.Giveback)param;
        }

        void IViewModel.OnNavigatedBack()
        {
            // The explicit interface members only forward to the base class, so their behavior
            // lives there.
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

        #endregion IViewModel Members
        /// <summary>
        /// The object initializer sets GivebackItem through its setter, so the change notification
        /// is raised here too.
        /// </summary>
        public static GivebackDetailsViewModel Fake()
        {

            return new GivebackDetailsViewModel{ GivebackItem = Evvanor.VR.WebServicesClient.Server.Giveback.FakeGiveback() };
        }
    }
}
