/*
 * Groups devices that share one name under that name as groupID. FromHardwareTypes builds one
 * Device per hardware type and rejects input that is empty or spans more than one name.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvanor.VR.WebServicesClient
{
    public class DeviceGroup : IEquatable<DeviceGroup>
    {
        public string groupID { get; set; }
        public List<Device> Devices { get; set; }

        public static DeviceGroup FromHardwareTypes(IEnumerable<HardwareType> hardwareTypes)
        {
            if (!hardwareTypes.Any()) throw new ArgumentException("Empty HT list");

            List<Device> devices = hardwareTypes.Select(ht => new Device(ht)).ToList();
            string groupID = devices.First().Name;

            // The first device's name sets the group ID, so every other device name must match it
            // exactly, or the method throws.
            if (!devices.All(d => d.Name == groupID))
                throw new ArgumentException("HT are not a group");

            return new DeviceGroup(groupID)
            {
                Devices = devices
            };
        }

        public DeviceGroup(string groupID)
        {
            this.groupID = groupID;
            Devices = new List<Device>();
        }

        /// <summary>
        /// Two groups are equal when their IDs match, whatever their device lists hold; a null
        /// other throws.
        /// </summary>
        public bool Equals(DeviceGroup other)
        {
            return groupID == other.groupID;
        }
    }
}
