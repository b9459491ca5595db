/*
 * Stores a SimpleTrialWorkout with the hardware ID as partition key and the timestamp's decimal
 * string as row key. ConvertToSimpleTrialWorkout reverses this with long.Parse, so the row key
 * must stay numeric.
 */
using Microsoft.WindowsAzure.Storage.Table;
using Evvanor.VR.Entities;
using System;

namespace Evvanor.VR.ServerServiceLibrary.Entities
{
    public class SimpleTrialWorkoutEntity : TableEntity
    {
        public SimpleTrialWorkoutEntity()
        {
        }

        /// <summary>
        /// Row keys compare as strings, so for example "9" sorts after "10".
        /// </summary>
        public SimpleTrialWorkoutEntity(SimpleTrialWorkout stw) : base(stw.ComputerHardwareId, stw.TimeStamp.ToString())
        {
            AssignProperties(stw);
        }

        public string WorkoutTemplateName { get; set; }
        public Int32 Completeness { get; set; }
        public Int32 AvgAccuracy { get; set; }

        /// <summary>
        /// Copies only the non-key fields, so it can refresh an existing entity without touching
        /// its keys.
        /// </summary>
        public void AssignProperties(SimpleTrialWorkout stw)
        {
            WorkoutTemplateName = stw.WorkoutTemplateName;
            Completeness = stw.Completeness;
            AvgAccuracy = stw.AvgAccuracy;
        }

        public SimpleTrialWorkout ConvertToSimpleTrialWorkout()
        {
            return new SimpleTrialWorkout
            {
                ComputerHardwareId = PartitionKey,
                TimeStamp = long.Parse(RowKey),
                WorkoutTemplateName = WorkoutTemplateName,
                Completeness = Completeness,
                AvgAccuracy = AvgAccuracy
            };
        }

    }
}
