/*
 * Carries a patient panel instance Guid together with a timestamp.
 */
using System;

namespace Evvanor.VR.ViewModel.Models
{
    public class TrainingRoomPatientCornerInitializerModel
    {
        public Guid PatientPanelInstanceID { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
