using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common.Server;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// What every panel shares: the servers it talks to (registered in InstanceFactory), the local servers of the
    /// network, the panel type, languages, mail, feedback and the log file.
    /// </summary>
    public interface ISharedService
    {
        UserType PanelType { get; set; }

        event EventHandler PanelTypeSelected;

        Task<bool> RegisterServerInstance(ServerOptions option, int timeoutInSeconds);

        Task<IServer> GetWindowsServiceServer(int timeoutInSeconds, bool logErrors = true);

        Task<IServer> GetLocalhostLocalServer(int timeoutInSeconds);

        Task<List<string>> FindHostNamesByDiscovery();

        string GetDefaultHostNameForLocalServer();

        void SetHostNameForLocalServer(string hostName);

        Task AnnounceVersionCheckResult(XElement versionCheckResult);

        void CheckForTimeDifference();

        ObservableCollection<Language> GetAvailableLanguages();

        Task SendFeedback(SessionInfo sessionInfo, string log, string errorsList, string userComment);

        Task SendMailMessage(string email, string subject, string content, SessionInfo sessionInfo);

        void CreateLogFile();
    }
}
