namespace Evvanor.VR.ViewModel.AppTherapist
{
    /// <summary>
    /// Enum to mark Left or Right parameters.
    /// </summary>
    public enum Side { Left, Right }
}
