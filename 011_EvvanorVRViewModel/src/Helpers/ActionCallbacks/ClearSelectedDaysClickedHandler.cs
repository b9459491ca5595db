/*
 * Parameterless callback raised when clearing the selected days is clicked.
 */
namespace Evvanor.VR.ViewModel.Helpers
{
    public delegate void ClearSelectedDaysClicked();
}
