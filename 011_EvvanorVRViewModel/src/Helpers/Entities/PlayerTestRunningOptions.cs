/*
 * Message identifiers for the test player's preview: refresh, display, show and close.
 */
namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    public enum TestPlayerMessages
    {
        RefreshPreview,
        DisplayPreview,
        ShowPreview,
        ClosePreview,
    }
}
