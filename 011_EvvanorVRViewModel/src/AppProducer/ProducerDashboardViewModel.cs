/*
 * Backs the producer dashboard, whose commands open producer views or clear the offline server.
 * The two database commands work together with ProductsViewModel: each hands it a ProductsModel
 * holding one of the producer's XML strings and awaits the view. Afterwards it reads CanceledEdit
 * and XString from that same object to decide whether to write the string back and update the
 * producer through producerService. Only the constructor that takes services creates the commands
 * and registers the instance.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppProducer;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppProducer
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ProducerDashboardViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IProducerService producerService;

        /// <summary>
        /// Leaves every service field and command null.
        /// </summary>
        public ProducerDashboardViewModel()
        {
        }

        public ProducerDashboardViewModel(INavigationService navigationService, IDialogService dialogService, IProducerService producerService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.producerService = producerService;

            InitializeCommands();
            RegisterMe(this);
        }

        #region Properties

        public string Title
        {
            get { return dialogService.GetText("dashboard"); }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand ManageProductsDatabaseCommand { get; set; }
   
        public RelayCommand ManageSubscriptionPlansDatabaseCommand { get; set; }

        public RelayCommand ManageSuppliersCommand { get; set; }

        public RelayCommand GenerateBroshuresCommand { get; set; }

        public RelayCommand ClearSentinelData { get; set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        #endregion

        #region Methods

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

        /// <summary>
        /// Ignores its parameter; the dashboard's state comes from producerService.
        /// </summary>
        public void Initialize(object param, string visualStateName = null)
        {
        }

        #endregion

        #region Command methods

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // The model object is shared with ProductsViewModel, which sets CanceledEdit to true
            // on Back and replaces XString before leaving on a confirmed edit; CanceledEdit starts
            // false.
            ManageProductsDatabaseCommand = new RelayCommand(async () =>
            {
                ProductsModel pm = new ProductsModel();
                pm.XString = producerService.LoggedInProducer.xModulesDatabase;

                await navigationService.AwaitableNavigate("ProducerViews/ProductsView.xaml", pm, Key);

                // Anything but an explicit Back counts as an accepted edit: the in-memory producer
                // is changed first and then sent with UpdateProducer.
                if(pm.CanceledEdit == false)
                {
                    producerService.LoggedInProducer.xModulesDatabase = pm.XString;
                    await producerService.UpdateProducer(producerService.LoggedInProducer);
                }
            });

            // Same round trip as the products database, applied to the subscription plans XML.
            ManageSubscriptionPlansDatabaseCommand = new RelayCommand(async () =>
            {
                ProductsModel pm = new ProductsModel();
                pm.XString = producerService.LoggedInProducer.xSubscriptionPlansDatabase;

                await navigationService.AwaitableNavigate("ProducerViews/ProductsView.xaml", pm, Key);

                if (pm.CanceledEdit == false)
                {
                    producerService.LoggedInProducer.xSubscriptionPlansDatabase = pm.XString;
                    await producerService.UpdateProducer(producerService.LoggedInProducer);
                }
            });

            ManageSuppliersCommand = new RelayCommand(async () =>
            {
                await navigationService.Navigate("ProducerViews/SuppliersView.xaml", Key, null);
            });

            // Loads the brochure expressions into dialogService before the brochures view opens.
            GenerateBroshuresCommand = new RelayCommand(async () =>
            {
                dialogService.LoadExpressions(PathProvider.BrochuresDictionaryPath);
                await navigationService.AwaitableNavigate("ProducerViews/BrochuresView.xaml", null, Key);
            });

            // Resolves a new IProducerService from InstanceFactory instead of using the injected
            // field; any exception, including one from resolving, is swallowed, so the command
            // always ends with IsBusy false.
            ClearSentinelData = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    var service = InstanceFactory.GetInstance<IProducerService>();

                    await service.DeactivateOfflineServer();
                }
                catch
                {
                }
                IsBusy = false;
            });
        }

        #endregion
    }
}
