using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The simple trial of the patient panel (the workouts done on a computer without a licence, kept by the computer's
    /// hardware id in table SimpleTrialWorkouts, as SimpleTrialWorkoutEntity), the workouts a tracker commits, the
    /// analytics of finished workouts and the pronunciation assessment.
    /// </summary>
    public partial class OfflineServer
    {
        /// <summary>
        /// The simple-trial workouts done on the computer so far, oldest first.
        /// </summary>
        public XElement GetSimpleTrialInfo(string computerHardwareId, int protocolVersion)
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
                var xInfo = new XElement("Data");
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("SELECT TimeStamp, WorkoutTemplateName, Completeness, AvgAccuracy FROM SimpleTrialWorkouts " +
                        "WHERE ComputerHardwareId = @ComputerHardwareId ORDER BY TimeStamp", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@ComputerHardwareId", computerHardwareId));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                xInfo.Add(Serialization.ToXElement(new SimpleTrialWorkout
                                {
                                    ComputerHardwareId = computerHardwareId,
                                    TimeStamp = reader.GetInt64(0),
                                    WorkoutTemplateName = reader[1] as string,
                                    Completeness = reader.GetInt32(2),
                                    AvgAccuracy = reader.GetInt32(3),
                                }));
                            }
                        }
                    }
                }

                return xInfo;
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(GetSimpleTrialInfo), computerHardwareId, protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError);
            }
        }

        /// <summary>
        /// Starts a simple-trial workout on the computer and gives its time stamp, by which its results are committed.
        /// </summary>
        public XElement CommitSimpleTrialWorkout(string computerHardwareId, string workoutTemplateName, int protocolVersion)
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
                long timeStamp = DateTime.UtcNow.Ticks;
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("INSERT INTO SimpleTrialWorkouts (ComputerHardwareId, TimeStamp, WorkoutTemplateName, Completeness, AvgAccuracy) " +
                        "VALUES (@ComputerHardwareId, @TimeStamp, @WorkoutTemplateName, 0, 0)", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@ComputerHardwareId", computerHardwareId));
                        command.Parameters.Add(new SQLiteParameter("@TimeStamp", timeStamp));
                        command.Parameters.Add(new SQLiteParameter("@WorkoutTemplateName", workoutTemplateName));
                        command.ExecuteNonQuery();
                    }
                }

                return new XElement("Data", timeStamp);
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(CommitSimpleTrialWorkout), computerHardwareId, workoutTemplateName, protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError);
            }
        }

        public XElement CommitSimpleTrialWorkoutResults(string computerHardwareId, long timePlanned, int completeness, int avgAccuracy, int protocolVersion)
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
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand("UPDATE SimpleTrialWorkouts SET Completeness = @Completeness, AvgAccuracy = @AvgAccuracy " +
                        "WHERE ComputerHardwareId = @ComputerHardwareId AND TimeStamp = @TimeStamp", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@Completeness", completeness));
                        command.Parameters.Add(new SQLiteParameter("@AvgAccuracy", avgAccuracy));
                        command.Parameters.Add(new SQLiteParameter("@ComputerHardwareId", computerHardwareId));
                        command.Parameters.Add(new SQLiteParameter("@TimeStamp", timePlanned));
                        if (command.ExecuteNonQuery() == 0)
                        {
                            return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WorkoutDoesntExist);
                        }
                    }
                }

                return new XElement("Data", "true");
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(CommitSimpleTrialWorkoutResults), computerHardwareId, timePlanned.ToString(), completeness.ToString(), avgAccuracy.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.DatabaseError);
            }
        }

        /// <summary>
        /// A tracker commits a workout it ran together with its results: the workout in the patient panel's form (as
        /// WorkoutEntity.Serialize writes it) is committed as CommitWorkouts does it (behind the Sentinel check), then the
        /// results (the Results element the patient panel sends for a workout) as CommitWorkoutResults takes them.
        /// </summary>
        public string CommitWorkoutResultsByTracker(string patientID, string xWorkout, string xResults, int protocolVersion)
        {
            XElement xPatientResults;
            try
            {
                throwIfBadProtocolVersion(protocolVersion);
                xPatientResults = new XElement("patient", new XAttribute("Id", patientID), XElement.Parse(xResults));
                var x = XElement.Parse(xWorkout);
                var workout = new Workout((long)x.Attribute("Id"), x.Element("WorkoutTemplate").ToString(), (Guid)x.Attribute("PatientPanelInstanceId"),
                    (string)x.Attribute("AdminID"), (string)x.Attribute("TherapistID"), (string)x.Attribute("PreplayDuration"));
                commitWorkouts(new List<Workout> { workout }, patientID);
            }
            catch (EvvanorException e)
            {
                return convertEvvanorExceptionToXElementException(e).ToString();
            }
            catch (Exception e)
            {
                commitErrorMessage(e, nameof(CommitWorkoutResultsByTracker), patientID, xWorkout, protocolVersion.ToString());
                return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WorkoutResultsFormatError).ToString();
            }

            return CommitWorkoutResults(new XElement("Results", xPatientResults), protocolVersion).ToString();
        }

        /// <summary>
        /// The analytics of this server's finished workouts have arrived: their workouts no longer wait to be sent
        /// (see GetWorkoutAnalyticsNotSent).
        /// </summary>
        public void SendWorkoutAnalytics(ObservableCollection<WorkoutAnalytics> analytics)
        {
            try
            {
                MarkWorkoutsAnalyticsAsSent(analytics.Select(a => a.TimePlanned));
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(SendWorkoutAnalytics), string.Join(",", analytics.Select(a => a.TimePlanned)));
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// The assessment is made by a speech service, which the local server does not have: it answers that none is available.
        /// </summary>
        public XElement GetPronunciationAssessment(string wavData, string referenceText, SessionInfo sessionInfo)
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

            return convertEvvanorExceptionToXElementException(EvvanorExceptionType.NoServiceAvailable);
        }
    }
}
