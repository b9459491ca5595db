/*
 * Stores and reads workouts and workout templates in a local SQLite database, and handles
 * face-recognition login for this offline server. Workout rows are keyed by patient id plus
 * TimePlanned and hold zipped, Base64-encoded results and metadata as text; commitAnalysisResults
 * reads a workout, merges new analysis results into it, saves it, and then completes the matching
 * therapist task inside a transaction. The public template methods check the session first and
 * wrap failures in a FaultException; the patient-panel and face-recognition methods instead return
 * error XElements. Each template helper picks an owner type from which of the therapist and admin
 * ids is non-empty, and producer templates come from embedded resources rather than the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SQLite;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;

using Evvanor.Common.Utility;

using Evvanor.VR.Entities;
using Evvanor.VR.ServerServiceLibrary;
using Evvanor.VR.ServerServiceLibrary.Common;
using Evvanor.VR.OfflineServerLibrary.Utility;
using Evvanor.VR.ServerServiceLibrary.Entities;

namespace Evvanor.VR.OfflineServerLibrary
{
  public partial class OfflineServer : Server, IServer, IPatientPanelServer
  {
    /// <summary>
    /// Reads one workout on a connection the caller has already opened, so it can run inside the
    /// caller's transaction; returns null when no row matches, and if several rows match, the last
    /// one read wins.
    /// </summary>
    private static Workout getWorkout(string patientStringID, long workoutID, SQLiteConnection DbConnection)
    {
      using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT TimePlanned, TherapistStringID, TimeFinished, PatientPanelInstanceId, xWorkoutTemplate, xResultsSummary, xResults, xMetadata, PreplayDuration 
                                                FROM WORKOUTS 
                                                WHERE PatientStringID = @PatientStringID AND TimePlanned = @TimePlanned", DbConnection))
      {
        cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
        cmd.Parameters.Add(new SQLiteParameter("@TimePlanned", workoutID));

        using (var rdr = cmd.ExecuteReader())
        {
          Workout thisWorkout = null;
          if (rdr.HasRows)
          {
            while (rdr.Read())
            {
              // The columns are read by position, so the numbers here must follow the SELECT list
              // order; TimePlanned (column 0) doubles as the workout id.
              thisWorkout = new Workout(rdr.GetInt64(0), rdr.GetString(4), new Guid(rdr.GetString(3)), "1", rdr.GetString(1));
              thisWorkout.xResultsSummary = rdr.IsDBNull(5) ? string.Empty : rdr.GetString(5);
              thisWorkout.xResults = rdr.IsDBNull(6) ? string.Empty : rdr.GetString(6);
              // A NULL TimeFinished becomes 0, while a NULL PreplayDuration stays null rather than
              // empty.
              thisWorkout.TimeFinished = rdr.IsDBNull(2) ? 0 : rdr.GetInt64(2);
              thisWorkout.xMetadata = rdr.IsDBNull(7) ? string.Empty : rdr.GetString(7);
              thisWorkout.PreplayDurationString = rdr.IsDBNull(8) ? null : rdr.GetString(8);
            }
          }
          return thisWorkout;
        }
      }
    }
    /// <summary>
    /// Opens its own connection and returns every workout whose TimeCommited lies in the range,
    /// paired with its patient id, for export; an empty range yields an empty list, not null.
    /// </summary>
    private List<WorkoutExportData> GetWorkoutsCompleted(string adminId, DateTime from, DateTime to)
    {
      using (SQLiteConnection dbConn = new SQLiteConnection(ConnectionString))
      {
        dbConn.Open();
        using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT TimePlanned, TherapistStringID, TimeFinished, PatientPanelInstanceId, 
                                                        xWorkoutTemplate, xResultsSummary, xResults, xMetadata, PatientStringID, PreplayDuration
                                                FROM WORKOUTS 
                                                WHERE TimeCommited BETWEEN @From AND @To", dbConn))
        {
          // Both bounds are compared as DateTime ticks and BETWEEN includes them, so a workout
          // committed exactly at 'to' is returned.
          cmd.Parameters.Add(new SQLiteParameter("@From", from.Ticks));
          cmd.Parameters.Add(new SQLiteParameter("@To", to.Ticks));

          using (var rdr = cmd.ExecuteReader())
          {
            List<WorkoutExportData> toReturn = new List<WorkoutExportData>();
            if (rdr.HasRows)
            {
              while (rdr.Read())
              {
                // The admin id given by the caller is stamped onto each workout, since the table
                // row carries none.
                Workout workout = new Workout(rdr.GetInt64(0), rdr.GetString(4), new Guid(rdr.GetString(3)), adminId, rdr.GetString(1));
                workout.xResultsSummary = rdr.IsDBNull(5) ? string.Empty : rdr.GetString(5);
                workout.xResults = rdr.IsDBNull(6) ? string.Empty : rdr.GetString(6);
                workout.TimeFinished = rdr.IsDBNull(2) ? 0 : rdr.GetInt64(2);
                workout.xMetadata = rdr.IsDBNull(7) ? string.Empty : rdr.GetString(7);
                // A NULL patient id becomes an empty string rather than skipping the row.
                string patientId = rdr.IsDBNull(8) ? string.Empty : rdr.GetString(8);
                workout.PreplayDurationString = rdr.IsDBNull(9) ? null : rdr.GetString(9);
                toReturn.Add(new WorkoutExportData(workout, patientId));
              }
            }
            return toReturn;
          }
        }
      }
    }
    /// <summary>
    /// Returns a lighter view of a patient's workouts whose TimePlanned falls inclusively between
    /// From and To; xResults and xMetadata are not read, and AdminID is filled from
    /// getAdminStringID, which is called once up front.
    /// </summary>
    private List<WorkoutEntity> getWorkoutsFromTo(string patientStringID, long From, long To)
    {
      string adminID = this.getAdminStringID();

      using (SQLiteConnection DbConnection = new SQLiteConnection(ConnectionString))
      {
        DbConnection.Open();
        using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT TimePlanned, TherapistStringID, TimeFinished, PatientPanelInstanceId, 
                                            xWorkoutTemplate, xResultsSummary, PreplayDuration
                                    FROM WORKOUTS 
                                    WHERE PatientStringID = @PatientStringID AND TimePlanned BETWEEN @From AND @To", DbConnection))
        {
          cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
          cmd.Parameters.Add(new SQLiteParameter("@From", From));
          cmd.Parameters.Add(new SQLiteParameter("@To", To));

          using (var rdr = cmd.ExecuteReader())
          {
            List<WorkoutEntity> toReturn = new List<WorkoutEntity>();
            while (rdr.Read())
            {
              var thisWorkout = new WorkoutEntity();
              thisWorkout.TimePlanned = rdr.GetInt64(0);
              thisWorkout.TherapistID = rdr.GetString(1);
              // A NULL TimeFinished maps to 0; columns 1, 3 and 4 are read without a NULL check,
              // so a NULL there throws on read.
              thisWorkout.TimeFinished = rdr.IsDBNull(2) ? 0 : rdr.GetInt64(2);
              thisWorkout.PatientPanelInstanceId = new Guid(rdr.GetString(3));
              thisWorkout.xWorkoutTemplate = rdr.GetString(4);
              thisWorkout.xResultsSummary = rdr.IsDBNull(5) ? string.Empty : rdr.GetString(5);
              thisWorkout.AdminID = adminID;
              thisWorkout.PreplayDurationString = rdr.IsDBNull(6) ? null : rdr.GetString(6);
              toReturn.Add(thisWorkout);
            }

            return toReturn;
          }
        }
      }
    }

    /// <summary>
    /// after a result from a task was analyzed and the new clinical results were created, we update the workout results
    /// we also update xMetadata in workout
    /// In addition we mark the therapist task as completed
    /// </summary>
    /// <param name="results">a list of performance taken out of the world </param>
    /// <param name="xMetadata">World Metadata, that describe the performance timing and length etc</param>
    internal XElement commitAnalysisResults(
      List<List<string>> results,
      XElement xMetadata,
      string patientId,
      long workoutId,
      long taskId,
      long therapeuticTaskStartTime,
      long therapeuticTaskTimeFinished,
      string configId,
      int therapeuticTaskId,
      int controlModeId,
      string hardwareTypeId,
      string levelId,
      int categoryId,
      long researchId,
      int researchExecutionIndex)
    {

      // Throws FailedToDownloadWorkout if no workout row matches this patient and workout id.
      Workout thisWorkout = getWorkout(patientId, workoutId);
      if (thisWorkout == null)
        throw new EvvanorException(EvvanorExceptionType.FailedToDownloadWorkout);
      // Stored results are zipped and Base64-encoded; they are unzipped here so the new
      // performance can be merged into the existing XML.
      XElement oldXResults = CompressionUtility.Unzip(thisWorkout.xResults);

      //create new xResults with the addition of a new performance to it
      XElement updatedXResults =
        ServersStaticHelpers.CreateUpdatedWorkoutXResultsAfterResultsAnalysis(oldXResults, results, categoryId, therapeuticTaskTimeFinished,
          configId, therapeuticTaskId, controlModeId, hardwareTypeId, levelId);
      // Re-encodes the merged results in the same zipped Base64 form the workout row stores.
      thisWorkout.xResults = Convert.ToBase64String(CompressionUtility.Zip(updatedXResults));

      // Merges the incoming world metadata with the workout's stored metadata; the merged element
      // is also what this method returns.
      XElement updatedMetadata = ServersStaticHelpers.CreateWorkoutXMetadataAfterResultsAnalysis(xMetadata, thisWorkout.xMetadata, therapeuticTaskStartTime);
      thisWorkout.xMetadata = updatedMetadata.ToString();

      //save workout
      var list = new List<Workout>();
      list.Add(thisWorkout);
      // The workout is saved before the transaction below is opened, so a rollback there undoes
      // only the task and research updates, not these saved results.
      storeWorkouts(list, patientId);

      //set completed and finished
      SQLiteConnection conn = new SQLiteConnection(ConnectionString);
      // The connection is closed in finally even if Open or BeginTransaction throws.
      try
      {
        conn.Open();
        using (SQLiteTransaction transaction = conn.BeginTransaction())
        {
          try
          {
            // The task is read and completed on the transaction's connection, so the read and the
            // completion commit or roll back together.
            TherapistTaskEntity thisTask = getTherapistTask(taskId, conn);
            UpdateCompletedTask(thisTask, DateTime.UtcNow);
            CompletePatientTherapistTask(patientId, thisTask, conn);

            // If it was a research task - save its results to the research summary
            if (researchId > 0)
              updateResearchWorkoutSummaryXResults(researchId, researchExecutionIndex, patientId, Convert.FromBase64String(thisWorkout.xResults), conn);

            transaction.Commit();
          }
          catch (Exception)
          {
            // Any failure rolls back the task and research changes and rethrows the original
            // exception to the caller.
            transaction.Rollback();
            throw;
          }
        }
      }
      finally
      {
        conn.Close();
      }

      return updatedMetadata;
    }
    #region IWorkoutTemplates

    /// <summary>
    /// Service entry point: a failed session check throws before the try, so it is not logged; any
    /// later error is logged and turned into a FaultException whose code is the exception message.
    /// </summary>
    public WorkoutTemplate GetWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, SessionInfo sessionInfo)
    {
      throwFaultIfStandardSessionCheckFails(sessionInfo);

      try
      {
        // The owner type is chosen inside getWorkoutTemplate; if no row matches, an empty entity
        // is still converted and returned rather than an error.
        return getWorkoutTemplate(workoutTemplateID, adminId, therapistId).ConvertToWorkoutTemplate();
      }
      catch (Exception excep)
      {
        commitErrorMessage(excep, "GetWorkoutTemplate", workoutTemplateID.ToString(),
                           adminId, therapistId);
        throw new FaultException(default(string), new FaultCode(excep.Message));
      }
    }
    /// <summary>
    /// Converts every template visible to the given admin or therapist into the service type; with
    /// both ids empty this yields the built-in producer templates.
    /// </summary>
    public ObservableCollection<WorkoutTemplate> GetWorkoutTemplates(string adminId, string therapistId, SessionInfo sessionInfo)
    {
      throwFaultIfStandardSessionCheckFails(sessionInfo);

      try
      {
        var toReturn = new ObservableCollection<WorkoutTemplate>();
        List<WorkoutTemplateEntity> workoutTemplates = getWorkoutTemplates(adminId, therapistId);
        foreach (var item in workoutTemplates)
        {
          toReturn.Add(item.ConvertToWorkoutTemplate());
        }
        return toReturn;
      }
      catch (Exception excep)
      {
        commitErrorMessage(excep, "GetWorkoutTemplates", adminId, therapistId);
        throw new FaultException(default(string), new FaultCode(excep.Message));
      }
    }
    /// <summary>
    /// A bad protocol version is reported by returning an error XElement rather than throwing,
    /// unlike the session-checked methods above.
    /// </summary>
    public XElement GetWorkoutTemplatesForPatientPanel(string adminId, Guid patientPanelInstanceId, int protocolVersion)
    {
      #region Check Protocol Version
      try
      {
        throwIfBadProtocolVersion(protocolVersion);
      }
      catch (EvvanorException evvanorException)
      {
        return convertEvvanorExceptionToXElementException(evvanorException);
      }
      #endregion

      try
      {
        // An empty therapist id makes getWorkoutTemplates use admin ownership when adminId is
        // non-empty, and the producer templates when adminId is empty too; the panel instance id
        // plays no part in the lookup and is used only in the log message.
        List<WorkoutTemplateEntity> workoutTemplates = getWorkoutTemplates(adminId, "");
        XElement toReturn = new XElement("WorkoutTemplates");

        foreach (WorkoutTemplateEntity thisWorkoutTemplate in workoutTemplates)
        {
          // Yields elements of the form WT with an Id attribute and the template body as escaped
          // text content.
          toReturn.Add(new XElement("WT", new XAttribute("Id", thisWorkoutTemplate.Id), thisWorkoutTemplate.xBody));
        }

        return toReturn;
      }
      catch (Exception excep)
      {
        commitErrorMessage(excep, "GetWorkoutTemplatesForPatientPanel(string adminId, Guid patientPanelInstanceId)", adminId, patientPanelInstanceId.ToString());
        // Whatever the original exception, the caller receives only an UnknownException error
        // element; the details go to the error log.
        return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
      }
    }

    /// <summary>
    /// Inserts or updates the template and logs the resulting id to the activity log; a failure is
    /// logged with the template body and rethrown as a FaultException.
    /// </summary>
    public int CommitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminId, string therapistId, SessionInfo sessionInfo)
    {
      throwFaultIfStandardSessionCheckFails(sessionInfo);

      try
      {
        int toReturn = commitWorkoutTemplate(workoutTemplate, adminId, therapistId);
        TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.WorkoutTemplateCreated, @"WorkoutTemplateID: " + toReturn);
        return toReturn;
      }
      catch (Exception excep)
      {
        commitErrorMessage(excep, "CommitWorkoutTemplate", workoutTemplate.xBody, adminId, therapistId);
        throw new FaultException(default(string), new FaultCode(excep.Message));
      }
    }
    /// <summary>
    /// Deletes by id alone; the admin and therapist ids take no part in the delete and appear only
    /// in the error log.
    /// </summary>
    public void RemoveWorkoutTemplate(long workoutTemplateID, string adminId, string therapistId, SessionInfo sessionInfo)
    {
      throwFaultIfStandardSessionCheckFails(sessionInfo);

      try
      {
        removeWorkoutTemplate(workoutTemplateID);
        TryInsertActivityLogMessage(sessionInfo, ActivityLogMessageType.WorkoutTemplateRemoved, @"WorkoutTemplateID: " + workoutTemplateID);
      }
      catch (Exception excep)
      {
        commitErrorMessage(excep, "RemoveWorkoutTemplate", workoutTemplateID.ToString(), adminId, therapistId);
        throw new FaultException(default(string), new FaultCode(excep.Message));
      }
    }

    /// <summary>
    /// Looks up one template for the owner type chosen from the ids; when nothing matches it
    /// returns a fresh entity with default Id and body, not null.
    /// </summary>
    private WorkoutTemplateEntity getWorkoutTemplate(long workoutTemplateID, string adminStringId, string therapistStringId)
    {
      SQLiteConnection conn = new SQLiteConnection(ConnectionString);
      WorkoutTemplateEntity tToReturn = new WorkoutTemplateEntity();
      #region Find out if admin or therapist
      int ownerTypeId = 0;
      string query = "";
      // A non-empty therapist id takes precedence, so passing both ids gives therapist ownership
      // (1); an empty admin id as well gives producer ownership (3).
      if (therapistStringId != "")
      {
        ownerTypeId = 1;
      }
      else if (adminStringId != "")
      {
        ownerTypeId = 2;
      }
      else
      {
        ownerTypeId = 3;
      }
      #endregion

      // Producer ids are matched against the built-in list first; an id not found there falls
      // through to a database query with OwnerTypeID 3.
      if (ownerTypeId == 3)
      {
        foreach (WorkoutTemplateEntity producerTemplate in getProducerWorkoutTemplates())
        {
          if (producerTemplate.Id == workoutTemplateID)
            return producerTemplate;
        }
      }

      try
      {
        conn.Open();

        // For therapist ownership the query also filters on the therapist id, so one therapist
        // cannot load another's template by id; for admin ownership any admin-owned template with
        // that id matches.
        query = @"SELECT WorkoutTemplateID, xBody
                        FROM WORKOUTTEMPLATES 
                        WHERE WorkoutTemplateID = @WorkoutTemplateID AND OwnerTypeID = @OwnerTypeID"
                + ((ownerTypeId == 1) ? " AND TherapistStringID = @TherapistStringID" : "");

        SQLiteCommand cmd = new SQLiteCommand(query, conn);
        cmd.Parameters.Add(new SQLiteParameter("@WorkoutTemplateID", workoutTemplateID));
        cmd.Parameters.Add(new SQLiteParameter("@OwnerTypeID", ownerTypeId));
        // Bound in every case; only the therapist variant of the query refers to it.
        cmd.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringId));

        SQLiteDataReader reader = cmd.ExecuteReader();
        // If more than one row matched, the last one read overwrites the earlier values.
        while (reader.Read())
        {
          tToReturn.Id = reader.GetInt32(0);
          tToReturn.xBody = reader.GetString(1);
        }
      }
      finally
      {
        conn.Close();
      }
      return tToReturn;
    }
    /// OwnerType: 1 = Therapist, 2 = Administrator, 3 = Producer
    private List<WorkoutTemplateEntity> getWorkoutTemplates(string adminStringId, string therapistStringId)
    {
      // Returns a fresh list in every case; an owner with no templates gets an empty list.
      SQLiteConnection conn = new SQLiteConnection(ConnectionString);
      List<WorkoutTemplateEntity> toReturn = new List<WorkoutTemplateEntity>();
      #region Find out if admin or therapist
      int ownerTypeId = 0;
      string query = "";
      if (therapistStringId != "")
      {
        ownerTypeId = 1;
      }
      else if (adminStringId != "")
      {
        ownerTypeId = 2;
      }
      else
      {
        ownerTypeId = 3;
      }
      #endregion

      // Producer templates never touch the database, so no connection is opened on this path.
      if (ownerTypeId == 3)
      {
        toReturn = getProducerWorkoutTemplates();
      }
      else
      {
        try
        {
          conn.Open();

          // Admin ownership returns every admin-owned row; therapist ownership returns only the
          // rows of that therapist.
          query = @"SELECT WorkoutTemplateID, xBody
                        FROM WORKOUTTEMPLATES 
                        WHERE OwnerTypeID = @OwnerTypeID"
                  + ((ownerTypeId == 1) ? " AND TherapistStringID = @TherapistStringID" : "");


          SQLiteCommand cmd = new SQLiteCommand(query, conn);
          cmd.Parameters.Add(new SQLiteParameter("@OwnerTypeID", ownerTypeId));
          cmd.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringId));

          SQLiteDataReader reader = cmd.ExecuteReader();
          while (reader.Read())
          {
            WorkoutTemplateEntity thisWorkoutTemplate = new WorkoutTemplateEntity();
            thisWorkoutTemplate.Id = reader.GetInt32(0);
            thisWorkoutTemplate.xBody = reader.GetString(1);

            toReturn.Add(thisWorkoutTemplate);
          }
        }
        finally
        {
          conn.Close();
        }
      }

      return toReturn;
    }
    /// <summary>
    /// Builds a new list on each call with the nine built-in templates, ids 1 to 9, whose bodies
    /// come from the assembly resources.
    /// </summary>
    private List<WorkoutTemplateEntity> getProducerWorkoutTemplates()
    {
      return new List<WorkoutTemplateEntity>()
      {
        new WorkoutTemplateEntity() {Id = 1, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_01},
        new WorkoutTemplateEntity() {Id = 2, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_02},
        new WorkoutTemplateEntity() {Id = 3, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_03},
        new WorkoutTemplateEntity() {Id = 4, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_04},
        new WorkoutTemplateEntity() {Id = 5, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_05},
        new WorkoutTemplateEntity() {Id = 6, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_06},
        new WorkoutTemplateEntity() {Id = 7, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_07},
        new WorkoutTemplateEntity() {Id = 8, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_08},
        new WorkoutTemplateEntity() {Id = 9, xBody = Evvanor.VR.OfflineServerLibrary.Resource1.workoutTemplate_global_09},
      };
    }
    /// <summary>
    /// Routes by Id: 0 means a new template to insert, any other value updates the existing row;
    /// the owner type follows the same precedence as the lookups.
    /// </summary>
    private int commitWorkoutTemplate(WorkoutTemplate workoutTemplate, string adminStringId, string therapistStringId)
    {

      #region Find out if admin or therapist
      int ownerTypeId = 0;
      if (therapistStringId != "")
      {
        ownerTypeId = 1;
      }
      else if (adminStringId != "")
      {
        ownerTypeId = 2;
      }
      else
      {
        ownerTypeId = 3;
      }
      #endregion
      if (workoutTemplate.Id == 0)
      {
        return commitNewWorkoutTemplate(workoutTemplate, ownerTypeId, therapistStringId);
      }
      else
      {
        return updateWorkoutTemplate(workoutTemplate, ownerTypeId, therapistStringId);
      }
    }
    /// <summary>
    /// Inserts the template and writes the new row id back into the passed object, so the caller's
    /// instance changes as a side effect.
    /// </summary>
    private int commitNewWorkoutTemplate(WorkoutTemplate workoutTemplate, int userType, string therapistStringId)
    {
      SQLiteConnection conn = new SQLiteConnection(ConnectionString);
      // Both statements run in one command on the same connection, so last_insert_rowid returns
      // the id of this insert.
      SQLiteCommand cmd = new SQLiteCommand(@"INSERT INTO WorkoutTemplates (OwnerTypeID, TherapistStringID, xBody)
VALUES (@OwnerTypeID, @TherapistStringID, @xBody); SELECT last_insert_rowid();", conn);
      cmd.Parameters.Add(new SQLiteParameter("@OwnerTypeID", userType));
      cmd.Parameters.Add(new SQLiteParameter("@TherapistStringID", therapistStringId));
      cmd.Parameters.Add(new SQLiteParameter("@xBody", workoutTemplate.xBody));

      try
      {
        conn.Open();
        var result = cmd.ExecuteScalar();
        if (result != null)
        {
          // SQLite returns the row id as a long; it is narrowed to int, so row id 42 becomes Id
          // 42.
          workoutTemplate.Id = (int)(long)result;
        }
      }
      finally
      {
        conn.Close();
      }
      return workoutTemplate.Id;
    }
    /// <summary>
    /// Replaces only the body, matching by template id alone; owner type and therapist id are not
    /// checked by this statement.
    /// </summary>
    private int updateWorkoutTemplate(WorkoutTemplate workoutTemplate, int userType, string therapistStringId)
    {
      SQLiteConnection conn = new SQLiteConnection(ConnectionString);
      // Returns the unchanged Id whether or not a row was updated.
      SQLiteCommand cmd = new SQLiteCommand(@"UPDATE WorkoutTemplates SET xBody = @xBody
WHERE WorkoutTemplateID = @WorkoutTemplateID", conn);
      cmd.Parameters.Add(new SQLiteParameter("@xBody", workoutTemplate.xBody));
      cmd.Parameters.Add(new SQLiteParameter("@WorkoutTemplateID", workoutTemplate.Id));

      try
      {
        conn.Open();
        cmd.ExecuteNonQuery();
      }
      finally
      {
        conn.Close();
      }

      return workoutTemplate.Id;
    }
    /// <summary>
    /// Deletes the template row by id; deleting an id that does not exist affects nothing and
    /// raises no error.
    /// </summary>
    private void removeWorkoutTemplate(long workoutTemplateID)
    {
      SQLiteConnection dbConn = new SQLiteConnection(ConnectionString);
      try
      {
        SQLiteCommand cmd = new SQLiteCommand(@"DELETE FROM WorkoutTemplates 
													WHERE WorkoutTemplateID = @WorkoutTemplateID", dbConn);
        cmd.Parameters.Add(new SQLiteParameter("@WorkoutTemplateID", workoutTemplateID));

        dbConn.Open();
        cmd.ExecuteNonQuery();
      }
      finally
      {
        dbConn.Close();
      }
    }
    /// <summary>
    /// Deletes a workout, the therapist tasks listed in its results summary and its stored
    /// resources, with the database steps in one transaction.
    /// </summary>
    private void removeWorkout(long workoutID, string patientStringID)
    {
      using (SQLiteConnection dbConn = new SQLiteConnection(ConnectionString))
      {
        dbConn.Open();
        // The workout is read on this connection before the delete, because its summary is the
        // only record of which tasks to remove afterwards.
        using (SQLiteTransaction transaction = dbConn.BeginTransaction())
        {
          try
          {
            // get workout
            var toDelete = getWorkout(patientStringID, workoutID, dbConn);

            // remove workout
            using (SQLiteCommand cmd = new SQLiteCommand(@"DELETE FROM Workouts 
                                              WHERE PatientStringID = @PatientStringID AND TimePlanned = @TimePlanned", dbConn))
            {
              // Deleting a workout that does not exist leaves toDelete null and skips the task
              // cleanup below.
              cmd.Parameters.Add(new SQLiteParameter("@PatientStringID", patientStringID));
              cmd.Parameters.Add(new SQLiteParameter("@TimePlanned", workoutID));
              cmd.ExecuteNonQuery();
            }

            // Task removal is driven by the Tasks/Task elements of the summary XML; a summary
            // without a Tasks element removes no tasks.
            if (toDelete != null && !string.IsNullOrEmpty(toDelete.xResultsSummary))
            {
              // for each task summary inside workout summary
              // remove therapistTask
              XElement taskList = XElement.Parse(toDelete.xResultsSummary).Element("Tasks");
              if (taskList != null)
              {
                foreach (var taskSummary in taskList.Elements("Task"))
                {
                  // remove task
                  long therapeuticTaskTimeStarted = (long)taskSummary.Attribute("TherapeuticTaskTimeStarted");
                  // The explicit long cast throws if a Task lacks TherapeuticTaskTimeStarted,
                  // which rolls back the whole delete.
                  DeletePatientTherapistTask(patientStringID, therapeuticTaskTimeStarted, dbConn);
                }
              }

            }

            // resources
            resourceManager.RemoveResources(patientStringID, workoutID);
            
            // Resource removal runs before the commit, so a failure there rolls back the database
            // deletes as well.
            transaction.Commit();
          }
          catch (Exception)
          {
            transaction.Rollback();
            throw;
          }
        }
      }
    }

    #endregion
    #region face recognition
    /// <summary>
    /// Logs a patient in by a recognized person id and returns the serialized patient; every
    /// failure is returned as an error XElement instead of being thrown.
    /// </summary>
    public XElement LoginPatientByFaceRecognitionFromOfflineInstance(Guid personID, int protocolVersion)
    {
      try
      {
        throwIfBadProtocolVersion(protocolVersion);

        // An empty person id is rejected with the FailedToCreateUser type before any lookup.
        if (personID == Guid.Empty)
          throw new EvvanorException(EvvanorExceptionType.FailedToCreateUser);

        // find the patient
        var stringId = findPatientWithGivenPersonID(personID);
        // No patient linked to this person id produces the faceNotFound error type.
        if (stringId == null)
          throw new EvvanorException(faceNotFound);

        var patientEntity = getPatientEntity(stringId);
        // The entity passes through finalizeLoginUser and is cast to Patient before serialization;
        // a result that is not a Patient becomes null here.
        return Serialization.ToXElement<Patient>(finalizeLoginUser(patientEntity) as Patient);
      }
      catch (EvvanorException evvanorException)
      {
        // Expected errors, including a bad protocol version, return without being logged; only
        // unexpected ones are logged below.
        return convertEvvanorExceptionToXElementException(evvanorException);
      }
      catch (Exception excep)
      {
        commitErrorMessage(excep, "LoginPatientByFaceRecognitionFromOfflineInstance(Guid personID, int protocolVersion)",
          personID.ToString(), protocolVersion.ToString());

        return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
      }
    }

    /// <summary>
    /// This method is used in case we have a local server, which can do face detection, but not have an internet based server,
    /// in that case we commit the update locally and once two servers can speak we'll create a personID in the cloud
    /// </summary>
    public XElement UpdateLocalPersonFaceRecognitionData(string patientID, string adminID, Guid personID, SessionInfo sessionInfo)
    {
      // The session is validated before its protocol version is read, so a bad session is reported
      // first.
      try
      {
        throwIfBadUserSession(sessionInfo);
        throwIfBadProtocolVersion(sessionInfo.ProtocolVer);
      }
      catch (EvvanorException evvanorException)
      {
        return convertEvvanorExceptionToXElementException(evvanorException);
      }

      try
      {
        // The admin id is not used for the update and appears only in the error log.
        updatePersonIDForPatient(patientID, personID);
        XElement toReturn = new XElement("Data", "true");
        // The puzzle answer attribute is attached to the success element so the client can check
        // the reply against its session.
        toReturn.Add(GetPuzzleAnswerAttribute(sessionInfo));
        return toReturn;
      }
      catch (Exception ex)
      {
        commitErrorMessage(ex, "CreatePersonLocally(string patientID, string adminID, Guid personID, SessionInfo sessionInfo)",
          patientID, adminID, personID.ToString());
        return convertEvvanorExceptionToXElementException(EvvanorExceptionType.UnknownException);
      }
      
    }

    #endregion
  }
}
