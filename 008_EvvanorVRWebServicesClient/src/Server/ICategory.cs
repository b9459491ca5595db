/*
 * Describes a category for display: its name, logo and trend values, whether results exist, and a
 * selection flag that callers may also set.
 */
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    public interface ICategory
    {
        string NameExpressionId { get; }

        string LogoPath { get; }
        bool IsAnyResultExists { get; }

        double TotalTrend { get; }
        string Name { get; }
        bool IsSelected { get; set; }

        ReportCategoryVisualStates VisualState { get; }
        bool IsTrendVisible { get; }
        IRoundedValueWithUnit Trend { get; }
    }
}
