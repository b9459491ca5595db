/*
 * Stores a WorkoutAnalytics record with its AdminID as the partition key and its ID as the row
 * key, copying the template, results and summary payloads.
 */
using Evvanor.VR.Entities;
using Microsoft.WindowsAzure.Storage.Table;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class WorkoutAnalyticsEntity : TableEntity
    {
        #region Constructors

        public WorkoutAnalyticsEntity() { }

        #region Clone constructor

        public WorkoutAnalyticsEntity(WorkoutAnalytics workoutAnalytics)
            : base(workoutAnalytics.AdminID, workoutAnalytics.ID.ToString())
        {
            AssignProperties(workoutAnalytics);
        }

        #endregion  //Clone constructor

        #endregion  //Constructors


        #region Methods

        public void AssignProperties(WorkoutAnalytics workoutAnalytics)
        {
            xWorkoutTemplate = workoutAnalytics.xWorkoutTemplate;
            xResults = workoutAnalytics.xResults;
            xResultsSummary = workoutAnalytics.xResultsSummary;
        }

        #endregion  //Methods
        #region Properties

        /// <summary>
        /// AdminID and ID have no setters; they only read back the keys set by the constructor or
        /// by the table read.
        /// </summary>
        public string AdminID
        {
            get { return base.PartitionKey; }
        }
        public string ID
        {
            get { return base.RowKey; }
        }
        /// <summary>
        /// The template and results are binary payloads, while the results summary is text.
        /// </summary>
        public byte[] xWorkoutTemplate { get; set; }
        public byte[] xResults { get; set; }
        public string xResultsSummary { get; set; }
        #endregion  //Properties
    }
}
