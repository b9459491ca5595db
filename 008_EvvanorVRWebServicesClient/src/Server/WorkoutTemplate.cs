using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A workout template: named segments of therapeutic tasks. On the wire it is the server's pair Id and xBody,
    /// xBody being the template's XML (&lt;WorkoutTemplate Name Description&gt;&lt;workoutSegment ...&gt;...).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class WorkoutTemplate
    {
        private List<WorkoutSegment> _segments = new List<WorkoutSegment>();

        public WorkoutTemplate()
        {
        }

        /// <summary>
        /// Reads a template from its XML; parent is the workout it belongs to, if any.
        /// </summary>
        public WorkoutTemplate(string xWorkoutTemplate, Workout parent)
        {
            Parent = parent;
            Load(XElement.Parse(xWorkoutTemplate));
        }

        public WorkoutTemplate(XElement xWorkoutTemplate, Workout parent)
        {
            Parent = parent;
            Load(xWorkoutTemplate);
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string xBody
        {
            get { return Serialize(); }
            set { Load(XElement.Parse(value)); }
        }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The workout this template was planned in, if any.
        /// </summary>
        public Workout Parent { get; set; }

        public List<WorkoutSegment> Segments
        {
            get { return _segments; }
            set
            {
                _segments = value;
                _segments.ForEach(s => s.Parent = this);
            }
        }

        public void AddSegment(WorkoutSegment segment)
        {
            segment.Parent = this;
            _segments.Add(segment);
        }

        public string Serialize()
        {
            return ToXElement().ToString();
        }

        public XElement ToXElement()
        {
            XElement xTemplate = new XElement("WorkoutTemplate",
                new XAttribute("Name", Name ?? string.Empty),
                new XAttribute("Description", Description ?? string.Empty));
            if (IsDementiaTemplate)
            {
                xTemplate.Add(new XAttribute("IsDementia", true));
            }
            foreach (WorkoutSegment segment in Segments)
            {
                xTemplate.Add(segment.Serialize());
            }

            return xTemplate;
        }

        public WorkoutTemplate Clone(Workout parent)
        {
            return new WorkoutTemplate(Serialize(), parent) { Id = Id, RuntimeTemplateGuid = RuntimeTemplateGuid };
        }

        private void Load(XElement xTemplate)
        {
            Name = (string)xTemplate.Attribute("Name");
            Description = (string)xTemplate.Attribute("Description");
            IsDementiaTemplate = (bool?)xTemplate.Attribute("IsDementia") ?? false;
            _segments = new List<WorkoutSegment>();
            foreach (XElement xSegment in xTemplate.Elements("workoutSegment"))
            {
                _segments.Add(new WorkoutSegment(this, xSegment));
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _segments = new List<WorkoutSegment>();
            RuntimeTemplateGuid = Guid.NewGuid();
            IsAvailable = true;
        }

        public WorkoutTemplate(string xWorkoutTemplate)
            : this(xWorkoutTemplate, null)
        {
        }

        /// <summary>
        /// A copy of the template belonging to no workout.
        /// </summary>
        public WorkoutTemplate Clone()
        {
            return Clone(null);
        }

        public int SegmentsCount
        {
            get { return Segments.Count; }
        }

        /// <summary>
        /// Whether this is the dementia assessment template (its XML says IsDementia="true"); its workouts keep their fixed preplay and tasks.
        /// </summary>
        public bool IsDementiaTemplate { get; private set; }

        /// <summary>
        /// Whether the patient-panel instance chosen can run the template (set by the screen that lists it).
        /// </summary>
        public bool IsAvailable { get; set; } = true;

        public bool IsSelected { get; set; }

        /// <summary>
        /// Tells this template and its copies apart from the other templates while the program runs.
        /// </summary>
        public Guid RuntimeTemplateGuid { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Whether every task of the template is as the therapeutic-task database describes it now.
        /// </summary>
        public bool IsCompatibleWithDatabase
        {
            get { return Segments.SelectMany(s => s.Tasks).All(t => t.IsCompatibleWithDatabase()); }
        }

        /// <summary>
        /// Whether one patient can play every task of the template.
        /// </summary>
        public bool IsSuitableForSingleplayer
        {
            get { return Segments.SelectMany(s => s.Tasks).All(t => StaticHelpers.AreTTPlayerModesCompatible(t.PlayerMode, TherapeuticTaskPlayerModes.Solo)); }
        }

        /// <summary>
        /// Whether more patients can play every task of the template together.
        /// </summary>
        public bool IsSuitableForMultiplayer
        {
            get { return Segments.SelectMany(s => s.Tasks).All(t => StaticHelpers.AreTTPlayerModesCompatible(t.PlayerMode, TherapeuticTaskPlayerModes.Multi)); }
        }

        /// <summary>
        /// The devices the segments of the template are played on, each once.
        /// </summary>
        public List<Device> RequiredDevices
        {
            get { return Segments.Select(s => s.DeviceRequired).GroupBy(d => d.Id).Select(g => g.First()).ToList(); }
        }

        /// <summary>
        /// Identifies the content of the template (its segments and tasks with their parameters, not its name).
        /// </summary>
        public string Hash
        {
            get
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    var content = string.Concat(Segments.Select(s => s.Serialize().ToString()));
                    return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(content)));
                }
            }
        }

        /// <summary>
        /// The template's XML encrypted with the program's key, as it is saved to a file.
        /// </summary>
        public byte[] GetEncryptedBytes()
        {
            return SymmetricEncryptor.FastEncrypt(Serialize(), Keys.secondaryKey.ToString());
        }

        /// <summary>
        /// The XML of a template saved by GetEncryptedBytes.
        /// </summary>
        public static XElement ParseEncryptedBytes(byte[] bytes)
        {
            return XElement.Parse(System.Text.Encoding.UTF8.GetString(SymmetricEncryptor.FastDecrypt(bytes, Keys.secondaryKey.ToString())));
        }

        /// <summary>
        /// A sample template with the name, for the screens' design-time data.
        /// </summary>
        public static WorkoutTemplate FakeWorkoutTemplate(string name)
        {
            return new WorkoutTemplate(CommonResources.sampleWorkoutTemplate3, null) { Name = name };
        }

        /// <summary>
        /// Adds an instructions segment before the segment, connected to it, holding the instructions task of its device
        /// (the first task of type Instructions the therapeutic-task database has).
        /// </summary>
        public void AddInstructionsTaskToSegment(Guid segmentId)
        {
            var segment = Segments.FirstOrDefault(s => s.Id == segmentId);
            var xInstructionsTask = TherapeuticTask.GetAllTasksFromDatabase()
                .FirstOrDefault(x => StaticHelpers.ParseEnum((string)x.Attribute("type"), TherapeuticTaskTypes.Unknown) == TherapeuticTaskTypes.Instructions);
            if (segment == null || xInstructionsTask == null)
            {
                return;
            }

            var instructionsSegment = new WorkoutSegment(this, segment.DeviceRequired) { ConnectedSegmentId = segment.Id };
            instructionsSegment.Tasks.Add(new TherapeuticTask(instructionsSegment, (int)xInstructionsTask.Attribute("id")));
            segment.ConnectedSegmentId = instructionsSegment.Id;
            _segments.Insert(_segments.IndexOf(segment), instructionsSegment);
        }
    }
}
