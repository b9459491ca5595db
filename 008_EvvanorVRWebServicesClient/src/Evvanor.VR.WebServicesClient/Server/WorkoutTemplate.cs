using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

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
            foreach (WorkoutSegment segment in Segments)
            {
                xTemplate.Add(segment.Serialize());
            }

            return xTemplate;
        }

        public WorkoutTemplate Clone(Workout parent)
        {
            return new WorkoutTemplate(Serialize(), parent) { Id = Id };
        }

        private void Load(XElement xTemplate)
        {
            Name = (string)xTemplate.Attribute("Name");
            Description = (string)xTemplate.Attribute("Description");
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
        }
    }
}
