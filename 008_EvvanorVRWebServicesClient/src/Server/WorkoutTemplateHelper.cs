using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// Helpers over the tasks of a workout template.
    /// </summary>
    public static class WorkoutTemplateHelper
    {
        /// <summary>
        /// The parameters the given tasks of one segment hold, one per parameter id (the last task's value wins),
        /// so that a task added to the segment takes the values the user already set there.
        /// </summary>
        public static List<IParam> GetSharedParamsInSegment(List<TherapeuticTask> tasks)
        {
            return tasks.SelectMany(task => task.Parameters)
                .GroupBy(param => param.Id)
                .Select(group => group.Last())
                .ToList();
        }
    }
}
