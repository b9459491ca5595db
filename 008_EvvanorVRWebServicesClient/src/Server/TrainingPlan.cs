using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using Evvanor.Common;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A training plan: workout templates placed on days of weeks; xSummary and xBody hold it as XML.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class TrainingPlan
    {
        public TrainingPlan()
        {
        }

        public TrainingPlan(int id, string xSummary, string xBody)
        {
            ID = id;
            this.xSummary = xSummary;
            this.xBody = xBody;
        }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string xSummary { get; set; }

        [DataMember]
        public string xBody { get; set; }

        private List<TrainingPlanElement> _elements;

        /// <summary>
        /// The workouts of the plan: a workout template on a training day (InWeekIndex: the first, second ... training
        /// day) of a week (WeekIndex), kept in xBody as
        /// &lt;TrainingPlan&gt;&lt;Element WeekIndex InWeekIndex&gt;&lt;WorkoutTemplate .../&gt;&lt;/Element&gt;...&lt;/TrainingPlan&gt;.
        /// </summary>
        public List<TrainingPlanElement> Elements
        {
            get
            {
                if (_elements == null)
                {
                    _elements = string.IsNullOrEmpty(xBody) ? new List<TrainingPlanElement>() : XElement.Parse(xBody).Elements("Element")
                        .Select(e => new TrainingPlanElement(this, (int)e.Attribute("WeekIndex"), (int)e.Attribute("InWeekIndex"), new WorkoutTemplate(e.Element("WorkoutTemplate"), null)))
                        .ToList();
                }
                return _elements;
            }
        }

        /// <summary>
        /// A new plan with the same workouts (no id yet).
        /// </summary>
        public TrainingPlan Clone()
        {
            return new TrainingPlan(0, xSummary, SerializeElements());
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (_elements != null)
            {
                xBody = SerializeElements();
            }
        }

        private string SerializeElements()
        {
            return _elements == null ? xBody : new XElement("TrainingPlan", _elements.Select(e => new XElement("Element",
                new XAttribute("WeekIndex", e.WeekIndex), new XAttribute("InWeekIndex", e.InWeekIndex), e.WorkoutTemplate.ToXElement()))).ToString();
        }

        public class TrainingPlanElement
        {
            public TrainingPlanElement(TrainingPlan parent, int weekIndex, int inWeekIndex, WorkoutTemplate workoutTemplate)
            {
                Parent = parent;
                WeekIndex = weekIndex;
                InWeekIndex = inWeekIndex;
                WorkoutTemplate = workoutTemplate;
            }

            public TrainingPlan Parent { get; private set; }

            public int WeekIndex { get; private set; }

            public int InWeekIndex { get; private set; }

            public WorkoutTemplate WorkoutTemplate { get; private set; }
        }

        /// <summary>
        /// The summary of the plan as XML: &lt;TrainingPlanSummary Name Description WeeksNumber WorkoutsPerWeek/&gt;.
        /// </summary>
        private XElement XSummary
        {
            get { return string.IsNullOrEmpty(xSummary) ? new XElement("TrainingPlanSummary") : XElement.Parse(xSummary); }
        }

        private void SetSummaryValue(string name, object value)
        {
            var summary = XSummary;
            summary.SetAttributeValue(name, value);
            xSummary = summary.ToString();
        }

        public string Name
        {
            get { return (string)XSummary.Attribute("Name"); }
            set { SetSummaryValue("Name", value); }
        }

        public string Description
        {
            get { return (string)XSummary.Attribute("Description"); }
            set { SetSummaryValue("Description", value); }
        }

        public int WeeksNumber
        {
            get { return (int?)XSummary.Attribute("WeeksNumber") ?? 0; }
            set { SetSummaryValue("WeeksNumber", value); }
        }

        public int WorkoutsPerWeek
        {
            get { return (int?)XSummary.Attribute("WorkoutsPerWeek") ?? 0; }
            set { SetSummaryValue("WorkoutsPerWeek", value); }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// The plan as one XML element: &lt;TrainingPlan&gt; with its summary (when asked) and its elements (when asked).
        /// </summary>
        public XElement GetXElementRepresentation(bool withSummary, bool withElements)
        {
            var xPlan = new XElement("TrainingPlan");
            if (withSummary)
            {
                xPlan.Add(XSummary);
            }

            if (withElements)
            {
                xPlan.Add(Elements.Select(e => new XElement("Element",
                    new XAttribute("WeekIndex", e.WeekIndex), new XAttribute("InWeekIndex", e.InWeekIndex), e.WorkoutTemplate.ToXElement())));
            }

            return xPlan;
        }

        /// <summary>
        /// The plan (summary and elements) encrypted with the program's key, as it is saved to a file.
        /// </summary>
        public byte[] GetEncryptedBytes()
        {
            return SymmetricEncryptor.FastEncrypt(GetXElementRepresentation(true, true).ToString(), Keys.secondaryKey.ToString());
        }

        /// <summary>
        /// A new plan (no id) from a file saved by GetEncryptedBytes.
        /// </summary>
        public static TrainingPlan ParseEncryptedBytes(byte[] bytes)
        {
            var xPlan = XElement.Parse(System.Text.Encoding.UTF8.GetString(SymmetricEncryptor.FastDecrypt(bytes, Keys.secondaryKey.ToString())));
            var xBody = new XElement("TrainingPlan", xPlan.Elements("Element"));
            return new TrainingPlan(0, xPlan.Element("TrainingPlanSummary")?.ToString(), xBody.ToString());
        }
    }
}
