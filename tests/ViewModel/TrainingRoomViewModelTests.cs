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
using Evvanor.Tests.Business;
using Evvanor.VR.Business.AppTherapist;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The training room screen over the training-room service and the stand-in VR panel of the admin's subscription:
    /// the screen's video commands go to every panel online, here the one the service found. The screen's panel list
    /// is not built under Mono (a panel's patients carry WPF colours): its refresh is followed through the code.
    /// </summary>
    public class TrainingRoomViewModelTests
    {
        private const string AdminId = "admin1";

        [Fact]
        public async Task AsksThePanelFoundOnlineForItsVideo()
        {
            var instanceId = Guid.NewGuid();
            var dialogs = new TestDialogService();
            InstanceFactory.RegisterInstance<IDialogService>(dialogs);
            InstanceFactory.RegisterInstance(ServerTypes.Local);
            InstanceFactory.RegisterInstance(new Admin { ID = AdminId, xSubscription = new XElement("Subscription", new XElement("PatientPanelInstances",
                new XElement("PatientPanelInstance", new XAttribute("GlobalId", instanceId), new XAttribute("Name", "Room 1"), new XAttribute("LicenceType", "Offline")))).ToString() });
            var encryption = new SymmetricEncryptionUtility("ENCRYPTION_KEY_PLACEHOLDER");

            using (var panel = new PatientPanelStandIn(instanceId, Crc32.Compute(VRConsts.ProtocolVersion, Encoding.UTF8.GetBytes(AdminId)), encryption.Encrypt, encryption.Decrypt))
            {
                var trainingRoomService = new TrainingRoomService();
                var detected = new TaskCompletionSource<object>();
                trainingRoomService.PatientPanelInstanceDetected += (s, e) => detected.TrySetResult(s);
                trainingRoomService.Start();
                var screen = new TrainingRoomViewModel(new StubNavigationService(), dialogs, new TherapistService(), trainingRoomService);
                for (int i = 0; i < 50 && !detected.Task.IsCompleted; i++)
                {
                    panel.SendBeacon(new IPEndPoint(IPAddress.Loopback, 51493));
                    await Task.WhenAny(detected.Task, Task.Delay(200));
                }

                Assert.True(detected.Task.IsCompleted, "not detected");
                XElement request;
                screen.StartVideoStreamForAllCommand.Execute(null);
                Assert.True(panel.Received.TryTake(out request, 10000), "no start");
                Assert.Equal("StartVideoStream", request.Name.LocalName);
                screen.StopVideoStreamForAllCommand.Execute(null);
                Assert.True(panel.Received.TryTake(out request, 10000), "no stop");
                Assert.Equal("StopVideoStream", request.Name.LocalName);
            }
        }
    }
}
