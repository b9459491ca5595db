/*
 * Percent value whose allowed range depends on the task id. The taskId constructor looks the range
 * up, and the two-argument constructor then stores a starting value. Every range ends at 200, and
 * unlisted tasks start at 20, e.g. task 165 gives 30 to 200.
 */
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;


namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class SpeedValueLimitedByTask : LimitedValue
    {
        public SpeedValueLimitedByTask(int taskId, double value)
            : this(taskId)
        {
            this._value = value;
        }

        public SpeedValueLimitedByTask(int taskId)
            : this()
        {
            (int minRange, int maxRange) = GetSpeedRangeBasedOnTaskId(taskId);

            this._minRange = minRange;
            this._maxRange = maxRange;
        }

        public SpeedValueLimitedByTask()
        {
            this._unit = "%";
        }

        public static (int minRange, int maxRange) GetSpeedRangeBasedOnTaskId(int taskId)
        {
            switch (taskId)
            {
                case 152:
                    return (50, 200);
                case 165:
                    return (30, 200);
                case 171:
                    return (100, 200);
                default:
                    return (20, 200);
            }
        }

        /// <summary>
        /// The task id is not kept, so the clone copies the range and unit directly from the
        /// fields.
        /// </summary>
        public override LimitedValue Clone()
        {
            return new SpeedValueLimitedByTask
            {
                _value = this._value,
                _minRange = this._minRange,
                _maxRange = this._maxRange,
                _unit = _unit,
            };
        }
    }
}
