namespace Evvanor.VR.ViewModel.Helpers
{
    /// <summary>
    /// What a user manager screen is opened for (its visual state).
    /// </summary>
    public enum UserActions
    {
        Edit,
    }
}
