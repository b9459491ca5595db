/*
 * Keeps research data and workout results in a local SQLite database behind the server's
 * patient-panel and results entry points. Research membership rows hold an xTasks list of tick
 * timestamps. Each timestamp is also the time of a patient–therapist task, so adding and removing
 * a member creates or deletes those tasks in the same transaction. CommitWorkoutResults takes one
 * incoming XML document and, in one transaction, updates workouts, last-workout times, patient
 * settings, analysis tasks and research progress. The read methods rebuild results from
 * getWorkoutsDone. Most private helpers either open their own connection or take the caller's
 * connection so their writes join that caller's transaction.
 */
namespace Evvanor.VR.OfflineServerLibrary;

using Evvanor.Common;
using Evvanor.Common.Utility;
using Evvanor.VR.Entities;
using Evvanor.VR.OfflineServerLibrary.Utility;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.ServerServiceLibrary.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;

public partial class OfflineServer : Server, IServer, IPatientPanelServer
{
    #region Research

    /// <summary>
    /// Builds one Research per row. IsArchived is read as an integer and passed through
    /// Convert.ToBoolean, so any nonzero value counts as archived. When includeArchived is false,
    /// the only change is the added WHERE IsArchived = 0.
    /// </summary>
    private List<Research> getResearch(bool includeArchived)
    {
        using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
        {
            connection.Open();

            List<Research> researches = new List<Research>();

            using (var command = new SQLiteCommand(includeArchived ? "SELECT ResearchID, Name, Description, xWorkoutTemplate, xGroups, xExecutions, IsArchived FROM Research" : "SELECT ResearchID, Name, Description, xWorkoutTemplate, xGroups, xExecutions, IsArchived FROM Research WHERE IsArchived = 0", connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    researches.Add(new Research(reader.GetInt64(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), Convert.ToBoolean(reader.GetInt32(6))));

            return researches;
        }
    }

    /// <summary>
    /// The duplicate check runs on its own connection before the transaction opens. A patient
    /// already in the research throws PatientAlreadyParticipatesInResearch and writes nothing.
    /// </summary>
    private void researchAddPatient(string therapistID, long researchID, string groupID, string patientID)
    {
        if (checkIfPatientParticipatesInResearch(researchID, patientID))
            throw new EvvanorException(EvvanorExceptionType.PatientAlreadyParticipatesInResearch);

        using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
        {
            connection.Open();

            using (SQLiteTransaction transaction = connection.BeginTransaction())
                try
                {
                    // One tick value serves as the member's first xTasks entry and as the time of
                    // the therapist task created below. researchRemovePatient later reads these
                    // values back from xTasks to find which tasks to delete.
                    long timeCommited = DateTime.UtcNow.Ticks;

                    // Produces <xTasks><Task>ticks</Task></xTasks>. researchRemovePatient expects
                    // every child of this element to hold an Int64.
                    XElement xTasks = new("xTasks", new XElement("Task", timeCommited));

                    using (var command = new SQLiteCommand("INSERT INTO ResearchMember(ResearchID, GroupID, PatientID, xTasks) VALUES (@ResearchID, @GroupID, @PatientID, @xTasks)", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
                        command.Parameters.Add(new SQLiteParameter("@GroupID", groupID));
                        command.Parameters.Add(new SQLiteParameter("@PatientID", patientID));
                        command.Parameters.Add(new SQLiteParameter("@xTasks", xTasks.ToString()));

                        command.ExecuteNonQuery();
                    }

                    XElement body = XmlGenerators.GenerateResearchTaskBody(researchID, 0, groupID, patientID, 0);
                    // The task is written on the same connection, so it commits or rolls back
                    // together with the ResearchMember insert.
                    CreatePatientTherapistTask(patientID, therapistID, timeCommited, body.ToString(), TaskTypes.Research, connection);

                    transaction.Commit();
                }
                catch
                {
                    // Any failure in the insert or the task creation undoes both. The exception is
                    // then rethrown to the caller unchanged.
                    transaction.Rollback();
                    throw;
                }
        }
    }

    /// <summary>
    /// Only the presence of a matching row matters. ExecuteScalar returns null when no row matches,
    /// so the result is true as soon as one ResearchMember row exists for this research and
    /// patient.
    /// </summary>
    private bool checkIfPatientParticipatesInResearch(long researchID, string patientID)
    {
        using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
        {
            connection.Open();

            using (var command = new SQLiteCommand("SELECT PatientID FROM ResearchMember WHERE PatientID = @PatientID AND ResearchID = @ResearchID", connection))
            {
                command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
                command.Parameters.Add(new SQLiteParameter("@PatientID", patientID));

                return command.ExecuteScalar() != null;
            }
        }
    }

    /// <summary>
    /// Runs on the caller's connection so it can join a transaction. The byte array is stored as
    /// Base64 text, and getResearchWorkoutSummaries decodes it back.
    /// </summary>
    private void commitResearchWorkoutSummary(long researchID, ResearchWorkoutSummaryEntity summary, SQLiteConnection dbConnection)
    {
        using (var command = new SQLiteCommand("INSERT INTO ResearchWorkoutSummary(ResearchID, DeviationFromPlan, ExecutionIndex, GroupID, PatientStringID, xResults) VALUES (@ResearchID, @DeviationFromPlan, @ExecutionIndex, @GroupID, @PatientStringID, @xResults)", dbConnection))
        {
            command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
            command.Parameters.Add(new SQLiteParameter("@DeviationFromPlan", summary.DeviationFromPlan));
            command.Parameters.Add(new SQLiteParameter("@ExecutionIndex", summary.ExecutionIndex));
            command.Parameters.Add(new SQLiteParameter("@GroupID", summary.GroupId));
            command.Parameters.Add(new SQLiteParameter("@PatientStringID", summary.PatientId));
            command.Parameters.Add(new SQLiteParameter("@xResults", Convert.ToBase64String(summary.xResults)));

            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Replaces only the Base64 xResults of rows that match research, execution index and patient.
    /// No row is inserted when none match.
    /// </summary>
    private void updateResearchWorkoutSummaryXResults(long researchID, int executionIndex, string patientID, byte[] xResults, SQLiteConnection dbConnection)
    {
        using (var command = new SQLiteCommand("UPDATE ResearchWorkoutSummary SET xResults = @xResults WHERE ResearchID = @ResearchID AND ExecutionIndex = @ExecutionIndex AND PatientStringID = @PatientStringID", dbConnection))
        {
            command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
            command.Parameters.Add(new SQLiteParameter("@ExecutionIndex", executionIndex));
            command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientID));
            command.Parameters.Add(new SQLiteParameter("@xResults", Convert.ToBase64String(xResults)));

            command.ExecuteNonQuery();
        }
    }

    private List<ResearchWorkoutSummary> getResearchWorkoutSummaries(long researchID)
    {
        using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
        {
            connection.Open();

            using (var command = new SQLiteCommand("SELECT DeviationFromPlan, ExecutionIndex, GroupID, PatientStringID, xResults FROM ResearchWorkoutSummary WHERE ResearchID = @ResearchID", connection))
            {
                command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));

                List<ResearchWorkoutSummary> summaries = new List<ResearchWorkoutSummary>();

                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        summaries.Add(new ResearchWorkoutSummary(Convert.FromBase64String(reader.GetString(4)), reader.GetInt32(1), reader.GetString(2), reader.GetString(3), reader.GetInt32(0)));

                return summaries;
            }
        }
    }

    /// <summary>
    /// Deletes the member, the therapist tasks whose times are listed in that member's xTasks, and
    /// the member's workout summaries for this research. All three happen in one transaction.
    /// </summary>
    private void researchRemovePatient(long researchID, string patientID)
    {
        using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
        {
            connection.Open();

            using (SQLiteTransaction transaction = connection.BeginTransaction())
                try
                {
                    // The task times must be read before the member row is deleted, because the
                    // member row is where they are stored. If the patient is not a member,
                    // getResearchMember returns null and this line throws, so the transaction
                    // rolls back.
                    List<long> xTasks = XElement.Parse(getResearchMember(researchID, patientID, connection).xTasks).Elements().Select(element => Convert.ToInt64(element.Value)).ToList();

                    using (var command = new SQLiteCommand("DELETE FROM ResearchMember WHERE ResearchID = @ResearchID AND PatientID = @PatientID", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
                        command.Parameters.Add(new SQLiteParameter("@PatientID", patientID));

                        command.ExecuteNonQuery();
                    }

                    // Uses the tick values parsed above. For example, an xTasks of
                    // <xTasks><Task>100</Task><Task>250</Task></xTasks> passes the list [100,
                    // 250].
                    DeletePatientTherapistTasks(patientID, xTasks, connection);

                    using (var command = new SQLiteCommand("DELETE FROM ResearchWorkoutSummary WHERE ResearchID = @ResearchID AND PatientStringID = @PatientStringID", connection))
                    {
                        command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
                        command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientID));

                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
        }
    }

    /// <summary>
    /// Runs on the caller's connection. If several member rows match, the last one read wins.
    /// </summary>
    private ResearchMember getResearchMember(long researchID, string patientID, SQLiteConnection DbConnection)
    {
        string groupID = null;
        string xTasks = null;
        string encryptedSharedData = null;

        using (var command = new SQLiteCommand("SELECT GroupID, xTasks FROM ResearchMember WHERE ResearchID = @ResearchID AND PatientID = @PatientID", DbConnection))
        {
            command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
            command.Parameters.Add(new SQLiteParameter("@PatientID", patientID));

            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    groupID = reader.GetString(0);
                    xTasks = reader.GetString(1);
                }
        }

        // The Patients lookup runs even when no member row was found. When the patient has no
        // Patients row, encryptedSharedData stays null.
        using (var command = new SQLiteCommand("SELECT EncryptedSharedData FROM Patients WHERE PatientStringID = @PatientStringID", DbConnection))
        {
            command.Parameters.Add(new SQLiteParameter("@PatientStringID", patientID));

            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    encryptedSharedData = reader.GetString(0);
        }

        // A missing member is signalled by a null or empty GroupID. In that case the method
        // returns null instead of a member with empty fields.
        if (string.IsNullOrEmpty(groupID))
            return null;

        // The last two constructor arguments are always passed as empty strings here.
        return new ResearchMember(patientID, groupID, xTasks, encryptedSharedData, string.Empty, string.Empty);
    }

    /// <summary>
    /// Works in two steps. It first collects patient IDs and xTasks for the group, then fetches
    /// each patient's EncryptedSharedData in one IN query. A member with no Patients row is left
    /// out, and the order follows the Patients query.
    /// </summary>
    private List<ResearchMember> getResearchMembers(long researchID, string groupID)
    {
        List<ResearchMember> researchMembers = new List<ResearchMember>();

        using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
        {
            connection.Open();

            Dictionary<string, string> patientIDsAndXTasks = new Dictionary<string, string>();
            using (var command = new SQLiteCommand("SELECT PatientID, xTasks FROM ResearchMember WHERE ResearchID = @ResearchID AND GroupID = @GroupID", connection))
            {
                command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));
                command.Parameters.Add(new SQLiteParameter("@GroupID", groupID));

                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        patientIDsAndXTasks.Add(reader.GetString(0), reader.GetString(1));
            }

            List<SQLiteParameter> patientIDParameters = new List<SQLiteParameter>();
            // Builds one numbered parameter per patient. With two patients, the names are
            // @PatientID0 and @PatientID1, and the clause becomes IN (@PatientID0, @PatientID1).
            foreach (string patientID in patientIDsAndXTasks.Keys)
                patientIDParameters.Add(new SQLiteParameter("@PatientID" + patientIDParameters.Count, patientID));

            string whereClause = string.Join(", ", patientIDParameters.Select(parameter => parameter.ParameterName));
            using (var command = new SQLiteCommand(string.Format("SELECT PatientStringID, EncryptedSharedData FROM Patients WHERE PatientStringID IN ({0})", whereClause), connection))
            {
                command.Parameters.AddRange(patientIDParameters.ToArray());

                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        string stringID = reader.GetString(0);
                        // A NULL EncryptedSharedData becomes an empty string here.
                        // getResearchMember has no such conversion.
                        string encryptedSharedData = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                        // The lookup by stringID is valid because the IN query only returns IDs
                        // taken from the dictionary's keys.
                        researchMembers.Add(new ResearchMember(stringID, groupID, patientIDsAndXTasks[stringID], encryptedSharedData, string.Empty, string.Empty));
                    }
            }
        }

        return researchMembers;
    }

    /// <summary>
    /// Overwrites the whole xTasks value, so the caller must pass the complete list and not only
    /// new entries. It runs on the caller's connection so it can join a transaction.
    /// </summary>
    private void updateResearchMemberTasks(string xTasks, string patientID, long researchID, SQLiteConnection DbConnection)
    {
        using (var command = new SQLiteCommand("UPDATE ResearchMember SET xTasks = @xTasks WHERE PatientID = @PatientID AND ResearchID = @ResearchID", DbConnection))
        {
            command.Parameters.Add(new SQLiteParameter("@xTasks", xTasks));
            command.Parameters.Add(new SQLiteParameter("@PatientID", patientID));
            command.Parameters.Add(new SQLiteParameter("@ResearchID", researchID));

            command.ExecuteNonQuery();
        }
    }
    #endregion Research
    #region IPatientPanelServer Members
    public List<byte[]> GetPatientResults(string patientID, SessionInfo sessionInfo)
    {
        throwFaultIfStandardSessionCheckFails(sessionInfo);
        // performSentinelSecurityCheck runs only when the current tick count is even, which is
        // about half the calls. If it fails, the caller sees PatientNotFoundInDb.
        if (DateTime.Now.Ticks % 2 == 0)
            if (!performSentinelSecurityCheck())
                throw new EvvanorException(EvvanorExceptionType.PatientNotFoundInDb);

        return getPatientResults(patientID);
    }

    /// <summary>
    /// The patient's results from just behind the Sentinel check of GetPatientResults.
    /// </summary>
    internal List<byte[]> getPatientResults(string patientID)
    {
        try
        {
            List<byte[]> workouts = new List<byte[]>();

            foreach (WorkoutEntity entity in getWorkoutsDone(patientID))
            {
                workouts.Add(entity.xResults);
                if (entity.xAggregateReport != null)
                    workouts.Add(entity.xAggregateReport);
            }

            return workouts;
        }
        catch (Exception e)
        {
            // The failure is logged under the public method's name. It is then rethrown as a
            // FaultException whose fault code carries the exception message.
            commitErrorMessage(e, "GetPatientResults", patientID);
            throw new FaultException((FaultReason)null, new FaultCode(e.Message));
        }
    }

    /// <summary>
    /// Errors come back as an exception XElement, not as a thrown exception. Session and protocol
    /// failures are converted as they are. Any later failure is logged and reported as
    /// WorkoutResultsFormatError.
    /// </summary>
    public XElement GetPatientResultsForPatientPanel(string patientID, SessionInfo sessionInfo)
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
            XElement xResults = new XElement("PatientResults");

            foreach (WorkoutEntity entity in getWorkoutsDone(patientID))
                xResults.Add(new XElement("Item", Convert.ToBase64String(entity.xResults)));

            xResults.Add(GetPuzzleAnswerAttribute(sessionInfo));

            return xResults;
        }
        catch (Exception e)
        {
            commitErrorMessage(e, "GetPatientResultsForPatientPanel", patientID.ToString());
            return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WorkoutResultsFormatError);
        }
    }

    /// <summary>
    /// Works like GetPatientResultsForPatientPanel, but it emits each workout's stored
    /// xResultsPoints string as a Workout element under a TotalPoints root.
    /// </summary>
    public XElement GetPatientResultsXml(string patientID, SessionInfo sessionInfo)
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
            XElement xResults = new XElement("TotalPoints");

            foreach (WorkoutEntity entity in getWorkoutsDone(patientID))
                xResults.Add(new XElement("Workout", entity.xResultsPoints));

            xResults.Add(GetPuzzleAnswerAttribute(sessionInfo));

            return xResults;
        }
        catch (Exception e)
        {
            commitErrorMessage(e, "GetPatientResultsXml", patientID.ToString());
            return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WorkoutResultsFormatError);
        }
    }

    #endregion IPatientPanelServer Members

    /// <summary>
    /// The stored resource is held as Base64 text and is decoded to bytes before it is returned. A
    /// failure is logged with the patient, workout and resource IDs, and then thrown as a
    /// FaultException.
    /// </summary>
    public byte[] GetResource(string patientID, long workoutID, string resourceID, SessionInfo sessionInfo)
    {
        throwFaultIfStandardSessionCheckFails(sessionInfo);
        try
        {
            return Convert.FromBase64String(resourceManager.GetWorkoutResource(patientID, workoutID, resourceID));
        }
        catch (Exception e)
        {
            commitErrorMessage(e, "GetResource", patientID, workoutID.ToString(), resourceID);
            throw new FaultException((FaultReason)null, new FaultCode(e.Message));
        }
    }

    /// <summary>
    /// Only the protocol version is checked, not a session. Success returns
    /// &lt;Data&gt;True&lt;/Data&gt;. Any failure in the loop rolls back the transaction, logs the
    /// whole input XML and returns WorkoutResultsFormatError.
    /// </summary>
    public XElement CommitWorkoutResults(XElement xResults, int protocolVersion)
    {
        try
        {
            throwIfBadProtocolVersion(protocolVersion);
        }
        catch (EvvanorException e)
        {
            return convertEvvanorExceptionToXElementException(e);
        }

        SQLiteConnection connection = new SQLiteConnection(ConnectionString);
        try
        {

            connection.Open();

            using (SQLiteTransaction transaction = connection.BeginTransaction())
                try
                {

                    // Expects patient elements with an Id attribute. Each one holds Results
                    // elements, and each of those needs a Workout child with Id and TimeFinished
                    // attributes, a Resources list, TotalPoints and Summary. A missing required
                    // child throws a null reference, which ends in the outer catch.
                    foreach (XElement xElement in xResults.Elements("patient"))
                    {
                        string patientID = xElement.Attribute("Id").Value;
                        foreach (XElement element in xElement.Elements("Results"))
                        {
                            XElement xWorkout = element.Element("Workout");
                            long workoutID = (long)xWorkout.Attribute("Id");

                            // resourceManager is not given the connection or transaction. These
                            // writes happen before the workout lookup, so they also happen for
                            // results whose workout is not found.
                            resourceManager.CommitWorkoutResultsResource(patientID, workoutID, xWorkout.Value);

                            // Resources flagged with a DontStoreOnServer attribute are skipped,
                            // whatever that attribute's value is.
                            foreach (XElement resourceXElement in element.Element("Resources").Elements("Resource").Where(r => r.Attribute("DontStoreOnServer") == null))
                                resourceManager.CommitWorkoutResource(patientID, workoutID, (string)resourceXElement.Attribute("Id"), resourceXElement.Value);

                            XElement xWorkoutTemplate = element.Element("WorkoutTemplate");
                            XElement xResultsSummary = ServersStaticHelpers.CreateXResultsSummary(element);

                            Workout workout = null;
                            workout = this.getWorkout(patientID, workoutID);

                            // Results for a workout that getWorkout cannot find are skipped
                            // without an error. The loop moves on to the next Results element.
                            if (workout != null)
                            {
                                WorkoutEntity workoutEntity = new WorkoutEntity(patientID, workout);
                                workoutEntity.TimeCommited = DateTime.UtcNow.Ticks;
                                workoutEntity.TimeFinished = (long)xWorkout.Attribute("TimeFinished");
                                workoutEntity.xResultsPoints = element.Element("TotalPoints").Value;
                                workoutEntity.xResultsSummary = xResultsSummary.ToString();
                                string xResultsString = element.Element("Summary").Value;
                                string xAggregateReport = null;
                                if (element.Element("AggregateReport") != null)
                                    xAggregateReport = element.Element("AggregateReport").Value;

                                if (xWorkout.Attribute("PreplayDuration") != null)
                                    workoutEntity.PreplayDurationString = (string)xWorkout.Attribute("PreplayDuration");

                                // TimeFinished is used as raw DateTime ticks for the patient's
                                // last workout time.
                                updateLastWorkoutTime(patientID, new DateTime(workoutEntity.TimeFinished), connection);

                                if (xWorkoutTemplate != null)
                                    workoutEntity.xWorkoutTemplate = xWorkoutTemplate.ToString();

                                // Writes the finished workout on the shared connection. If it
                                // throws, the error is logged there and rethrown, which rolls back
                                // every patient in this call.
                                commitWorkoutEntitie(workoutEntity, xResultsString, xAggregateReport, connection);

                                // Merges the incoming settings child by child. A child whose name
                                // already exists replaces the old one, and a new name is appended.
                                // For example, old <A>1</A><B>2</B> merged with new
                                // <B>5</B><C>3</C> gives A=1, B=5, C=3.
                                if (element.Element("Settings") != null)
                                {
                                    PatientEntity pEntity = getPatientEntity(patientID);
                                    XElement newSetings = element.Element("Settings");
                                    XElement oldSetings = XElement.Parse(pEntity.xSettings);

                                    foreach (XElement item in newSetings.Elements())
                                    {
                                        if (oldSetings.Element(item.Name) != null)
                                            oldSetings.Element(item.Name).ReplaceWith(item);
                                        else
                                            oldSetings.Add(item);
                                    }

                                    updatePatientSettings(patientID, oldSetings.ToString(), connection);
                                }

                                if (element.Element("Tasks") != null)
                                {
                                    foreach (XElement taskelement in element.Element("Tasks").Elements())
                                    {
                                        // TherapeuticTaskTimeStarted is parsed for every task
                                        // element before the type test. A missing or non-numeric
                                        // attribute on any task therefore fails the whole commit,
                                        // even for tasks that are not of the Analize type.
                                        long analysisTaskTimeCommited = Convert.ToInt64(taskelement.Attribute("TherapeuticTaskTimeStarted").Value);
                                        // Only tasks of type Analize create a Therapeutic task. It
                                        // is assigned to the workout's therapist and timed at the
                                        // task's start time.
                                        if (taskelement.Attribute("Type").Value == "Analize")
                                        {
                                            XElement body = XmlGenerators.GenerateAnalysisTaskBody(analysisTaskTimeCommited, workoutID, patientID);
                                            CreatePatientTherapistTask(patientID, workoutEntity.TherapistID, analysisTaskTimeCommited, body.ToString(), TaskTypes.Therapeutic, connection);
                                        }
                                    }
                                }


                                if (xWorkout.Attribute("ResearchId") != null)
                                {
                                    long researchID = (long)xWorkout.Attribute("ResearchId");
                                    Research research = getResearch(researchID, connection);
                                    // Research progress is updated only when
                                    // IsResearchWorkoutCompleted judges the submitted workout
                                    // complete against the research's xWorkoutTemplate.
                                    if (ServersStaticHelpers.IsResearchWorkoutCompleted(xWorkout.Value, research.xWorkoutTemplate))
                                    {
                                        try
                                        {
                                            // The TimeFinished ticks are treated as local time and
                                            // converted to UTC before they are passed on.
                                            var timeFinishedUTC = new DateTime(workoutEntity.TimeFinished, DateTimeKind.Local).ToUniversalTime();
                                            UpdateResearchOnFinishingWorkout(patientID, researchID, (int)xWorkout.Attribute("ResearchExecutionIndex"), workoutEntity.TimePlanned, Convert.FromBase64String(xResultsString), timeFinishedUTC, connection);
                                        }
                                        catch (EvvanorException e)
                                        {
                                            // An EvvanorException from the research update is
                                            // logged and then swallowed, so the workout commit
                                            // still goes ahead. Any other exception type still
                                            // rolls back the transaction.
                                            commitErrorMessage(e, "UpdateResearchOnFinishingWorkout(string patientID, string researchId, long workoutId)", e.ToString(), patientID, researchID.ToString(), workoutEntity.TimePlanned.ToString());
                                        }
                                    }
                                }

                            }

                        }
                    }

                    transaction.Commit();
                }
                catch
                {
                    // Undoes every database write made for every patient in this call. The rethrow
                    // is then caught by the outer handler, which turns it into an error XElement.
                    transaction.Rollback();
                    throw;
                }
        }
        catch (Exception e)
        {
            commitErrorMessage(e, "CommitWorkoutResults", xResults.ToString());
            return convertEvvanorExceptionToXElementException(EvvanorExceptionType.WorkoutResultsFormatError);
        }
        finally
        {
            // Runs on both success and failure, because the connection is created outside a using
            // block.
            connection.Close();
        }

        return new XElement("Data", "True");
    }

    /// <summary>
    /// Updates the single Workouts row matched by TimePlanned with the finish, commit and result
    /// fields. It runs on the caller's connection.
    /// </summary>
    private void commitWorkoutEntitie(WorkoutEntity workoutEntitie, string xResults, string xAggregateReport, SQLiteConnection DbConnection)
    {
        try
        {

            SQLiteCommand command = new SQLiteCommand("UPDATE Workouts SET TimeFinished = @TimeFinished, TimeCommited = @TimeCommited, xResultsSummary = @xResultsSummary, xResults = @xResults, xAggregateReport = @xAggregateReport, xResultsPoints = @xResultsPoints, xWorkoutTemplate = @xWorkoutTemplate WHERE TimePlanned = @TimePlanned", DbConnection);
            command.Parameters.Add(new SQLiteParameter("@TimeFinished", workoutEntitie.TimeFinished));
            command.Parameters.Add(new SQLiteParameter("@TimeCommited", workoutEntitie.TimeCommited));
            command.Parameters.Add(new SQLiteParameter("@xResultsSummary", workoutEntitie.xResultsSummary));
            command.Parameters.Add(new SQLiteParameter("@xWorkoutTemplate", workoutEntitie.xWorkoutTemplate));
            command.Parameters.Add(new SQLiteParameter("@xResults", xResults));
            command.Parameters.Add(new SQLiteParameter("@xAggregateReport", xAggregateReport));
            command.Parameters.Add(new SQLiteParameter("@xResultsPoints", workoutEntitie.xResultsPoints));
            command.Parameters.Add(new SQLiteParameter("@TimePlanned", workoutEntitie.TimePlanned));
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            // The entity is serialized into the error log, and the exception is rethrown so that
            // the caller's transaction rolls back.
            commitErrorMessage(e, "commitWorkoutEntitie", Serialization.SerializeToString<WorkoutEntity>(workoutEntitie));
            throw;
        }
    }
}
