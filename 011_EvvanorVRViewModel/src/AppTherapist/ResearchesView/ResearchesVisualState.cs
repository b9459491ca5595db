namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// An enum to define a kind of researches visual state.
    /// </summary>
    internal enum ResearchesVisualStates { Manager, Selector}
}
