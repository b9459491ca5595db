using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class MinimalDataToIdentifyUserInDatabase
    {
        [DataMember]
        public UserType UserType { get; set; }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string SuperiorID { get; set; }

        public static MinimalDataToIdentifyUserInDatabase GetMinimalUserData(UserType userType, string login, string superiorID = null)
        {
            return new MinimalDataToIdentifyUserInDatabase
            {
                UserType = userType,
                Login = login,
                SuperiorID = superiorID
            };
        }
    }
}
