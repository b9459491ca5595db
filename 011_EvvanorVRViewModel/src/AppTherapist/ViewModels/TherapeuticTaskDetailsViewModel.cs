/*
 * Backs a details screen that shows up to five description paragraphs for one therapeutic task,
 * with each paragraph fetched as a localized text through the dialog service and keyed on the task
 * id. Navigation calls Initialize with the model, which stores it and then raises change
 * notifications so that bindings re-read the computed text and visibility properties. Each text
 * getter returns null when there is no usable task or when the looked-up text is a placeholder,
 * and each visibility flag only tests its text for null. The injecting constructor must be used at
 * runtime, because only it supplies the services that the getters and BackCommand call.
 */
using System;
using Evvanor.Common;
using Evvanor.Common.Services;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class TherapeuticTaskDetailsViewModel : BaseViewModel, IViewModel
    {
        #region Private Variables

        /// <summary>
        /// The three services are assigned only by the injecting constructor; the design-time
        /// constructor leaves them null.
        /// </summary>
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;
        private bool _isBusy;
        /// <summary>
        /// Written through the Model property so that the "Model" notification is raised.
        /// </summary>
        private TherapeuticTaskDetailsModel _model;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a placeholder model only; it creates no commands and does no messenger
        /// registration, so BackCommand stays null here.
        /// </summary>
        public TherapeuticTaskDetailsViewModel() // For design time only.
        {
            Model = new TherapeuticTaskDetailsModel()
            {
                TherapeuticTask = new TherapeuticTask(new WorkoutSegment(null, new Device(HardwareType.Hmd), default(Guid)), 
                                                      100, 
                                                      default(int), 
                                                      -1, 
                                                      -1)
            };
        }

        /// <summary>
        /// Stores the services before InitializeCommands, then registers this instance through
        /// RegisterMe from the base class.
        /// </summary>
        public TherapeuticTaskDetailsViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            this.InitializeCommands();

            // Register to messenger.
            RegisterMe<TherapeuticTaskDetailsViewModel>(this);
        }

        #endregion

        #region Exposed Properties

        public string Title
        {
            // Looked up again on every read rather than cached.
            get { return dialogService.GetText("therapeuticTaskDetails"); }
        }

        public string SubTitle
        {
            // Always empty, yet RefreshTexts still raises a notification for it.
            get { return string.Empty; }
        }

        public RelayCommand BackCommand { get; set; }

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

        public TherapeuticTaskDetailsModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public string AText
        {
            get
            {
                // An Id equal to default(int), which is 0, counts as no task and yields null.
                // Otherwise the key is built from the id; for example, Id 7 gives "tt_7descA".
                if(Model != null && Model.TherapeuticTask != null && Model.TherapeuticTask.Id != default(int))
                {
                    string strRes = dialogService.GetText("tt_" + Model.TherapeuticTask.Id.ToString() + "descA");
                    // Text beginning with "toAdd" is treated as not yet written, so null is
                    // returned and IsATextVisible becomes false.
                    if (strRes.StartsWith("toAdd"))
                        return null;
                    else
                        return strRes;
                }

                return null;
            }
        }

        public string BText
        {
            get
            {
                // Same lookup as AText, with the key suffix "descB".
                if (Model != null && Model.TherapeuticTask != null && Model.TherapeuticTask.Id != default(int))
                {
                    string strRes = dialogService.GetText("tt_" + Model.TherapeuticTask.Id.ToString() + "descB");
                    if (strRes.StartsWith("toAdd"))
                        return null;
                    else
                        return strRes;
                }

                return null;
            }
        }

        public string CText
        {
            get
            {
                // Same lookup as AText, with the key suffix "descC".
                if (Model != null && Model.TherapeuticTask != null && Model.TherapeuticTask.Id != default(int))
                {
                    string strRes = dialogService.GetText("tt_" + Model.TherapeuticTask.Id.ToString() + "descC");
                    if (strRes.StartsWith("toAdd"))
                        return null;
                    else
                        return strRes;
                }

                return null;
            }
        }
        public string DText
        {
            get
            {
                // Same lookup as AText, with the key suffix "descD".
                if (Model != null && Model.TherapeuticTask != null && Model.TherapeuticTask.Id != default(int))
                {
                    string strRes = dialogService.GetText("tt_" + Model.TherapeuticTask.Id.ToString() + "descD");
                    if (strRes.StartsWith("toAdd"))
                        return null;
                    else
                        return strRes;
                }

                return null;
            }
        }

        public string EText
        {
            get
            {
                // Same lookup as AText, with the key suffix "descE".
                if (Model != null && Model.TherapeuticTask != null && Model.TherapeuticTask.Id != default(int))
                {
                    string strRes = dialogService.GetText("tt_" + Model.TherapeuticTask.Id.ToString() + "descE");
                    if (strRes.StartsWith("toAdd"))
                        return null;
                    else
                        return strRes;
                }

                return null;
            }
        }

        /// <summary>
        /// Reads AText again, so each read of this flag performs another GetText lookup.
        /// </summary>
        public bool IsATextVisible
        {
            get
            {
                return AText != null;
            }
        }

        public bool IsBTextVisible
        {
            get
            {
                return BText != null;
            }
        }

        public bool IsCTextVisible
        {
            get
            {
                return CText != null;
            }
        }

        public bool IsDTextVisible
        {
            get
            {
                return DText != null;
            }
        }

        public bool IsETextVisible
        {
            get
            {
                return EText != null;
            }
        }

        #endregion

        #region IViewModel Members

        // Init method on navigation.
        public void Initialize(object model, string visualStateName = null)
        {
            // Requires an exact type match, so a subclass of TherapeuticTaskDetailsModel throws as
            // well; a null model throws NullReferenceException from GetType before the check is
            // reached.
            if (model.GetType() == typeof(TherapeuticTaskDetailsModel))
            {
                Model = (TherapeuticTaskDetailsModel)model;

                // The Model setter raises a notification only for "Model", and the texts are
                // computed from it, so they must be announced separately.
                RefreshTexts();
            }
            else
            {
                throw new EvvanorException("Invalid arguments when initializing therapeutic task details view model.");
            }
        }

        /// <summary>
        /// Initializes commands
        /// </summary>
        private void InitializeCommands()
        {
            // Passes this view model's Key so the navigation service knows which screen is
            // leaving.
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(this.Key);
            });
        }

        private void RefreshTexts()
        {
            // Each notification makes bindings call the matching getter, which repeats its
            // dialog-service lookup.
            RaisePropertyChanged("AText");
            RaisePropertyChanged("BText");
            RaisePropertyChanged("CText");
            RaisePropertyChanged("DText");
            RaisePropertyChanged("EText");
            RaisePropertyChanged("IsATextVisible");
            RaisePropertyChanged("IsBTextVisible");
            RaisePropertyChanged("IsCTextVisible");
            RaisePropertyChanged("IsDTextVisible");
            RaisePropertyChanged("IsETextVisible");
            RaisePropertyChanged("SubTitle");
        }

        /// <summary>
        /// Explicit interface members forward to BaseViewModel, so calls made through IViewModel
        /// reach the base-class behaviour.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        /// <summary>
        /// Exposes the base class Key through the interface, the same value that BackCommand passes
        /// to GoBack.
        /// </summary>
        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }
        #endregion
    }
}
