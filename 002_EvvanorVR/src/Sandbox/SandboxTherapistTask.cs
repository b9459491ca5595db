/*
 * Wraps a TherapistTask and links it to a therapist and a patient through IDs held on the wrapper
 * rather than in the task. Copies are made by a serialize-and-parse round trip. TimeFinished and
 * xData can be changed in place on the stored task.
 */
using System;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxTherapistTask : SandboxObjectContainer<TherapistTask>
    {
        public string TherapistId { get; set; }

        public string PatientId { get; set; }

        public SandboxTherapistTask(TherapistTask therapistTask)
        {
            SetContent(therapistTask);
        }

        public long ID => _content.ID;

        public TaskTypes Type => _content.Type;

        public long TimeFinished
        {
            get => _content.TimeFinished;
            set => _content.TimeFinished = value;
        }

        public string xData
        {
            get => _content.xData;
            set => _content.xData = value;

        }

        protected override TherapistTask CopyObject(TherapistTask objectToCopy)
        {
            return Serialization.FromString<TherapistTask>(Serialization.SerializeToString(objectToCopy));
        }
    }
}
