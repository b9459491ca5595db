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
                  (Guid?)xSegment.Attribute("Id") ?? Guid.NewGuid())
        {
            Duration = (int?)xSegment.Attribute("Duration") ?? 0;
            Type = StaticHelpers.ParseEnum((string)xSegment.Attribute("Type"), SegmentTypes.Normal);
            ConnectedSegmentId = (Guid?)xSegment.Attribute("ConnectedSegmentId") ?? Guid.Empty;
            Tasks = xSegment.Elements("therapeuticTask").Select(xTask => new TherapeuticTask(this, xTask)).ToList();
        }

        public Guid Id { get; private set; }

        public WorkoutTemplate Parent { get; set; }

        public Device DeviceRequired { get; private set; }

        public SegmentTypes Type { get; set; }

        /// <summary>Planned length of the segment in minutes.</summary>
        public int Duration { get; set; }

        public List<TherapeuticTask> Tasks { get; set; }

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
            if (ConnectedSegmentId != Guid.Empty)
            {
                xSegment.Add(new XAttribute("ConnectedSegmentId", ConnectedSegmentId));
            }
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

        /// <summary>
        /// The segment this one belongs with (a configuration or instructions segment and the segment it serves, both ways); none if empty.
        /// </summary>
        public Guid ConnectedSegmentId { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>A segment of the special device (its tasks are the special tasks only).</summary>
        public bool IsSpecialSegment
        {
            get { return DeviceRequired != null && DeviceRequired.Id == HardwareType.Special; }
        }

        private int TasksDurationInSeconds
        {
            get { return Tasks.Sum(t => (t.Parameters.FirstOrDefault(p => p.Type == ParamTypes.Duration) as ParamDuration)?.DurationInSeconds ?? 0); }
        }

        /// <summary>How long the segment's tasks take once, in minutes.</summary>
        public double OneLoopDurationInMinutes
        {
            get { return TasksDurationInSeconds / 60.0; }
        }

        /// <summary>Whether the tasks take a known time, so the number of loops in the segment's duration can be told.</summary>
        public bool IsLoopsCountAvaiable
        {
            get { return TasksDurationInSeconds > 0; }
        }

        /// <summary>
        /// Identifies the tasks of the segment with all their settings (two segments with the same tasks have the same one).
        /// </summary>
        public int TasksAllInclusiveHash
        {
            get { return string.Concat(Tasks.Select(t => t.Serialize().ToString())).GetHashCode(); }
        }

        /// <summary>
        /// A copy of the segment in the same template: with new ids for it and its tasks, or the same ones (an
        /// unchanged copy then serializes as the original does).
        /// </summary>
        public WorkoutSegment Clone(bool withNewIds)
        {
            var copy = new WorkoutSegment(Parent, DeviceRequired, withNewIds ? Guid.NewGuid() : Id) { Type = Type, Duration = Duration, ConnectedSegmentId = ConnectedSegmentId };
            copy.Tasks = Tasks.Select(t => withNewIds ? t.Clone(copy) : new TherapeuticTask(copy, t.Serialize())).ToList();
            return copy;
        }

        /// <summary>
        /// Removes the segment from its template, with the segment connected to it.
        /// </summary>
        public void Remove()
        {
            if (Parent == null)
            {
                return;
            }

            Parent.Segments.Remove(this);
            if (ConnectedSegmentId != Guid.Empty)
            {
                Parent.Segments.RemoveAll(s => s.Id == ConnectedSegmentId);
            }
        }

        /// <summary>
        /// The place of the segment in its template.
        /// </summary>
        public int Index
        {
            get { return Parent.Segments.IndexOf(this); }
        }

        /// <summary>
        /// Tells apart segments by how many tasks they hold and in which order (two segments with the same tasks in the
        /// same order have the same one, whatever the tasks' settings).
        /// </summary>
        public int TaskCountAndOrderHash
        {
            get { return string.Join(",", Tasks.Select(t => t.Id)).GetHashCode(); }
        }
    }
}
