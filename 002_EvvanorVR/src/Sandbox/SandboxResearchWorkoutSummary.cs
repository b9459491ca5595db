/*
 * Wraps a ResearchWorkoutSummary identified by patient ID and execution index, and copies it with
 * a serialize-and-parse round trip.
 */
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxResearchWorkoutSummary : SandboxObjectContainer<ResearchWorkoutSummary>
    {
        public SandboxResearchWorkoutSummary(ResearchWorkoutSummary researchWorkoutSummary)
        {
            SetContent(researchWorkoutSummary);
        }

        public string PatientId => _content.PatientId;

        public int ExecutionIndex => _content.ExecutionIndex;

        public byte[] xResultsSummary
        {
            // The getter hands back a clone, so changes to the returned array leave the stored
            // bytes alone. The setter keeps the array it is given, and a null stored array makes
            // the getter throw.
            get => _content.xResultsSummary.Clone() as byte[];
            set => _content.xResultsSummary = value;
        }
        protected override ResearchWorkoutSummary CopyObject(ResearchWorkoutSummary objectToCopy)
        {
            return Serialization.FromString<ResearchWorkoutSummary>(Serialization.SerializeToString(objectToCopy));
        }

    }
}
