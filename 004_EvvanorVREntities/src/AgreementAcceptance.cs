using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// A user's acceptance of one version of an agreement. A user's acceptances are kept
    /// in the database as one string, the data-contract XML of the list.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class AgreementAcceptance
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Keeps one acceptance per agreement type and version (the latest one) and returns them as the database string.
        /// </summary>
        public static string DistinctAndSerializeAcceptances(IEnumerable<AgreementAcceptance> acceptances)
        {
            List<AgreementAcceptance> distinctAcceptances = (acceptances ?? Enumerable.Empty<AgreementAcceptance>())
                .Where(a => a != null)
                .GroupBy(a => new { a.Type, a.Version })
                .Select(g => g.OrderByDescending(a => a.Date).First())
                .ToList();

            return EntitySerialization.SerializeToString(distinctAcceptances);
        }

        /// <summary>
        /// Adds this acceptance to the user's acceptances given as the database string, and returns the new database string.
        /// </summary>
        public string GetUpdatedUserAgreements(string userAgreements)
        {
            List<AgreementAcceptance> acceptances = DatabaseHelper.ExtractAgreements(userAgreements);
            acceptances.Add(this);
            return DistinctAndSerializeAcceptances(acceptances);
        }

        public static class DatabaseHelper
        {
            public static List<AgreementAcceptance> ExtractAgreements(string agreements)
            {
                if (string.IsNullOrEmpty(agreements))
                {
                    return new List<AgreementAcceptance>();
                }
                return EntitySerialization.DeserializeFromString<List<AgreementAcceptance>>(agreements);
            }
        }
    }
}
