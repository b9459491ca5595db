/*
 * Drives a waiting screen that runs an action and then leaves. Initialize takes the BusyModel and
 * creates a fresh cancellation source. OnLoadCommand then awaits the model's action with that
 * source's token. Whether the action finishes, throws EvvanorException or throws anything else,
 * the finally block navigates back, but only if this screen is still the current one. BackCommand
 * cancels the token and navigates back at once. Title and SubTitle are text keys that the dialog
 * service resolves on every read.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System.Threading;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class BusyViewModel : BaseViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;

        /// <summary>
        /// Set before awaiting the action and cleared in finally, so it is true exactly while an
        /// action is in flight.
        /// </summary>
        private bool _isBusy;
        private string _title;
        private string _subtitle;
        /// <summary>
        /// Replaced on every Initialize, so a Back press on an earlier visit cannot leave the next
        /// action's token already cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isActionRunning;

        public BusyViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;


            // Stores a text key rather than display text; Title passes it through
            // dialogService.GetText each time it is read.
            _title = "pleaseWait";
            _subtitle = "";
            InitializeCommands();
            RegisterMe<BusyViewModel>(this);
        }

        /// <summary>
        /// Leaves both services null and does not create the commands.
        /// </summary>
        protected BusyViewModel() { }

        /// <summary>
        /// Sets only dialogService, which is enough for Title and SubTitle to resolve; BackCommand
        /// and OnLoadCommand stay null.
        /// </summary>
        public static BusyViewModel Fake()
        {
            return new BusyViewModel()
            {
                dialogService = InstanceFactory.GetInstance<IDialogService>()
            };
        }

        public string Title
        {
            get
            {
                return dialogService.GetText(_title);
            }
        }

        public string SubTitle
        {
            get
            {
                return dialogService.GetText(_subtitle);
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
                RaisePropertyChanged("IsBusy");
            }
        }

        public BusyModel Model { get; set; }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand OnLoadCommand { get; set; }


        public void Initialize(object param, string visualStateName = null)
        {
            // The as cast leaves Model null when param is not a BusyModel, and OnLoadCommand
            // dereferences Model.BusyAction.
            Model = param as BusyModel;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                // Cancelling first lets the running action observe the token. The CurrentViewModel
                // check in OnLoadCommand's finally then keeps that path from navigating back a
                // second time once this screen is no longer current.
                _cancellationTokenSource.Cancel();
                await navigationService.GoBack(Key);
            });

            OnLoadCommand = new RelayCommand(async () =>
            {
                // A repeated load while the action is still awaited returns immediately, so at
                // most one action runs at a time.
                if (_isActionRunning)
                {
                    return;
                }

                try
                {
                    _isActionRunning = true;
                    // An EvvanorException from the action is swallowed. Any other exception still
                    // passes through finally, so the screen is left before the exception
                    // propagates.
                    await Model.BusyAction.Start(_cancellationTokenSource.Token);
                }
                catch (EvvanorException)
                {
                }
                finally
                {
                    _isActionRunning = false;
                    // Navigating back only while this screen is still current keeps an earlier
                    // Back press from causing a second GoBack.
                    if (navigationService.CurrentViewModel == this)
                    {
                        await navigationService.GoBack(Key);
                    }
                }

            });

        }

        /// <summary>
        /// IViewModel is implemented explicitly, and these members forward to the base hooks and
        /// Key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return Key; } }
    }
}
