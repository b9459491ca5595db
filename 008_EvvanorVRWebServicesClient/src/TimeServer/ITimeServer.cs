namespace Evvanor.VR.WebServicesClient.TimeServer {
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TimeServer.ITimeServer")]
    public interface ITimeServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITimeServer/GetTime", ReplyAction="http://tempuri.org/ITimeServer/GetTimeResponse")]
        System.DateTime GetTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITimeServer/GetTime", ReplyAction="http://tempuri.org/ITimeServer/GetTimeResponse")]
        System.Threading.Tasks.Task<System.DateTime> GetTimeAsync();
    }
}
