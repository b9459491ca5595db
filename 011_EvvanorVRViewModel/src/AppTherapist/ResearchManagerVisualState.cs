namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// The visual states of the research manager: a research being edited or shown only (a new one has no state).
    /// </summary>
    public enum ResearchManagerVisualState
    {
        Edit,
        Preview,
    }
}
