using System;
using System.Data.Common;
using System.Diagnostics;
using System.IdentityModel.Selectors;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Evvanor.Common;
using Evvanor.VR.Business.Configuration;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.ModelContracts;
using Evvanor.VR.Contracts.ViewModelContracts.Servers;
using Evvanor.VR.OfflineServerLibrary;
using Evvanor.VR.ServerServiceLibrary.classes;
using Evvanor.VR.ServerServiceLibrary.Communication;
using EvvanorServerService = Evvanor.VR.OfflineServerLibrary.OfflineServer;
using IEvvanorBroadcastService = Evvanor.VR.ServerServiceLibrary.IServer;
using IEvvanorServerService = Evvanor.VR.ServerServiceLibrary.IPatientPanelServer;
using Evvanor.VR.ServerServiceLibrary.WebServices;
using Evvanor.VR.WebServicesClient;
using Timer = System.Timers.Timer;

namespace Evvanor.VR.WindowsService
{
    public partial class VRMainService
    {
        public VRMainService()
        {
            InitializeComponent();

            if (Environment.UserInteractive)
            {
                OnStart(new string[] {"KH"});
            }
        }


        private Timer _offlineTimer;
        private const double INTERVAL = 10000;


        //This is called when the service is started.
        protected override void OnStart(string[] args)
        {
            var args2 = args.Union(Environment.GetCommandLineArgs()).ToArray();

            var kh = args2.Any(o => o == "KH");

            if (SharedWcfClientFactory.Current.RunVrServerObtained)
            {
                bool createdNew;

                using (var mutex = new Mutex(true, "sdfhsdfDFHGsfdfgsdfghsdfg45y435sfg5", out createdNew))
                {
                    if (!createdNew)
                        return;
                    mutex.ReleaseMutex();
                }
            }


            string username = AppSettingManager.GetSetting("Server.UserName");
            Logger.Start<VRServerUserNameValidator>();
            Logger.Start<VRPatientPanelServerUserNameValidator>();

            string password = AppSettingManager.GetSetting("Server.Password");

            var databaseManager = new Evvanor.Common.Utility.LocalServerDatabaseManager();
            try
            {
                databaseManager.CreateDatabase();
                databaseManager.UpdateDatabaseStructureIfNeeded();
            }
            catch (Exception ex)
            {
                Logger.LogApplicationErrorEvent("The local database cannot be created or updated", ex);
            }

            var ventilatorWebService = new VentilatorWebService();
            WcfHelper.ShowServiceInfo(ventilatorWebService.Host);
            if (kh == false)
            {
                Logger.ApplicationErrorEvent += Logger_ApplicationErrorEvent;
                Logger.Wcf.Manager.CreateHost("TcpBroadcastService", new ServiceConfig()
                {
                    BaseAddress = new Uri($"net.tcp://{OperationalConfigs.AgentIP}/TcpBroadcastService"),
                    ContractName = typeof(IEvvanorBroadcastService),
                    ServiceName = typeof(EvvanorServerService),
                    ServiceBehaviors = { },
                    EndpointBehaviors =
                    {
                            // اجازه دسترسی به سرویس سرور اصلی
                            new Logger.Wcf.ServiceCredentialsBehavior()
                            {
                                Validator = new Evvanor.VR.WindowsService.VRServerUserNameValidator()
                            },
                            new EndpointDiscoveryBehavior(){Scopes={ new Uri(OperationalConfigs.DiscoveryIP)} }
                    }
                });
                Logger.Wcf.Manager.CreateHost("tcpBasedVrPatientPanelServer", new ServiceConfig()
                {
                    BaseAddress = new Uri($"http://{OperationalConfigs.AgentIP}/tcpBasedVrPatientPanelServer"),
                    ContractName = typeof(IEvvanorServerService),
                    ServiceName = typeof(EvvanorServerService),
                    ServiceBehaviors = { },
                    EndpointBehaviors =
                    {
                            // اجازه دسترسی به سرویس سرور پنل بیماران
                            new Logger.Wcf.ServiceCredentialsBehavior()
                            {
                                Validator = new VRPatientPanelServerUserNameValidator()
                            },
                            new EndpointDiscoveryBehavior(){Scopes={ new Uri(OperationalConfigs.DiscoveryIP)} }
                    }
                });
            }

            _offlineTimer = new Timer(INTERVAL);
            _offlineTimer.Elapsed += OfflineTimer_Elapsed;
            _offlineTimer.Start();
            // Cause a one time execution of OflineTimer_Elapsed
            OfflineTimer_Elapsed(null, null);
        }


        //This is called when the service is stopped.   
        protected override void OnStop()
        {
            if (_offlineTimer != null)
            {
                _offlineTimer.Enabled = false;
                _offlineTimer = null;
            }
            Logger.Wcf.Manager.CloseHosts();
        }

        #region check offline patients
        private void OfflineTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var logicalServer = LogicalServer.Get();
                var logicalServerCommon =
                    logicalServer.ReloadToLogicalServerCommon();
                var serverSurrogate = new ServerSurrogate(logicalServerCommon);

                var patientsConnState =
                    serverSurrogate.RetriveOfflinePatients();
                ServerPatientsViewModel dataForUser = new ServerPatientsViewModel
                {
                    PatientConnInfos = patientsConnState,
                    TotalServerPatients = patientsConnState.Count
                };
                if (OperationalConfigs.VRToSupportUrl == null ||
                    OperationalConfigs.VRToSupportUrl.Count == 0)
                    return;
                var endPoints =
                    OperationalConfigs.VRToSupportUrl.Select(
                        o => new EndpointAddress($"http://{o}/Evvanor.VR.STVrSupport.WCF.inner/ItemService"));

                using (var webProxy = new WebProxy(OperationalConfigs.TypeOfWcfBriding))
                {
                    foreach (var item in endPoints)
                    {
                        var client = new SupportServiceClient(webProxy, item);
                        client.MonitorAlivePatients(dataForUser);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogApplicationErrorEvent($"{OperationalConfigs.VRToSupportUrl}-{OperationalConfigs.ServerIp}", ex);
            }

        }

        private void Logger_ApplicationErrorEvent(object sender, EventArgs<string, Exception> e)
        {
            EventLog.WriteEntry(e.Param1 + "\r\n" + e.Param2.ToString(), EventLogEntryType.Error);
        }
        #endregion
    }
}
