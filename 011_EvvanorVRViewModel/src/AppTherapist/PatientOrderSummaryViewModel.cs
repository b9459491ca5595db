/*
 * Shows a patient order summary before the therapist submits it. Initialize wraps an Order
 * parameter in an OrderSummaryModel. Title comes from localized text and SubTitle from the order's
 * client name. Back clears the order body and leaves the screen. Submit rejects a negative
 * discounted price with a warning and otherwise navigates back.
 */
using System;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.WebServicesClient.Server;
using System.Windows;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class PatientOrderSummaryViewModel : BaseViewModel, IViewModel
    {
            private INavigationService navigationService;
            private IDialogService dialogService;
            private ITradeService tradeService;
            private bool _isBusy;
            private OrderSummaryModel _model;


            /// <summary>
            /// Resolves only the dialog service and builds a sample order with unit price 30,
            /// quantity 30 and discount 0. The summary therefore shows 900 both before and after
            /// the discount. No commands are created.
            /// </summary>
            public PatientOrderSummaryViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>();
                var order = new Order();
                order.xOrderBody = @"<Order VendorType=""Admin"" VendorId=""1"" ClientType=""Patient"" ClientId=""5"" ClientName=""ADAM TESTER"" SellerName=""EVA DEMO"" SellerId=""1"">
  <Product Id=""2"" UnitPrice=""30"" Currency=""EUR"" Type=""Online"" Name=""Home therapy time"" Discount=""0"">
    <Targets>
      <Patient Quantity=""30"" />
    </Targets>
  </Product>
</Order>";
                Model = new OrderSummaryModel(order);
            }

            /// <summary>
            /// Commands are created before RegisterMe, as in the other view models here.
            /// </summary>
            public PatientOrderSummaryViewModel(INavigationService navigationService, IDialogService dialogService, ITradeService tradeService)
            {
                this.navigationService = navigationService;
                this.dialogService = dialogService;
                this.tradeService = tradeService;

                InitializeCommands();
                RegisterMe(this);
            }

            public string Title
            {
                get
                {
                    return dialogService.GetText("submitOrderFor");
                }
            }
            public string SubTitle
            {
                get
                {
                    return Model.Order.ClientName;
                }
            }

            public RelayCommand BackCommand { get; set; }
            public RelayCommand SubmitOrder { get; set; }
            public bool IsBusy
            {
                get { return _isBusy; }
                set
                {
                    _isBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }

            public OrderSummaryModel Model
            {
                get { return _model; }
                set
                {
                    _model = value;
                    RaisePropertyChanged(() => Model);
                }
            }

            /// <summary>
            /// Requires a non-null param, because GetType on null throws. The match is on the exact
            /// type, so an object of a class derived from Order is ignored and the old Model is
            /// kept.
            /// </summary>
            public void Initialize(object param, string visualStateName = null)
            {
                if(param.GetType() == typeof(Order))
                {
                Model = new OrderSummaryModel(param as Order);
                }
            }
            private void InitializeCommands()
            {
                BackCommand = new RelayCommand(async () =>
                {
                    // Clears the body on the shared Order object before leaving, which drops the
                    // XML and any discount edited into it.
                    Model.Order.xOrderBody = null;
                    await navigationService.GoBack(Key);
                });
                SubmitOrder = new RelayCommand(async () =>
                {
                    // Goes negative only when Discount exceeds 100. Example: 120 on 900 gives 900
                    // - 1080 = -180.
                    if(Model.PriceAfretDiscount < 0)
                    {
                        await dialogService.ShowMessage("wrongDiscountValue", "", DialogButton.OK, DialogImage.Warning);
                        return;
                    }
                   

                 // A valid order only navigates back. The discount is already stored in
                 // Order.xOrderBody by the model's Discount setter.
                 await navigationService.GoBack(Key);
                });
            }

    }
}
