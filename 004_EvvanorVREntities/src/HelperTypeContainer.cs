using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Members and contract namespace as in the client proxy (008 WCFClientCode.cs).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
    public class HelperTypeContainer
    {
        [DataMember]
        public ObservableCollection<HelperType> AllTypesList { get; set; }

        [DataMember]
        public string CanAdminCreateMore { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
    public class HelperType
    {
    }
}
