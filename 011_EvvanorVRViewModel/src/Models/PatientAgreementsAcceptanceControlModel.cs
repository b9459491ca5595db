/*
 * Backs the patient agreement acceptance section of the UI. The constructor resolves the dialog,
 * training room and agreements services, loads the supported languages, and only then builds the
 * acceptance Model and picks a language. The language lookup reads SupportedLanguages, so that
 * order is required. AcceptanceWay and LegalGuardianPersonalData write through to Model and also
 * notify IsCorrectlyAccepted, which is computed from both. ValidateAcceptance reports the first
 * failed rule through a dialog, and GetAcceptances hands the work to the Model.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.Shared.Agreements;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.Models
{
    /// <summary>
    /// Holds the data that is needed by the UI - what is displayed in the acceptance section.
    /// Knows the application logic of the acceptance section - to show the user only what he has to accept and
    /// take corresponding actions.
    /// </summary>
    public class PatientAgreementsAcceptanceControlModel : ObservableObject
    {
        private IDialogService dialogService;
        private ITrainingRoomService trainingRoomService;

        /// <summary>
        /// The presenter supplies both the agreement list put into Model and the address opened by
        /// the show-agreements command.
        /// </summary>
        private AgreementsPresenter AgreementsPresenter { get; }

        public PatientAgreementsAcceptanceControlModel(Patient patient)
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
            trainingRoomService = InstanceFactory.GetInstance<ITrainingRoomService>();
            AgreementsPresenter = InstanceFactory.GetInstance<AgreementsPresenter>();

            _supportedLanguages = GetSupportedLanguages();

            InitializeForNewPatient(patient);
            InitializeCommands();
        }

        protected PatientAgreementsAcceptanceControlModel()
        {
        }

        /// <summary>
        /// Built through the protected parameterless constructor, so no services are resolved and
        /// InitializeCommands never runs. ShowAgreementsHereCommand stays null, and only the data
        /// properties of this instance hold values.
        /// </summary>
        public static PatientAgreementsAcceptanceControlModel Fake()
        {
            var model = new PatientAgreementsAcceptanceModel();
            return new PatientAgreementsAcceptanceControlModel()
            {
                Model = model,
                AcceptanceLanguage = new Language("en")
            };
        }

        public RelayCommand ShowAgreementsHereCommand { get; set; }
        public PatientAgreementsAcceptanceModel Model { get; set; }

        private ObservableCollection<Language> _supportedLanguages;
        /// <summary>
        /// Holds all languages in which the acceptances (TOU and PP) exist on the VR server.
        /// </summary>
        public ObservableCollection<Language> SupportedLanguages
        {
            get { return _supportedLanguages; }
            set
            {
                _supportedLanguages = value;
                RaisePropertyChanged("SupportedLanguages");
            }
        }

        private Language _acceptanceLanguage;
        /// <summary>
        /// Gets or sets the language of the agreements that are to be accepted by the patient.
        /// </summary>
        public Language AcceptanceLanguage
        {
            get { return _acceptanceLanguage; }
            set
            {
                _acceptanceLanguage = value;
                RaisePropertyChanged("AcceptanceLanguage");
            }
        }

        /// <summary>
        /// Reads and writes Model.AcceptanceWay directly, so Model must be set before the first
        /// access.
        /// </summary>
        public PatientAcceptanceWays AcceptanceWay
        {
            get { return Model.AcceptanceWay; }
            set
            {
                Model.AcceptanceWay = value;
                RaisePropertyChanged("AcceptanceWay");
                RaisePropertyChanged("IsCorrectlyAccepted");
            }
        }

        public string LegalGuardianPersonalData
        {
            get { return Model.LegalGuardianPersonalData; }
            set
            {
                Model.LegalGuardianPersonalData = value;
                RaisePropertyChanged("LegalGuardianPersonalData");
                RaisePropertyChanged("IsCorrectlyAccepted");
            }
        }

        /// <summary>
        /// Example: ByLegalGuardian with LegalGuardianPersonalData set to "  " gives false, the
        /// same data with a name gives true, and None gives false whatever the guardian data.
        /// </summary>
        public bool IsCorrectlyAccepted
        {
            get
            {
                return IsAcceptance() && !AreGuardianDataEmptyWhenNeeded();
            }
        }

        /// <summary>
        /// Checks the same two rules as IsCorrectlyAccepted in the same order. Only the first
        /// failure is shown as a dialog message.
        /// </summary>
        public bool ValidateAcceptance()
        {
            if (!IsAcceptance())
            {
                dialogService.ShowMessage("TOUandPPMustBeAccepted");
                return false;
            }
            if (AreGuardianDataEmptyWhenNeeded())
            {
                dialogService.ShowMessage("legalGuardianDataMustBeFilled");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether the patient is accepting something at all – whether he is only interested in something without accepting, etc.
        /// </summary>
        /// <returns>True if he is accepting something. False if he declines any acceptance.</returns>
        public bool IsAcceptance()
        {
            return AcceptanceWay != PatientAcceptanceWays.None;
        }

        public bool AreGuardianDataEmptyWhenNeeded()
        {
            return AcceptanceWay == PatientAcceptanceWays.ByLegalGuardian && string.IsNullOrWhiteSpace(LegalGuardianPersonalData);
        }

        /// <summary>
        /// An ArgumentException from the Model is logged with the user id, acceptance way,
        /// therapist and guardian data. It is then thrown again as EvvanorException carrying only
        /// the message. Other exceptions pass through unchanged.
        /// </summary>
        public List<AgreementAcceptanceInfo> GetAcceptances()
        {
            try
            {
                return Model.AcceptAgreements();
            }
            catch (System.ArgumentException ex)
            {
                ExceptionHandler.Handle(ex, "GA", Model.User.ID, Model.AcceptanceWay, Model.TherapistPersonalData, Model.LegalGuardianPersonalData);
                throw new EvvanorException(ex.Message);
            }
        }


        private void InitializeCommands()
        {
            // The lambda is async void, so every exception is caught inside it. An
            // ArgumentException shows the unsupported-language message. Anything else, such as a
            // null AcceptanceLanguage, shows the generic error and is logged.
            ShowAgreementsHereCommand = new RelayCommand(async () =>
            {
                try
                {
                    GoToWebPage();
                }
                catch (System.ArgumentException)
                {
                    await dialogService.ShowMessage("languageNotSupported", isError: true);
                }
                catch (System.Exception ex)
                {
                    await dialogService.ShowMessage("errorOccurred", isError: true);
                    ExceptionHandler.Handle(ex, "GTWP");
                }
            });
        }

        private void GoToWebPage()
        {
            // Process.Start hands the page address from the presenter to the system's default
            // handler.
            Process.Start(AgreementsPresenter.GetTOCPage(AcceptanceLanguage.Id));
        }

        private ObservableCollection<Language> GetSupportedLanguages()
        {
            var sharedService = InstanceFactory.GetInstance<ISharedService>();
            return sharedService.GetAvailableLanguages();
        }

        private void InitializeForNewPatient(Patient patient)
        {
            var therapistService = InstanceFactory.GetInstance<ITherapistService>();
            Therapist therapist = therapistService.LoggedInTherapist;

            // TherapistPersonalData is filled with the logged-in therapist's ID.
            Model = new PatientAgreementsAcceptanceModel()
            {
                User = patient,
                Agreements = AgreementsPresenter.Agreements,
                TherapistPersonalData = therapist.ID
            };

            // The patient's language is tried first, then the therapist's. If neither is
            // supported, AcceptanceLanguage becomes null and the show-agreements command falls
            // into its generic error path.
            AcceptanceLanguage =
                SupportedLanguages.FirstOrDefault(l => l.Id.Equals(patient.Language)) ??
                //or therapist language
                SupportedLanguages.FirstOrDefault(l => l.Id.Equals(therapist.Language));
        }

    }
}
