/*
 * Adds to IReportCategory a PseudoCategories kind and a List of TherapeuticTasks that callers can
 * change in place.
 */
using Evvanor.VR.Shared;
using System.Collections.Generic;

namespace Evvanor.VR.WebServicesClient.Server
{
    public interface IPseudoReportCategory : IReportCategory
    {
        PseudoCategories PseudoType { get; }

        List<TherapeuticTasks> TherapeuticTasksTypes { get; }
    }
}
