using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Business.AppTherapist._TrainingRoom;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.AppTherapist
{
    /// <summary>
    /// The training room of the logged-in admin: the patient panels of the admin's subscription that announce themselves
    /// on the network (TrainingRoomFinder, on every IPv4 address of this machine) are connected (TrainingRoomClient).
    /// The therapist's requests go to a panel as XML elements named after the request:
    /// ForcedLogin (PatientId, AdminId, Token), ForcedLogout, StartWorkout (PatientIds separated by ';', ResearchId,
    /// ExecutionIndex, the workout), ChangePreplayDuration (PatientIds, Preset, the workout), StopWorkout and PauseWorkout
    /// (WorkoutId, Pause), StopPreplay, JumpToNextTask, JumpToPrevTask and JumpToTask (PatientId, TaskInstanceId),
    /// ActionButton (Name), ResetDevice, ToggleFullscreen, StartVideoStream, StopVideoStream and Shutdown.
    /// A panel tells: PatientLoggedIn (PatientId, FirstName, LastName, TimeLoggedIn), PatientLoggedOut (PatientId),
    /// WorkoutStarted (PatientId, the workout), Statistics (PatientId, WorkoutId, TimeStamp, State, the workout results),
    /// Buttons (Button elements); its binary packets are the frames of its video stream.
    /// </summary>
    public class TrainingRoomService : ITrainingRoomService
    {
        private readonly IDialogService dialogService = InstanceFactory.GetInstance<IDialogService>();
        private readonly ConcurrentDictionary<Guid, TrainingRoomClient> clients = new ConcurrentDictionary<Guid, TrainingRoomClient>();

        public TrainingRoom TrainingRoom { get; private set; }

        public int TimeoutTimeInSeconds { get; set; } = 30;

        public event EventHandler PatientPanelInstanceDetected;
        public event EventHandler PatientPanelInstanceLost;
        public event EventHandler PatientLoggedIn;
        public event EventHandler PatientLoggedOut;
        public event EventHandler WorkoutReceived;
        public event EventHandler PatientStatisticsReceived;
        public event EventHandler PatientPanelButtonsRecived;

        private static Admin Admin => InstanceFactory.GetInstance<Admin>();

        /// <summary>
        /// Starts looking for the panels of the logged-in admin's subscription.
        /// </summary>
        public void Start()
        {
            TrainingRoom = new TrainingRoom(Admin.Subscription);
            bool isServerOnline = TherapistServiceHelpers.IsServerOnline(InstanceFactory.GetInstance<ServerTypes>());
            var addresses = NetworkInterface.GetAllNetworkInterfaces().Where(i => i.OperationalStatus != OperationalStatus.Down)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses).Select(a => a.Address).Where(a => a.AddressFamily == AddressFamily.InterNetwork);
            foreach (var address in addresses)
            {
                new TrainingRoomFinder(address, Admin.ID, isServerOnline).Found += OnPatientPanelFound;
            }
        }

        /// <summary>
        /// Adds the panels the refreshed subscription of the admin brings.
        /// </summary>
        public void RefreshSubscription()
        {
            foreach (var instance in Admin.Subscription.PatientPanelInstances.Where(i => TrainingRoom.FindInstance(i.GlobalId) == null))
            {
                TrainingRoom.PatientPanelInstances.Add(new PatientPanelInstanceLive(instance));
            }
        }

        /// <summary>
        /// Whether the patient can train at the panel now: it is connected and nobody else is logged in to it.
        /// </summary>
        public async Task<bool> IsInstanceAccessible(PatientPanelInstance patientPanelInstance, string patientId)
        {
            var instance = FindLiveInstance(patientPanelInstance.GlobalId);
            if (instance == null || !instance.IsConnected)
            {
                await dialogService.ShowMessage("patientPanelInstanceIsNotAvailable", "", true);
                return false;
            }
            if (instance.IsSomeoneLoggedIn && !instance.Patients.Any(p => p.ID == patientId))
            {
                await dialogService.ShowMessage("patientPanelInstanceIsInUse", "", true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the patient in at the panel: the server gets a one-time token for the patient, the panel logs the patient
        /// in with it; waits until the panel tells the patient is logged in.
        /// </summary>
        public async Task ForcedLogin(string patientId, Guid patientPanelInstanceId, CancellationToken cancellationToken)
        {
            var token = Guid.NewGuid();
            await InstanceFactory.GetInstance<IServer>().AssignPatientForcedLoginTokenAsync(patientId, token, InstanceFactory.GetInstance<SessionInfo>());
            await Send(patientPanelInstanceId, new XElement("ForcedLogin", new XAttribute("PatientId", patientId), new XAttribute("AdminId", Admin.ID), new XAttribute("Token", token)));
            if (!await WaitFor(() => FindLiveInstance(patientPanelInstanceId).Patients.Any(p => p.ID == patientId), cancellationToken))
            {
                await dialogService.ShowMessage("patientPanelDoesNotRespond", "", true);
                throw new EvvanorException(EvvanorExceptionType.OperationAborted);
            }
        }

        public Task ForcedLogout(Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("ForcedLogout"));
        }

        /// <summary>
        /// Logs the patient in at the panel if needed and starts the workout there; false when the panel does not
        /// start it in time or the therapist cancels.
        /// </summary>
        public async Task<bool> LoginAndStartWorkout(string patientId, Guid patientPanelInstanceId, CancellationToken cancellationToken, Workout workout, long? researchId = null, int? researchExecutionIndex = null)
        {
            try
            {
                var instance = FindLiveInstance(patientPanelInstanceId);
                if (!instance.Patients.Any(p => p.ID == patientId))
                {
                    await ForcedLogin(patientId, patientPanelInstanceId, cancellationToken);
                }

                await Send(patientPanelInstanceId, StartWorkoutRequest(workout, new[] { patientId }, researchId, researchExecutionIndex));
                if (await WaitFor(() => instance.Patients.Any(p => p.ID == patientId && p.WorkoutReports.Any(r => r.WorkoutId == workout.TimePlanned)), cancellationToken))
                {
                    return true;
                }
                if (!cancellationToken.IsCancellationRequested)
                {
                    await dialogService.ShowMessage("patientPanelDoesNotRespond", "", true);
                }
                return false;
            }
            catch (EvvanorException)
            {
                return false;
            }
        }

        public Task SendWorkoutRequestToTrainingRoom(Workout workout, Guid patientPanelInstanceId, IEnumerable<string> patientIds)
        {
            return Send(patientPanelInstanceId, StartWorkoutRequest(workout, patientIds, null, null));
        }

        public Task SendPreplayDurationChangeRequestToTrainingRoom(Workout workout, Guid patientPanelInstanceId, IEnumerable<string> patientIds, PreplayDurationPreset preset)
        {
            return Send(patientPanelInstanceId, new XElement("ChangePreplayDuration", new XAttribute("PatientIds", string.Join(";", patientIds)), new XAttribute("Preset", preset),
                XElement.Parse(workout.Serialize())));
        }

        public Task SendStopWorkoutToTrainingRoom(long workoutId, Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("StopWorkout", new XAttribute("WorkoutId", workoutId)));
        }

        public Task SendPauseWorkoutRequestToTrainingRoom(Guid patientPanelInstanceId, long workoutId, bool pause)
        {
            return Send(patientPanelInstanceId, new XElement("PauseWorkout", new XAttribute("WorkoutId", workoutId), new XAttribute("Pause", pause)));
        }

        public Task SendStopPreplayToTrainingRoom(Guid patientPanelInstanceId, string patientId)
        {
            return Send(patientPanelInstanceId, new XElement("StopPreplay", new XAttribute("PatientId", patientId)));
        }

        public Task SendJumpToNextTherapeuticTaskToTrainingRoom(Guid patientPanelInstanceId, string patientId)
        {
            return Send(patientPanelInstanceId, new XElement("JumpToNextTask", new XAttribute("PatientId", patientId)));
        }

        public Task SendJumpToPrevTherapeuticTaskToTrainingRoom(Guid patientPanelInstanceId, string patientId)
        {
            return Send(patientPanelInstanceId, new XElement("JumpToPrevTask", new XAttribute("PatientId", patientId)));
        }

        public Task SendJumpToTherapeuticTaskToTrainingRoom(Guid patientPanelInstanceId, string patientId, Guid therapeuticTaskInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("JumpToTask", new XAttribute("PatientId", patientId), new XAttribute("TaskInstanceId", therapeuticTaskInstanceId)));
        }

        public Task SendActionButtonRequestToTrainingRoom(Guid patientPanelInstanceId, string buttonName)
        {
            return Send(patientPanelInstanceId, new XElement("ActionButton", new XAttribute("Name", buttonName)));
        }

        public Task SendResetDeviceRequestToTrainingRoom(Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("ResetDevice"));
        }

        public Task SendToggleFullscreenRequestToTrainingRoom(Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("ToggleFullscreen"));
        }

        public Task SendVideoStreamRequestToTrainingRoom(Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("StartVideoStream"));
        }

        public Task SendStopVideoStreamRequestToTrainingRoom(Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("StopVideoStream"));
        }

        public Task SendShutdownRequestToTrainingrRoom(Guid patientPanelInstanceId)
        {
            return Send(patientPanelInstanceId, new XElement("Shutdown"));
        }

        #region Panels
        private PatientPanelInstanceLive FindLiveInstance(Guid patientPanelInstanceId)
        {
            return TrainingRoom.PatientPanelInstances.FirstOrDefault(i => i.PatientPanelInstance.GlobalId == patientPanelInstanceId);
        }

        private static XElement StartWorkoutRequest(Workout workout, IEnumerable<string> patientIds, long? researchId, int? researchExecutionIndex)
        {
            return new XElement("StartWorkout", new XAttribute("PatientIds", string.Join(";", patientIds)),
                researchId == null ? null : new XAttribute("ResearchId", researchId),
                researchExecutionIndex == null ? null : new XAttribute("ExecutionIndex", researchExecutionIndex),
                XElement.Parse(workout.Serialize()));
        }

        /// <summary>
        /// Sends the request to the panel; a panel not connected (or lost while sending) gives an EvvanorException.
        /// </summary>
        private async Task Send(Guid patientPanelInstanceId, XElement request)
        {
            TrainingRoomClient client;
            if (!clients.TryGetValue(patientPanelInstanceId, out client))
            {
                throw new EvvanorException(EvvanorExceptionType.CommunicationError);
            }
            var data = Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting));
            var asyncResult = client.BeginSend(data, null, null);
            if (asyncResult == null || !await Task.Factory.FromAsync(asyncResult, client.EndSend))
            {
                throw new EvvanorException(EvvanorExceptionType.CommunicationError);
            }
        }

        private async Task<bool> WaitFor(Func<bool> condition, CancellationToken cancellationToken)
        {
            var timeout = DateTime.UtcNow.AddSeconds(TimeoutTimeInSeconds);
            while (!condition())
            {
                if (cancellationToken.IsCancellationRequested || DateTime.UtcNow > timeout)
                {
                    return false;
                }
                await Task.Delay(100);
            }
            return true;
        }

        private async void OnPatientPanelFound(Guid patientPanelInstanceId, IPEndPoint endPoint)
        {
            var instance = FindLiveInstance(patientPanelInstanceId);
            if (instance == null || clients.ContainsKey(patientPanelInstanceId))
            {
                return;
            }

            var client = new TrainingRoomClient(patientPanelInstanceId, endPoint);
            if (!clients.TryAdd(patientPanelInstanceId, client))
            {
                return;
            }
            if (!await client.ConnectAsync())
            {
                clients.TryRemove(patientPanelInstanceId, out client);
                return;
            }

            client.Received += OnReceived;
            client.Closed += OnClosed;
            client.Start();
            instance.IpEndPoint = endPoint;
            PatientPanelInstanceDetected?.Invoke(instance, EventArgs.Empty);
        }

        private void OnClosed(TrainingRoomClient client)
        {
            TrainingRoomClient removed;
            clients.TryRemove(client.InstanceId, out removed);
            var instance = FindLiveInstance(client.InstanceId);
            instance.IpEndPoint = null;
            instance.ClearPatients();
            PatientPanelInstanceLost?.Invoke(instance, EventArgs.Empty);
        }

        private void OnReceived(TrainingRoomClient client, byte[] data, TrainingRoomClient.DataType type)
        {
            var instance = FindLiveInstance(client.InstanceId);
            if (type == TrainingRoomClient.DataType.Binary)
            {
                instance.VideoStreamFrame = data;
                return;
            }

            try
            {
                var message = XElement.Parse(Encoding.UTF8.GetString(data));
                var patientId = (string)message.Attribute("PatientId");
                var patient = instance.Patients.FirstOrDefault(p => p.ID == patientId);
                switch (message.Name.LocalName)
                {
                    case "PatientLoggedIn":
                        patient = new PatientLive(instance, patientId, (string)message.Attribute("FirstName"), (string)message.Attribute("LastName"), new DateTime((long)message.Attribute("TimeLoggedIn")));
                        instance.Patients.Add(patient);
                        PatientLoggedIn?.Invoke(patient, EventArgs.Empty);
                        break;
                    case "PatientLoggedOut":
                        var others = instance.Patients.Where(p => p.ID != patientId).ToList();
                        instance.ClearPatients();
                        others.ForEach(p => instance.Patients.Add(p));
                        PatientLoggedOut?.Invoke(patientId, EventArgs.Empty);
                        break;
                    case "WorkoutStarted":
                        patient.WorkoutReports.Add(new WorkoutReport(new Workout(message.Elements().First())));
                        WorkoutReceived?.Invoke(patient, EventArgs.Empty);
                        break;
                    case "Statistics":
                        instance.UpdateState(message);
                        patient.TimeStamp = new DateTime((long)message.Attribute("TimeStamp"));
                        patient.WorkoutReports.FirstOrDefault(r => r.WorkoutId == (long)message.Attribute("WorkoutId"))?.AddStatistics(message.Elements().First(), patient.TimeStamp);
                        PatientStatisticsReceived?.Invoke(patient, EventArgs.Empty);
                        break;
                    case "Buttons":
                        instance.ButtonsData = message.Elements("Button").Select(b => b.Value).ToList();
                        PatientPanelButtonsRecived?.Invoke(instance, EventArgs.Empty);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, "OR(TRC c, b[] d, DT t)", client.InstanceId);
            }
        }
        #endregion
    }
}
