/*
 * Shows a notice that a subscription is about to expire and offers two ways out: going back, or
 * opening the subscription view. The extend path awaits navigation to that view and then also
 * navigates this alert back, so the alert closes after the subscription screen. Initialize only
 * takes the SubscriptionExpirationAlertModel passed in; any other param leaves Model null.
 */
#region

using Evvanor.Common;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;

#endregion

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class SubscriptionExpirationAlertViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Used by both commands; null in the design-time instance.
        /// </summary>
        private readonly INavigationService navigationService;

        public SubscriptionExpirationAlertViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            InitializeCommands();
            RegisterMe(this);
        }

        private SubscriptionExpirationAlertViewModel()
        {
        }

        #region Public Members

        public string Title => string.Empty;

        public string SubTitle => string.Empty;

        private SubscriptionExpirationAlertModel _model;

        public SubscriptionExpirationAlertModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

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

        public RelayCommand BackCommand { get; set; }

        public RelayCommand ExtendSubscriptionCommand { get; set; }

        #endregion

        #region Fake

        /// <summary>
        /// Design-time instance built around a sample admin, with no navigation service or
        /// commands.
        /// </summary>
        public static SubscriptionExpirationAlertViewModel Fake()
        { 
            return new SubscriptionExpirationAlertViewModel()
            {
                Model = new SubscriptionExpirationAlertModel(Admin.Fake()),
            };
        }

        #endregion

        #region Public Methods

        public void Initialize(object param, string visualStateName = null)
        {
            Model = param as SubscriptionExpirationAlertModel;

            RaisePropertyChanged("QRCode");
        }

        #endregion

        #region Private Members

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));

            // Navigates back from this alert only once the awaited navigation to the subscription
            // view has completed.
            ExtendSubscriptionCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("SharedViews/SubscriptionView.xaml", null, Key);
                await navigationService.GoBack(Key);
            });
        }

        #endregion

        #region IViewModel methods

        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion
    }
}
