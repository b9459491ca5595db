using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DamienG.Security.Cryptography;
using Evvanor.Common;
using Evvanor.Common.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.Stubs;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.WebServicesClient._TrainingRoom;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using EvvanorException = Evvanor.VR.Entities.EvvanorException;

namespace Evvanor.Tests.Business
{
    public class TrainingRoomServiceTests
    {
        private const string AdminId = "admin1";

        [Fact]
        public async Task FindsThePanelOfTheSubscriptionAndSendsItAWorkout()
        {
            var instanceId = Guid.NewGuid();
            InstanceFactory.RegisterInstance<IDialogService>(new TestDialogService());
            InstanceFactory.RegisterInstance(ServerTypes.Local);
            InstanceFactory.RegisterInstance(new Admin { ID = AdminId, xSubscription = new XElement("Subscription", new XElement("PatientPanelInstances",
                new XElement("PatientPanelInstance", new XAttribute("GlobalId", instanceId), new XAttribute("Name", "Room 1"), new XAttribute("LicenceType", "Offline")))).ToString() });
            var encryption = new SymmetricEncryptionUtility("ENCRYPTION_KEY_PLACEHOLDER");

            using (var panel = new PatientPanelStandIn(instanceId, Crc32.Compute(VRConsts.ProtocolVersion, Encoding.UTF8.GetBytes(AdminId)), encryption.Encrypt, encryption.Decrypt))
            {
                var service = new TrainingRoomService();
                var detected = new TaskCompletionSource<object>();
                var loggedIn = new TaskCompletionSource<object>();
                service.PatientPanelInstanceDetected += (s, e) => detected.TrySetResult(s);
                service.PatientLoggedIn += (s, e) => loggedIn.TrySetResult(s);
                service.Start();
                // The panel beacons until it is connected, as a panel does every few seconds.
                for (int i = 0; i < 50 && !detected.Task.IsCompleted; i++)
                {
                    panel.SendBeacon(new IPEndPoint(IPAddress.Loopback, 51493));
                    await Task.WhenAny(detected.Task, Task.Delay(200));
                }

                Assert.True(detected.Task.IsCompleted, "not detected");
                var instance = (PatientPanelInstanceLive)await detected.Task;
                Assert.Equal((instanceId, true), (instance.PatientPanelInstance.GlobalId, instance.IsConnected));

                await panel.Send(new XElement("PatientLoggedIn", new XAttribute("PatientId", "patient1"), new XAttribute("FirstName", "Jana"), new XAttribute("LastName", "Novakova"), new XAttribute("TimeLoggedIn", DateTime.Now.Ticks)));
                Assert.True(loggedIn.Task.Wait(10000), "not logged in");
                Assert.Equal("Jana Novakova", ((PatientLive)await loggedIn.Task).FullName);
                Assert.Same(instance, service.TrainingRoom.WhereIsLoggedIn("patient1"));

                var workout = new Workout("<WorkoutTemplate Name=\"Legs\" Description=\"\" />", DateTime.Now.Ticks, AdminId, "therapist1", instanceId, PreplayDurationPreset.None);
                await service.SendWorkoutRequestToTrainingRoom(workout, instanceId, new[] { "patient1" });
                XElement request;
                Assert.True(panel.Received.TryTake(out request, 10000));
                Assert.Equal(("StartWorkout", "patient1", workout.TimePlanned), (request.Name.LocalName, (string)request.Attribute("PatientIds"), (long)request.Element("workout").Attribute("Id")));

                // A panel the training room has not found takes no requests.
                await Assert.ThrowsAsync<EvvanorException>(() => service.SendWorkoutRequestToTrainingRoom(workout, Guid.NewGuid(), new[] { "patient1" }));
            }
        }
    }
}
