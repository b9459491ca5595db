/*
 * Lets a therapist order home-therapy time for a patient from the therapist's superior admin,
 * choosing among fixed day options and seeing the resulting end date. Initialize takes a
 * TransferHomeSubscriptionModel, refreshes the admin's remaining days and lets the option list be
 * built lazily from the patient's xInventory. CreateOrderCommand builds an Order with one
 * HomeTherapyProduct, lets the user complete it in OrderDetailsView, submits it and then shows the
 * orders view. Afterwards the patient's inventory and the admin's days are reloaded, and the
 * cached options are cleared so they rebuild against the new end date.
 */
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
	using Evvanor.Common;
	using Evvanor.Common.Services;
	using Evvanor.VR.Business.AppTherapist;
	using Evvanor.VR.Contracts;
	using Evvanor.VR.Contracts.AppAdmin;
	using Evvanor.VR.Contracts.AppTherapist;
	using Evvanor.VR.ViewModel.ViewModels;
	using Evvanor.VR.WebServicesClient.Server;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Command;
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Threading.Tasks;

	public class TransferHomeSubscriptionViewModel : BaseViewModel, IViewModel
	{
		private INavigationService		navigationService;
		private IDialogService			dialogService;
		private ITherapistService		therapistService;
		private	ITradeService			tradeService;
		private IAdminService			adminService;

		private bool					 _isBusy;
		private TransferHomeSubscriptionModel _model;
		private ObservableCollection<HomeSubscriptionDayOption> _homeSubscriptionDaysOptions;
		private HomeSubscriptionDayOption _selectedHomeSubscriptionDaysOption;

		/// <summary>
		/// Works without injected services: fills Model with a fixed patient and a therapist whose
		/// superior has 180 home-subscription days left, and creates no commands.
		/// </summary>
		public TransferHomeSubscriptionViewModel()
		{
			this.dialogService = InstanceFactory.GetInstance<IDialogService>();
			Patient currentPatient = new Patient { FirstName = "John", LastName = "Doe", xInventory = "<xCurrenciesBuying>\r\n\t\t\t\t\t\t\t\t<Admin Id=\"2\" Currency=\"CNY\" />\r\n\t\t\t\t\t\t\t   </xCurrenciesBuying>" };
			Therapist currentTherapist = new Therapist(new Admin(){ ID = "2"}); currentTherapist.ID = "1";
			currentTherapist.Superior.HomeSubscriptionDaysLeft = 180;
			Model = new TransferHomeSubscriptionModel(currentPatient, currentTherapist);
			this.RaisePropertyChanged("HomeSubscriptionDaysOptions");
			this.RaisePropertyChanged("Model");
			this.RaisePropertyChanged("HomeTherapyDaysLeft");
		}

		public TransferHomeSubscriptionViewModel(	INavigationService navigationService, 
													IDialogService dialogService,
													ITherapistService therapistService,
													ITradeService tradeService,
													IAdminService adminService)
		{
			this.navigationService = navigationService;
			this.dialogService = dialogService;
			this.therapistService = therapistService;
			this.tradeService = tradeService;
			this.adminService = adminService;

			this.InitializeCommands();

			this.RegisterMe<TransferHomeSubscriptionViewModel>(this);
		}

		public string Title
		{
			get
			{
				return dialogService.GetText("manageHomeTherapy");
			}
		}

		public string SubTitle { get{ return dialogService.GetText("online"); } }


		//Presentation Properties
		#region Properties

		//Commands
		public RelayCommand BackCommand { get; set; }
		public RelayCommand CreateOrderCommand { get; set; }
		public RelayCommand GoToOrdersHistoryCommand { get; set; }


		public bool IsBusy						{ get { return _isBusy;  } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }
		public TransferHomeSubscriptionModel Model		{ get { return _model; } set { _model = value; RaisePropertyChanged("Model"); } }

		/// <summary>
		/// Whole days from today until the patient's home-therapy end date for the superior admin,
		/// floored at 0. Example: an end date ten days after today gives 10, while an end date
		/// before today gives a negative count and so 0. With no model, patient or inventory the
		/// result is 0.
		/// </summary>
		public int HomeTherapyDaysLeft
		{
			get
			{
				if (null != Model && null != Model.CurrentPatient && null != Model.CurrentPatient.xInventory)
				{
					int days = (int)Model.CurrentPatient.GetHomeTherapyActiveTo(Model.CurrentTherapist.Superior.ID).Subtract(System.DateTime.Now.Date).Days;

					if(days >= 0)
						return days;

					return 0; // Could be less than 0, because HomeTherapyActiveTo could be DateTime.MinValue
				}

				return 0;
			}
		}

		/// <summary>
		/// On EvvanorException it returns early and the previous HomeSubscriptionDaysLeft stays.
		/// Raising Model lets bindings that read through it pick up the new value.
		/// </summary>
		private async Task refreshHomeSubscriptionDaysLeft()
		{
			int daysLeft;
			try
			{
				daysLeft = await therapistService.GetAdminHomeSubscriptionDaysLeft();
			}
			catch (EvvanorException)
			{
				return;
			}

			Model.CurrentTherapist.Superior.HomeSubscriptionDaysLeft = daysLeft;
			RaisePropertyChanged("Model");
		}

		/// <summary>
		/// Built lazily and cached in _homeSubscriptionDaysOptions, and rebuilt whenever the cache
		/// is null or empty; this is why Initialize and the commands set the field to null after
		/// the inventory may have changed. Each build adds five options, 3, 7, 14, 30 and 90 days,
		/// all sharing one current end date.
		/// </summary>
		public ObservableCollection<HomeSubscriptionDayOption> HomeSubscriptionDaysOptions
		{
			get
			{
				if(null == Model)
				   return null;

				var therapistAdminID = Model.CurrentTherapist.Superior.ID;
				if (null == _homeSubscriptionDaysOptions || !_homeSubscriptionDaysOptions.Any())
				{
					_homeSubscriptionDaysOptions = new ObservableCollection<HomeSubscriptionDayOption>();

					if (null != Model)
					{
						System.DateTime homeTherapyActiveTo;
						// Without inventory text the current end date is taken as today, so each
						// option's new end date counts from the current time.
						if (!string.IsNullOrEmpty(Model.CurrentPatient.xInventory))
						{
							homeTherapyActiveTo = Model.CurrentPatient.GetHomeTherapyActiveTo(therapistAdminID);
						}
						else
						{
							homeTherapyActiveTo = System.DateTime.Today;
						}

						_homeSubscriptionDaysOptions.Add(new HomeSubscriptionDayOption() { CurrentPatientHomeSubscriptionActiveTo = homeTherapyActiveTo, Days = 3 });
						_homeSubscriptionDaysOptions.Add(new HomeSubscriptionDayOption() { CurrentPatientHomeSubscriptionActiveTo = homeTherapyActiveTo, Days = 7 });
						_homeSubscriptionDaysOptions.Add(new HomeSubscriptionDayOption() { CurrentPatientHomeSubscriptionActiveTo = homeTherapyActiveTo, Days = 14 });
						_homeSubscriptionDaysOptions.Add(new HomeSubscriptionDayOption() { CurrentPatientHomeSubscriptionActiveTo = homeTherapyActiveTo, Days = 30 });
						_homeSubscriptionDaysOptions.Add(new HomeSubscriptionDayOption() { CurrentPatientHomeSubscriptionActiveTo = homeTherapyActiveTo, Days = 90 });
					}
				}

				return _homeSubscriptionDaysOptions;
			}
		}

		/// <summary>
		/// Also true when Model is null, since the options property then returns null.
		/// </summary>
		public bool IsHomeSubscriptionDaysOptionsEmpty
		{
			get
			{
				if (null == HomeSubscriptionDaysOptions)
					return true;

				return !HomeSubscriptionDaysOptions.Any();
			}
		}

		public HomeSubscriptionDayOption SelectedHomeSubscriptionDaysOption
		{
			get
			{
				return _selectedHomeSubscriptionDaysOption;
			}

			set
			{
				_selectedHomeSubscriptionDaysOption = value;
				RaisePropertyChanged("SelectedHomeSubscriptionDaysOption");
			}
		}

		#endregion //"Properties"


		//Reqd. Interface Members
		#region IViewModel members

		void IViewModel.OnNavigatedBack()	{	base.OnNavigatedBack();	}
		void IViewModel.OnNavigatingOut()	{	base.OnNavigatingOut();	}
		NavigationKeys IViewModel.Key		{	get { return base.Key; }	}

		public void Initialize(object param, string visualStateName = null)
		{
			// Accepts only the exact runtime type TransferHomeSubscriptionModel; any other value
			// is ignored without error, and null fails at GetType.
			if (param.GetType() == typeof(TransferHomeSubscriptionModel))
			{
				Model = param as TransferHomeSubscriptionModel;

				IsBusy = true;
				refreshHomeSubscriptionDaysLeft();
				// Clearing the cache makes the next read rebuild the options from the new Model,
				// so the first option, 3 days, becomes the selection.
				_homeSubscriptionDaysOptions = null; // <---- for re-initialisation;
				IsBusy = false;

				SelectedHomeSubscriptionDaysOption = this.HomeSubscriptionDaysOptions.FirstOrDefault();
				RaisePropertyChanged("HomeSubscriptionDaysOptions");
				RaisePropertyChanged("IsHomeSubscriptionDaysOptionsEmpty");
				RaisePropertyChanged("HomeTherapyDaysLeft");
			}
		}
		#endregion //IViewModel members


		private void InitializeCommands()
		{
			this.BackCommand = new RelayCommand( async ()=>
			{
				await this.navigationService.GoBack(base.Key);
			});

			this.CreateOrderCommand = new RelayCommand( async () =>
			{
				// Sandbox therapists only get an information dialog, and no order is built.
				if(therapistService.LoggedInTherapist.IsSandbox)
				{
					await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService, "placeTheOrder");
					return;
				}

				// 1. create the new order model (using HomeTherapyProduct)
				int selectedOptionDays = SelectedHomeSubscriptionDaysOption.Days;
				var subscriptionProduct = new HomeTherapyProduct(UserType.Therapist, selectedOptionDays);
				// The order names the superior admin as vendor, the patient as client typed as
				// Therapist, and CurrentTherapist as seller; names fall back to empty strings when
				// FullName is null.
				Order order = new Order()
				{
					VendorId = Model.CurrentTherapist.Superior.ID,
					VendorType = UserType.Admin,

					ClientId = Model.CurrentPatient.ID,
					ClientType = UserType.Therapist,
					ClientName = Model.CurrentPatient.FullName ?? "", 		// Sets the default "CLIENT NAME", which is the tentative receiver of this order
					SellerName = Model.CurrentTherapist.FullName ?? "",     // Sets the default "SELLER NAME", which is by default the LOGGED in user
					SellerId = Model.CurrentTherapist.ID,					// Sets the default "SELLER ID",	which is by default the LOGGED in user
					Products = new ObservableCollection<Product>()
					{
						subscriptionProduct
					}
				};
				// The navigation below is awaited, so the command resumes only after the order
				// details view returns, and odm then reports whether the user backed out.
				OrderDetailModel odm = new Evvanor.VR.ViewModel.ViewModels.OrderDetailModel(order);

				// 2. "Assemble" the order
				await navigationService.AwaitableNavigate("SharedViews/OrderDetailsView.xaml", odm, OrderDetailsVisualStates.Create.ToString(), Key);

				// 3. if pressed back: return, no order is made
				if (odm.CanceledEdit)
					return;

				// 4. Create the order within the system
				try
				{
					// A failed creation ends the command quietly on EvvanorException, leaving the
					// options and days as they were.
					await tradeService.CreateOrder(order);
				}
				catch (EvvanorException)
				{
					return;
				}

				// After the orders view closes the inventory is reloaded, and the rebuilt options
				// are matched by Days so the same duration stays selected; every build has the
				// same five durations, so a previously chosen one is found again.
				await showOrders();
				// 5. Update estimate of inventory remaining days...
				_homeSubscriptionDaysOptions = null; // <---- for re-initialisation;
				SelectedHomeSubscriptionDaysOption = this.HomeSubscriptionDaysOptions.Where(x => { return x.Days == selectedOptionDays; } ).FirstOrDefault();
				RaisePropertyChanged("HomeSubscriptionDaysOptions");
				RaisePropertyChanged("IsHomeSubscriptionDaysOptionsEmpty");
				RaisePropertyChanged("HomeTherapyDaysLeft");
			});

			this.GoToOrdersHistoryCommand = new RelayCommand(async () =>
			{
				if (therapistService.LoggedInTherapist.IsSandbox)
				{
					await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService, "ordersHistory");
					return;
				}

				// The chosen duration is read before showOrders, because the rebuild replaces
				// every option object and the old selection would no longer be in the list.
				int selectedOptionDays = SelectedHomeSubscriptionDaysOption.Days;
				await showOrders();
				// 5. Update estimate of inventory remaining days...
				_homeSubscriptionDaysOptions = null; // <---- for re-initialisation;
				SelectedHomeSubscriptionDaysOption = this.HomeSubscriptionDaysOptions.Where(x => { return x.Days == selectedOptionDays; }).FirstOrDefault();
				RaisePropertyChanged("HomeSubscriptionDaysOptions");
				RaisePropertyChanged("IsHomeSubscriptionDaysOptionsEmpty");
				RaisePropertyChanged("HomeTherapyDaysLeft");
			});
		}

		private async Task showOrders()
		{
			// Filters orders between the patient and the logged-in therapist's admin with status
			// Accepted; the navigation is awaited, so the reload below runs only after the orders
			// view closes.
			OrdersModel odm = new OrdersModel(Model.CurrentPatient.ID, 
											  UserType.Therapist, 
											  this.therapistService.LoggedInTherapist.AdminID, 
											  UserType.Admin, 
											  OrderStatus.Accepted, true); // All orders, no editing
			await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", odm, Key);

			Patient updatedPatient;
			int newDaysLeft;
			// If either call throws EvvanorException, busy is cleared and the model keeps its old
			// inventory and days.
			try
			{
				IsBusy = true;
				updatedPatient = await therapistService.GetPatient(Model.CurrentPatient.ID);
				newDaysLeft = await therapistService.GetAdminHomeSubscriptionDaysLeft();
			}
			catch (EvvanorException)
			{
				IsBusy = false;
				return;
			}
			IsBusy = false;

			// Only xInventory is copied into the existing patient object, so Model and its
			// references stay the same instances; raising Model makes bindings re-read them.
			Model.CurrentPatient.xInventory = updatedPatient.xInventory;
			Model.CurrentTherapist.Superior.HomeSubscriptionDaysLeft = newDaysLeft;
			RaisePropertyChanged("Model");
		}
	}

	/// <summary>
	/// One selectable duration: it carries the patient's current end date and computes the end date
	/// the purchase would produce.
	/// </summary>
	public class HomeSubscriptionDayOption : ObservableObject
	{
		/// <summary>
		/// Compared with CurrentPatientHomeSubscriptionActiveTo, this fixed date marks an end date
		/// that counts as no prior subscription.
		/// </summary>
		private System.DateTime _startDate = new System.DateTime(1900, 1, 1);// <---- this ensures: no inventory will be counted, unless customer has payed for home sub!
		private bool _isSelected;

		public int Days { get; set; }

		public System.DateTime CurrentPatientHomeSubscriptionActiveTo { get; set; }

		/// <summary>
		/// Adds Days to the later of the current end date and now; if the current end date equals
		/// the 1900 marker, the result is simply now plus Days. Example: with an end date five days
		/// ahead and Days = 7 the result is twelve days ahead, and with an end date already past it
		/// is seven days from now.
		/// </summary>
		public System.DateTime NewPatientHomeSubscriptionActiveTo
		{
			get
			{
				if (CurrentPatientHomeSubscriptionActiveTo != _startDate)
				{
					long ticks = (CurrentPatientHomeSubscriptionActiveTo.Ticks >= DateTime.Now.Ticks) ? CurrentPatientHomeSubscriptionActiveTo.Ticks : DateTime.Now.Ticks;
					return new DateTime(ticks).AddDays(Days);
				}
				else
				{
					return DateTime.Now.AddDays(Days); 
				}
			}
		}

		public string NewPatientHomeSubscriptionActiveToString
		{
			get
			{
				// Resolves ModalDialogService from InstanceFactory on every read to get the
				// localized prefix, then appends the new end date in short format after a space.
				IDialogService dialogService = InstanceFactory.GetInstance<Evvanor.Common.Services.ModalDialogService>();
				string newSubscriptionDateString = StaticHelpers.DateToShortFormat(NewPatientHomeSubscriptionActiveTo);
				return dialogService.GetText("whenYouContinueUsingThisOptionPatientWillBeAbleToUseTheSystemAtH") + " " + newSubscriptionDateString;
			}
		}

		public bool IsSelected
		{
			get
			{
				return this._isSelected;
			}

			set
			{
				this._isSelected = value;
				RaisePropertyChanged("IsSelected");
			}
		}

		public override string ToString()
		{
			// Yields strings such as "homeTherapyOption30" for a 30-day option.
			return string.Format("homeTherapyOption{0}", Days);
		}
	}

	//Payload
	#region Payload
	public class TransferHomeSubscriptionModel : ObservableObject
	{
		private Therapist _currentTherapist;
		private Patient _currentPatient;


		/// <summary>
		/// Both references are exposed read-only, so replacing the patient or therapist means
		/// building a new model, while the view model updates their own properties in place.
		/// </summary>
		public TransferHomeSubscriptionModel(Patient patient, Therapist therapist)
		{
			this._currentPatient = patient;
			this._currentTherapist = therapist;
		}

		//Convenience,
		public Therapist CurrentTherapist { get { return this._currentTherapist; } }
		public Patient CurrentPatient			{ get { return this._currentPatient; } }

	}
	#endregion
}
