/*
 * Declares a one-operation WCF contract that WebGet also exposes to plain HTTP GET requests.
 */
using System.ServiceModel;
using System.ServiceModel.Web;


namespace Evvanor.VR.ServerServiceLibrary
{
    [ServiceContract]
    public interface IQueueManager
    {
        [OperationContract, WebGet]
        void ManageQueueMessages();
    }
}
