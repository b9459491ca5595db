/*
 * Message identifiers for brochure generation: a visual state update or navigating back.
 */
namespace Evvanor.VR.ViewModel.Helpers.Entities
{
    public enum BrochureMessengerInfos
    {
        BrochureGenerationVisualStateUpdateRequest,
        BrochureGenerationNavigatingBack
    }
}
