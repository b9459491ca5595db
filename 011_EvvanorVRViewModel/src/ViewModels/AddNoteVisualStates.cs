namespace Evvanor.VR.ViewModel.ViewModels
{
    /// <summary>
    /// Possible visual states of the AddNoteView that decide about the options to add, edit or view a note.
    /// </summary>
    public enum AddNoteVisualStates { PlainNote}
}
