/*
 * Drives an order-details screen: it takes an OrderDetailModel wrapping an Order, builds one
 * OrderElement row per product, and copies the order's invoice, proforma, PO, comment and currency
 * fields into editable properties. Edits stay in the view model until FinishCommand writes them
 * back into the Order. BackCommand only flags the model as canceled. Validation is split between
 * the two types: this class checks the currency, each OrderElement checks its own unit price, and
 * HasErrors combines both. Row changes are relayed as "Value" and "HasErrors" notifications so the
 * order total and the error state refresh in the view.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using System.Globalization;
using Evvanor.Common;
using Evvanor.Common.Services;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// Reads order fields through _model, so the read-only properties return defaults (false, null,
    /// empty, DateTime.MinValue) until Initialize or FillWithFakeModel supplies a model.
    /// </summary>
    public class OrderDetailsViewModel : BaseViewModel, IViewModel, INotifyDataErrorInfo
    {
        private INavigationService navigationService;
        private IDialogService dialogService;

        #region Commands

        public RelayCommand BackCommand { get; set; }

        public RelayCommand FinishCommand { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Used by the Fake factories. It sets only the dialog service, so navigationService stays
        /// null, the commands are never created and no messenger registration happens.
        /// </summary>
        public OrderDetailsViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        /// <summary>
        /// Normal construction path. The commands capture navigationService, so it must be set
        /// before InitializeCommands runs.
        /// </summary>
        public OrderDetailsViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            // Commands
            InitializeCommands();

            // Messenger subscription
            this.RegisterMe<OrderDetailsViewModel>(this);
        }

        /// <summary>
        /// Builds a sample order with two online products, ids 3 and 4, for a design-time or test
        /// instance.
        /// </summary>
        public static OrderDetailsViewModel Fake()
        {
            OrderDetailsViewModel result = new OrderDetailsViewModel();

            Order order = new Order();
            PPIModuleProduct product = new PPIModuleProduct(3, LicenceType.Online, false, new Tuple<Guid, int>(Guid.Empty, 365));
            PPIModuleProduct productDemo = new PPIModuleProduct(4, LicenceType.Online, false, new Tuple<Guid, int>(Guid.Empty, 365));
            order.Products = new ObservableCollection<Product>() { product, productDemo };

            OrderDetailModel model = new OrderDetailModel(order);

            FillWithFakeModel(result, model);

            return result;
        }

        public static OrderDetailsViewModel Fake(OrderDetailModel model)
        {
            OrderDetailsViewModel result = new OrderDetailsViewModel();

            FillWithFakeModel(result, model);

            return result;
        }

        /// <summary>
        /// Assigning _model before LoadData matters, because LoadData reads _model.OrderDetail
        /// without a null check.
        /// </summary>
        public static void FillWithFakeModel(OrderDetailsViewModel viewModel, OrderDetailModel model)
        {
            viewModel._model = model;

            viewModel.LoadData();
        }

        #endregion

        #region Properties
        public string Title
        {
            // Returns null when there is no dialog service, because of the null-conditional call.
            get { return dialogService?.GetText("orderDetails"); }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }

        // Order info
        private OrderDetailModel _model;

        public bool IsOrderFromPatient
        {
            get { return _model == null ? false : _model.OrderDetail.ClientType == UserType.Patient; }
        }

        public string Client
        {
            get { return _model?.OrderDetail.ClientDescription; }
        }

        public string Vendor
        {
            get { return _model?.OrderDetail.VendorId; }
        }

        public string Status
        {
            get { return _model?.OrderDetail.Status.ToString(); }
        }

        /// <summary>
        /// Shows the order's own OrderValue string. Row price edits and currency changes only raise
        /// "Value" so the view reads it again; nothing here recomputes it.
        /// </summary>
        public string Value
        {
            get { return _model == null ? string.Empty : _model.OrderDetail.OrderValue; }
        }

		public DateTime Created
		{
			get { return _model == null ? DateTime.MinValue : _model.OrderDetail.Created; }
		}

		public DateTime StatusChanged
		{
			get { return _model == null ? DateTime.MinValue : _model.OrderDetail.LastStatusChanged; }
		}

		private string _invoiceNumber;
        public string InvoiceNumber
        {
            get { return _invoiceNumber; }
            set { _invoiceNumber = value; RaisePropertyChanged("InvoiceNumber"); }
        }

        private string _proformaNumber;
        public string ProformaNumber
        {
            get { return _proformaNumber; }
            set { _proformaNumber = value; RaisePropertyChanged("ProformaNumber"); }
        }

        private string _pONumber;
        public string PONumber
        {
            get { return _pONumber; }
            set { _pONumber = value; RaisePropertyChanged("PONumber"); }
        }

        private string _comments;
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; RaisePropertyChanged("Comments"); }
        }

        /// <summary>
        /// Setting this runs Validate on every change, including the assignment made by LoadData,
        /// so an invalid stored currency is flagged as soon as the order loads.
        /// </summary>
        private string _currency;
        public string Currency
        {
            get { return _currency;}
            set 
            {
                _currency = value; 
                RaisePropertyChanged("Currency");
                RaisePropertyChanged("Value");
				Validate();
			}
        }

        /// <summary>
        /// Rebuilt on each LoadData. The rows are subscribed through OrderElement_PropertyChanged
        /// so that any change inside a row raises the order-level notifications.
        /// </summary>
        private ObservableCollection<OrderElement> _orderElements;

        public ObservableCollection<OrderElement> OrderElements { get { return _orderElements; } }

        public string StatusName => _model?.OrderDetail.StatusName;

        private List<string> _currencyNames;
        /// <summary>
        /// Built lazily on first validation and then cached for the lifetime of the instance. The
        /// list can hold the same code many times, once for each culture that uses it; Contains is
        /// not affected by that.
        /// </summary>
        private List<string> CurrencyNames
        {
            get
            {
                if(_currencyNames == null)
                {
                    // Specific cultures only, because RegionInfo needs a region. Cultures whose
                    // LCID cannot produce a RegionInfo throw, and are mapped to null and dropped.
                    _currencyNames = CultureInfo.GetCultures(CultureTypes.AllCultures)
                                  .Where(c => !c.IsNeutralCulture)
                                  .Select(culture =>
                                  {
                                      try
                                      {
                                          return new RegionInfo(culture.LCID);
                                      }
                                      catch
                                      {
                                          return null;
                                      }
                                  })
                                  .Where(ri => ri != null)
                                  .Select(x => x.ISOCurrencySymbol)
                                  .ToList();
				}

                return _currencyNames;
			}
        }
		#endregion

        #region Initialize

        /// <summary>
        /// Accepts only an OrderDetailModel, including subclasses because of the "is" test.
        /// Anything else, null included, throws EvvanorException.
        /// </summary>
        public void Initialize(object orderDetails, string visualStateName = null)
        {
            if (orderDetails is OrderDetailModel)
            {
                _model = orderDetails as OrderDetailModel;

                LoadData();
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing add note view model.");
            }
        }

        #endregion

        #region Initialization

        private void InitializeCommands()
        {
            // Navigation
            BackCommand = new RelayCommand(async () =>
            {
                // Marks the edit as canceled for the caller that holds the same model. The edited
                // fields are not copied back, so the Order keeps its earlier values.
                _model.CanceledEdit = true;
                await navigationService.GoBack(this.Key);
            });

            // Navigation
            FinishCommand = new RelayCommand(async () =>
            {
                // Apply information
                _model.OrderDetail.InvoiceNumber = InvoiceNumber;
                _model.OrderDetail.ProformaNumber = ProformaNumber;
                _model.OrderDetail.PONumber = PONumber;
                _model.OrderDetail.Comments = Comments;
                _model.OrderDetail.Currency= Currency;

                // The copy above happens even while HasErrors is true. Unit prices are not copied
                // here because OrderElement already wrote them into each Product when they were
                // typed.
                await navigationService.GoBack(this.Key);
            });
        }

        #endregion
        #region Functionality
        /// <summary>
        /// Can run more than once. The old rows are unsubscribed first so that discarded rows stop
        /// raising Value and HasErrors on this instance.
        /// </summary>
        private void LoadData()
        {
            if (_orderElements != null)
            {
                foreach (var element in _orderElements)
                {
                    element.PropertyChanged -= OrderElement_PropertyChanged;
                }
            }

            _orderElements = new ObservableCollection<OrderElement>();

            // Row ids are 1-based and follow the product order. With three products the rows get
            // ids 1, 2 and 3.
            int i = 1;

            foreach ( var product in _model.OrderDetail.Products )
            {
                var orderElement = new OrderElement(i, product);
                _orderElements.Add(orderElement);
                i++;
                orderElement.PropertyChanged += OrderElement_PropertyChanged;
            }
            
            // These go through the setters, so each raises its own change notification. Setting
            // Currency also runs Validate before the batch of notifications below.
            InvoiceNumber = _model.OrderDetail.InvoiceNumber;
            ProformaNumber = _model.OrderDetail.ProformaNumber;
            PONumber = _model.OrderDetail.PONumber;
            Comments = _model.OrderDetail.Comments;
            Currency = _model.OrderDetail.Currency;

            RaisePropertyChanged("Client");
            RaisePropertyChanged("Vendor");
            RaisePropertyChanged("Status");
            RaisePropertyChanged("Value");
            RaisePropertyChanged("Created");
            RaisePropertyChanged("StatusChanged");
            RaisePropertyChanged("OrderElements");
            RaisePropertyChanged("StatusName");
            RaisePropertyChanged("IsOrderFromPatient");
			// Runs a second time so HasErrors is raised after every property has been refreshed.
			Validate();
        }
        /// <summary>
        /// Any property change in any row forwards these two names, whatever the property, so the
        /// total and the combined error state stay current.
        /// </summary>
        private void OrderElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("Value");
            RaisePropertyChanged("HasErrors");
		}
        #endregion
        #region IViewModel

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

        #region   INotifyDataErrorInfo
        /// <summary>
        /// Maps a property name to its messages. Only "Currency" is ever written, and its messages
        /// are empty strings, so the view can mark the field but has no text to show.
        /// </summary>
        private Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Trigger an ErrorsChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// True when the currency has an error, or when any row reports one. Row errors are not
        /// held in _validationErrors, so GetErrors never returns them.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (_validationErrors.Count > 0)
                {
					return true;
				}

                if (OrderElements != null)
                {
                    return OrderElements.Any(element => element.HasErrors);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns null both for a null or empty name and for a property without errors, instead of
        /// an empty sequence.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
                return null;

            return _validationErrors[propertyName];
        }

        /// <summary>
        ///     Validation rules:
        ///     1- Currency cannot be empty and must be a known currency symbol
        /// </summary>
        private void Validate()
        {
            // currency empty
            CheckIfEmptyAndSetResetValidationError(Currency, "Currency");

            // An empty currency was already flagged by the previous call, so this branch handles
            // only a non-empty code. For example, "XYZ" is not in CurrencyNames, so it gets a
            // second empty message.
            if (!string.IsNullOrEmpty(Currency) && !CurrencyNames.Contains(Currency))
            {
                AddValidationError("Currency", string.Empty);
			}

			// force UI refresh
			RaisePropertyChanged("HasErrors");
		}

        /// <summary>
        /// Each call replaces or clears the property's entry and so resets any earlier messages.
        /// That is why Validate can add to the entry afterwards without old errors piling up.
        /// </summary>
        private void CheckIfEmptyAndSetResetValidationError(string value, string propertyName)
        {
            if (string.IsNullOrEmpty(value))
            {
                _validationErrors[propertyName] = new List<string> { string.Empty };
                RaiseErrorsChanged(propertyName);
            }
            else
            {
                _validationErrors.Remove(propertyName);
                RaiseErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Adds to an existing entry, or creates one. ErrorsChanged is raised in both cases.
        /// </summary>
        private void AddValidationError(string propertyName, string message)
        {
            if (_validationErrors.ContainsKey(propertyName))
                _validationErrors[propertyName].Add(message);
            else
                _validationErrors[propertyName] = new List<string>() { message };
            RaiseErrorsChanged(propertyName);
        }
		#endregion
	}

    /// <summary>
    /// Passed in through Initialize. The caller keeps its reference and reads CanceledEdit and the
    /// updated OrderDetail after navigation returns.
    /// </summary>
    public class OrderDetailModel
    {
        public bool CanceledEdit { get; set; }

        public OrderDetailModel(Order orderDetails)
        {
            OrderDetail = orderDetails;
        }
        public Order OrderDetail { get; set; }
	}
}
