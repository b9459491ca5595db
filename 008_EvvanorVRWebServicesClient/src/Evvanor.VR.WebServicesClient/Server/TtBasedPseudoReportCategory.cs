using System.Collections.Generic;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A report category made up from the results of one therapeutic task (PseudoCategories.Pcs&lt;task&gt;) rather than read from the statistics database.
    /// </summary>
    public class TtBasedPseudoReportCategory : ReportCategory, IPseudoReportCategory
    {
        public TtBasedPseudoReportCategory(PseudoCategories pseudoType)
        {
            PseudoType = pseudoType;
        }

        public PseudoCategories PseudoType { get; private set; }

        public List<TherapeuticTasks> TherapeuticTasksTypes
        {
            get { return new List<TherapeuticTasks> { StaticHelpers.ParseEnum<TherapeuticTasks>(PseudoType.ToString().Substring("Pcs".Length)) }; }
        }
    }
}
