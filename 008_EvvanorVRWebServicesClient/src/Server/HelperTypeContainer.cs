using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Data-contract half of HelperTypeContainer (the other half is in WCFClientCode.cs).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
    public partial class HelperTypeContainer
    {
    }

    /// <summary>
    /// One entry of the list of types GetAllTypes returns.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.WebServices.HelperClasses")]
    public class HelperType
    {
    }
}
