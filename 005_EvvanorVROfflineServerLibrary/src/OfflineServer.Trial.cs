using System;
using System.Data.SQLite;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// The simple trial of the patient panel: the workouts done on a computer without a licence, kept by the computer's
    /// hardware id (table SimpleTrialWorkouts, as SimpleTrialWorkoutEntity).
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
    }
}
