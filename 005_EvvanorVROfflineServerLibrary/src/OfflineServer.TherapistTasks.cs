/*
 * Serves therapist-task requests for an offline server backed by a local SQLite database. Each
 * task is a row in TherapisTasks keyed by TherapistTaskID, and a patient's tasks are also listed
 * in that patient's xActiveTherapistTasks column. Public service methods run the standard session
 * check, call a private helper, and on any exception log the inputs and rethrow a FaultException
 * whose fault code is the exception message. Multi-step changes such as completing a research or
 * analysis task or removing a task open one connection and transaction, then pass that connection
 * to every helper so their writes commit or roll back together. Order operations at the end follow
 * the same check, log and fault pattern.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using static Evvanor.Common.Utility.ActiveTherapistTasks;
using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.ServerServiceLibrary.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
    /// <summary>
    /// Implements the methods from <see cref="IServer"/>. Note that only methods
    /// of a patient panel server type are implemented here.
    /// </summary>
    public partial class OfflineServer : Server, IServer, IPatientPanelServer
    {
        /// <summary>
        /// Returns one patient's finished workouts (TimeFinished not 0), newest first. xResults and
        /// xAggregateReport are stored as Base64 text and decoded to bytes here, while
        /// xResultsPoints stays as text. A patient with no finished workouts yields an empty list.
        /// </summary>
        private List<WorkoutEntity> getWorkoutsDone(string patientStringID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                try
                {
                    var workouts = new List<WorkoutEntity>();

                    using (var command = new SQLiteCommand("SELECT xResults, xResultsPoints, xAggregateReport FROM Workouts " +
                        "WHERE PatientStringID = @PatientStringID AND TimeFinished != 0 ORDER BY TimeFinished DESC", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // Only the aggregate report is optional: a NULL there becomes a null
                            // array, whereas GetString on a NULL xResults would throw.
                            byte[] aggregateReport = reader.IsDBNull(2) ? null : Convert.FromBase64String(reader.GetString(2));
                            workouts.Add(new WorkoutEntity() { xResults = Convert.FromBase64String(reader.GetString(0)), xResultsPoints = reader.GetString(1), xAggregateReport = aggregateReport });
                        }
                    }

                    return workouts;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Compares the hardware id reported by SentinelUtility with the one stored in the
        /// database. Any exception, from either lookup or from the cast in getDatabaseHardwareId,
        /// counts as a failed check and yields false instead of propagating.
        /// </summary>
        private bool performSentinelSecurityCheck()
        {
            try
            {
                return SentinelUtility.GetHardwareId() == getDatabaseHardwareId();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row, so with the ascending ORDER BY
        /// this is the smallest OfflineServerHardwareId among all admins. SQLite sorts NULLs first.
        /// A NULL first value (DBNull) or an empty table (null) makes the long cast throw.
        /// </summary>
        private long getDatabaseHardwareId()
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var command = new SQLiteCommand("SELECT OfflineServerHardwareId FROM Admins " +
                    "ORDER BY OfflineServerHardwareId", connection))
                {
                    return (long)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Returns the unfinished tasks whose IDs fall within the date window, optionally for one
        /// therapist. adminID is used only when logging an error. The session check runs before the
        /// try, so a failing check is not logged by this method.
        /// </summary>
        public List<TherapistTask> GetTherapistTasks(string adminID, DateTime dtFrom, DateTime dtTo, string therapistID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);
            try
            {
                return getTherapistTasks(dtFrom, dtTo, therapistID);
            }
            catch (Exception ex)
            {
                // The caller receives no reason text, only the exception message as the fault
                // code. The full exception and the arguments go through commitErrorMessage first.
                commitErrorMessage(ex, nameof(GetTherapistTasks), adminID, dtFrom.ToString(), dtTo.ToString(), therapistID);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// A missing task is not an error here: getTherapistTask returns null and the client
        /// receives null instead of a fault.
        /// </summary>
        public TherapistTask GetTherapistTask(string adminID, long taskID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                TherapistTaskEntity therapistTask = getTherapistTask(taskID);

                return therapistTask != null ? therapistTask.ConvertToTherapistTask() : null;
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(GetTherapistTask), adminID, taskID.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Returns false when no task has this ID and true after the task, and for patient tasks
        /// also its entry in the patient's active list, has been deleted.
        /// </summary>
        public bool RemoveTherapistTask(string adminID, long taskID, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return removeTherapistTask(taskID);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(RemoveTherapistTask), adminID, taskID.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        /// <summary>
        /// Fetches tasks by explicit ID without any TimeFinished filter, so finished tasks are
        /// returned too. The IDs are numbers formatted into the SQL text, e.g. [5, 9] becomes "IN
        /// (5,9)". IDs with no row are simply absent from the result, and row order follows the
        /// database, not the input list. An empty list returns an empty result without opening a
        /// connection.
        /// </summary>
        private List<TherapistTask> getTherapistTasks(List<long> taskIds)
        {
            if (!taskIds.Any()) 
                return new List<TherapistTask>();

            var ids = String.Join(",", taskIds.Select(id => id.ToString()));

            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var command = new SQLiteCommand("SELECT TherapistTaskID, TaskType, IsAnyDateTask, TimeFinished, xData " +
                                                       $"FROM TherapisTasks WHERE TherapistTaskID IN ({ids})", connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        var taskEntities = new List<TherapistTask>();

                        // Column order maps to the TherapistTask constructor as ID, xData (column
                        // 4), TaskType text (column 1), IsAnyDateTask, TimeFinished. NULL or 0 in
                        // IsAnyDateTask reads as false.
                        while (reader.Read()) 
                            taskEntities.Add(new TherapistTask(reader.GetInt64(0), reader.GetString(4), reader.GetString(1), !reader.IsDBNull(2) && reader.GetInt32(2) != 0, reader.GetInt64(3)));

                        return taskEntities;
                    }
                }
            }
        }

        /// <summary>
        /// Date-range lookup of unfinished tasks. getCommandForTherapistTasks supplies the SQL and
        /// parameters, and this method only reads the rows into TherapistTask objects with the same
        /// column mapping as the ID-based overload.
        /// </summary>
        private List<TherapistTask> getTherapistTasks(DateTime dtFrom, DateTime dtTo, string therapistStringID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var command = getCommandForTherapistTasks(dtFrom, dtTo, therapistStringID, connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        var taskEntities = new List<TherapistTask>();

                        while (reader.Read())
                            taskEntities.Add(new TherapistTask(reader.GetInt64(0), reader.GetString(4), reader.GetString(1),
                                reader.IsDBNull(2) || reader.GetInt32(2) == 0 ? false : true, reader.GetInt64(3)));

                        return taskEntities;
                    }
                }
            }
        }

        /// <summary>
        /// Task IDs are compared with DateTime tick counts, so the window selects tasks whose ID
        /// value lies between dtFrom.Ticks and dtTo.Ticks, with both bounds included. A null or
        /// empty therapistStringID drops the therapist filter and returns matching tasks of every
        /// therapist. The returned command belongs to the caller, which disposes it in its using
        /// block.
        /// </summary>
        private SQLiteCommand getCommandForTherapistTasks(DateTime dtFrom, DateTime dtTo, string therapistStringID, SQLiteConnection connection)
        {
            SQLiteCommand command;

            if (!string.IsNullOrEmpty(therapistStringID))
            {
                command = new SQLiteCommand("SELECT TherapistTaskID, TaskType, IsAnyDateTask, TimeFinished, xData " +
                                            "FROM TherapisTasks WHERE TherapistStringID = @TherapistStringID AND " +
                                            "TherapistTaskID >= @DateFrom AND TherapistTaskID <= @DateTo AND TimeFinished = 0", connection);

                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringID));
            }
            else
            {
                command = new SQLiteCommand("SELECT TherapistTaskID, TaskType, IsAnyDateTask, TimeFinished, xData " +
                                            "FROM TherapisTasks WHERE TherapistTaskID >= @DateFrom AND " +
                                            "TherapistTaskID <= @DateTo AND TimeFinished = 0", connection);
            }

            // Both query variants share the two date parameters, so they are added after the
            // branch. Their values are the raw Ticks of each DateTime, e.g. midnight and 23:59:59
            // of the same day bound exactly that day's IDs.
            command.Parameters.Add(new SQLiteParameter("@DateFrom", dtFrom.Ticks));
            command.Parameters.Add(new SQLiteParameter("@DateTo", dtTo.Ticks));

            return command;
        }

        /// <summary>
        /// Reads every unfinished task on the caller's connection. This query selects
        /// TherapistStringID first, so every other column index is one higher than in the other
        /// task queries. TaskType is converted with ParseEnum, and the entity's first constructor
        /// argument is an empty string.
        /// </summary>
        private List<TherapistTaskEntity> getUnfinishedTherapistTasks(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("SELECT TherapistStringID, TherapistTaskID, TaskType, IsAnyDateTask, TimeFinished, xData " +
                                                   "FROM TherapisTasks WHERE TimeFinished = 0", connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    var taskEntities = new List<TherapistTaskEntity>();

                    while (reader.Read())
                        taskEntities.Add(new TherapistTaskEntity(string.Empty, reader.GetString(0), reader.GetInt64(1), reader.GetString(5),
                            reader.GetString(2).ParseEnum<TaskTypes>(), reader.IsDBNull(3) || reader.GetInt32(3) == 0 ? false : true,
                            reader.GetInt64(4)));

                    return taskEntities;
                }
            }
        }

        /// <summary>
        /// Convenience overload that opens its own connection for a single read. Inside a
        /// transaction, the connection-taking overload must be used instead.
        /// </summary>
        private TherapistTaskEntity getTherapistTask(long taskID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                return getTherapistTask(taskID, connection);
            }
        }

        /// <summary>
        /// Returns null when no row matches. The loop keeps overwriting therapistTask, so if
        /// several rows were read the last one would be returned. Enum.Parse is case-sensitive and
        /// throws ArgumentException when the stored TaskType text is not a TaskTypes name.
        /// </summary>
        private TherapistTaskEntity getTherapistTask(long taskID, SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("SELECT TherapistTaskID, TaskType, IsAnyDateTask, TimeFinished, xData, TherapistStringID " +
                                                   "FROM TherapisTasks WHERE TherapistTaskID = @TherapistTaskID", connection))
            {
                command.Parameters.Add(new SQLiteParameter("@TherapistTaskID", taskID));

                using (var reader = command.ExecuteReader())
                {
                    TherapistTaskEntity therapistTask = null;

                    while (reader.Read())
                    {
                        TaskTypes taskType = (TaskTypes) Enum.Parse(typeof(TaskTypes), reader.GetString(1));

                        therapistTask = new TherapistTaskEntity(string.Empty, 
                                                                reader.GetString(5), 
                                                                reader.GetInt64(0), 
                                                                reader.GetString(4), 
                                                                taskType,
                                                                reader.IsDBNull(2) || reader.GetInt32(2) == 0 ? false : true,
                                                                reader.GetInt64(3));
                    }

                    return therapistTask;
                }
            }
        }

        /// <summary>
        /// Writes the task row first and then appends its ID to the patient's active list, both on
        /// the given connection, so a surrounding transaction covers the pair.
        /// </summary>
        private void CreatePatientTherapistTask(string patientId, string therapistId, long taskId, string xData, TaskTypes taskType, SQLiteConnection dbConnection, int researchExecutionIndex = 0)
        {
            createTherapistTask(therapistId, taskId, xData, taskType, dbConnection, researchExecutionIndex);
            AddTaskToPatientActiveTherapistTasks(patientId, taskId, dbConnection);
        }

        /// <summary>
        /// updateTherapistTask writes whatever xData, IsAnyDateTask and TimeFinished the entity
        /// carries, so callers change the entity before this call. With TimeFinished still 0, the
        /// row would keep appearing in the date-range query even though it has left the patient's
        /// active list.
        /// </summary>
        private void CompletePatientTherapistTask(string patientId, TherapistTaskEntity therapistTask, SQLiteConnection dbConnection)
        {
            updateTherapistTask(therapistTask, dbConnection);
            RemoveTaskFromPatientActiveTherapistTasks(patientId, therapistTask.ID, dbConnection);
        }

        /// <summary>
        /// Clears the IDs from the patient's active list before deleting the rows, on one
        /// connection, so a caller's transaction can undo both if either step throws.
        /// </summary>
        private void DeletePatientTherapistTasks(string patientId, List<long> taskIDs, SQLiteConnection DBConnection)
        {
            RemoveTasksFromPatientActiveTherapistTasks(patientId, taskIDs, DBConnection);
            deleteTherapistTasks(taskIDs, DBConnection);
        }

        /// <summary>
        /// Single-ID counterpart of DeletePatientTherapistTasks with the same order: active list
        /// first, then the task row.
        /// </summary>
        private void DeletePatientTherapistTask(string patientId, long taskID, SQLiteConnection DBConnection)
        {
            RemoveTaskFromPatientActiveTherapistTasks(patientId, taskID, DBConnection);
            deleteTherapistTask(taskID, DBConnection);
        }

        /// <summary>
        /// Read-modify-write of the patient's xActiveTherapistTasks text.
        /// DatabaseHelpers.AddTaskToList builds the new value from the old one. If no patient row
        /// has this ID, the UPDATE changes zero rows and no error is raised.
        /// </summary>
        private void AddTaskToPatientActiveTherapistTasks(string patientId, long taskId, SQLiteConnection dbConnection)
        {
            var xActiveTherapistTasks = GetActiveTherapistTasksForPatient(patientId, dbConnection);

            var xActiveTherapistTasksNew = DatabaseHelpers.AddTaskToList(xActiveTherapistTasks, taskId);

            using (var cmd = new SQLiteCommand(@"UPDATE PATIENTS SET xActiveTherapistTasks = @xActiveTherapistTasks WHERE PatientStringID = @PatientStringID", dbConnection))
            {
                cmd.Parameters.Add(new SQLiteParameter("@xActiveTherapistTasks", xActiveTherapistTasksNew));
                cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same read-modify-write as AddTaskToPatientActiveTherapistTasks, but removes several IDs
        /// in one pass through DatabaseHelpers.RemoveTasksFromList.
        /// </summary>
        private void RemoveTasksFromPatientActiveTherapistTasks(string patientId, List<long> taskIds, SQLiteConnection dbConnection)
        {
            var xActiveTherapistTasks = GetActiveTherapistTasksForPatient(patientId, dbConnection);

            var xActiveTherapistTasksNew = DatabaseHelpers.RemoveTasksFromList(xActiveTherapistTasks, taskIds);

            using (var cmd = new SQLiteCommand(@"UPDATE PATIENTS SET xActiveTherapistTasks = @xActiveTherapistTasks WHERE PatientStringID = @PatientStringID", dbConnection))
            {
                cmd.Parameters.Add(new SQLiteParameter("@xActiveTherapistTasks", xActiveTherapistTasksNew));
                cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Single-ID removal from the active list. DatabaseHelpers.RemoveTaskFromList computes the
        /// new text, and an unknown patient again updates nothing.
        /// </summary>
        private void RemoveTaskFromPatientActiveTherapistTasks(string patientId, long taskId, SQLiteConnection dbConnection)
        {
            var xActiveTherapistTasks = GetActiveTherapistTasksForPatient(patientId, dbConnection);

            var xActiveTherapistTasksNew = DatabaseHelpers.RemoveTaskFromList(xActiveTherapistTasks, taskId);

            using (var cmd = new SQLiteCommand(@"UPDATE PATIENTS SET xActiveTherapistTasks = @xActiveTherapistTasks WHERE PatientStringID = @PatientStringID", dbConnection))
            {
                cmd.Parameters.Add(new SQLiteParameter("@xActiveTherapistTasks", xActiveTherapistTasksNew));
                cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Convert.ToString maps both a missing patient (null scalar) and a NULL column (DBNull) to
        /// an empty string. Callers therefore always pass a non-null string to the DatabaseHelpers
        /// list functions.
        /// </summary>
        private string GetActiveTherapistTasksForPatient(string patientId, SQLiteConnection dbConnection)
        {
            string xActiveTherapistTasks = "";

            using (var cmd = new SQLiteCommand(@"SELECT xActiveTherapistTasks FROM PATIENTS WHERE PatientStringID = @PatientStringID", dbConnection))
            {
                cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientId));
                xActiveTherapistTasks = Convert.ToString(cmd.ExecuteScalar());
            }

            return xActiveTherapistTasks;
        }

        /// <summary>
        /// INSERT OR REPLACE overwrites any existing row with the same TherapistTaskID, which
        /// resets TimeFinished to 0. IsAnyDateTask is derived from the task type and research
        /// execution index through CheckIsAnyDateTask and stored as 1 or 0. TaskType is stored as
        /// the enum name, which getTherapistTask parses back.
        /// </summary>
        private void createTherapistTask(string therapistID, long taskId, string xData, TaskTypes taskType,
            SQLiteConnection dbConnection, int researchExecutionIndex = 0)
        {
            using (var command = new SQLiteCommand("INSERT OR REPLACE INTO TherapisTasks(TherapistTaskID, TherapistStringID, TimeFinished, " +
                                                   "IsAnyDateTask, xData, TaskType) VALUES(@TherapistTaskID, @TherapistStringID, " +
                                                   "0, @IsAnyDateTask, @xData, @TaskType)", dbConnection))
            {
                command.Parameters.Add(new SQLiteParameter("@TherapistTaskID", taskId));
                command.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistID));
                command.Parameters.Add(new SQLiteParameter("@IsAnyDateTask", TherapistTaskEntity.CheckIsAnyDateTask(taskType, researchExecutionIndex) ? 1 : 0));
                command.Parameters.Add(new SQLiteParameter("@xData", xData));
                command.Parameters.Add(new SQLiteParameter("@TaskType", taskType.ToString()));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates only xData, IsAnyDateTask and TimeFinished. The therapist and task type of the
        /// row stay as they were, and an unknown ID updates no row without error.
        /// </summary>
        private void updateTherapistTask(TherapistTaskEntity therapistTask, SQLiteConnection dbConnection)
        {
            using (var command = new SQLiteCommand("UPDATE TherapisTasks SET " +
                                                   "xData = @xData, " +
                                                   "IsAnyDateTask = @IsAnyDateTask, " +
                                                   "TimeFinished = @TimeFinished WHERE TherapistTaskID = @TherapistTaskID", dbConnection))
            {
                command.Parameters.Add(new SQLiteParameter("@TherapistTaskID", therapistTask.ID));
                command.Parameters.Add(new SQLiteParameter("@IsAnyDateTask", therapistTask.IsAnyDateTask ? 1 : 0));
                command.Parameters.Add(new SQLiteParameter("@xData", therapistTask.xData));
                command.Parameters.Add(new SQLiteParameter("@TimeFinished", therapistTask.TimeFinished));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Finds which of the research member's tasks belongs to the finished workout. It walks the
        /// member's task IDs in order and loads each task on the given connection. The first task
        /// whose xData execution index equals executionIndex is chosen, and loading stops there
        /// because Select is lazy. For example, with member tasks A, B and C where B carries index
        /// 2, executionIndex 2 selects B. IDs with no row give null and are skipped by the
        /// null-conditional comparison.
        /// </summary>
        protected void UpdateResearchOnFinishingWorkout(string patientId, long researchId, int executionIndex, long workoutId, byte[] xResults, DateTime timeOfChange, SQLiteConnection dbConnection)
        {
            // Results are checked before any database read, so missing results fail with
            // WRONG_WORKOUT_RESULTS even for an inactive research.
            if (xResults == null)
                throw new EvvanorException(EvvanorExceptionType.WRONG_WORKOUT_RESULTS);

            var member = getResearchMember(researchId, patientId, dbConnection);

            if (member == null)
                throw new EvvanorException(EvvanorExceptionType.RESEARCH_TASK_IS_NOT_ACTIVE);

            var therapistTask = ServersStaticHelpers.GetAllTaskIdsForResearchMember(member.xTasks)
                            .Select(taskId => getTherapistTask(taskId, dbConnection))
                            .FirstOrDefault(task => task?.xData.GetResearchExecutionIndexFromTherapistTaskXData() == executionIndex);

            if (therapistTask == null)
                throw new EvvanorException(EvvanorExceptionType.RESEARCH_TASK_IS_NOT_ACTIVE);

            ExecuteCompleteResearchTaskOperations(therapistTask, workoutId, xResults, timeOfChange, dbConnection);
        }

        /// <summary>
        /// Completes a research task from a stored workout inside one transaction. It loads the
        /// workout, requires its results and loads the task. It returns false when the task is
        /// missing or is not a Research task. Then it decodes the Base64 results and runs the
        /// completion steps before committing. An early false return exits the using block without
        /// Commit, and since only reads have happened by then, nothing is changed.
        /// </summary>
        protected override bool CompleteResearchTherapistTaskMethod(string adminId, long taskId, string patientId, long workoutId, DateTime timeOfChange)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var workout = getWorkout(patientId, workoutId, connection);

                        // A workout without results is reported as an inactive research task, not
                        // as wrong results.
                        if (workout.xResults == null)
                            throw new EvvanorException(EvvanorExceptionType.RESEARCH_TASK_IS_NOT_ACTIVE);

                        var taskEntity = getTherapistTask(taskId, connection);

                        if (taskEntity == null)
                            return false;

                        // The entity keeps TaskType as text, so the check compares it with the
                        // enum name.
                        if (taskEntity.TaskType != TaskTypes.Research.ToString())
                            return false;

                        byte[] workoutResults = Convert.FromBase64String(workout.xResults);

                        ExecuteCompleteResearchTaskOperations(taskEntity, workoutId, workoutResults, timeOfChange, connection);

                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Completes an analysis task in one transaction. The patient is identified from the task's
        /// xData, UpdateCompletedTask changes the entity, and CompletePatientTherapistTask persists
        /// it and drops it from that patient's active list. A missing or non-Analysis task returns
        /// false with nothing written.
        /// </summary>
        protected override bool CompleteAnalysisTherapistTaskMethod(string adminId, long taskId, DateTime timeOfChange)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var taskEntity = getTherapistTask(taskId, connection);

                        if (taskEntity == null)
                            return false;

                        if (taskEntity.TaskType != TaskTypes.Analysis.ToString())
                            return false;

                        string patientId = 
                            TherapistTaskEntity.GetPatientIdForPatientTherapistTask(taskEntity.xData);

                        UpdateCompletedTask(taskEntity, timeOfChange);
                        CompletePatientTherapistTask(patientId, taskEntity, connection);

                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Delegates straight to the ID-based query. adminId does not filter the result.
        /// </summary>
        protected override List<TherapistTask> GetTherapistTasksByIdsMethod(List<long> taskIds, string adminId)
        {
            return getTherapistTasks(taskIds);
        }

        /// <summary>
        /// Loads the task inside the transaction before the try, so a missing task returns false
        /// and the uncommitted transaction is disposed. Patient tasks also lose their entry in the
        /// patient's active list, with the patient ID taken from xData. Other task types only lose
        /// their row. Any failure rolls back and rethrows.
        /// </summary>
        private bool removeTherapistTask(long taskID)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    TherapistTaskEntity therapistTask = getTherapistTask(taskID, connection);

                    if (therapistTask == null)
                        return false;

                    try
                    {
                        if (TherapistTaskEntity.IsPatientTherapistTask(therapistTask.TaskType))
                        {
                            string patientID = TherapistTaskEntity.GetPatientIdForPatientTherapistTask(therapistTask.xData);

                            DeletePatientTherapistTask(patientID, taskID, connection);
                        }
                        else
                        {
                            deleteTherapistTask(taskID, connection);
                        }

                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Deleting an ID with no row affects nothing and raises no error.
        /// </summary>
        private void deleteTherapistTask(long taskID, SQLiteConnection DBConnection)
        {
            using (var command = new SQLiteCommand("DELETE FROM TherapisTasks WHERE TherapistTaskID = @TherapistTaskID", DBConnection))
            {
                command.Parameters.Add(new SQLiteParameter("@TherapistTaskID", taskID));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The IDs are spliced textually into the "IDs" placeholder, e.g. [3, 4] gives "IN (3,4)".
        /// The only "IDs" in the statement text is that placeholder, so Replace changes nothing
        /// else.
        /// </summary>
        private void deleteTherapistTasks(List<long> tasksIDs, SQLiteConnection DbConnection)
        {
            using (var command = new SQLiteCommand("DELETE FROM TherapisTasks WHERE TherapistTaskID IN (IDs)", DbConnection))
            {
                command.CommandText = command.CommandText.Replace("IDs", String.Join(",", tasksIDs.Select(b => b.ToString())));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads ResearchId, ExecutionIndex, GroupId and PatientId from attributes on the xData
        /// root element. The long and int casts throw when an attribute is absent, while the string
        /// casts yield null. The steps then run in a fixed order on one connection: record the
        /// workout summary, add any follow-up research tasks, update the entity for completion, and
        /// finally persist it and remove it from the patient's active list.
        /// </summary>
        private void ExecuteCompleteResearchTaskOperations(TherapistTaskEntity taskEntity, long workoutId, byte[] xResults, DateTime timeOfChange, 
            SQLiteConnection DbConnection)
        {
            var xData = XElement.Parse(taskEntity.xData);
            long researchId = (long)xData.Attribute("ResearchId");
            int executionIndex = (int)xData.Attribute("ExecutionIndex");
            string groupId = (string)xData.Attribute("GroupId");
            string patientId = (string)xData.Attribute("PatientId");

            AddResearchWorkoutSummary(taskEntity, timeOfChange, researchId, patientId, executionIndex, groupId, xResults, DbConnection);
            AddNextResearchTasksForPatient(researchId, groupId, patientId, timeOfChange, taskEntity, executionIndex, DbConnection);

            UpdateCompletedResearchTask(taskEntity, timeOfChange, workoutId);

            CompletePatientTherapistTask(patientId, taskEntity, DbConnection);
        }

        /// <summary>
        /// The deviation from plan is computed from the task ID (a tick-valued date) and the
        /// completion time. It is stored together with the workout results as a research workout
        /// summary for this execution index and group.
        /// </summary>
        private void AddResearchWorkoutSummary(TherapistTaskEntity taskEntity, DateTime timeOfChange, long researchId, 
            string patientId, int executionIndex, string groupId, byte[] xResults, SQLiteConnection DbConnection)
        {
            int deviationFromPlan = ServersStaticHelpers.CalculateDeviationFromPlanForResearchTask(taskEntity.ID, timeOfChange);

            var researchWorkoutSummary = new ResearchWorkoutSummaryEntity(string.Empty, researchId, patientId, executionIndex, groupId,
                xResults, deviationFromPlan);

            commitResearchWorkoutSummary(researchId, researchWorkoutSummary, DbConnection);
        }

        /// <summary>
        /// Creates the patient's remaining research tasks when IsNeedOfNewResearchTasks says they
        /// are due for this execution index and the member's current tasks. Otherwise it returns
        /// without writing.
        /// </summary>
        private void AddNextResearchTasksForPatient(long researchId, string groupId, string patientId, DateTime timeOfChange,
            TherapistTaskEntity taskEntity, int executionIndex, SQLiteConnection DbConnection)
        {
            var researchMember = getResearchMember(researchId, patientId, DbConnection);
            
            if (!ServersStaticHelpers.IsNeedOfNewResearchTasks(executionIndex, researchMember.xTasks))
                return;

            var xTasks = XElement.Parse(getResearch(researchId, DbConnection).xExecutions);
            // Each remaining task is a tuple: Item1 is the new task ID, Item2 its execution index,
            // and Item3 the xData element. They are built from the research's xExecutions for this
            // group, patient and completion time.
            var remainedTasks = ServersStaticHelpers.CreateRemainedTasksForResearch(researchId, xTasks, groupId, timeOfChange, patientId);

            foreach (var newTask in remainedTasks)
            {
                // New tasks go to the same therapist as the task being completed, and each is
                // added to the patient's active list. Passing Item2 as researchExecutionIndex lets
                // createTherapistTask decide IsAnyDateTask per task.
                CreatePatientTherapistTask(patientId, taskEntity.TherapistId, newTask.Item1, newTask.Item3.ToString(), TaskTypes.Research, DbConnection,
                    newTask.Item2);
            }

            // The new IDs are appended to the member's xTasks so that
            // UpdateResearchOnFinishingWorkout can later find them by execution index.
            string xTasksForResearchMember = ServersStaticHelpers.AddTasksToResearchMember(researchMember.xTasks, remainedTasks.Select(nt => nt.Item1));

            updateResearchMemberTasks(xTasksForResearchMember, patientId, researchId, DbConnection);
        }

        /******************************************/
        /********Methods not to implement *********/
        /******************************************/

        public long CreateOrder(Order order, SessionInfo sessionInfo)
        {
            // Same session check, delegate, log and fault pattern as the task methods. The error
            // log records the order's ClientId and VendorId because a new order has no ID yet.
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                return createOrder(order);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CreateOrder), order.ClientId, order.VendorId);
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void UpdateOrder(Order order, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // Passes a SET fragment for the editable order fields together with the order's
                // own current status.
                changeOrder(order, "xOrderBody = @xOrderBody, PONumber = @PONumber, InvoiceNumber = @InvoiceNumber, ProformaNumber = @ProformaNumber, Comments = @Comments", order.Status);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(UpdateOrder), order.OrderId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void OrderMarkAsCompleted(Order order, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // Marking as completed sets the status to AWAITING_DELIVERY through the same
                // changeOrder path, which also updates LastStatusChanged.
                changeOrder(order, "Status = @Status, LastStatusChanged = @Now", OrderStatus.AWAITING_DELIVERY);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(OrderMarkAsCompleted), order.OrderId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void OrderMarkAsPaid(Order order, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // Payment goes through markOrderAsPaid instead of changeOrder, and failures log
                // only the order ID.
                markOrderAsPaid(order);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(OrderMarkAsPaid), order.OrderId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }

        public void CancelOrder(Order order, SessionInfo sessionInfo)
        {
            throwFaultIfStandardSessionCheckFails(sessionInfo);

            try
            {
                // Cancelling reuses the status-change SET fragment with REJECTED as the new
                // status.
                changeOrder(order, "Status = @Status, LastStatusChanged = @Now", OrderStatus.REJECTED);
            }
            catch (Exception ex)
            {
                commitErrorMessage(ex, nameof(CancelOrder), order.OrderId.ToString());
                throw new FaultException((string)null, new FaultCode(ex.Message));
            }
        }
    }
}
