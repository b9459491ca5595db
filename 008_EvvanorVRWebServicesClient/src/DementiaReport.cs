/*
 * Reads, holds and writes back a dementia assessment stored as a DementiaScore XML element. The
 * element carries a tick-count attribute, a scores list and a skillsAssessment child. A report is
 * built either from such an element or from loose values, and Serialize writes the same layout
 * that the XML constructor reads, so a report can be written and read back. The nested
 * SkillsAssessment type handles its own child element the same way, and each report keeps its own
 * copy of it.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System;

namespace Evvanor.VR.WebServicesClient
{
    public class DementiaReport
    {
        public const string XName = "DementiaScore";

        private const string TimeAttributeName = "t";
        private const string ScoresName = "scores";
        private const string ScoreName = "s";
        private const string ScoreNameAttributeName = "name";

        /// <summary>
        /// Both samples are parsed once, when the type is initialized. They follow the exact layout
        /// the XML constructor expects, so they can be passed straight to it.
        /// </summary>
        public static readonly XElement SampleXElement1 = XElement.Parse(
        @"<DementiaScore t='638277897325915867'>" +
         "<scores>" +
            "<s name='feedforwardNeuralNetwork'>2</s>" +
         "</scores>" +
         "<skillsAssessment minAge='55' maxAge='59'>" +
            "<motorSkills>6</motorSkills>" +
            "<langSkills>7</langSkills>" +
            "<cogniSkills>8</cogniSkills>" +
            "<decisionSkills>8</decisionSkills>" +
         "</skillsAssessment>" +
        "</DementiaScore>");

        public static readonly XElement SampleXElement2 = XElement.Parse(
        @"<DementiaScore t='638016872357857820'>" +
         "<scores>" +
            "<s name='feedforwardNeuralNetwork'>60</s>" +
         "</scores>" +
         "<skillsAssessment minAge='0' maxAge='54'>" +
            "<motorSkills>60</motorSkills>" +
            "<langSkills>70</langSkills>" +
            "<cogniSkills>80</cogniSkills>" +
            "<decisionSkills>89</decisionSkills>" +
         "</skillsAssessment>" +
        "</DementiaScore>"
        );

        /// <summary>
        /// Holds a reference age band and four skill values, read from and written to the
        /// skillsAssessment element.
        /// </summary>
        public class SkillsAssessment 
        {
            public const string XName = "skillsAssessment";
            public const string MinAgeAttributeName = "minAge";
            public const string MaxAgeAttributeName = "maxAge";

            public const string MotorSkillsXName = "motorSkills";
            public const string LangSkillsXName = "langSkills";
            public const string CogniSkillsXName = "cogniSkills";
            public const string DecisionSkillsXName = "decisionSkills";

            public int ReferenceGroupMinAge { get; set; }
            public int ReferenceGroupMaxAge { get; set; }

            public double MotorSkillsAssessment { get; set; }
            public double LangSkillsAssessment { get; set; }
            public double CogniSkillsAssessment { get; set; }
            public double DecisionSkillsAssessment { get; set; }

            public SkillsAssessment() { }

            /// <summary>
            /// Each explicit XML cast throws if its attribute or element is missing or cannot be
            /// parsed, so a bad field makes construction fail instead of defaulting to zero.
            /// </summary>
            public SkillsAssessment(XElement serialized) 
            {
                ReferenceGroupMinAge = (int)serialized.Attribute(MinAgeAttributeName);
                ReferenceGroupMaxAge = (int)serialized.Attribute(MaxAgeAttributeName);

                MotorSkillsAssessment = (double)serialized.Element(MotorSkillsXName);
                LangSkillsAssessment = (double)serialized.Element(LangSkillsXName);
                CogniSkillsAssessment = (double)serialized.Element(CogniSkillsXName);
                DecisionSkillsAssessment = (double)serialized.Element(DecisionSkillsXName);
            }

            public XElement Serialize() => new XElement(XName, 
                new XAttribute(MinAgeAttributeName, ReferenceGroupMinAge),
                new XAttribute(MaxAgeAttributeName, ReferenceGroupMaxAge),
                new XElement(MotorSkillsXName, MotorSkillsAssessment),
                new XElement(LangSkillsXName, LangSkillsAssessment),
                new XElement(CogniSkillsXName, CogniSkillsAssessment),
                new XElement(DecisionSkillsXName, DecisionSkillsAssessment));

            /// <summary>
            /// Copies the six values into a new instance. On the right of each initializer the
            /// names still refer to this object, so the copy matches the source field for field.
            /// </summary>
            public SkillsAssessment Clone() => new SkillsAssessment() 
            { 
                ReferenceGroupMinAge = this.ReferenceGroupMinAge,
                ReferenceGroupMaxAge = this.ReferenceGroupMaxAge,
                MotorSkillsAssessment = MotorSkillsAssessment,
                LangSkillsAssessment = LangSkillsAssessment,
                CogniSkillsAssessment = CogniSkillsAssessment,
                DecisionSkillsAssessment = DecisionSkillsAssessment,
            };
        }

        public long TimeStampTicks { get; private set; }
        public ReadOnlyDictionary<string, double> Scores { get; private set; }
        public SkillsAssessment Skills { get; private set; }

        /// <summary>
        /// Uses whichever score the dictionary enumerates first and maps it linearly, with double
        /// division. A score of 60 gives 40 / 20 + 1 = 3, while 2 gives 5.9, which rounds to 6 and
        /// is capped at 5. Math.Round rounds halves to even, so 50 gives 3.5 and then 4. An empty
        /// Scores makes First throw.
        /// </summary>
        public int SuggestedCognitiveDifficulty => Math.Min(5, (int)Math.Round((100 - Scores.Values.First()) / 20 + 1));

        /// <summary>
        /// Every child of scores becomes an entry keyed by its name attribute. Two scores with the
        /// same name make ToDictionary throw, and a missing t, scores or skillsAssessment part also
        /// throws.
        /// </summary>
        public DementiaReport(XElement xReport)
        {
            TimeStampTicks = (long)xReport.Attribute(TimeAttributeName);
            Scores = new ReadOnlyDictionary<string, double>(xReport.Element(ScoresName)
                .Elements().ToDictionary(
                    (XElement xScore) => (string)xScore.Attribute(ScoreNameAttributeName), 
                    (XElement xScore) => (double)xScore));

            Skills = new SkillsAssessment(xReport.Element(SkillsAssessment.XName));
        }

        /// <summary>
        /// The read-only wrapper goes around the caller's dictionary itself, so later changes to
        /// that dictionary show through Scores. The skills, by contrast, are cloned, and a null
        /// skills argument throws.
        /// </summary>
        public DementiaReport(long timeStampTicks, Dictionary<string,double> scores, SkillsAssessment skills)
        {
            TimeStampTicks = timeStampTicks;
            Scores = new ReadOnlyDictionary<string, double>(scores);
            Skills = skills.Clone();
        }

        /// <summary>
        /// Writes each score as an s element with its key in the name attribute, in dictionary
        /// order, followed by the skills element.
        /// </summary>
        public XElement Serialize() => new XElement(XName, 
            new XAttribute(TimeAttributeName, TimeStampTicks),
            new XElement(ScoresName, 
                Scores.Select((KeyValuePair<string, double> score) =>
                    new XElement(ScoreName, 
                        new XAttribute(ScoreNameAttributeName, score.Key),
                        score.Value))),
            Skills.Serialize());
    }
}
