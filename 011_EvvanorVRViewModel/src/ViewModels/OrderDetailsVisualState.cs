/*
 * Order details view states: edit, preview, or create.
 */
namespace Evvanor.VR.ViewModel.ViewModels
{
    internal enum OrderDetailsVisualStates { Edit, Preview, Create}
}
