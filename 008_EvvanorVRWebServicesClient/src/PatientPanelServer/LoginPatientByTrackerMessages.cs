namespace Evvanor.VR.WebServicesClient.PatientPanelServer
{
    /// <summary>
    /// Request of IPatientPanelServer.LoginPatientByTracker, whose out parameters make it a message contract.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "LoginPatientByTracker", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class LoginPatientByTrackerRequest
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public string login;

        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)]
        public string password;

        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 2)]
        public int protocolVersion;
    }

    /// <summary>
    /// Response of IPatientPanelServer.LoginPatientByTracker: the result and the out parameters.
    /// </summary>
    [System.ServiceModel.MessageContract(WrapperName = "LoginPatientByTrackerResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class LoginPatientByTrackerResponse
    {
        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public string LoginPatientByTrackerResult;

        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)]
        public string firstName;

        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 2)]
        public string lastName;

        [System.ServiceModel.MessageBodyMember(Namespace = "http://tempuri.org/", Order = 3)]
        public string adminId;
    }
}
