using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Tests.Business;
using Evvanor.VR.Shared;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Xunit;
using static Evvanor.Tests.ViewModel.ScreenTestHelpers;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The device selector over a devices database whose devices carry tags: legacy devices are listed only once
    /// their tag is chosen, and a chosen tag keeps the devices that carry it. The devices of the modules come from the
    /// modules database the program registers from the hosted server.
    /// </summary>
    public class DeviceSelectorTests : ClientTestBase
    {
        [Fact]
        public void LegacyDevicesAreListedOnlyWhenTheirTagIsChosen()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse("<Devices><Device id=\"Touch\" tags=\"Hands\" /><Device id=\"Kinect4A\" tags=\"Body,Legacy\" /><Device id=\"WebcamPose\" tags=\"Body\" /></Devices>"),
                InstanceFactoryElements.Devices.ToString());
            var screen = new DeviceSelectorViewModel(new ScreenNavigationService(), Dialogs, null);

            screen.Initialize(new DeviceSelectorModel(PatientPanelInstance.UnspecifiedOfflineInstance));
            WaitUntil(() => !screen.IsBusy && screen.DevicesToShow.Any());
            Assert.Equal(new[] { "WebcamPose", "Touch" }, screen.DevicesToShow.Select(d => d.DeviceHardwareID));
            Assert.Equal(new[] { "Body", "Hands", "Legacy", "Prototype" }, screen.Tags.Select(t => t.DeviceTag.Name).OrderBy(n => n));

            screen.Tags.Single(t => t.DeviceTag.Equals(DeviceTag.Legacy)).IsSelected = true;
            Assert.Equal(new[] { "Kinect4A" }, screen.DevicesToShow.Select(d => d.DeviceHardwareID));
        }

        [Fact]
        public void TheSubdevicesOfAManualexSetAreListedInTheColumnsOfTheirHand()
        {
            InstanceFactory.RegisterInstance(XDocument.Parse("<Devices><Device id=\"ManualexProAngle_FlexionExtension_Left\" group=\"ManualexProAngle\" />" +
                "<Device id=\"ManualexProAngle_Jar\" group=\"ManualexProAngle\" /><Device id=\"ManualexProAngle_FlexionExtension_Right\" group=\"ManualexProAngle\" /></Devices>"),
                InstanceFactoryElements.Devices.ToString());
            var screen = new SubdeviceSelectorViewModel(new ScreenNavigationService(), Dialogs);

            screen.Initialize(new SubdeviceSelectorModel(new Device(HardwareType.ManualexProAngle_Jar), PatientPanelInstance.UnspecifiedOfflineInstance));

            Assert.Equal(new[] { "ManualexProAngle_FlexionExtension_Left" }, screen.FirstColumn.Select(d => d.DeviceHardwareID));
            Assert.Equal(new[] { "ManualexProAngle_Jar" }, screen.SecondColumn.Select(d => d.DeviceHardwareID));
            Assert.Equal(new[] { "ManualexProAngle_FlexionExtension_Right" }, screen.ThirdColumn.Select(d => d.DeviceHardwareID));
        }
    }
}
