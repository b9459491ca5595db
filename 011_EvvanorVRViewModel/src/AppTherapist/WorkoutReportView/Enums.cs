/*
 * Workout report view states: live preview, reports, and report previews.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    internal enum WorkoutReportVisualStates { LivePreview, Report, ReportNoAnalysis,
 ReportPreview,
 ResearchReportPreview, }
}
