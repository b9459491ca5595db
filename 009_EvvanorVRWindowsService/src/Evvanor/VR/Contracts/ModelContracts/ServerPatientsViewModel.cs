using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Evvanor.VR.Contracts.ModelContracts;

namespace Evvanor.VR.Contracts.ModelContracts
{
    [DataContract]
    public class PatientConnInfo
    {
        [DataMember]
        public string PatientId { get; set; }

        [DataMember]
        public DateTime? LastWorkoutTime { get; set; }

        [DataMember]
        public bool IsConnected { get; set; }
    }
}

namespace Evvanor.VR.Contracts.ViewModelContracts.Servers
{
    /// <summary>
    /// The report of a local server's patients sent to the support services.
    /// </summary>
    [DataContract]
    public class ServerPatientsViewModel
    {
        [DataMember]
        public List<PatientConnInfo> PatientConnInfos { get; set; }

        [DataMember]
        public int TotalServerPatients { get; set; }
    }
}
