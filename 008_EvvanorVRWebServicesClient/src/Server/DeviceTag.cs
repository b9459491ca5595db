using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A tag of a device in the devices database (&lt;Device tags="Legacy,..."&gt;; the first one is the device's primary tag).
    /// Legacy and Prototype devices are hidden unless their tag is chosen.
    /// </summary>
    public class DeviceTag : IComparable<DeviceTag>
    {
        public static readonly DeviceTag Legacy = new DeviceTag("Legacy");

        public static readonly DeviceTag Prototype = new DeviceTag("Prototype");

        public DeviceTag(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>Every tag named in the devices database, and Legacy and Prototype.</summary>
        public static List<DeviceTag> Values
        {
            get
            {
                var xDevices = DocumentProvider.GetDocument(Evvanor.VR.Shared.InstanceFactoryElements.Devices).Element("Devices")?.Elements("Device") ?? Enumerable.Empty<XElement>();
                return xDevices.SelectMany(Parse).Select(t => t.DeviceTag).Concat(new[] { Legacy, Prototype }).Distinct().ToList();
            }
        }

        /// <summary>The tags of a device element of the devices database, the primary one first.</summary>
        public static List<DeviceTagAssignment> Parse(XElement xDevice)
        {
            var names = ((string)xDevice?.Attribute("tags") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return names.Select((name, i) => new DeviceTagAssignment(new DeviceTag(name.Trim()), i == 0)).ToList();
        }

        public int CompareTo(DeviceTag other)
        {
            return string.Compare(Name, other?.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceTag tag && tag.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public static bool operator ==(DeviceTag left, DeviceTag right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(DeviceTag left, DeviceTag right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A tag given to a device.</summary>
    public class DeviceTagAssignment
    {
        public DeviceTagAssignment(DeviceTag deviceTag, bool isPrimary)
        {
            DeviceTag = deviceTag;
            IsPrimary = isPrimary;
        }

        public DeviceTag DeviceTag { get; private set; }

        public bool IsPrimary { get; private set; }
    }
}
