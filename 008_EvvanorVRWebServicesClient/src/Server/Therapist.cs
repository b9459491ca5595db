using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A therapist of an admin (institution); Superior is the institution on the client side.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Therapist : User, ILocalUser
    {
        public Therapist()
        {
        }

        public Therapist(Facility superior)
        {
            Superior = superior as Admin;
            AdminID = superior?.ID;
        }

        [DataMember]
        public string AdminID { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }

        public Admin Superior { get; set; }

        public bool IsLocalOnly
        {
            get { return IsUserLocalOnly(ID); }
        }

        protected override string SuperiorID
        {
            get { return AdminID; }
        }

        public Therapist Copy()
        {
            return (Therapist)Clone();
        }

        /// <summary>
        /// Whether this is the sandbox therapist (the sandbox names it sandbox@ and its admin's id).
        /// </summary>
        public bool IsSandbox
        {
            get { return ID != null && ID.StartsWith("sandbox@"); }
        }

        /// <summary>
        /// The id of the therapist an institution gets with its account (therapist@ and the institution's id, as the sandbox's is sandbox@).
        /// </summary>
        public static string GetDefaultTherapistId(string adminId)
        {
            return "therapist@" + adminId;
        }

        public static Therapist Fake()
        {
            var admin = Admin.Fake();
            return new Therapist(admin)
            {
                ID = GetDefaultTherapistId(admin.ID),
                FirstName = "Anna",
                LastName = "Smith"
            };
        }
    }
}
