using System;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// One result of a configuration (task, control mode, device, level) in a patient's report: its value at a moment of a workout.
    /// </summary>
    public class Result
    {
        public Result(WeeklyConfigResult config, DateTime x, double y, string data, long workoutId)
        {
            Config = config;
            X = x;
            Y = y;
            Data = data;
            WorkoutId = workoutId;
        }

        public WeeklyConfigResult Config { get; private set; }

        public DateTime X { get; private set; }

        public double Y { get; private set; }

        public string Data { get; private set; }

        public long WorkoutId { get; private set; }
    }
}
