/*
 * Acts as the therapist's main menu. Most commands navigate to another view through the navigation
 * service and pass Key, some adding a model parameter or a visual state name. The orders command
 * is blocked for sandbox accounts and shows an explanatory message instead. Server status flags
 * and the admin check read the therapist service's logged-in state. Initialize does nothing, so
 * the screen needs no navigation parameter.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.WebServicesClient.Server;
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System.Windows;
using System.ComponentModel.Design;
using System.Windows.Controls;

using Evvanor.VR.Business.AppTherapist;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TherapistDashboardViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy;

        /// <summary>
        /// Supplies no services and creates no commands, so the status flags read their
        /// null-service defaults and every command is null.
        /// </summary>
        public TherapistDashboardViewModel()
        {

        }

        /// <summary>
        /// Commands are created before RegisterMe so all menu bindings exist once the view model is
        /// registered.
        /// </summary>
        public TherapistDashboardViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
            RegisterMe(this);
        }

        public string Title
        {
            get
            {
                return "";
            }
        }
        public string SubTitle
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns true when no service is present.
        /// </summary>
        public bool IsServerOnline
        {
            get { return therapistService == null || therapistService.IsServerOnline; }
        }
        /// <summary>
        /// Also returns true when no service is present, so with no service both status flags are
        /// true at the same time.
        /// </summary>
        public bool IsServerOffline
        {
            get { return therapistService == null || therapistService.IsServerOffline; }
        }

        /// <summary>
        /// The null-conditional chain gives null when the service or the logged-in therapist is
        /// missing, and null is not equal to "a", so the result is false in that case.
        /// </summary>
        public bool IsAdminA
        {
            get
            {
                return therapistService?.LoggedInTherapist?.AdminID == "a";
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand EditCMDbCommand { get; set; }
        public RelayCommand EditTTDbCommand { get; set; }

        public RelayCommand GoToTestPlayerCommand { get; set; }
        public RelayCommand EditTTDbByControlModeCommand {get;set;}

        public RelayCommand ManageOrdersFromPatientsCommand { get; set; }
        public RelayCommand ManagePatientsCommand { get; set; }
        public RelayCommand EditAccountDataCommand { get; set; }
        public RelayCommand ManageWorkoutTemplatesCommand { get; set; }
        
        public RelayCommand ManageTrainingPlanTemplatesCommand {get;set;}
        public RelayCommand SendFeedBackCommand { get; set; }
        public RelayCommand ManageTherapistsTasksCommand { get; set; }
        public RelayCommand ManageResearchCommand { get; set; }

        public RelayCommand ExportDataCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public void Initialize(object param, string visualStateName = null)
        {

        }
        private void InitializeCommands()
        {

            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            // The CMDb, TTDb, test player, control-mode TTDb, feedback, tasks and export commands
            // all follow this pattern: an awaited navigation with no parameter, passing Key.
            EditCMDbCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/CMDbEditorView.xaml", null, Key);
            });

            EditTTDbCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/TTDbEditorView.xaml", null, Key);
            });

            GoToTestPlayerCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/TestPlayerView.xaml", null, Key);
            });

            EditTTDbByControlModeCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/TTDbEditorByControlModeView.xaml", null, Key);
            });

            // Requires a logged-in therapist, because IsSandbox is read without a null check. In
            // sandbox mode the "ordersFromPatients" info is shown and no navigation happens.
            ManageOrdersFromPatientsCommand = new RelayCommand(async () =>
            {
                if (therapistService.LoggedInTherapist.IsSandbox)
                {
                    await SandboxTherapistService.NotAvailableInSandboxModeInfo(dialogService, "ordersFromPatients");
                    return;
                }

                // The model pairs UserType.Patient with the therapist's AdminID under
                // UserType.Admin and asks for InProgress orders. It is passed as the orders view's
                // parameter.
                var model = new OrdersModel("", UserType.Patient, therapistService.LoggedInTherapist.AdminID, UserType.Admin, OrderStatus.InProgress, true);
                await navigationService.AwaitableNavigate("SharedViews/OrdersView.xaml", model, Key);
            });

            ManagePatientsCommand = new RelayCommand(async () =>
            {
                // This is the only command that uses Navigate rather than AwaitableNavigate, and
                // it passes no parameter.
                await navigationService.Navigate("Views/PatientsView.xaml", Key);
            });

            EditAccountDataCommand = new RelayCommand(async () =>
            {
                // The busy flag covers the whole account edit and is cleared once EditUser
                // returns.
                IsBusy = true;
                await SharedMethods.EditUser(therapistService.LoggedInTherapist, Key);
                IsBusy = false;
            });

            ManageWorkoutTemplatesCommand = new RelayCommand(async () =>
            {
                // Opens the template selector in its Lister state, with the unspecified offline
                // patient panel instance in the model.
                WorkoutTemplateSelectorModel model = new WorkoutTemplateSelectorModel(PatientPanelInstance.UnspecifiedOfflineInstance);
                await navigationService.AwaitableNavigate("Views/WorkoutTemplateSelectorView.xaml", model, 
                        WorkoutTemplateSelectorViewStates.Lister.ToString(), Key);
            });

            ManageTrainingPlanTemplatesCommand = new RelayCommand(async () =>
            {
                // Training plan templates reuse the same unspecified offline panel instance and
                // also open in the Lister state.
                var patientPanelInstance = PatientPanelInstance.UnspecifiedOfflineInstance;
                var trainingPlanSelectorModel = new Models.TrainingPlanSelectorModel
                {
                    PatientPanelInstanceToBeUsed = patientPanelInstance
                };
                await navigationService.AwaitableNavigate("Views/TrainingPlanSelectorView.xaml", trainingPlanSelectorModel, TrainingPlanSelectorViewStates.Lister.ToString(), Key);
            });

            SendFeedBackCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/ErrorsListView.xaml", null, Key);
            });

            ManageTherapistsTasksCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/TherapistTasksView.xaml", null, Key);
            });

            ManageResearchCommand = new RelayCommand(async () =>
            {
                // Research opens directly in its Manager visual state.
                await navigationService.AwaitableNavigate("Views/ResearchView.xaml", null, ResearchesVisualStates.Manager.ToString(), Key);
            });

            ExportDataCommand = new RelayCommand(async () =>
            {
                await navigationService.AwaitableNavigate("Views/ExportDataView.xaml", null, Key);
            });

        }

    }
}
