namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// The menu a view asks the shell to show (IView.MenuSettings); no caller names a member.
    /// </summary>
    public enum MenuType
    {
    }
}
