using System;
using System.Data.SQLite;
using System.Xml.Linq;
using Evvanor.VR.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// Face recognition. Faces are told apart by a face-recognition service, which the local server does not have, so no
    /// face identifies anyone here. What the server keeps is the person a patient is known by to that service
    /// (Patients.PersonID), by which the patient panel logs the patient in (LoginPatientByFaceRecognitionFromOfflineInstance).
    /// </summary>
    public partial class OfflineServer
    {
        /// <summary>
        /// The answer when a face or a person belongs to no patient, as LoginPatientByFaceRecognitionFromOfflineInstance gives it.
        /// </summary>
        private const EvvanorExceptionType faceNotFound = EvvanorExceptionType.FailedToDownloadWorkout;

        public XElement LoginPatientByFaceRecognitionFromOnlineInstance(string image, string adminID, int protocolVersion)
        {
            return IdentifyPersonByFaceRecognition(image, adminID, protocolVersion);
        }

        public XElement IdentifyPersonByFaceRecognition(string image, string adminID, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            return convertEvvanorExceptionToXElementException(faceNotFound);
        }

        /// <summary>
        /// Gives the patient's person, making one for a patient who has none yet (the face itself would be learnt by the service).
        /// </summary>
        public XElement UpdateFaceFromOnlineInstance(string image, string patientID, string adminID, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            try
            {
                string personID = getPersonIDOfPatient(patientID);
                if (string.IsNullOrEmpty(personID))
                {
                    personID = createPersonForPatient(patientID);
                }

                return new XElement("Data", GetPuzzleAnswerAttribute(sessionInfo), personID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(UpdateFaceFromOnlineInstance), patientID, adminID);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
            }
        }

        public XElement UpdateFaceFromOfflineInstance(string image, Guid personID, string adminID, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
                if (findPatientWithGivenPersonID(personID) == null)
                {
                    throw new EvvanorException(faceNotFound);
                }

                return new XElement("Data", "true");
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(UpdateFaceFromOfflineInstance), personID.ToString(), adminID, protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
            }
        }

        public XElement CreateFaceRecognitionPersonFromOfflineInstance(string image, string patientID, string adminID, int protocolVersion)
        {
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            try
            {
                return new XElement("Data", createPersonForPatient(patientID));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateFaceRecognitionPersonFromOfflineInstance), patientID, adminID, protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
            }
        }

        /// <summary>
        /// The patient's person, empty if the patient has none.
        /// </summary>
        public XElement GetPatientFaceRecognitionID(string patientID, string adminID, SessionInfo sessionInfo)
        {
            try
            {
                throwIfBadUserSession(sessionInfo);
                throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e);
            }

            try
            {
                return new XElement("Data", GetPuzzleAnswerAttribute(sessionInfo), getPersonIDOfPatient(patientID) ?? string.Empty);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetPatientFaceRecognitionID), patientID, adminID);
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
            }
        }

        private string createPersonForPatient(string patientID)
        {
            var personID = Guid.NewGuid();
            updatePersonIDForPatient(patientID, personID);
            return personID.ToString();
        }

        private string getPersonIDOfPatient(string patientID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT PersonID FROM Patients WHERE PatientStringID = @PatientStringID", connection))
                {
                    command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientID));
                    return command.ExecuteScalar() as string;
                }
            }
        }
    }
}
