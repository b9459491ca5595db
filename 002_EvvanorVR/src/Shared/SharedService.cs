using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Shared;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.TimeServer;

namespace Evvanor.VR.Business.Shared
{
    /// <summary>
    /// What every panel shares. The servers are ServerClient proxies of the client endpoint "WSHttpBinding_IServer" of
    /// the program's settings (see SynchronousServer): the server of that endpoint, or a local server (the Windows
    /// service) on another host at the same address; the one chosen is registered in InstanceFactory as the IServer
    /// with its ServerTypes.
    /// </summary>
    public class SharedService : ISharedService
    {
        private const string ServerEndpointConfigurationName = "WSHttpBinding_IServer";
        private const string LocalhostName = "127.0.0.1";

        private UserType panelType;
        private string hostNameForLocalServer;

        public UserType PanelType
        {
            get { return panelType; }
            set
            {
                panelType = value;
                PanelTypeSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler PanelTypeSelected;

        #region Servers
        /// <summary>
        /// Finds the server the option asks for and registers it; false when none answers within the time.
        /// </summary>
        public async Task<bool> RegisterServerInstance(ServerOptions option, int timeoutInSeconds)
        {
            IServer server;
            ServerTypes serverType;
            switch (option)
            {
                case ServerOptions.WindowsService:
                case ServerOptions.LocalServer:
                    server = await GetWindowsServiceServer(timeoutInSeconds);
                    serverType = ServerTypes.Local;
                    break;
                case ServerOptions.LocalhostOnlineServer:
                    server = await GetLocalhostLocalServer(timeoutInSeconds);
                    serverType = ServerTypes.OnlineTR;
                    break;
                case ServerOptions.LocalhostOfflineServer:
                    server = await GetLocalhostLocalServer(timeoutInSeconds);
                    serverType = ServerTypes.LocalTR;
                    break;
                case ServerOptions.DiscoverOnly:
                case ServerOptions.DiscoverOrInternet:
                    var hostName = (await FindHostNamesByDiscovery()).FirstOrDefault();
                    server = hostName == null ? null : await GetServer(hostName, timeoutInSeconds, true);
                    serverType = ServerTypes.Local;
                    if (server == null && option == ServerOptions.DiscoverOrInternet)
                    {
                        return await RegisterServerInstance(ServerOptions.InternetOnly, timeoutInSeconds);
                    }
                    break;
                default:
                    server = await GetServer(null, timeoutInSeconds, true);
                    serverType = ServerTypes.Online;
                    break;
            }

            if (server == null)
            {
                return false;
            }
            InstanceFactory.RegisterInstance(server);
            InstanceFactory.RegisterInstance(serverType);
            // The modules database the producer keeps on the server, which the screens read as AllModulesFromDB.
            InstanceFactory.RegisterInstance(XElement.Parse(await server.GetModulesDatabaseAsync(VRConsts.ProtocolVersion)), InstanceFactoryElements.AllModulesFromDB.ToString());
            return true;
        }

        /// <summary>
        /// The local server (the Windows service) on the host chosen for it, or null when it does not answer in time.
        /// </summary>
        public Task<IServer> GetWindowsServiceServer(int timeoutInSeconds, bool logErrors = true)
        {
            return GetServer(hostNameForLocalServer ?? GetDefaultHostNameForLocalServer(), timeoutInSeconds, logErrors);
        }

        /// <summary>
        /// The local server on this machine, or null when it does not answer in time.
        /// </summary>
        public Task<IServer> GetLocalhostLocalServer(int timeoutInSeconds)
        {
            return GetServer(LocalhostName, timeoutInSeconds, true);
        }

        /// <summary>
        /// The hosts of the local servers that answer a WCF discovery of the server contract on the network.
        /// </summary>
        public async Task<List<string>> FindHostNamesByDiscovery()
        {
            try
            {
                var response = await Task.Run(() => new DiscoveryClient(new UdpDiscoveryEndpoint()).Find(new FindCriteria(typeof(IServer)) { Duration = TimeSpan.FromSeconds(3) }));
                return response.Endpoints.Select(e => e.Address.Uri.Host).Distinct().ToList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "FHNBD()");
                return new List<string>();
            }
        }

        public string GetDefaultHostNameForLocalServer()
        {
            return LocalhostName;
        }

        public void SetHostNameForLocalServer(string hostName)
        {
            hostNameForLocalServer = string.IsNullOrWhiteSpace(hostName) ? null : hostName;
        }

        /// <summary>
        /// Throws the error of a version check the server refused (its answer is then &lt;Exception&gt;type&lt;/Exception&gt;),
        /// for the caller to tell the user.
        /// </summary>
        public Task AnnounceVersionCheckResult(XElement versionCheckResult)
        {
            if (versionCheckResult.Name == "Exception")
            {
                throw new EvvanorException(versionCheckResult.Value.ParseEnum(EvvanorExceptionType.UnknownError));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tells the user when this machine's clock and the time server's differ by more than five minutes (the sessions
        /// and the planned workouts depend on them); no time server, no check.
        /// </summary>
        public async void CheckForTimeDifference()
        {
            try
            {
                var timeServer = new ChannelFactory<ITimeServer>("*").CreateChannel();
                var difference = (await timeServer.GetTimeAsync()).ToUniversalTime() - DateTime.UtcNow;
                if (Math.Abs(difference.TotalMinutes) > 5)
                {
                    await InstanceFactory.GetInstance<IDialogService>().ShowMessage("timeDifferenceBetweenClientAndServer", "", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "CFTD()");
            }
        }

        /// <summary>
        /// The server of the host (the endpoint's own server for none) if it answers in time; a fault is an answer too.
        /// </summary>
        private static async Task<IServer> GetServer(string hostName, int timeoutInSeconds, bool logErrors)
        {
            var client = new ServerClient(ServerEndpointConfigurationName);
            if (hostName != null)
            {
                client.Endpoint.Address = new EndpointAddress(new UriBuilder(client.Endpoint.Address.Uri) { Host = hostName }.Uri);
            }

            var call = Task.Run(() => client.GetServerName());
            if (await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(timeoutInSeconds))) != call)
            {
                client.Abort();
                return null;
            }
            try
            {
                await call;
            }
            catch (FaultException)
            {
            }
            catch (Exception ex)
            {
                if (logErrors)
                {
                    ExceptionHandler.Handle(ex, "GS(s h, i t)", hostName, timeoutInSeconds);
                }
                return null;
            }
            return SynchronousServer.Create(client);
        }
        #endregion

        #region Languages, mail and log
        /// <summary>
        /// The languages the dictionary has texts in.
        /// </summary>
        public ObservableCollection<Language> GetAvailableLanguages()
        {
            return new ObservableCollection<Language>(InstanceFactory.GetInstance<IDialogService>().GetLanguages().Select(id => new Language(id)));
        }

        /// <summary>
        /// Sends the log (zipped), the errors and the user's comment to the support by the server's mail.
        /// </summary>
        public Task SendFeedback(SessionInfo sessionInfo, string log, string errorsList, string userComment)
        {
            return InstanceFactory.GetInstance<IServer>().SendFeedbeckViaMailAsync(sessionInfo, CompressionUtility.Zip(log), errorsList, userComment);
        }

        public Task SendMailMessage(string email, string subject, string content, SessionInfo sessionInfo)
        {
            return InstanceFactory.GetInstance<IServer>().SendEmailAsync(email, subject, content, sessionInfo);
        }

        /// <summary>
        /// Writes the program's trace (the errors ExceptionHandler logs) to the panel's log file, which the feedback sends.
        /// </summary>
        public void CreateLogFile()
        {
            var folder = Path.Combine(SoftwareLine.ProgramDataFolder, "Panel");
            Directory.CreateDirectory(folder);
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(folder, "VRlog.bplog")));
            Trace.AutoFlush = true;
        }
        #endregion
    }
}
