/*
 * Turns an admin's subscription into an editable inventory of patient panel instances and builds
 * an order from the changes made to it. Initialize stores the model, and fillInventory wraps each
 * subscribed instance in a PatientPanelInstanceEx. The commands then add instances, modules, extra
 * days or later ActiveTo dates to that collection, or remove them, mostly acting on
 * SelectedPatientPanelInstance. OrderedProducts builds a fresh product list from the pending
 * changes on every read, and FinishCommand copies it into Model.GeneratedOrder. Commands exist
 * only after the three-service constructor has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.Common;
using Evvanor.Common.Services;
using System.Threading.Tasks;
using Evvanor.VR.Contracts.AppDistributor;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// Holds the pending order as state spread across the wrapped instances (new instances, new
    /// modules, ActiveToModified) plus two day counters, so OrderedProducts can rebuild the order
    /// at any time instead of storing it.
    /// </summary>
    public class AdminInventoryViewModel : BaseViewModel, IViewModel
    {
        #region members

        /// <summary>
        /// This and distributorService stay null when the parameterless constructor is used, so
        /// commands and distributor lookups need the three-service constructor.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private IDistributorService distributorService;
        private bool _isBusy = false;
        private AdminInventoryModel _model;
        private ObservableCollection<PatientPanelInstanceEx> _inventoryPatientPanelInstances;
        /// <summary>
        /// Written as a side effect of every OrderedProducts read rather than by the commands
        /// themselves.
        /// </summary>
        private bool _isAnyModificationDone = false;
        /// <summary>
        /// Grows in steps of 100 through AddHomeTherapyTimeCommand and is reset to 0 by
        /// FinishCommand and ClearOrderCommand.
        /// </summary>
        private int _orderedHomeTherapyDays = 0;
        private int _orderedFaceRecognitionDays = 0;
        private double _orderTotalPrice;
        private PatientPanelInstanceEx _selectedPatientPanelInstance;

        #endregion

        #region constructor

        /// <summary>
        /// Builds a sample admin and distributor and pre-selects an instance. InitializeCommands is
        /// not called here, so every command property stays null on this instance.
        /// </summary>
        public AdminInventoryViewModel() // this is used only to initialize mockup views
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            Admin admin = new Admin();
            admin.ID = "1";
            admin.Country = "PL";
            // The subscription is parsed from inline XML; the first two ActiveTo values are
            // computed from UtcNow, so those instances stay 10 and 3 months from expiry whenever
            // this runs, while the third uses a fixed timestamp.
            admin.Subscription = new Subscription("<Subscription>\r\n" +
                                                  "<PatientPanelInstances>\r\n" +
                                                  "<PatientPanelInstance GlobalId=\"236fb2d0-3fa9-40d7-81f4-967e5f8384b0\" ActiveHardwareId=\"b5xi7u212qvg\" MachineName=\"KINECT-PC\" ActiveTo=\"" + DateTime.UtcNow.AddMonths(10).ToString("o") + "\">\r\n" +
                                                  "<ModuleIds>\r\n" +
                                                  "<int>4</int>\r\n<int IsDemo=\"true\">5</int>\r\n" +
                                                  "</ModuleIds>\r\n" +
                                                  "<AwaitingPayments/>\r\n" +
                                                  "</PatientPanelInstance>\r\n" +
                                                  "<PatientPanelInstance GlobalId=\"926fb2d0-3fa9-40d7-81f4-967e5f8384b0\" ActiveHardwareId=\"fbxi7u212qvg\" MachineName=\"MACHINEII\" ActiveTo=\"" + DateTime.UtcNow.AddMonths(3).ToString("o") + "\">\r\n" +
                                                  "<ModuleIds>\r\n" +
                                                  "<int>3</int>\r\n" +
                                                  "</ModuleIds>\r\n" +
                                                  "<AwaitingPayments />\r\n" +
                                                  "</PatientPanelInstance>\r\n" +
                                                  "<PatientPanelInstance GlobalId=\"226fb2d0-3fa9-40d7-81f4-967e5f8384b0\" ActiveHardwareId=\"bbxi7u212qvg\" MachineName=\"LAPTOP\" ActiveTo=\"2015-10-23T22:00:00+00:00\">\r\n" +
                                                  "<ModuleIds>\r\n" +
                                                  "<int>3</int>\r\n" +
                                                  "<int>4</int>\r\n" +
                                                  "<int>5</int>\r\n" +
                                                  "</ModuleIds>\r\n" +
                                                  "<AwaitingPayments />\r\n" +
                                                  "</PatientPanelInstance>\r\n" +
                                                  "</PatientPanelInstances>\r\n" +
                                                  "</Subscription>");
                                                  
            admin.HomeSubscriptionDaysLeft = 180;
            
            Distributor distributor = new Distributor();
            distributor.ID = "1";
            // Sample inventory in the same Product element shape that AddModuleCommand reads
            // through the distributor service.
            distributor.xInventory = "<xInventory>\r\n" +
                                    "<Product id=\"1\" days=\"1250\" licenses=\"5\" />\r\n" +
                                    "<Product id=\"2\" days=\"1250\" />\r\n" +
                                    "<Product id=\"3\" days=\"1250\" licenses=\"5\" />\r\n" +
                                    "<Product id=\"4\" days=\"1250\" licenses=\"5\" />\r\n" +
                                    "<Product id=\"5\" days=\"1250\" licenses=\"5\" />\r\n" +
                                    "<Product id=\"6\" days=\"1250\" licenses=\"5\" />\r\n" +
                                    "</xInventory>";
            AdminInventoryModel model = new AdminInventoryModel(admin, distributor);

            Model = model;
            // distributorService is null here, so IsDistributorPanelRunning is false and
            // fillInventory never reaches an await; the async method therefore finishes before
            // returning, and the collection is already filled when the next line reads it.
            fillInventory(this.Model);

            // FirstOrDefault returns null on an empty inventory, and the following calls would
            // then throw; the sample subscription always has instances.
            SelectedPatientPanelInstance = InventoryPatientPanelInstances.FirstOrDefault();

            // AddNewModule skips an id the instance already holds, so only ids missing from this
            // instance's parsed modules end up as new modules.
            SelectedPatientPanelInstance.AddNewModule(4, false, @"d");
            SelectedPatientPanelInstance.AddNewModule(3, false, @"d");
            // AddNewModule only notifies on the instance itself, so the view model raises its own
            // notifications for the selection and the recomputed order.
            this.RaisePropertyChanged("SelectedPatientPanelInstance");
            this.RaisePropertyChanged("OrderedProducts");
        }

        public AdminInventoryViewModel(INavigationService navigationService, IDialogService dialogService, IDistributorService distributorService) : base()
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.distributorService = distributorService;
            // Commands are created before RegisterMe, so they already exist by the time
            // registration happens.
            InitializeCommands();
            this.RegisterMe(this);
        }

        #endregion

        #region commands

        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public RelayCommand AddPatientPanelInstanceOnlineCommand { get; set; }
        public RelayCommand AddPatientPanelInstanceOfflineCommand { get; set; }
        public RelayCommand AddModuleCommand { get; set; }
        public RelayCommand AddHomeTherapyTimeCommand { get; set; }
        public RelayCommand AddFaceRecognitionTimeCommand { get; set; }
        public RelayCommand ChangeActiveToCommand { get; set; }
        public RelayCommand<Module> RemoveModuleCommand { get; set; }
        public RelayCommand<Guid> RemovePatientPanelInstanceCommand { get; set; }
        public RelayCommand ClearOrderCommand { get; set; }

        #endregion

        #region properties

        #region general

        public string Title
        {
            get
            {
                return dialogService.GetText("inventory");
            }
        }

        public string SubTitle
        {
            get
            {
                // Guards bindings that evaluate before Initialize has supplied a model.
                if (this.Model == null)
                {
                    return "";
                }
                else
                {
                    return Model.Admin.InstitutionName;
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// The setter also raises FaceRecognitionDaysLeft because that value is derived from
        /// Model.Admin.
        /// </summary>
        public AdminInventoryModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                this.RaisePropertyChanged("Model");
                this.RaisePropertyChanged("FaceRecognitionDaysLeft");
            }
        }

        public bool IsDistributorPanelRunning
        {
            get
            {
                // The null-conditional makes this false when no service was injected, which sends
                // fillInventory down the branch that needs no server calls.
                return distributorService?.LoggedInDistributor != null;
            }
        }

        /// <summary>
        /// Requires the exact runtime type AdminInventoryModel: a derived type throws
        /// EvvanorException, and a null argument throws NullReferenceException from GetType. The
        /// inventory fill is started without waiting for it to finish.
        /// </summary>
        public void Initialize(object model, string visualStateName = null)
        {
            if (model.GetType() == typeof(AdminInventoryModel))
            {
                this.Model = (AdminInventoryModel)model;
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing admin inventory view model.");
            }
            fillInventory(this.Model);
        }

        /// <summary>
        /// async void, so callers cannot await it; IsBusy marks the fill while it runs. The new
        /// instances are built in a local collection and assigned once at the end, so bindings
        /// never see a partly built list.
        /// </summary>
        private async void fillInventory(AdminInventoryModel model)
        {
            // A missing model, admin or subscription leaves the existing collection untouched and
            // IsBusy unchanged.
            if (model == null || model.Admin?.Subscription == null)
            {
                return;
            }

            IsBusy = true;
            ObservableCollection<PatientPanelInstanceEx> list = new ObservableCollection<PatientPanelInstanceEx>();
            // OrderBy on a bool puts false first, so online instances are listed before offline
            // ones, and the original order is kept within each group.
            foreach (PatientPanelInstance ppi in model.Admin.Subscription.PatientPanelInstances.OrderBy(e => e.IsOfflineLicense))
            {
                PatientPanelInstanceEx ppiEx;
                // Module visibility is computed only in the distributor panel; otherwise every
                // module stays visible through the default map.
                if (this.IsDistributorPanelRunning)
                {
                    Dictionary<int, bool> modulesVisibility;
                    try
                    {
                        // An EvvanorException from any instance abandons the whole fill, leaving
                        // the previous collection in place and clearing IsBusy.
                        modulesVisibility = await getModulesVisibility(ppi.Modules);
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }
                    ppiEx = new PatientPanelInstanceEx(ppi, modulesVisibility);
                }
                else
                {
                    ppiEx = new PatientPanelInstanceEx(ppi);
                }
                list.Add(ppiEx);
            }
            InventoryPatientPanelInstances = list;
            IsBusy = false;
        }

        public ObservableCollection<PatientPanelInstanceEx> InventoryPatientPanelInstances
        {
            // Lazily creates an empty collection, so this getter never returns null and the
            // commands can add to it before any fill.
            get
            {
                if (_inventoryPatientPanelInstances == null)
                {
                    _inventoryPatientPanelInstances = new ObservableCollection<PatientPanelInstanceEx>();
                }
                return _inventoryPatientPanelInstances;
            }
            set
            {
                // Replacing the collection also changes the two derived flags, so their
                // notifications are raised here.
                _inventoryPatientPanelInstances = value;
                this.RaisePropertyChanged("InventoryPatientPanelInstances");
                this.RaisePropertyChanged("AreThereAnyPatientPanelInstances");
                this.RaisePropertyChanged("IsAnyPatientPanelInstanceSelected");
            }
        }

        public bool AreThereAnyPatientPanelInstances
        {
            get
            {
                return InventoryPatientPanelInstances.Count > 0;
            }
        }

        public bool IsAnyPatientPanelInstanceSelected
        {
            get
            {
                return SelectedPatientPanelInstance != null;
            }
        }

        public bool IsAnyModificationDone
        {
            get
            {
                return _isAnyModificationDone;
            }
            set
            {
                _isAnyModificationDone = value;
                this.RaisePropertyChanged("IsAnyModificationDone");
            }
        }

        public bool IsOfflineServerActivated
        {
            get
            {
                // Also true while no model or admin is loaded; for example,
                // OfflineServerHardwareId 0 gives false, and any other value gives true.
                return Model == null || Model.Admin == null || Model.Admin.OfflineServerHardwareId != 0;
            }
        }

        public int FaceRecognitionDaysLeft
        {
            get
            {
                if (Model?.Admin == null)
                {
                    return 0;
                }

                // The cast truncates toward zero and Math.Max clamps negatives. For example, 2.9
                // days left gives 2, and an expiry 5 days ago gives 0.
                int daysLeft = (int)(Model.Admin.FaceRecognitionActiveTo - DateTime.UtcNow).TotalDays;
                return Math.Max(0, daysLeft);
            }
        }

        /// <summary>
        /// The setter raises no notification; callers raise OrderedProducts (and ClearOrderCommand
        /// raises this name) themselves.
        /// </summary>
        public int OrderedHomeTherapyDays
        {
            get
            {
                return _orderedHomeTherapyDays;
            }
            set
            {
                _orderedHomeTherapyDays = value;
            }
        }

        public int OrderedFaceRecognitionDays
        {
            get
            {
                return _orderedFaceRecognitionDays;
            }
            set
            {
                _orderedFaceRecognitionDays = value;
            }
        }

        /// <summary>
        /// Rebuilt from scratch on each read, so raising "OrderedProducts" is what refreshes the
        /// order. Instance charges are grouped into one PPIProduct per licence type, and module
        /// charges into one PPIModuleProduct per module id, licence type and demo flag. Each group
        /// holds (GlobalId, pack) targets.
        /// </summary>
        public ObservableCollection<Product> OrderedProducts
        {
            get
            {
                var list = new ObservableCollection<Product>();

                // For an offline instance, pack is 1 only if it is new. For an online instance,
                // pack is the number of extension days. A new online instance has ActiveTo
                // MinValue, so its extension is measured from today: one year ahead gives a pack
                // of 365 or 366.
                void addOrUpdatePatientPanelInstance(PatientPanelInstanceEx ppi)
                {
                    int pack;
                    if (ppi.LicenseType == LicenceType.Offline)
                    {
                        pack = ppi.IsNewlyAdded ? 1 : 0;
                    }
                    else // Online
                    {
                        pack = ppi.IsActiveToModifiedChanged ? ppi.DaysActiveToExtended : 0;
                    }
                    if (pack > 0)
                    {
                        Tuple<Guid, int> target = new Tuple<Guid, int>(ppi.GlobalId, pack);
                        // SingleOrDefault cannot throw here, because a PPIProduct is only created
                        // when none exists for that licence type.
                        var ppiProduct = list.OfType<PPIProduct>().SingleOrDefault(prod => prod.Type == ppi.LicenseType);
                        if (ppiProduct == null)
                        {
                            list.Add(new PPIProduct(ppi.LicenseType, target));
                        }
                        else
                        {
                            ppiProduct.TargetPPIs.Add(target);
                        }
                    }
                }

                void addOrUpdateModules(PatientPanelInstanceEx ppi)
                {
                    // Remaining days count only for existing online instances, and negative
                    // DaysLeft is clamped to 0.
                    int ppiDaysLeft = ppi.LicenseType == LicenceType.Online && !ppi.IsNewlyAdded ?
                        Math.Max(ppi.DaysLeft, 0) :
                        0;

                    foreach (var module in ppi.Modules)
                    {
                        int pack;
                        if (ppi.LicenseType == LicenceType.Offline)
                        {
                            pack = module.IsNewlyAdded ? 1 : 0;
                        }
                        else // Online
                        {
                            // An online module pays for the extension plus, if it is new, the days
                            // the instance already has left. For example, with 50 days left and a
                            // 30-day extension, an existing module gives 30 and a newly added
                            // module gives 80.
                            pack = (ppi.IsActiveToModifiedChanged ? ppi.DaysActiveToExtended : 0) + (module.IsNewlyAdded ? ppiDaysLeft : 0);
                        }
                        if (pack > 0)
                        {
                            Tuple<Guid, int> target = new Tuple<Guid, int>(ppi.GlobalId, pack);
                            // The match includes the demo flag, so a demo and a full version of
                            // the same module id become separate products.
                            var moduleProduct = list.OfType<PPIModuleProduct>().SingleOrDefault(prod => 
                                prod.Id == module.Id && 
                                prod.Type == ppi.LicenseType &&
                                prod.IsDemo == module.IsDemo);
                            if (moduleProduct == null)
                            {
                                list.Add(new PPIModuleProduct(module.Id, ppi.LicenseType, module.IsDemo, target));
                            }
                            else
                            {
                                moduleProduct.TargetPPIs.Add(target);
                            }
                        }
                    }
                }

                foreach (PatientPanelInstanceEx ppi in InventoryPatientPanelInstances)
                {
                    addOrUpdatePatientPanelInstance(ppi);
                    addOrUpdateModules(ppi);
                }
                // The day counters are added last as standalone products, and only when positive.
                if (OrderedHomeTherapyDays > 0)
                {
                    list.Add(new HomeTherapyProduct(UserType.Admin, OrderedHomeTherapyDays)); 
                }
                if (OrderedFaceRecognitionDays > 0)
                {
                    list.Add(new FaceRecognitionProduct(OrderedFaceRecognitionDays));
                }

                // A read with no pending changes clears the modification flag as well as setting
                // it.
                IsAnyModificationDone = list.Any();
                return list;
            }
        }

        public double OrderTotalPrice
        {
            get
            {
                return _orderTotalPrice;
            }
            set
            {
                _orderTotalPrice = value;
                this.RaisePropertyChanged("OrderTotalPrice");
            }
        }

        public PatientPanelInstanceEx SelectedPatientPanelInstance
        {
            get
            {
                return _selectedPatientPanelInstance;
            }
            set
            {
                _selectedPatientPanelInstance = value;
                this.RaisePropertyChanged("SelectedPatientPanelInstance");
                this.RaisePropertyChanged("IsAnyPatientPanelInstanceSelected");
                // Raised because the order view follows the selection even though the product list
                // does not depend on it.
                this.RaisePropertyChanged("OrderedProducts");
            }
        }

        #endregion

        #endregion

        #region commands

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // Reads OrderedProducts again, so the order reflects the state at the moment of
            // finishing. If checkOrder fails, the order is withdrawn and the user stays on the
            // view. On success the order stays on the model and only the two counters are reset,
            // silently, before navigating back.
            FinishCommand = new RelayCommand(async () =>
            {
                this.Model.GeneratedOrder = new Order()
                {
                    VendorType = UserType.Distributor,
                    VendorId = Model.Distributor.ID,
                    ClientType = UserType.Admin,
                    ClientId = this.Model.Admin.ID,
                    ClientName = Model.Admin.InstitutionName ?? string.Empty,
                    Products = OrderedProducts
                };
                if (!checkOrder())
                {
                    await dialogService.ShowMessage("orderContainsEmptyPPI", string.Empty, true);
                    this.Model.GeneratedOrder = null;
                    return;
                }
                OrderedHomeTherapyDays = 0;
                OrderedFaceRecognitionDays = 0;
                await navigationService.GoBack(Key);
            });

            AddPatientPanelInstanceOnlineCommand = new RelayCommand(() =>
            {
                // ActiveTo MinValue is what marks the instance as newly added. ActiveToModified
                // one year after today's UTC date makes it online and yields a year of extension
                // days in OrderedProducts.
                PatientPanelInstanceEx ppi = new PatientPanelInstanceEx(Guid.NewGuid(), "", "", DateTime.MinValue, "", new List<Module>());
                ppi.ActiveToModified = DateTime.UtcNow.Date.AddYears(1);
                InventoryPatientPanelInstances.Add(ppi);
                // The lookup by GlobalId finds the instance just added, since the id is freshly
                // generated.
                SelectedPatientPanelInstance = InventoryPatientPanelInstances.FirstOrDefault(p => p.GlobalId == ppi.GlobalId);
                this.RaisePropertyChanged("OrderedProducts");
                this.RaisePropertyChanged("AreThereAnyPatientPanelInstances");
            });

            AddPatientPanelInstanceOfflineCommand = new RelayCommand(() =>
            {
                // ActiveToModified MaxValue makes IsOfflineLicense true, so OrderedProducts
                // charges this instance a pack of 1.
                PatientPanelInstanceEx ppi = new PatientPanelInstanceEx(Guid.NewGuid(), "", "", DateTime.MinValue, "", new List<Module>());
                ppi.ActiveToModified = DateTime.MaxValue;
                InventoryPatientPanelInstances.Add(ppi);
                SelectedPatientPanelInstance = InventoryPatientPanelInstances.FirstOrDefault(p => p.GlobalId == ppi.GlobalId);
                this.RaisePropertyChanged("OrderedProducts");
                this.RaisePropertyChanged("AreThereAnyPatientPanelInstances");
            });

            // Requires a selected instance. The edit checks mirror CanEdit. Each available module
            // is checked with the distributor service one at a time, and any EvvanorException ends
            // the command silently after clearing IsBusy.
            AddModuleCommand = new RelayCommand(async () =>
            {
                if (SelectedPatientPanelInstance.IsAwaitingPayment)
                {
                    await dialogService.ShowMessage("orderAwaiting", "instanceCannotBeEdited", true);
                    return;
                }
                if (SelectedPatientPanelInstance.HasSubscriptionPlan)
                {
                    await dialogService.ShowMessage("determinedBySubscriptionPlan", "instanceCannotBeEdited", true);
                    return;
                }
                PatientPanelInstanceEx ppi = SelectedPatientPanelInstance;
                IsBusy = true;
                ObservableCollection<ModuleSelectorModel.ModuleEx> modules = new ObservableCollection<ModuleSelectorModel.ModuleEx>();
                foreach (Module module in Module.AllAvailableModules)
                {
                    try
                    {
                        if (!await distributorService.CanModuleBeSold(module.Id, Model.Admin.Country))
                        {
                            continue;
                        }
                    }
                    catch (EvvanorException)
                    {
                        IsBusy = false;
                        return;
                    }

                    // Modules whose id the instance already has are not offered, whatever their
                    // demo flag.
                    if (!ppi.Modules.Any(m => m.Id == module.Id))
                    {
                        var moduleEx = new ModuleSelectorModel.ModuleEx(module.XModule, module.IsDemo);
                        if (ppi.IsOfflineLicense)
                        {
                            // Licence stock comes from the logged-in distributor's XInventory; two
                            // Product elements with the same id would make SingleOrDefault throw
                            // InvalidOperationException.
                            var xDistributorProduct = distributorService.LoggedInDistributor.XInventory.Elements("Product").SingleOrDefault(product => product.Attribute("id").Value == module.Id.ToString());
                            XAttribute xProductLicenses = null;
                            if (xDistributorProduct != null)
                            {
                                // Demo modules read the licensesDemo attribute, and full modules
                                // read licenses.
                                xProductLicenses = module.IsDemo ?  xDistributorProduct.Attribute("licensesDemo") : xDistributorProduct.Attribute("licenses");
                            }
                            // The explicit XAttribute-to-int conversion parses the text. For
                            // example, licenses="5" gives false, while "0" or a missing product or
                            // attribute gives true.
                            moduleEx.HasNoLicensesInInventory = xProductLicenses != null ? (int)xProductLicenses <= 0 : true;
                        }

                        // Full modules are offered to every instance, but demo modules only to
                        // instances that are not online.
                        if (!moduleEx.IsDemo || !ppi.IsOnlineLicense) // demo modules only for offline licence
                        {
                            modules.Add(moduleEx);
                        }
                    }
                }
                // Also reached when every module was filtered out as not sellable, not only when
                // all are already added.
                if (modules.Count == 0)
                {
                    await dialogService.ShowMessage("allAvailableModulesAreAlreadyAdded", "info", true);
                    IsBusy = false;
                    return;
                }
                ModuleSelectorModel model = new ModuleSelectorModel(modules);
                // Waits until the selector view returns. The instance captured earlier is then
                // reselected, in case the selection changed while the selector was open.
                await navigationService.AwaitableNavigate("SharedViews/ModuleSelectorView.xaml", model, Key);
                SelectedPatientPanelInstance = ppi;
                if (model.SelectedModules != null)
                {
                    foreach (ModuleSelectorModel.ModuleEx module in model.SelectedModules)
                    {
                        // Null when no distributor is logged in; it becomes the new module's owner
                        // id.
                        string distributorId = this.distributorService?.LoggedInDistributor?.ID;
                        ppi.AddNewModule(module.Id, module.IsDemo, distributorId);
                    }
                    this.RaisePropertyChanged("SelectedPatientPanelInstance");
                    this.RaisePropertyChanged("OrderedProducts");
                }
                IsBusy = false;
            });

            AddHomeTherapyTimeCommand = new RelayCommand(() =>
            {
                OrderedHomeTherapyDays += 100;
                this.RaisePropertyChanged("OrderedProducts");
            });

            AddFaceRecognitionTimeCommand = new RelayCommand(() =>
            {
                OrderedFaceRecognitionDays += 100;
                this.RaisePropertyChanged("OrderedProducts");
            });

            // Uses the same edit checks as AddModuleCommand. Only a date later than the current
            // ActiveTo is stored, and DateTime.MinValue from the selector means nothing was
            // chosen.
            ChangeActiveToCommand = new RelayCommand(async () =>
            {
                if (SelectedPatientPanelInstance.IsAwaitingPayment)
                {
                    await dialogService.ShowMessage("orderAwaiting", "instanceCannotBeEdited", true);
                    return;
                }
                if (SelectedPatientPanelInstance.HasSubscriptionPlan)
                {
                    await dialogService.ShowMessage("determinedBySubscriptionPlan", "instanceCannotBeEdited", true);
                    return;
                }
                PatientPanelInstanceEx ppi = SelectedPatientPanelInstance;
                DateTime datetime = DateTime.Now;
                // The picker opens at the current expiry when that is still in the future,
                // otherwise at the local current time. For an offline instance (ActiveTo MaxValue)
                // it opens at MaxValue, so no later date can be stored.
                if (ppi.ActiveTo > DateTime.Now)
                {
                    // Rebuilding from Ticks keeps the instant but gives the value
                    // DateTimeKind.Unspecified.
                    datetime = new DateTime(ppi.ActiveTo.Ticks); 
                }
                DateSelectorModel model = new DateSelectorModel(datetime);
                await navigationService.AwaitableNavigate("SharedViews/DateSelectorView.xaml", model, Key);
                if (model.Date != DateTime.MinValue)
                {
                    if (model.Date > ppi.ActiveTo)
                    {
                        ppi.ActiveToModified = model.Date;
                    }
                }
                this.RaisePropertyChanged("SelectedPatientPanelInstance");
                this.RaisePropertyChanged("OrderedProducts");
            });

            // The module is matched on id and demo flag. Pending additions are simply dropped from
            // the instance. Stored modules need the edit checks, a confirmation and a server call
            // before the local state changes.
            RemoveModuleCommand = new RelayCommand<Module>(async (Module module) =>
            {
                PatientPanelInstanceEx ppi = SelectedPatientPanelInstance;
                Module moduleToBeRemoved = ppi.Modules.FirstOrDefault(e => e.Id == module.Id && e.IsDemo == module.IsDemo);
                if (moduleToBeRemoved != null)
                {
                    // The second test looks at the first module with that id regardless of its
                    // demo flag.
                    if (ppi.IsNewlyAdded || ppi.Modules.Where(e => e.Id == module.Id).First().IsNewlyAdded)
                    {
                        ppi.Modules.Remove(moduleToBeRemoved);
                    }
                    else
                    {
                        if (ppi.IsAwaitingPayment)
                        {
                            await dialogService.ShowMessage("orderAwaiting", "instanceCannotBeEdited", true);
                            return;
                        }
                        if (SelectedPatientPanelInstance.HasSubscriptionPlan)
                        {
                            await dialogService.ShowMessage("determinedBySubscriptionPlan", "instanceCannotBeEdited", true);
                            return;
                        }
                        if (await dialogService.ShowYesNoMessage(moduleToBeRemoved.Name, "areYouSureToRemoveThisModule", false) == DialogResponse.No)
                        {
                            return;
                        }
                        try
                        {
                            IsBusy = true;
                            await distributorService.RemoveModuleFromSubscription(module.Id.ToString(), module.IsDemo, ppi.GlobalId.ToString(), Model.Admin.ID);
                            // Without an offline server, the module is removed locally, and an
                            // instance left with no modules is removed from the inventory too.
                            // With an offline server, the module is only flagged as awaiting
                            // deletion.
                            if (Model.Admin.OfflineServerHardwareId == 0)
                            {
                                Module toBeRemovedModule = ppi.Modules.FirstOrDefault(e => e.Id == moduleToBeRemoved.Id && e.IsDemo == moduleToBeRemoved.IsDemo);
                                ppi.Modules.Remove(toBeRemovedModule);
                                if (ppi.Modules.Count == 0)
                                {
                                    InventoryPatientPanelInstances.Remove(ppi);
                                }
                            }
                            else
                            {
                                ppi.MarkModuleAsAwaitingDeleted(module.Id, module.IsDemo);
                            }
                        }
                        catch (EvvanorException exception)
                        {
                            if (exception.Type == EvvanorExceptionType.ModuleAwaitingDelete)
                            {
                                ppi.MarkModuleAsAwaitingDeleted(module.Id, module.IsDemo);
                            }
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                    this.RaisePropertyChanged("Model");
                    this.RaisePropertyChanged("SelectedPatientPanelInstance");
                    this.RaisePropertyChanged("OrderedProducts");
                }
            });

            // Removes the instance locally without a server call or edit check. An unknown id
            // gives null, which Collection.Remove ignores.
            RemovePatientPanelInstanceCommand = new RelayCommand<Guid>((Guid globalId) =>
            {
                PatientPanelInstanceEx ppi = InventoryPatientPanelInstances.FirstOrDefault(p => p.GlobalId == globalId);
                InventoryPatientPanelInstances.Remove(ppi);
                this.RaisePropertyChanged("InventoryPatientPanelInstances");
                this.RaisePropertyChanged("AreThereAnyPatientPanelInstances");
                this.RaisePropertyChanged("OrderedProducts");
            });

            // The order of the steps matters: new instances are dropped first, so the module pass
            // only visits instances that remain, and only then are pending expiry changes cleared.
            ClearOrderCommand = new RelayCommand(() =>
            {
                this.deleteNewlyAddedInstances();
                this.deleteNewlyAddedModules();
                this.resetInstancesProlongedActiveTo();
                OrderedHomeTherapyDays = 0;
                OrderedFaceRecognitionDays = 0;
                this.RaisePropertyChanged("Model");
                this.RaisePropertyChanged("OrderedProducts");
                this.RaisePropertyChanged("OrderedHomeTherapyDays");
                this.RaisePropertyChanged("SelectedPatientPanelInstance");
                this.RaisePropertyChanged("OrderedFaceRecognitionDays");
            });
        }

        private void deleteNewlyAddedInstances()
        {
            // Assigning through the setter replaces the collection and raises its dependent
            // notifications. Instances with IsNewlyAdded true are the ones whose ActiveTo is
            // MinValue.
            InventoryPatientPanelInstances = new ObservableCollection<PatientPanelInstanceEx>(InventoryPatientPanelInstances.Where(x => x.IsNewlyAdded != true));
        }

        private void deleteNewlyAddedModules()
        {
            foreach (var ppi in InventoryPatientPanelInstances)
            {
                // The matching modules are copied into a separate collection first, because
                // removing from ppi.Modules while enumerating it would throw
                // InvalidOperationException.
                foreach (var module in new ObservableCollection<Module>(ppi.Modules.Where(x => x.IsNewlyAdded == true)))
                {
                    ppi.Modules.Remove(module);
                }
            }
        }

        private void resetInstancesProlongedActiveTo()
        {
            // Resetting to MinValue makes IsActiveToModifiedChanged false and turns a new offline
            // instance back into an online one; such instances are already gone by the time this
            // runs.
            foreach (PatientPanelInstanceEx ppi in InventoryPatientPanelInstances.Where(x => x.ActiveToModified != DateTime.MinValue))
            {
                ppi.ActiveToModified = DateTime.MinValue;
            }
        }

        private bool checkOrder()
        {
            // Fails when any newly added instance still has no modules; existing instances with no
            // modules pass.
            return InventoryPatientPanelInstances.Count(ppi => ppi.IsNewlyAdded && ppi.Modules.Count == 0) == 0;
        }

        /// <summary>
        /// Each module's visibility is awaited in turn, and two modules with the same id make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private async Task<Dictionary<int, bool>> getModulesVisibility(IEnumerable<Module> modules)
        {
            Dictionary<int, bool> modulesVisibility = new Dictionary<int, bool>();
            foreach (var module in modules)
            {
                modulesVisibility.Add(module.Id, await shouldModuleBeVisible(module));
            }
            return modulesVisibility;
        }

        private async Task<bool> shouldModuleBeVisible(Module module)
        {
            // A module owned by the logged-in distributor is always visible; otherwise it is
            // visible only if it can be sold in the admin's country. LoggedInDistributor must be
            // non-null, which fillInventory checks before calling.
            bool shouldBeVisible = module.OwnerDistributorId == this.distributorService.LoggedInDistributor.ID;
            if (!shouldBeVisible)
            {
                shouldBeVisible = await distributorService.CanModuleBeSold(module.Id, Model.Admin.Country);
            }

            return shouldBeVisible;
        }

        #endregion

        #region IViewModel

        /// <summary>
        /// The explicit interface members forward to the base class so the navigation framework
        /// reaches the base implementations.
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
            get
            {
                return base.Key;
            }
        }

        #endregion

        #region Extensions

        /// <summary>
        /// Adds pending-edit state to an instance. ActiveToModified holds a requested new expiry:
        /// MinValue means no change, and MaxValue marks a new offline instance. An ActiveTo of
        /// MinValue marks an instance created in this view.
        /// </summary>
        public class PatientPanelInstanceEx : PatientPanelInstance
        {
            private DateTime _activeToModified;
            private Dictionary<int, bool> _modulesVisibility;

            /// <summary>
            /// Deleted modules are passed separately, so Modules holds only live ones. The
            /// visibility map is then rebuilt from every module, deleted or not, with all set to
            /// visible.
            /// </summary>
            public PatientPanelInstanceEx(PatientPanelInstance ppi) : this(
                ppi.GlobalId, ppi.EndPoint, ppi.MachineName, ppi.ActiveTo, ppi.ActiveHardwareId, 
                ppi.Modules.Where(module => !module.IsDeleted).ToList(), 
                ppi.IsAwaitingPayment, ppi.Modules.Where(module => module.IsDeleted).ToList(),
                ppi.SubscriptionPlanId)
            {
                setDefaultModulesVisiblity(ppi.Modules.ToList());
            }

            /// <summary>
            /// Replaces the all-visible default with the map computed by the view model.
            /// </summary>
            public PatientPanelInstanceEx(PatientPanelInstance ppi, Dictionary<int, bool> modulesVisibility) : this(ppi)
            {
                _modulesVisibility = modulesVisibility;
            }

            public PatientPanelInstanceEx(Guid globalId, string endPoint, string machineName, DateTime activeTo, string activeHardwareId, List<Module> modules, bool isAwaitingPayment = false, List<Module> deletedModules = null, string subscriptionPlanId = null) :
                base(globalId, endPoint, machineName, activeTo, activeHardwareId, modules, isAwaitingPayment, deletedModules, subscriptionPlanId)
            {
                setDefaultModulesVisiblity(modules);
            }

            /// <summary>
            /// Built fresh on each read. A module id absent from the map counts as visible, so
            /// modules added later through AddNewModule are never masked.
            /// </summary>
            public ObservableCollection<ModuleEx> ModulesEx
            {
                get
                {
                    ObservableCollection<ModuleEx> list = new ObservableCollection<ModuleEx>();
                    foreach (Module module in base.Modules)
                    {
                        list.Add(new ModuleEx(module, !_modulesVisibility.ContainsKey(module.Id) || _modulesVisibility[module.Id]));
                    }
                    return list;
                }
            }

            public DateTime ActiveToModified
            {
                get
                {
                    return _activeToModified;
                }
                set
                {
                    _activeToModified = value;
                    this.RaisePropertyChanged("ActiveToModified");
                    this.RaisePropertyChanged("IsActiveToModifiedChanged");
                }
            }

            /// <summary>
            /// Only calendar dates are compared. For example, the same day at a different time
            /// counts as unchanged.
            /// </summary>
            public bool IsActiveToModifiedChanged
            {
                get
                {
                    if (this.ActiveToModified != DateTime.MinValue)
                    {
                        return this.ActiveToModified.Date != this.ActiveTo.Date;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Counts from the later of the current expiry and today's UTC date, and truncates to
            /// whole days. For example, an expiry 5 days ago and a new expiry 20 days from today
            /// gives 20. Callers here only use this when IsActiveToModifiedChanged is true.
            /// </summary>
            public int DaysActiveToExtended
            {
                get
                {
                    DateTime endDate = this.ActiveTo;
                    if (endDate == DateTime.MinValue || endDate < DateTime.UtcNow.Date)
                    {
                        endDate = DateTime.UtcNow.Date;
                    }
                    return (int)this.ActiveToModified.Subtract(endDate).TotalDays;
                }
            }

            public bool IsNewlyAdded
            {
                get
                {
                    return this.ActiveTo == DateTime.MinValue;
                }
            }

            /// <summary>
            /// Instances created in this view or awaiting payment never report expired; all others
            /// defer to the base class.
            /// </summary>
            public bool IsExpired
            {
                get
                {
                    if (this.IsNewlyAdded)
                        return false;
                    if (this.IsAwaitingPayment)
                        return false;
                    return base.IsExpired;
                }
            }

            public bool IsOnlineLicense
            {
                get
                {
                    // The exact complement of IsOfflineLicense: a MaxValue expiry, either stored
                    // or requested, makes the instance offline.
                    return this.ActiveTo != DateTime.MaxValue && this.ActiveToModified != DateTime.MaxValue;
                }
            }

            public bool IsOfflineLicense
            {
                get
                {
                    return this.ActiveTo == DateTime.MaxValue || this.ActiveToModified == DateTime.MaxValue;
                }
            }

            public bool CanRemoveModules
            {
                get
                {
                    // Resolves the shared service on every read; modules of existing online
                    // instances can never be removed under this rule.
                    return this.IsNewlyAdded || (InstanceFactory.GetInstance<ISharedService>().PanelType == UserType.Distributor && this.IsOfflineLicense);
                }
            }

            public bool CanEdit
            {
                get
                {
                    // Combines the same two conditions that AddModuleCommand and
                    // ChangeActiveToCommand check before editing.
                    return !this.IsAwaitingPayment && !this.HasSubscriptionPlan;
                }
            }

            public LicenceType LicenseType
            {
                get
                {
                    if (this.IsOnlineLicense)
                    {
                        return LicenceType.Online;
                    }
                    else // offilne
                    {
                        return LicenceType.Offline;
                    }
                }
            }

            /// <summary>
            /// Looks up the catalog entry matching both id and demo flag. Unknown pairs, and ids
            /// the instance already has under either flag, are ignored. The new module is flagged
            /// as newly added, which is what OrderedProducts and ClearOrderCommand look for.
            /// </summary>
            public void AddNewModule(int moduleId, bool isDemo, string distributorId)
            {
                Module moduleX = Module.AllAvailableModules.FirstOrDefault(e => e.Id == moduleId && e.IsDemo == isDemo);
                if (moduleX != null && !this.Modules.Any(e => e.Id == moduleId))
                {
                    this.Modules.Add(new Module(moduleX.XModule, distributorId, isDemo, isNewlyAdded: true, isDeleted: false));
                    this.RaisePropertyChanged("ModulesEx");
                }
            }

            /// <summary>
            /// FirstOrDefault returns null when no module matches the id and demo flag, and the
            /// next line then throws NullReferenceException.
            /// </summary>
            public void MarkModuleAsAwaitingDeleted(int moduleId, bool isDemo)
            {
                var module = this.Modules.FirstOrDefault(e => e.Id == moduleId && e.IsDemo == isDemo);
                module.IsDeleted = true;
                this.RaisePropertyChanged("HasAwaitingDeletedModules");
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException if the list holds two modules with the same
            /// id, such as a demo and a full version.
            /// </summary>
            private void setDefaultModulesVisiblity(List<Module> modules)
            {
                _modulesVisibility = new Dictionary<int, bool>();
                foreach (Module module in modules)
                {
                    _modulesVisibility.Add(module.Id, true);
                }
            }

            /// <summary>
            /// Rebuilds the module from its XModule and flags so a per-instance visibility can be
            /// attached.
            /// </summary>
            public class ModuleEx : Module
            {
                private bool _isVisible;

                public ModuleEx(Module module, bool isVisible) : base(module.XModule, module.OwnerDistributorId, module.IsDemo, module.IsNewlyAdded, module.IsDeleted)
                {
                    _isVisible = isVisible;
                }

                /// <summary>
                /// Hidden modules show a fixed mask instead of their name.
                /// </summary>
                public string Name
                {
                    get
                    {
                        if (!_isVisible)
                        {
                            return "**********";
                        }
                        return base.Name;
                    }
                }
                public bool BelongsToLoggedInDistributor
                {
                    get
                    {
                        // Resolves the service on every read. With no distributor logged in, the
                        // left side is null, so this is true only for modules that have no owner
                        // id.
                        return InstanceFactory.GetInstance<IDistributorService>().LoggedInDistributor?.ID == this.OwnerDistributorId;
                    }
                }
            }
        }
        #endregion
    }
}
