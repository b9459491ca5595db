namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// How the test analysis opens: the video report of a task, or the analysis without going on to the report.
    /// </summary>
    public enum AnalyzeTestsVisualStates
    {
        VideoReport,
        NoJumpToReport,
    }
}
