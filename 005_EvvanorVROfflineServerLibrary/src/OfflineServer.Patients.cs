using System;
using System.Data.SQLite;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The face-recognition person of a patient (Patients.PersonID).
    /// </summary>
    public partial class OfflineServer
    {
        /// <summary>
        /// The id of the patient the face-recognition person belongs to, or null if none does.
        /// </summary>
        private string findPatientWithGivenPersonID(Guid personID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT PatientStringID FROM Patients WHERE PersonID = @PersonID", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@PersonID", personID.ToString()));
                    return (string)command.ExecuteScalar();
                }
            }
        }

        private void updatePersonIDForPatient(string patientID, Guid personID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("UPDATE Patients SET PersonID = @PersonID WHERE PatientStringID = @PatientStringID", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@PersonID", personID.ToString()));
                    command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientID));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
