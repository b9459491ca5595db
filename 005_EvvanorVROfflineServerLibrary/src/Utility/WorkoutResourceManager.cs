using System.IO;
using Evvanor.Common.Utility;

namespace Evvanor.VR.OfflineServerLibrary.Utility
{
    /// <summary>
    /// The results of the workouts and their resources (screenshots, recordings: base64 texts), kept as files under
    /// the Resources folder beside the local database, one folder per patient and workout; the database backup
    /// takes that folder along.
    /// </summary>
    public class WorkoutResourceManager
    {
        private const string ResultsFileName = "results";
        private const string ResourceFilePrefix = "resource_";
        private readonly SettingsDbManager settingsDbManager;

        public WorkoutResourceManager(SettingsDbManager settingsDbManager)
        {
            this.settingsDbManager = settingsDbManager;
        }

        public string GetWorkoutResultsResource(string patientID, long workoutID)
        {
            return File.ReadAllText(Path.Combine(getWorkoutFolder(patientID, workoutID), ResultsFileName));
        }

        public string GetWorkoutResource(string patientID, long workoutID, string resourceID)
        {
            return File.ReadAllText(Path.Combine(getWorkoutFolder(patientID, workoutID), ResourceFilePrefix + resourceID));
        }

        public void CommitWorkoutResultsResource(string patientID, long workoutID, string results)
        {
            File.WriteAllText(Path.Combine(createWorkoutFolder(patientID, workoutID), ResultsFileName), results);
        }

        public void CommitWorkoutResource(string patientID, long workoutID, string resourceID, string resource)
        {
            File.WriteAllText(Path.Combine(createWorkoutFolder(patientID, workoutID), ResourceFilePrefix + resourceID), resource);
        }

        public void RemoveResources(string patientID, long workoutID)
        {
            var folder = getWorkoutFolder(patientID, workoutID);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private string createWorkoutFolder(string patientID, long workoutID)
        {
            return Directory.CreateDirectory(getWorkoutFolder(patientID, workoutID)).FullName;
        }

        private string getWorkoutFolder(string patientID, long workoutID)
        {
            return Path.Combine(Path.GetDirectoryName(settingsDbManager.DatabasePath), "Resources", patientID, workoutID.ToString());
        }
    }
}
