using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Evvanor.VR.Contracts.ViewModelContracts.Servers;
using Evvanor.VR.Business.Configuration;
using Evvanor.VR.ServerServiceLibrary.Communication;

namespace Evvanor.VR.ServerServiceLibrary.WebServices
{
    /// <summary>
    /// The remote support service that watches the patients of the local servers (outside this project).
    /// </summary>
    [ServiceContract]
    public interface ISupportService
    {
        [OperationContract]
        void MonitorAlivePatients(ServerPatientsViewModel data);
    }

    public class SupportServiceClient : ClientBase<ISupportService>, ISupportService
    {
        public SupportServiceClient(WebProxy webProxy, EndpointAddress address)
            : base(webProxy.Binding, address)
        {
            webProxy.Add(this);
        }

        public void MonitorAlivePatients(ServerPatientsViewModel data)
        {
            Channel.MonitorAlivePatients(data);
        }
    }

    /// <summary>
    /// The binding of the support service clients (BasicHttp or NetTcp); closes the clients made with it when disposed.
    /// </summary>
    public class WebProxy : IDisposable
    {
        private readonly List<ICommunicationObject> clients = new List<ICommunicationObject>();

        public WebProxy(string typeOfBinding)
        {
            Binding = Logger.Wcf.Manager.CreateBinding(new Uri((typeOfBinding == "NetTcp" ? Uri.UriSchemeNetTcp : Uri.UriSchemeHttp) + "://localhost"));
        }

        public Binding Binding { get; private set; }

        internal void Add(ICommunicationObject client)
        {
            clients.Add(client);
        }

        public void Dispose()
        {
            foreach (var client in clients)
            {
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    client.Close();
                }
            }
        }
    }

    /// <summary>
    /// The web service of the time server (ITimeServer), by which the panels check their clocks against the server's.
    /// </summary>
    public class VentilatorWebService
    {
        public VentilatorWebService()
        {
            Host = Logger.Wcf.Manager.CreateHost("TimeServer", new ServiceConfig
            {
                BaseAddress = new Uri($"http://{OperationalConfigs.ServerIp}/TimeServer"),
                ContractName = typeof(ITimeServer),
                ServiceName = typeof(TimeServer)
            });
        }

        public ServiceHost Host { get; private set; }
    }
}
