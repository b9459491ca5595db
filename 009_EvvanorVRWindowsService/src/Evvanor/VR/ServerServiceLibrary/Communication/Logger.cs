using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Selectors;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;

namespace Evvanor.VR.ServerServiceLibrary.Communication
{
    public class EventArgs<T1, T2> : EventArgs
    {
        public EventArgs(T1 param1, T2 param2)
        {
            Param1 = param1;
            Param2 = param2;
        }

        public T1 Param1 { get; private set; }
        public T2 Param2 { get; private set; }
    }

    /// <summary>
    /// What a WCF host of the service is made of.
    /// </summary>
    public class ServiceConfig
    {
        public Uri BaseAddress { get; set; }
        public Type ContractName { get; set; }
        public Type ServiceName { get; set; }
        public List<IServiceBehavior> ServiceBehaviors { get; } = new List<IServiceBehavior>();
        public List<IEndpointBehavior> EndpointBehaviors { get; } = new List<IEndpointBehavior>();
    }

    /// <summary>
    /// The service's log (the trace listeners of its settings file) and its WCF hosts.
    /// </summary>
    public static class Logger
    {
        public static event EventHandler<EventArgs<string, Exception>> ApplicationErrorEvent;

        /// <summary>
        /// Notes in the log that the component T has started.
        /// </summary>
        public static void Start<T>()
        {
            Trace.TraceInformation("{0:o} {1} started", DateTime.Now, typeof(T).Name);
        }

        public static void LogApplicationErrorEvent(string message, Exception exception)
        {
            Trace.TraceError("{0:o} {1}: {2}", DateTime.Now, message, exception);
            ApplicationErrorEvent?.Invoke(null, new EventArgs<string, Exception>(message, exception));
        }

        public static class Wcf
        {
            /// <summary>
            /// Checks the user name and password of the clients of an endpoint with the validator.
            /// </summary>
            public class ServiceCredentialsBehavior : IEndpointBehavior
            {
                public UserNamePasswordValidator Validator { get; set; }

                public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
                {
                }

                public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
                {
                }

                public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
                {
                }

                public void Validate(ServiceEndpoint endpoint)
                {
                }

                internal void ApplyTo(ServiceHost host)
                {
                    host.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
                    host.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = Validator;
                }
            }

            public static class Manager
            {
                private static readonly List<ServiceHost> hosts = new List<ServiceHost>();

                /// <summary>
                /// Opens a host of the service class with one endpoint of the contract at the base address:
                /// net.tcp addresses get a TCP binding, http ones a basic HTTP binding, both without transport security
                /// and with messages as large as workout results get.
                /// </summary>
                public static ServiceHost CreateHost(string name, ServiceConfig config)
                {
                    var host = new ServiceHost(config.ServiceName, config.BaseAddress);
                    var endpoint = host.AddServiceEndpoint(config.ContractName, CreateBinding(config.BaseAddress), "");
                    // Mono's WCF hands on the faults the server throws (their reason names the error) only with this set.
                    host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
                    endpoint.Name = name;
                    foreach (var behavior in config.ServiceBehaviors)
                    {
                        host.Description.Behaviors.Add(behavior);
                    }

                    foreach (var behavior in config.EndpointBehaviors)
                    {
                        (behavior as ServiceCredentialsBehavior)?.ApplyTo(host);
                        endpoint.Behaviors.Add(behavior);
                    }

                    host.Open();
                    lock (hosts)
                    {
                        hosts.Add(host);
                    }

                    return host;
                }

                /// <summary>
                /// Closes every host opened by CreateHost.
                /// </summary>
                public static void CloseHosts()
                {
                    lock (hosts)
                    {
                        foreach (var host in hosts)
                        {
                            try
                            {
                                host.Close();
                            }
                            catch (Exception)
                            {
                                host.Abort();
                            }
                        }

                        hosts.Clear();
                    }
                }

                internal static Binding CreateBinding(Uri address)
                {
                    if (address.Scheme == Uri.UriSchemeNetTcp)
                    {
                        return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = { MaxStringContentLength = int.MaxValue, MaxArrayLength = int.MaxValue } };
                    }

                    return new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = { MaxStringContentLength = int.MaxValue, MaxArrayLength = int.MaxValue } };
                }
            }
        }
    }

    public static class WcfHelper
    {
        /// <summary>
        /// Writes the addresses and contracts of the host's endpoints to the console and the log.
        /// </summary>
        public static void ShowServiceInfo(ServiceHost host)
        {
            foreach (var endpoint in host.Description.Endpoints)
            {
                var info = $"{host.Description.Name}: {endpoint.Contract.Name} at {endpoint.Address.Uri} ({endpoint.Binding.Name})";
                Console.WriteLine(info);
                Trace.TraceInformation(info);
            }
        }
    }
}
