/*
 * Loads a supplier's exclusivities (module, country, distributor), lets the user stage additions
 * and removals in memory, and then saves them to the server. ExclusivitiesViewModel keeps each row
 * as an ExclusivityEx whose Status marks it as stored, newly added, to be removed, or overridden
 * by a newer row for the same module and country. Adding runs a wizard that awaits the product,
 * country and distributor selector views in turn. ExclusivityProductsViewModel returns its result
 * by writing into an ExclusivityProductsModel that the caller also holds. FinishCommand sends the
 * staged rows to the supplier service in list order. Only the three-argument constructors create
 * the commands and register the instance, and Initialize must run before the lists are filled.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppSupplier;
using Evvanor.VR.ViewModel.ViewModels;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace Evvanor.VR.ViewModel.AppSupplier
{
    public class ExclusivitiesViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// Wraps a server Exclusivity with display names and a staging status.
        /// ExclusivityThatOverrides links a stored row to the newly added row that replaces it for
        /// the same module and country.
        /// </summary>
        public class ExclusivityEx : GalaSoft.MvvmLight.ObservableObject
        {
            /// <summary>
            /// InDatabase is an unchanged stored row; NewlyAdded waits to be created; ToBeRemoved
            /// waits to be deleted; Overriden is a stored row that leaves the list once its
            /// overriding row is saved.
            /// </summary>
            public enum Status
            {
                InDatabase,
                NewlyAdded,
                ToBeRemoved,
                Overriden, // the exclusivity that overrides is also in the Exclusivities collection
            }

            public string ProductName { get; private set; }
            public string DistributorName { get; private set;}
            public string Country
            {
                get
                {
                    // RegionInfo needs a valid region or culture name, so an unknown Country value
                    // throws ArgumentException each time this property is read.
                    return new RegionInfo(Exclusivity.Country).EnglishName;
                }
            }
            private bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
            private Status _currentStatus;
            public Status CurrentStatus
            {
                get
                {
                    return _currentStatus;
                }
                set
                {
                    _currentStatus = value;
                    RaisePropertyChanged("CurrentStatus");
                    // StatusString is derived from CurrentStatus, so its notification is raised
                    // too; without it, bound labels would keep the old text.
                    RaisePropertyChanged("StatusString");
                }
            }
            public string StatusString
            {
                get
                {
                    switch (CurrentStatus)
                    {
                        case Status.InDatabase:
                            return string.Empty;
                        case Status.NewlyAdded:
                            // Text is looked up on every read through the dialog service taken
                            // from InstanceFactory, not through the view model's field.
                            return InstanceFactory.GetInstance<Common.Services.IDialogService>().GetText("new");
                        case Status.ToBeRemoved:
                        // Overridden rows show the same text as removed ones because they leave
                        // the list when the overriding row is saved.
                        case Status.Overriden:
                            return InstanceFactory.GetInstance<Common.Services.IDialogService>().GetText("toBeRemoved");
                        default:
                            return string.Empty;
                    }
                }
            }
            public bool CanBeRemoved
            {
                get
                {
                    // Only ToBeRemoved blocks removal. NewlyAdded rows are dropped outright, and
                    // stored or overridden rows become ToBeRemoved.
                    return !(CurrentStatus == Status.ToBeRemoved);
                }
            }
            public WebServicesClient.Server.Exclusivity Exclusivity { get; private set; }
            public ExclusivityEx ExclusivityThatOverrides { get; set; }

            /// <summary>
            /// Status defaults to InDatabase, which is what fillExclusivitiesList relies on for
            /// rows loaded from the server.
            /// </summary>
            public ExclusivityEx(string productName, string distributorName, WebServicesClient.Server.Exclusivity exclusivity, Status status = Status.InDatabase, ExclusivityEx exclusivityThatOverrides = null)
            {
                ProductName = productName;
                DistributorName = distributorName;
                Exclusivity = exclusivity;
                CurrentStatus = status;
                ExclusivityThatOverrides = exclusivityThatOverrides;
            }
        }

        ObservableCollection<ExclusivityEx> _exclusivities;
        ExclusivityEx _selectedExclusivity;

        INavigationService navigationService;
        Common.Services.IDialogService dialogService;
        Contracts.AppSupplier.ISupplierService supplierService;
        /// <summary>
        /// Only resolves the dialog service; navigation, the supplier service and all commands stay
        /// unset, and the instance is not registered.
        /// </summary>
        public ExclusivitiesViewModel() : base()
        {
            dialogService = InstanceFactory.GetInstance<Common.Services.IDialogService>();
        }

        public ExclusivitiesViewModel(INavigationService navigationService, Common.Services.IDialogService dialogService, Contracts.AppSupplier.ISupplierService supplierService)
            : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.supplierService = supplierService;

            // Commands must exist before RegisterMe so that the registered instance can run them.
            InitializeCommands();
            RegisterMe(this);
        }

        public string Title
        {
            get
            {
                return dialogService.GetText("manageExclusivities");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public RelayCommand BackCommand
        {
            get;
            set;
        }


        public RelayCommand AddExclusivityCommand
        {
            get;
            set;
        }

        public RelayCommand RemoveExclusivityCommand
        {
            get;
            set;
        }

        public RelayCommand FinishCommand
        {
            get;
            set;
        }

        private bool _isBusy;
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

        public ObservableCollection<ExclusivityEx> Exclusivities
        {
            get
            {
                if (_exclusivities == null)
                {
                    _exclusivities = new ObservableCollection<ExclusivityEx>();
                }

                return _exclusivities;
            }
            set
            {
                _exclusivities = value;
                RaisePropertyChanged("Exclusivities");
            }
        }

        public ExclusivityEx SelectedExclusivity
        {
            get
            {
                return _selectedExclusivity;
            }
            set
            {
                _selectedExclusivity = value;
                RaisePropertyChanged("SelectedExclusivity");
                // The remove button's visibility depends on the selection, so both derived
                // properties are re-evaluated here.
                RaisePropertyChanged("IsAnyExclusivitySelected");
                RaisePropertyChanged("IsRemoveButtonVisible");
            }
        }

        public bool IsAnyExclusivitySelected
        {
            get
            {
                // Checks each row's own IsSelected flag rather than SelectedExclusivity;
                // IsRemoveButtonVisible requires both to agree.
                return Exclusivities.Any(e => e.IsSelected);
            }
        }

        public bool IsRemoveButtonVisible
        {
            get
            {
                return IsAnyExclusivitySelected && SelectedExclusivity != null && SelectedExclusivity.CanBeRemoved;
            }
        }

        public bool IsAnyChangeMade
        {
            get
            {
                // Any status other than InDatabase counts as a pending change, including Overriden
                // and ToBeRemoved. Status changes on rows do not raise this, so the commands raise
                // it themselves.
                return Exclusivities.Any(e => e.CurrentStatus != ExclusivityEx.Status.InDatabase);
            }
        }

        /// <summary>
        /// The model and visual state are ignored. The load is async void and is not awaited, so
        /// this returns before the data arrives; IsBusy reports progress.
        /// </summary>
        public void Initialize(object model, string visualStateName = null)
        {
            fillExclusivitiesList();
        }

        private async void fillExclusivitiesList()
        {
            IsBusy = true;
            // Replacing the list and the distributor cache keeps a repeated Initialize from
            // appending duplicate rows.
            Exclusivities = new ObservableCollection<ExclusivityEx>();
            alreadyDownloadedDistributors = new List<WebServicesClient.Server.Distributor>();

            foreach (int moduleId in supplierService.LoggedInSupplier.AllowedModulesIDs)
            {
                ObservableCollection<WebServicesClient.Server.Exclusivity> exclusivities;
                try
                {
                    // One CheckExclusivity call is made per module the supplier may use, with an
                    // empty first argument. Rows appear grouped in module order.
                    exclusivities = await supplierService.CheckExclusivity(string.Empty, moduleId.ToString());
                }
                catch
                {
                    // Any failure cancels the whole load: the partial list is cleared, busy is
                    // reset and the page navigates back.
                    Exclusivities.Clear();
                    IsBusy = false;
                    BackCommand.Execute(null);
                    return;
                }

                foreach (var exc in exclusivities)
                {
                    // The product name comes from a text key built from the module, e.g. module 3
                    // gives the key "product3Name".
                    var productName = dialogService.GetText($"product{exc.Module}Name");

                    // Distributors are cached by ID, so three exclusivities of the same
                    // distributor, even across modules, cost only one GetDistributor call.
                    var distributor = alreadyDownloadedDistributors.FirstOrDefault(d => d.ID == exc.DistributorId);
                    if (distributor == null)
                    {
                        try
                        {
                            distributor = await supplierService.GetDistributor(exc.DistributorId);
                        }
                        catch
                        {
                            Exclusivities.Clear();
                            IsBusy = false;
                            BackCommand.Execute(null);
                            return;
                        }
                        alreadyDownloadedDistributors.Add(distributor);
                    }

                    var distributorName = distributor.InstitutionName;

                    Exclusivities.Add(new ExclusivityEx(productName, distributorName, exc));
                }
            }

            // Adding rows one by one raises no IsAnyChangeMade notification, so it is raised once
            // after loading. Every loaded row is InDatabase.
            RaisePropertyChanged("IsAnyChangeMade");
            IsBusy = false;
        }

        /// <summary>
        /// Distributor cache for a single load; fillExclusivitiesList resets it each time.
        /// </summary>
        private List<WebServicesClient.Server.Distributor> alreadyDownloadedDistributors;

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // The wizard has nested loops. Cancelling products aborts the command, cancelling
            // countries returns to products, and cancelling the distributor returns to countries.
            // The outer loop exits only once a distributor is confirmed.
            AddExclusivityCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                var productsModel = new ExclusivityProductsModel();
                ViewModel.ViewModels.CountriesSelectorModel countries;
                DistributorSelectorModel distributorSelectorModel = null;
                while (true)
                {
                    // AwaitableNavigate completes when the pushed view navigates back. The
                    // products view writes ModuleIds or CanceledEdit into the same productsModel,
                    // which is reused on every pass.
                    await navigationService.AwaitableNavigate("SupplierViews/ExclusivityProductsView.xaml", productsModel,Key);
                    if(productsModel.CanceledEdit)
                    {
                        IsBusy = false;
                        return;
                    }

                    // A fresh countries model on each pass keeps an earlier selection or cancel
                    // flag from carrying over.
                    countries = new ViewModel.ViewModels.CountriesSelectorModel();
                    while (true)
                    {
                        await navigationService.AwaitableNavigate("Views/CountriesSelectorView.xaml", countries, "MultipleSelectionAndNext", Key);
                        if (countries.CanceledEdit)
                        {
                            break;
                        }

                        distributorSelectorModel = new DistributorSelectorModel();
                        await navigationService.AwaitableNavigate("SupplierViews/DistributorSelectorView.xaml", distributorSelectorModel, Key);
                        if (!distributorSelectorModel.CanceledEdit)
                        {
                            break;
                        }
                    }

                    // False here means the inner loop ended through a confirmed distributor. True
                    // means the user backed out of countries, so products are shown again.
                    if (!countries.CanceledEdit)
                    {
                        break;
                    }
                }

                // Builds every chosen module crossed with every selected country, all for the
                // chosen distributor and all NewlyAdded. Two modules and three countries give six
                // rows.
                var exclusivitiesToAdd = new List<ExclusivityEx>();
                foreach (var moduleSelectedId in productsModel.ModuleIds)
                {
                    foreach (var country in countries.SelectedCountries)
                    {
                        exclusivitiesToAdd.Add(new ExclusivityEx(dialogService.GetText($"product{moduleSelectedId}Name"),
                            distributorSelectorModel.Distributor.InstitutionName,
                            new WebServicesClient.Server.Exclusivity
                            {
                                Country = country,
                                DistributorId = distributorSelectorModel.Distributor.ID,
                                Module = moduleSelectedId.ToString()
                            },
                            ExclusivityEx.Status.NewlyAdded));
                    }
                }

                // Drops candidates that exactly match an existing row on country, distributor and
                // module, whatever that row's status.
                exclusivitiesToAdd.RemoveAll(e => Exclusivities.Any(e1 => e1.Exclusivity.Country == e.Exclusivity.Country && e1.Exclusivity.DistributorId == e.Exclusivity.DistributorId && e1.Exclusivity.Module == e.Exclusivity.Module));

                // Candidates whose module and country no other row holds are added directly.
                var exclusivitiesToIterate = new List<ExclusivityEx>(exclusivitiesToAdd.Where(e => !Exclusivities.Any(e1 => e1.Exclusivity.Country == e.Exclusivity.Country && e1.Exclusivity.Module == e.Exclusivity.Module)));
                // The rest conflict with a row for another distributor, since exact matches were
                // already removed.
                var conflictingExclusivities = new List<ExclusivityEx>(exclusivitiesToAdd.Where(e => Exclusivities.Any(e1 => e1.Exclusivity.Country == e.Exclusivity.Country && e1.Exclusivity.Module == e.Exclusivity.Module)));
                if (conflictingExclusivities.Count > 0)
                {
                    var message = new StringBuilder();
                    foreach (var item in conflictingExclusivities)
                    {
                        // Each line shows product, country and the distributor of the first
                        // existing row found for that module and country.
                        message.AppendLine("\t• " + item.ProductName + " - " + item.Country + " - " + Exclusivities.First(ex => ex.Exclusivity.Country == item.Exclusivity.Country && ex.Exclusivity.Module == item.Exclusivity.Module).DistributorName);
                    }

                    // Yes adds the conflicting rows as overrides, Cancel adds nothing, and any
                    // other answer adds only the free rows.
                    var response = await dialogService.ShowMetroDialogAsync(message.ToString(), "skipConflictingItems",false, DialogButton.YesNo);
                    switch (response)
                    {
                        case DialogResponse.Yes:
                            exclusivitiesToIterate.AddRange(conflictingExclusivities);
                            break;
                        case DialogResponse.Cancel:
                            IsBusy = false;
                            return;
                        default:
                            break;
                    }
                }

                foreach (var exclusivity in exclusivitiesToIterate)
                {
                    // Resolves each conflict against rows with the same module and country. Stored
                    // rows become Overriden and point to the new row, earlier staged additions are
                    // dropped, and already overridden rows are re-pointed to the newest row.
                    // ToBeRemoved rows stay as they are.
                    if (conflictingExclusivities.Contains(exclusivity))
                    {
                        // Lazy query over Exclusivities, evaluated by the foreach below.
                        var sameModuleAndCountry = Exclusivities.Where(e => e.Exclusivity.Country == exclusivity.Exclusivity.Country && e.Exclusivity.Module == exclusivity.Exclusivity.Module);

                        var toBeRemoved = new List<ExclusivityEx>();

                        foreach (var item in sameModuleAndCountry)
                        {
                            switch (item.CurrentStatus)
                            {
                                case ExclusivityEx.Status.InDatabase:
                                    item.CurrentStatus = ExclusivityEx.Status.Overriden;
                                    item.ExclusivityThatOverrides = exclusivity;
                                    break;
                                case ExclusivityEx.Status.NewlyAdded:
                                    toBeRemoved.Add(item);
                                    break;
                                case ExclusivityEx.Status.Overriden:
                                    item.ExclusivityThatOverrides = exclusivity;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Removal waits until after the loop because sameModuleAndCountry
                        // enumerates Exclusivities, and removing during that enumeration would
                        // break it.
                        toBeRemoved.ForEach(e => Exclusivities.Remove(e));
                    }

                    Exclusivities.Add(exclusivity);
                }
                IsBusy = false;
                // Row status changes do not notify these derived properties, so they are raised
                // once after the whole batch.
                RaisePropertyChanged("Exclusivities");
                RaisePropertyChanged("IsAnyChangeMade");
                RaisePropertyChanged("SelectedExclusivity");
            });

            // Removing a NewlyAdded row drops it and returns any rows it had overridden to
            // InDatabase, undoing the override. Stored or overridden rows become ToBeRemoved, and
            // ToBeRemoved rows are left as they are.
            RemoveExclusivityCommand = new RelayCommand(() =>
            {
                var exclusivity = SelectedExclusivity;
                if (exclusivity == null)
                    return;

                switch (exclusivity.CurrentStatus)
                {
                    case ExclusivityEx.Status.NewlyAdded:
                        Exclusivities.Remove(exclusivity);

                        // Only properties of the rows change here, not the collection, so
                        // enumerating Exclusivities stays valid.
                        foreach (var item in Exclusivities.Where(e => e.ExclusivityThatOverrides == exclusivity))
                        {
                            item.ExclusivityThatOverrides = null;
                            item.CurrentStatus = ExclusivityEx.Status.InDatabase;
                        }
                        break;
                    case ExclusivityEx.Status.InDatabase:
                    case ExclusivityEx.Status.Overriden:
                        exclusivity.CurrentStatus = ExclusivityEx.Status.ToBeRemoved;
                        break;
                    default:
                        break;
                }

                RaisePropertyChanged("Exclusivities");
                RaisePropertyChanged("IsAnyChangeMade");
                RaisePropertyChanged("SelectedExclusivity");
            });

            // Saves rows in list order. NewlyAdded rows are created on the server, and the rows
            // they override leave the list; the only server call there is the create. ToBeRemoved
            // rows are deleted on the server and then dropped. InDatabase and Overriden rows send
            // nothing.
            FinishCommand = new RelayCommand(async () =>
            {
                IsBusy = true;
                try
                {
                    // The loop runs over a snapshot because Exclusivities is changed inside it.
                    var copy = new List<ExclusivityEx>(Exclusivities);
                    foreach (var exclusivity in copy)
                    {
                        switch (exclusivity.CurrentStatus)
                        {
                            case ExclusivityEx.Status.NewlyAdded:
                                await supplierService.CreateOrUpdateExclusivity(exclusivity.Exclusivity);
                                foreach (var toBeRemovedEx in copy.Where(e => e.ExclusivityThatOverrides == exclusivity))
                                {
                                    Exclusivities.Remove(toBeRemovedEx);
                                }
                                // After a successful create the row counts as stored, so a retry
                                // after a later failure does not send it again.
                                exclusivity.CurrentStatus = ExclusivityEx.Status.InDatabase;
                                break;
                            case ExclusivityEx.Status.ToBeRemoved:
                                await supplierService.RemoveExclusivity(exclusivity.Exclusivity);
                                Exclusivities.Remove(exclusivity);
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (EvvanorException)
                {
                    IsBusy = false;
                    return;
                }

                IsBusy = false;
                await navigationService.GoBack(Key);
            });
        }

        /// <summary>
        /// Explicit interface members pass straight through to the BaseViewModel implementations.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        Contracts.NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
    }

    /// <summary>
    /// First wizard step: lists the modules the supplier may grant and writes the chosen IDs into
    /// the caller's ExclusivityProductsModel.
    /// </summary>
    public class ExclusivityProductsViewModel : BaseViewModel, IViewModel
    {
        /// <summary>
        /// A module ID with its localized name and a selection flag bound to the list.
        /// </summary>
        public class Product : GalaSoft.MvvmLight.ObservableObject
        {
            public int Id { get; set; }
            public string Name { get; set; }
            private bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }

            public Product(int id, string name)
            {
                Id = id;
                Name = name;
            }
        }

        ObservableCollection<Product> _products;
        Product _selectedProduct;

        INavigationService navigationService;
        Common.Services.IDialogService dialogService;
        Contracts.AppSupplier.ISupplierService supplierService;
        /// <summary>
        /// Only resolves the dialog service. Navigation, the supplier service and the commands stay
        /// unset, and the instance is not registered.
        /// </summary>
        public ExclusivityProductsViewModel() : base()
        {
            dialogService = InstanceFactory.GetInstance<Common.Services.IDialogService>();
        }

        public ExclusivityProductsViewModel(INavigationService navigationService, Common.Services.IDialogService dialogService, Contracts.AppSupplier.ISupplierService supplierService)
            : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.supplierService = supplierService;

            InitializeCommands();
            RegisterMe(this);
        }

        public string Title
        {
            get
            {
                return dialogService.GetText("chooseProduct");
            }
        }

        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public RelayCommand BackCommand
        {
            get;
            set;
        }

        public RelayCommand FinishCommand
        {
            get;
            set;
        }

        public RelayCommand<Product> ChooseProductCommand
        {
            get;
            set;
        }

        private bool _isBusy;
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

        /// <summary>
        /// This is the caller's object; writing ModuleIds or CanceledEdit into it is how the result
        /// reaches AddExclusivityCommand.
        /// </summary>
        private ExclusivityProductsModel _model;
        public ExclusivityProductsModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public ObservableCollection<Product> Products
        {
            get
            {
                if (_products == null)
                {
                    _products = new ObservableCollection<Product>();
                }

                return _products;
            }
            set
            {
                _products = value;
                RaisePropertyChanged("Products");
                // Availability depends on the list, so replacing the list re-raises it.
                RaisePropertyChanged("IsAnyProductAvailable");
            }
        }

        public Product SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                _selectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
                RaisePropertyChanged("IsAnyProductSelected");
            }
        }

        public bool IsAnyProductSelected
        {
            get
            {
                // Reads each product's IsSelected flag. Products do not raise this on change, so
                // it refreshes only when SelectedProduct or the list changes.
                return Products.Any(p => p.IsSelected);
            }
        }

        public bool IsAnyProductAvailable
        {
            get
            {
                return Products.Any();
            }
        }


        public void Initialize(object model, string visualStateName = null)
        {
            // Any other model, including null, throws, because the result can only be passed back
            // through this type.
            if (model is ExclusivityProductsModel)
                Model = model as ExclusivityProductsModel;
            else
                throw new EvvanorException("Invalid arguments when initializing exclusivity product view model.");

            fillProductsList(Model);
        }

        private void fillProductsList(ExclusivityProductsModel model)
        {
            if (model == null)
                return;

            var list = new List<Product>();

            // Uses the modules the supplier may grant, a different list from the AllowedModulesIDs
            // used when loading exclusivities.
            foreach (var moduleAllowed in supplierService.LoggedInSupplier.AllowedToGrantExclusivityModulesIDs)
            {
                var productName = dialogService.GetText($"product{moduleAllowed}Name");
                list.Add(new Product(moduleAllowed, productName));
            }

            // Replacing the whole list raises IsAnyProductAvailable through the setter, and
            // earlier selections are discarded.
            Products = new ObservableCollection<Product>(list);
            RaisePropertyChanged("IsAnyProductSelected");
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // The cancel flag tells the awaiting wizard to abort.
                Model.CanceledEdit = true;
                await navigationService.GoBack(Key);
            });

            FinishCommand = new RelayCommand(async () =>
            {
                // Selected IDs in list order. If nothing is selected the list is empty and the
                // caller creates no rows.
                Model.ModuleIds = Products.Where(p => p.IsSelected).Select(p => p.Id).ToList();
                await navigationService.GoBack(Key);
            });

            // A single tap marks the product and finishes at once, along with any products already
            // checked.
            ChooseProductCommand = new RelayCommand<Product>(product =>
            {
                product.IsSelected = true;
                FinishCommand.Execute(null);
            });
        }

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        Contracts.NavigationKeys IViewModel.Key
        {
            get
            {
                return base.Key;
            }
        }
    }

    /// <summary>
    /// Result object shared between the exclusivities wizard and the product step. ModuleIds stays
    /// null until the product step finishes.
    /// </summary>
    public class ExclusivityProductsModel
    {
        public List<int> ModuleIds { get; set; }

        /// <summary>
        /// Set only by the product step's Back command and never reset, so each wizard run creates
        /// a new model.
        /// </summary>
        public bool CanceledEdit { get; set; }

        public ExclusivityProductsModel() {}
    }
}
