/*
 * A narrow row view holding a PersonID, with two computed values kept out of storage by
 * IgnoreProperty.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class FaceRecognitionPatientEntity : TableEntity
    {
        public Guid PersonID { get; set; }

        [IgnoreProperty]
        public bool IsThereFaceRecognitionAccountForThePatient
        {
            get { return PersonID != default(Guid); }
        }


        [IgnoreProperty]
        public string PatientId
        {
            // Drops the first 19 characters without checking them, so "connection_patient_42"
            // gives "42".
            get { return RowKey.Remove(0, "connection_patient_".Length); }
        }

        public FaceRecognitionPatientEntity() { }
    }
}
