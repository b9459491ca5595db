/*
 * Drives an admin screen for viewing and changing a cloud subscription. It loads the available
 * add-ons, the active quantities, the stored credit card and the billing details from
 * ISubscriptionPlanService, and keeps two SubscriptionInfo copies: one for what is billed now and
 * one the user edits. Each PPI in the edited copy points at its twin in the current copy, so its
 * Balance shows the change per add-on. Every PPI property change reaches PPI_PropertyChanged,
 * which recomputes PredictedPayment through the service and re-raises IsSubscriptionModified.
 * Commands and loads run through WrapWithIsBusy, which toggles IsBusy and hands errors to
 * ExceptionHandler.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;

using System.Linq;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    public class SubscriptionViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISubscriptionPlanService subscriptionPlanService;
        /// <summary>
        /// Fallback for SubTitle, used only when no subscription service was injected, as in Fake
        /// instances.
        /// </summary>
        private string _subTitle = "sampleadmin";

        /// <summary>
        /// Commands are built only here; the private constructor used by Fake skips
        /// InitializeCommands, so Fake instances have null commands.
        /// </summary>
        public SubscriptionViewModel(INavigationService navigationService, IDialogService dialogService, ISubscriptionPlanService subscriptionPlanService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.subscriptionPlanService = subscriptionPlanService;

            InitializeCommands();
            RegisterMe(this);
        }

        private SubscriptionViewModel()
        {
        }

        /// <summary>
        /// Resolved through dialogService on each read, which is why Fake also assigns
        /// dialogService.
        /// </summary>
        public string Title => dialogService.GetText("cloudSubscription");
        /// <summary>
        /// The explicit cast requires Admin to be a Facility at runtime; any other type throws
        /// InvalidCastException when a binding reads SubTitle.
        /// </summary>
        public string SubTitle => subscriptionPlanService != null ? ((Facility)subscriptionPlanService.Admin).InstitutionName : _subTitle;
        public RelayCommand BackCommand { get; set; }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private CreditCardInfo _creditCard;
        public CreditCardInfo CreditCard
        {
            get => _creditCard;
            set
            {
                _creditCard = value;
                RaisePropertyChanged(nameof(CreditCard));
                // IsCreditCardInfoProvided depends only on CreditCard, so it is re-raised with it,
                // and IsSubscriptionModified follows on the next PPI change or refresh.
                RaisePropertyChanged(nameof(IsCreditCardInfoProvided));
            }
        }

        private SubscriptionInfo _currentSubscription;
        public SubscriptionInfo CurrentSubscription
        {
            get => _currentSubscription;

            set
            {
                _currentSubscription = value;

                // The CollectionChanged hook covers PPIs added or removed later;
                // RegisterPropertyChangedListeners removes each handler before adding it, so
                // existing items are never subscribed twice.
                if (_currentSubscription != null)
                {
                    _currentSubscription.PPIs.CollectionChanged += (sender, e) => RegisterPropertyChangedListeners(_currentSubscription);
                    RegisterPropertyChangedListeners(_currentSubscription);
                }

                RaisePropertyChanged(nameof(CurrentSubscription));
            }
        }

        private SubscriptionInfo _modifiedSubscription;
        public SubscriptionInfo ModifiedSubscription
        {
            get => _modifiedSubscription;

            set
            {
                _modifiedSubscription = value;

                if (_modifiedSubscription != null)
                {
                    _modifiedSubscription.PPIs.CollectionChanged += (sender, e) => RegisterPropertyChangedListeners(_modifiedSubscription);
                    RegisterPropertyChangedListeners(_modifiedSubscription);
                }

                RaisePropertyChanged(nameof(ModifiedSubscription));
            }
        }

        private Payment _predictedPayment;
        public Payment PredictedPayment
        {
            // Created lazily so LoadCreditCard and PPI_PropertyChanged can write into it before
            // any payment has been assigned.
            get => _predictedPayment ?? (_predictedPayment = new Payment());

            set
            {
                _predictedPayment = value;
                RaisePropertyChanged(nameof(PredictedPayment));
            }
        }

        /// <summary>
        /// When CurrentSubscription is null, the ?. yields null and null == false is false, so only
        /// the card decides. Example: current PC Station 1, edited PC Station 2, card present gives
        /// Equals false, so true; identical copies with no card also give true.
        /// </summary>
        public bool IsSubscriptionModified => CurrentSubscription?.Equals(ModifiedSubscription) == false || !IsCreditCardInfoProvided;

        public bool IsCreditCardInfoProvided => CreditCard != null;

        public RelayCommand ModifySubscriptionCommand { get; private set; }

        private bool _hasSubscription;
        /// <summary>
        /// With a service this reads Admin.SubscriptionId live; _hasSubscription is consulted only
        /// in the service-less case.
        /// </summary>
        public bool HasSubscription => subscriptionPlanService != null ? subscriptionPlanService.Admin.SubscriptionId != null : _hasSubscription;

        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand UpdateCreditCardCommand { get; private set; }
        public RelayCommand DeleteCreditCardCommand { get; private set; }
        public RelayCommand GoToPricingCommand { get; private set; }

        /// <summary>
        /// Builds a service-less instance for design or tests. With modified true the copies differ
        /// (PC Station 2 vs 1), so IsSubscriptionModified is true; with isCreditCardProvided false
        /// it is true regardless.
        /// </summary>
        public static SubscriptionViewModel Fake(bool isCreditCardProvided = true, bool modified = false) => new SubscriptionViewModel
        {
            CreditCard = isCreditCardProvided ? CreditCardInfo.Fake() : null,
            CurrentSubscription = SubscriptionInfo.Fake(1),
            ModifiedSubscription = modified ? SubscriptionInfo.Fake(2) : SubscriptionInfo.Fake(1),
            PredictedPayment = Payment.Fake(),
            dialogService = InstanceFactory.GetInstance<IDialogService>()
        };

        /// <summary>
        /// Both parameters are ignored; failures inside LoadData are caught by WrapWithIsBusy, so
        /// nothing escapes this async void method.
        /// </summary>
        public async void Initialize(object p, string visualStateName = null) => await LoadData();

        /// <summary>
        /// Runs for every notification of any PPI on either copy, so a single Quantity change,
        /// which raises three notifications, recomputes the prediction three times.
        /// </summary>
        private void PPI_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsSubscriptionModified));

            if (CurrentSubscription != null && ModifiedSubscription != null)
            {
                // The charge period ends at NextPayment only when it falls after the trial end;
                // otherwise the current UTC time is used as the end date.
                PredictedPayment.Update(CurrentSubscription, ModifiedSubscription, CurrentSubscription.NextPayment > subscriptionPlanService.Admin.SubscriptionPlanTrialUntil ? CurrentSubscription.NextPayment : DateTime.UtcNow, CurrentSubscription.CreditNote, subscriptionPlanService);
                RaisePropertyChanged(nameof(PredictedPayment));
            }
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));

            ModifySubscriptionCommand = new RelayCommand(async () => await WrapWithIsBusy(async () =>
            {
                // Only add-ons with a positive quantity are sent; ToDictionary throws
                // ArgumentException if two of them share an AddonCode.
                var quantities = ModifiedSubscription.PPIs.Where(ppi => ppi.Quantity > 0).ToDictionary(ppi => ppi.AddonCode, ppi => ppi.Quantity);

                // No subscription exists yet, so the chosen quantities go to the creation URL and
                // nothing is updated here.
                if (subscriptionPlanService.Admin.SubscriptionId is null)
                {
                    await subscriptionPlanService.LaunchSubscriptionCreateURL(quantities);
                    return;
                }

                // The server can still refuse with SubscriptionMustHaveCreditCardProvided; only
                // that case prompts the user, and every other exception falls through to
                // WrapWithIsBusy.
                if (IsCreditCardInfoProvided)
                {
                    try
                    {
                        await subscriptionPlanService.UpdateSubscription(quantities, CreditCard.CardId);
                    }
                    catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.SubscriptionMustHaveCreditCardProvided)
                    {
                        // Execute starts the card update without awaiting it, so this wrapper
                        // finishes independently of it.
                        if (await dialogService.ShowMetroDialogAsync("creditCardIsNeeded", "doYouWishToProvideCreditCardNow", true, DialogButton.ProceedCancel) == DialogResponse.Proceed)
                            UpdateCreditCardCommand.Execute(null);
                    }
                }
                else
                {
                    if (await dialogService.ShowMetroDialogAsync("creditCardIsNeeded", "doYouWishToProvideCreditCardNow", true, DialogButton.ProceedCancel) == DialogResponse.Proceed)
                        UpdateCreditCardCommand.Execute(null);
                }
            }));

            // An empty or missing current subscription means the add-on list never loaded or the
            // fetch failed, so a full LoadData is retried; otherwise only quantities, card and
            // billing data are refreshed.
            RefreshCommand = new RelayCommand(async () => await (CurrentSubscription?.IsEmpty ?? true ? LoadData() : RefreshData()));

            // The service call runs when the command executes, and its Task is handed to the Task
            // overload of WrapWithIsBusy.
            UpdateCreditCardCommand = new RelayCommand(async () => await WrapWithIsBusy(subscriptionPlanService.LaunchCreditCardUpdateURL()));
            DeleteCreditCardCommand = new RelayCommand(async () => await WrapWithIsBusy(subscriptionPlanService.DeleteCreditCard(CreditCard.CardId)));
            GoToPricingCommand = new RelayCommand(() => Process.Start("https://product-site.example/pricing"));
        }

        /// <summary>
        /// The task is already running when passed in, so IsBusy is set after it started.
        /// LicenseChanged is swallowed without a report, while other exceptions are reported under
        /// methodName, which no caller here overrides.
        /// </summary>
        private async Task WrapWithIsBusy(Task action, string methodName = nameof(WrapWithIsBusy))
        {
            try
            {
                IsBusy = true;
                await action;
            }
            catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.LicenseChanged)
            {
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, methodName);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Invokes the delegate inside the try, so even an exception thrown before the first await
        /// is caught and IsBusy is reset.
        /// </summary>
        private async Task WrapWithIsBusy(Func<Task> action, string methodName = nameof(WrapWithIsBusy))
        {
            try
            {
                IsBusy = true;
                await action();
            }
            catch (EvvanorException ex) when (ex.Type == EvvanorExceptionType.LicenseChanged)
            {
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, methodName);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds both PPI lists before RefreshData, because UpdateQuantities in LoadSubscription
        /// needs every returned code to exist in them.
        /// </summary>
        private async Task LoadData()
        {
            await WrapWithIsBusy(async () =>
            {
                await LoadSubscriptionPPIs();
                await RefreshData();
            });
        }

        /// <summary>
        /// The card loads first because LoadSubscription checks IsSubscriptionModified, and with no
        /// card that is always true, so the edited copy is then left alone. The final raises cover
        /// quantity and date changes that the loads made.
        /// </summary>
        private async Task RefreshData()
        {
            await WrapWithIsBusy(async () =>
            {
                await LoadCreditCard();
                await LoadSubscription();
                await LoadSubscriptionInfo();
                RaisePropertyChanged(nameof(PredictedPayment));
                RaisePropertyChanged(nameof(IsSubscriptionModified));
            });
        }

        private async Task LoadSubscriptionPPIs()
        {
            // Empty default so a failed fetch, whose exception is swallowed, yields empty
            // subscriptions instead of null.
            var availablePPis = new List<(string Name, string Code, double Price)>();

            try
            {
                availablePPis = await subscriptionPlanService.GetAvailableSubscriptionPPIs();
            }
            catch { }

            // Both copies are built from the same list as separate objects, so editing one never
            // changes the other.
            CurrentSubscription = SubscriptionInfo.FromNames(availablePPis.Select(ppi => (ppi.Name, ppi.Code, ppi.Price)));
            ModifiedSubscription = SubscriptionInfo.FromNames(availablePPis.Select(ppi => (ppi.Name, ppi.Code, ppi.Price)));
            // Each setter call raises Balance notifications that reach PPI_PropertyChanged, since
            // listeners were attached by the setter above. Single throws if an AddonCode matches
            // zero or several current PPIs.
            ModifiedSubscription.PPIs.ToList().ForEach(ppi => ppi.Reference = CurrentSubscription.PPIs.Single(refppi => refppi.AddonCode == ppi.AddonCode));
        }

        private async Task LoadCreditCard()
        {
            // Default currency for the preview; LoadSubscriptionInfo overwrites it with the
            // server's currency when it succeeds.
            PredictedPayment.Currency = "USD";

            (string Number, DateTime ValidThru, string Id) creditCardInfo;

            try
            {
                creditCardInfo = await subscriptionPlanService.GetCreditCardInfo();
            }
            catch (KeyNotFoundException)
            {
                CreditCard = null;
                return;
            }
            catch { return; }

            // The value returned by the service is appended after the masked prefix, e.g. "1111"
            // becomes "**** **** **** 1111".
            CreditCard = new CreditCardInfo
            {
                Number = "**** **** **** " + creditCardInfo.Number,
                ValidThru = creditCardInfo.ValidThru,
                CardId = creditCardInfo.Id
            };
        }

        private async Task LoadSubscription()
        {
            List<(string addonCode, int count)> subscriptionPPIs;

            try
            {
                // On failure both copies keep their current quantities.
                subscriptionPPIs = await subscriptionPlanService.GetSubscriptionPPIs();
            }
            catch
            {
                return;
            }

            // The edited copy follows the server only while there are no pending edits and a card
            // exists, so a refresh never discards unsaved changes. Example: both copies at PC
            // Station 1 with a card, server says 2, and both become 2.
            if (!IsSubscriptionModified)
                ModifiedSubscription.UpdateQuantities(subscriptionPPIs.ToDictionary(ppi => ppi.addonCode, ppi => ppi.count));

            // Throws InvalidOperationException if the server returns an add-on code missing from
            // the list; that aborts RefreshData before LoadSubscriptionInfo runs.
            CurrentSubscription.UpdateQuantities(subscriptionPPIs.ToDictionary(ppi => ppi.addonCode, ppi => ppi.count));
            // Balances of the edited copy depend on the current copy's quantities, which changed
            // without the edited PPIs raising anything, so they are re-raised.
            ModifiedSubscription.RefreshBalances();
        }

        private async Task LoadSubscriptionInfo()
        {
            (DateTime nextPayment, double amountToBeCharged, string currency) subscriptionInfo;
            double creditNote;

            // Both calls must succeed; if either fails, no billing field is changed.
            try
            {
                subscriptionInfo = await subscriptionPlanService.GetSubscriptionInfo();
                creditNote = await subscriptionPlanService.GetCreditNote();
            }
            catch
            {
                return;
            }

            // Display text only, e.g. 199 and "USD" give "199 USD"; NextPayment and CreditNote
            // feed the next PredictedPayment calculation.
            CurrentSubscription.AmountToBeCharged = $"{subscriptionInfo.amountToBeCharged} {subscriptionInfo.currency}";
            CurrentSubscription.CreditNote = creditNote;
            CurrentSubscription.NextPayment = subscriptionInfo.nextPayment;
            PredictedPayment.Currency = subscriptionInfo.currency;
        }

        private void RegisterPropertyChangedListeners(SubscriptionInfo subscriptionInfo)
        {
            // Taking a ToList snapshot before walking the items; removing before adding keeps
            // repeated calls for the same PPIs at one handler each, since removing an absent
            // handler does nothing.
            subscriptionInfo.PPIs.ToList().ForEach(ppi => ppi.PropertyChanged -= PPI_PropertyChanged);
            subscriptionInfo.PPIs.ToList().ForEach(ppi => ppi.PropertyChanged += PPI_PropertyChanged);
            RaisePropertyChanged(nameof(IsSubscriptionModified));
            RaisePropertyChanged(nameof(PredictedPayment));
        }

        /// <summary>
        /// Display data for the stored card; CardId is what the update and delete service calls
        /// use, and Fake leaves it null.
        /// </summary>
        public class CreditCardInfo
        {
            public string Number { get; set; }
            public DateTime ValidThru { get; set; }
            public string CardId { get; set; }

            public static CreditCardInfo Fake() => new CreditCardInfo
            {
                Number = "**** **** **** 1111",
                ValidThru = DateTime.Now.AddMonths(5)
            };
        }

        /// <summary>
        /// Holds the add-on lines and billing details; equality covers only the PPIs, not
        /// NextPayment, AmountToBeCharged or CreditNote.
        /// </summary>
        public class SubscriptionInfo : ObservableObject
        {
            public class PPI : ObservableObject
            {
                public string Name { get; set; }
                public string AddonCode { get; set; }
                public double Price { get; set; }

                private int _quantity;
                public int Quantity
                {
                    get => _quantity;
                    set
                    {
                        _quantity = value;
                        RaisePropertyChanged(nameof(Quantity));
                        RaisePropertyChanged(nameof(Balance));
                        RaisePropertyChanged(nameof(IsBalanceNegative));
                    }
                }

                private PPI _reference;
                public PPI Reference
                {
                    get => _reference;
                    set
                    {
                        _reference = value;
                        RaisePropertyChanged(nameof(Balance));
                        RaisePropertyChanged(nameof(IsBalanceNegative));
                    }
                }

                /// <summary>
                /// Example: Quantity 3 with a Reference quantity of 1 gives 2; without a Reference
                /// it is always 0.
                /// </summary>
                public int Balance => Quantity - (Reference?.Quantity ?? Quantity);
                public bool IsBalanceNegative => Balance < 0;

                /// <summary>
                /// Each read of these properties creates a new command instance.
                /// </summary>
                public RelayCommand Add1ToAmount => new RelayCommand(() => Quantity += 1);
                /// <summary>
                /// Quantity is clamped at zero, so it never goes negative.
                /// </summary>
                public RelayCommand Subtract1FromAmount => new RelayCommand(() => Quantity = Math.Max(0, Quantity - 1));

                public void RefreshBalance() { RaisePropertyChanged(nameof(Balance)); RaisePropertyChanged(nameof(IsBalanceNegative)); }

                /// <summary>
                /// Price and Reference are not compared, so two lines with the same name, code and
                /// quantity are equal.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj is null)
                        return false;

                    if (ReferenceEquals(this, obj))
                        return true;

                    if (GetType() != obj.GetType())
                        return false;

                    var item = obj as PPI;

                    return Name == item.Name
                        && AddonCode == item.AddonCode
                        && Quantity == item.Quantity;
                }

                /// <summary>
                /// Hashes only fields that Equals compares, so equal PPIs always hash alike.
                /// </summary>
                public override int GetHashCode() => (Name, Quantity).GetHashCode();
            }

            /// <summary>
            /// Writing this public field directly skips the change notification that the property
            /// raises.
            /// </summary>
            public DateTime _nextPayment;
            public DateTime NextPayment
            {
                get => _nextPayment;
                set
                {
                    _nextPayment = value;
                    RaisePropertyChanged(nameof(NextPayment));
                }
            }

            public string _amountToBeCharged;
            public string AmountToBeCharged
            {
                get => _amountToBeCharged;
                set
                {
                    _amountToBeCharged = value;
                    RaisePropertyChanged(nameof(AmountToBeCharged));
                }
            }

            public double _creditNote;
            public double CreditNote
            {
                get => _creditNote;
                set
                {
                    _creditNote = value;
                    RaisePropertyChanged(nameof(CreditNote));
                }
            }

            public ObservableCollection<PPI> PPIs { get; set; }

            /// <summary>
            /// Reads PPIs directly, so it throws if the collection was never assigned.
            /// </summary>
            public bool IsEmpty => !PPIs.Any();
            /// <summary>
            /// Example with Fake(1): 0×129 + 0×159 + 1×199 = 199.
            /// </summary>
            public double TotalPrice => PPIs.Sum(ppi => ppi.Quantity * ppi.Price);

            /// <summary>
            /// Distinct removes only exactly repeated tuples; every line starts at quantity 0 and
            /// NextPayment at the current UTC time.
            /// </summary>
            public static SubscriptionInfo FromNames(IEnumerable<(string Name, string Code, double Price)> names) => new SubscriptionInfo
            {
                NextPayment = DateTime.UtcNow,
                PPIs = new ObservableCollection<PPI>(
                    names.Distinct()
                         .Select(name => new PPI
                         {
                             Name = name.Name,
                             AddonCode = name.Code,
                             Price = name.Price,
                             Quantity = 0
                         })
                )
            };

            public static SubscriptionInfo Fake(int pcQuantity = 1) => new SubscriptionInfo
            {
                PPIs = new ObservableCollection<PPI>
                {
                    new PPI { Name = "VR Station", AddonCode = "station_1", Quantity = 0, Price = 129 },
                    new PPI { Name = "Mobile Station", AddonCode = "station_2", Quantity = 0, Price = 159 },
                    new PPI { Name = "PC Station", AddonCode = "station_3", Quantity = pcQuantity, Price = 199 }
                },
                NextPayment = DateTime.Now.AddMonths(1),
                AmountToBeCharged = "199 USD",
                CreditNote = 0
            };

            /// <summary>
            /// Validates every key before changing anything, so an unknown code throws with all
            /// quantities untouched. Example: lines a, b, c with {a: 2} give a=2, b=0, c=0.
            /// </summary>
            public void UpdateQuantities(Dictionary<string, int> quantities)
            {
                if (quantities.Keys.Any(addonCode => PPIs.All(ppi => ppi.AddonCode != addonCode)))
                    throw new InvalidOperationException();

                foreach (var quantity in quantities)
                    PPIs.Single(ppi => ppi.AddonCode == quantity.Key).Quantity = quantity.Value;

                foreach (var ppi in PPIs.Where(ppi => !quantities.Keys.Contains(ppi.AddonCode)))
                    ppi.Quantity = 0;
            }

            public void RefreshBalances()
            {
                PPIs.ToList().ForEach(ppi => ppi.RefreshBalance());
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                    return false;

                if (ReferenceEquals(this, obj))
                    return true;

                if (GetType() != obj.GetType())
                    return false;

                var item = obj as SubscriptionInfo;

                // SequenceEqual uses PPI.Equals, so order matters; copies built by FromNames from
                // the same list share one order.
                return PPIs.SequenceEqual(item.PPIs);
            }

            public override int GetHashCode() => PPIs.GetHashCode();
        }

        /// <summary>
        /// Preview of what a change would cost. Its properties raise no notifications, so callers
        /// raise PredictedPayment after changing it.
        /// </summary>
        public class Payment
        {
            public double ImmediateCharge { get; private set; }
            public double RecurringCharge { get; private set; }
            public double CreditNote { get; private set; }
            public ObservableCollection<SubscriptionInfo.PPI> PPIs { get; private set; }
            public DateTime NextPayment { get; private set; }
            public string Currency { get; set; }

            public static Payment Fake() => new Payment
            {
                Currency = "USD",
                NextPayment = DateTime.Now.AddDays(14),
                ImmediateCharge = 0d,
                RecurringCharge = 199d,
                CreditNote = 0d,
                PPIs = new ObservableCollection<SubscriptionInfo.PPI>(new List<SubscriptionInfo.PPI>
                {
                    new SubscriptionInfo.PPI
                    {
                        Name = "PC Station",
                        Quantity = 1
                    }
                })
            };

            /// <summary>
            /// The service computes immediate and recurring charges plus the remaining credit from
            /// both totals, the current UTC time, the period end and the current credit note.
            /// </summary>
            public void Update(SubscriptionInfo currentSubscription, SubscriptionInfo modifiedSubscription, DateTime nextPayment, double currentCreditNote, ISubscriptionPlanService subscriptionPlanService)
            {
                (double immediateCharge, double recurringCharge, double creditNote) charge = subscriptionPlanService.CalculateSubscriptionCharges(currentSubscription.TotalPrice, modifiedSubscription.TotalPrice, DateTime.UtcNow, nextPayment, currentCreditNote);
                ImmediateCharge = charge.immediateCharge;
                RecurringCharge = charge.recurringCharge;
                CreditNote = charge.creditNote;
                NextPayment = nextPayment;

                // A new collection holding only edited lines with a positive quantity, used as the
                // line list of the preview.
                PPIs = new ObservableCollection<SubscriptionInfo.PPI>(modifiedSubscription?.PPIs.Where(ppi => ppi.Quantity > 0));
            }
        }
    }
}
