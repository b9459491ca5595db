using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A part of a workout template played on one device: its therapeutic tasks, its duration in minutes and its kind.
    /// XML: &lt;workoutSegment HardwareType Duration Id Type [LoopsCount]&gt;&lt;therapeuticTask .../&gt;...
    /// </summary>
    public class WorkoutSegment
    {
        public enum SegmentTypes
        {
            Normal = 0,
            Evaluation,
            Configuration,
            Config,
            Recovery,
            Base,
            NotActiveSegment,
        }

        public WorkoutSegment(WorkoutTemplate parent, Device deviceRequired)
            : this(parent, deviceRequired, Guid.NewGuid())
        {
        }

        public WorkoutSegment(WorkoutTemplate parent, Device deviceRequired, Guid id)
        {
            Parent = parent;
            DeviceRequired = deviceRequired;
            Id = id;
            Type = SegmentTypes.Normal;
            Tasks = new List<TherapeuticTask>();
        }

        public WorkoutSegment(WorkoutTemplate parent, XElement xSegment)
            : this(parent,
                  new Device(StaticHelpers.ParseEnum<HardwareType>((string)xSegment.Attribute("HardwareType"))),
                  (Guid)xSegment.Attribute("Id"))
        {
            Duration = (int?)xSegment.Attribute("Duration") ?? 0;
            Type = StaticHelpers.ParseEnum((string)xSegment.Attribute("Type"), SegmentTypes.Normal);
            Tasks = xSegment.Elements("therapeuticTask").Select(xTask => new TherapeuticTask(this, xTask)).ToList();
        }

        public Guid Id { get; private set; }

        public WorkoutTemplate Parent { get; set; }

        public Device DeviceRequired { get; private set; }

        public SegmentTypes Type { get; set; }

        /// <summary>Planned length of the segment in minutes.</summary>
        public int Duration { get; set; }

        public List<TherapeuticTask> Tasks { get; private set; }

        public bool IsConfigurationSegment
        {
            get { return Type == SegmentTypes.Configuration || Type == SegmentTypes.Config; }
        }

        /// <summary>
        /// How many times the segment's tasks play one after another in the segment's duration
        /// (a segment whose tasks take no time plays them without end).
        /// </summary>
        public int LoopsCount
        {
            get
            {
                int tasksDurationInSeconds = Tasks.Sum(t => (t.Parameters.FirstOrDefault(p => p.Type == ParamTypes.Duration) as ParamDuration)?.DurationInSeconds ?? 0);
                if (tasksDurationInSeconds <= 0)
                {
                    return int.MaxValue;
                }

                return Duration * 60 / tasksDurationInSeconds;
            }
        }

        public XElement Serialize()
        {
            XElement xSegment = new XElement("workoutSegment",
                new XAttribute("HardwareType", DeviceRequired.Id),
                new XAttribute("Duration", Duration),
                new XAttribute("Id", Id),
                new XAttribute("Type", Type));
            foreach (TherapeuticTask task in Tasks)
            {
                xSegment.Add(task.Serialize());
            }

            return xSegment;
        }

        /// <summary>
        /// Moves the segment and its tasks to another device.
        /// </summary>
        public void ChangeDevice(HardwareType newHardwareType)
        {
            DeviceRequired = new Device(newHardwareType);
            foreach (TherapeuticTask task in Tasks)
            {
                task.ChangeDevice(newHardwareType);
            }
        }
    }
}
