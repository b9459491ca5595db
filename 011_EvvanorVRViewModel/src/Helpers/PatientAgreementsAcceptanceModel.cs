/*
 * Builds the record sent to the server when a patient accepts an agreement, with its form
 * depending on who performs the acceptance. The overridden AcceptAgreement stamps the current UTC
 * time and the agreement's type and version. It then wraps them in a plain acceptance info for the
 * patient, or in an authorized variant that names the therapist or legal guardian as authorizer.
 * AcceptanceWay and the personal-data properties it needs must be set before that call, because
 * the helper getters read them through GetValidField in the base class.
 */
using System;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class PatientAgreementsAcceptanceModel : AgreementsAcceptanceModel
    {
        #region Properties
        public PatientAcceptanceWays AcceptanceWay { get; set; }
        public string LegalGuardianPersonalData { get; set; }
        public string TherapistPersonalData { get; set; }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The result type follows AcceptanceWay. ByPatient gives a plain AgreementAcceptanceInfo.
        /// ByTherapist and ByLegalGuardian give an AgreementAcceptanceAuthorized whose
        /// Authorization carries the user type, the patient data and the acting person. None, Later
        /// and any unhandled value throw ArgumentException, so no acceptance is ever produced for
        /// them.
        /// </summary>
        protected override AgreementAcceptanceInfo AcceptAgreement(Shared.Agreements.Agreement agreement)
        {
            var agreementAcceptance = new AgreementAcceptance
            {
                Date = DateTime.UtcNow,
                Type = agreement.Type,
                Version = agreement.Version
            };

            switch (AcceptanceWay)
            {
                case PatientAcceptanceWays.None:
                case PatientAcceptanceWays.Later:
                    throw new ArgumentException(string.Format("Agreement acceptance cannot be created for '{0}' option", AcceptanceWay));
                case PatientAcceptanceWays.ByPatient:
                    return new AgreementAcceptanceInfo
                    {
                        UserId = GetUserPersonalData(),
                        AgreementAcceptance = agreementAcceptance
                    };
                case PatientAcceptanceWays.ByTherapist:
                    return new AgreementAcceptanceAuthorized
                    {
                        UserId = GetUserPersonalData(),
                        Authorization = new PatientAuthorizationByTherapist()
                        {
                            UserType = User.UserType.ToString(),
                            UserId = GetUserPersonalData(),
                            Authorizer = GetTherapistData()
                        },
                        AgreementAcceptance = agreementAcceptance
                    };
                // Legal-guardian acceptance also stores the therapist data as
                // ApprovingTherapistId, so LegalGuardianPersonalData and TherapistPersonalData are
                // both read for this case.
                case PatientAcceptanceWays.ByLegalGuardian:
                    return new AgreementAcceptanceAuthorized
                    {
                        UserId = GetUserPersonalData(),
                        Authorization = new PatientAuthorizationByLegalGuardian()
                        {
                            UserType = User.UserType.ToString(),
                            UserId = GetUserPersonalData(),
                            Authorizer = GetLegalGuardianData(),
                            ApprovingTherapistId = GetTherapistData()
                        },
                        AgreementAcceptance = agreementAcceptance
                    };
                default:
                    throw new ArgumentException(string.Format("{0} is not supported", AcceptanceWay));
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Each getter passes the property value together with its name to the base class's
        /// GetValidField and returns what that yields.
        /// </summary>
        protected string GetLegalGuardianData()
        {
            return GetValidField(LegalGuardianPersonalData, "LegalGuardianPersonalData");
        }
        protected string GetTherapistData()
        {
            return GetValidField(TherapistPersonalData, "TherapistPersonalData");
        }
        #endregion
    }
}
