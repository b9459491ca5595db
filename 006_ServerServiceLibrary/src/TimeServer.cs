using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Evvanor.VR.ServerServiceLibrary
{
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    

    /*
     This class is used for supplying the server time to clients.
     */
    public class TimeServer : ITimeServer
    {
        public DateTime GetTime()
        {
            return DateTime.Now;
        }
    }
}
