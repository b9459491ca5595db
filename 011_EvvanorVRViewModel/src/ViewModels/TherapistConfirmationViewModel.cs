/*
 * Shows a therapist's data for confirmation along with a UI language choice and a terms agreement.
 * Initialize requires a TherapistConfirmationModel and then preselects a language. When the user
 * commits, first and last name and the agreement are checked in that order, and the first failure
 * shows a message and saves nothing. On success the chosen language is written onto the therapist
 * and stored as the "LanguageId" user setting under the therapist's login. The "Initial" setting
 * is updated only if it already exists. The therapist object is changed in place, so the caller
 * reads the edits after the view goes back.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// TherapistConfirmationViewModel
    /// </summary>
    public class TherapistConfirmationViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ISharedService sharedService;
        private ISettingsService settingsService;

        private bool _isBusy;
        private TherapistConfirmationModel _model;
        private Language _selectedLanguage;
        private ObservableCollection<Language> _availableLanguages;
        private bool _isAgreementChecked;

        /// <summary>
        /// The Default Constructor for Design Purpose
        /// </summary>
        public TherapistConfirmationViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }

        /// <summary>
        /// TherapistConfirmationViewModel constructor
        /// </summary>
        public TherapistConfirmationViewModel(INavigationService navigationService,
            IDialogService dialogService, ISharedService sharedService, ISettingsService settingsService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.sharedService = sharedService;
            this.settingsService = settingsService;

            InitializeCommands();

            RegisterMe(this);
        }


        #region Properties

        /// <summary>
        /// View Main Title
        /// </summary>
        public string Title
        {
            get
            {
                return dialogService.GetText("pleaseConfirmDataProvidedBelowIsCorrect");
            }
        }

        /// <summary>
        /// View Sub Title
        /// </summary>
        public string SubTitle
        {
            get
            {
                // Empty while Model is null.
                return Model?.TherapistToManage.FullName ?? string.Empty;
            }
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand CommitTherapistCommand { get; set; }

        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged("IsBusy"); } }

        public TherapistConfirmationModel Model
        {
            get { return _model; }
            set
            {
                _model = value;

                RaisePropertyChanged("Model");
            }
        }

        public ObservableCollection<Language> AvailableLanguages { get { return _availableLanguages; } set { _availableLanguages = value; RaisePropertyChanged("AvailableLanguages"); } }
        public Language SelectedLanguage { get { return _selectedLanguage; } set { _selectedLanguage = value; if (value != null) { dialogService.LanguageId = value.Id; navigationService.RequestPageRefresh(); navigationService.RequestMenuRefresh(); } RaisePropertyChanged("SelectedLanguage"); } }

        public bool IsAgreementChecked { get { return _isAgreementChecked; } set { _isAgreementChecked = value; RaisePropertyChanged("IsAgreementChecked"); } }

        #endregion

        #region Private functions

        public void Initialize(object param, string visualStateName = null)
        {
            IsBusy = true;

            // The type must match exactly, so a subclass of TherapistConfirmationModel is
            // rejected. IsBusy is reset before the throw so the view is not left busy.
            if (param.GetType() == typeof(TherapistConfirmationModel))
            {
                Model = param as TherapistConfirmationModel;
            }
            else
            {
                IsBusy = false;
                throw new EvvanorException("Invalid arguments when initializing therapist confirmation view model.");
            }

            IsBusy = false;

            // Runs after Model is set because the preferred language comes from the therapist.
            InitializeLanguages();
        }

        private void InitializeLanguages()
        {
            AvailableLanguages = sharedService.GetAvailableLanguages();

            // Picks the therapist's stored language, then "en", then null. For example, a
            // therapist with Language "fr", where only "en" and "de" are available, gets "en".
            var therapistLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == Model?.TherapistToManage?.Language);
            if (therapistLanguage == null)
            {
                therapistLanguage = AvailableLanguages.FirstOrDefault(l => l.Id == "en");
            }
            SelectedLanguage = therapistLanguage;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () =>
            {
                await navigationService.GoBack(Key);
            });

            CommitTherapistCommand = new RelayCommand(async () =>
            {
                // Each check shows its message and returns, so later checks and all saving are
                // skipped.
                if (string.IsNullOrWhiteSpace(Model.TherapistToManage.FirstName))
                {
                    await dialogService.ShowMessage("firstNameCannotBeEmpty");
                    return;
                }

                if (string.IsNullOrWhiteSpace(Model.TherapistToManage.LastName))
                {
                    await dialogService.ShowMessage("lastNameCannotBeEmpty");
                    return;
                }

                if (!IsAgreementChecked)
                {
                    await dialogService.ShowMessage("TOUandPPMustBeAccepted");
                    return;
                }

                // The selected language is copied onto the therapist and persisted per login under
                // the setting name "LanguageId".
                Model.TherapistToManage.Language = SelectedLanguage.Id;
                settingsService.SetUserSettingByName (Model.TherapistToManage.Login, "LanguageId", Model.TherapistToManage.Language);

                // The "Initial" setting is overwritten with the therapist's Initials only when a
                // value already exists for this login. This block uses an ISettingsService from
                // InstanceFactory instead of the injected settingsService.
                if (InstanceFactory.GetInstance<ISettingsService>().GetUserSettingByName(Model.TherapistToManage.Login, "Initial") != null)
                {
                    InstanceFactory.GetInstance<ISettingsService>().SetUserSettingByName (Model.TherapistToManage.Login, "Initial", Model.TherapistToManage.Initials);
                }

                await navigationService.GoBack(Key);
            });
        }

        #endregion
    }
}
