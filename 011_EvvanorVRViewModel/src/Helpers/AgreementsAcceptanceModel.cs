/*
 * Builds one acceptance record per agreement for the current user. AcceptAgreements walks
 * Agreements and calls the overridable AcceptAgreement, which stamps the agreement's type and
 * version with the current UTC time. The user id comes from User.Login, after a check that it is
 * not blank.
 */
using System;
using System.Collections.Generic;

using Evvanor.VR.Shared.Agreements;

using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Helpers
{
    public class AgreementsAcceptanceModel
    {
        public List<Agreement> Agreements { get; set; }

        public User User { get; set; }


        /// <summary>
        /// Returns the records in Agreements order. If Agreements is null the foreach throws
        /// NullReferenceException, and a null User or blank login throws ArgumentException on the
        /// first agreement, so no partial list is returned.
        /// </summary>
        public virtual List<AgreementAcceptanceInfo> AcceptAgreements()
        {
            List<AgreementAcceptanceInfo> acceptances = new List<AgreementAcceptanceInfo>();
            foreach (var agreement in Agreements)
            {
                AgreementAcceptanceInfo acceptance = AcceptAgreement(agreement);
                acceptances.Add(acceptance);
            }
            return acceptances;
        }


        protected virtual AgreementAcceptanceInfo AcceptAgreement(Agreement agreement)
        {
            return new AgreementAcceptanceInfo
            {
                UserId = GetUserPersonalData(),
                AgreementAcceptance = new AgreementAcceptance()
                {
                    Date = DateTime.UtcNow,
                    Type = agreement.Type,
                    Version = agreement.Version
                },
            };
        }

        protected string GetUserPersonalData() => GetValidField(User?.Login, nameof(User.Login));

        protected string GetValidField(string fieldValue, string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                string message = $"{fieldName} should be filled";
                throw new ArgumentException(message);
            }
            return fieldValue;
        }
    }
}
