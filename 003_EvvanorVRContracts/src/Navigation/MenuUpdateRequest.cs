namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// The message the navigation service sends to the shell when the page (and so its menu and titles) changes.
    /// </summary>
    public class MenuUpdateRequest
    {
        public string TargetUri { get; set; }

        public MenuType TargetMenu { get; set; }

        public IViewModel TargetViewModel { get; set; }

        public string Title { get; set; }

        public string SubTitle { get; set; }
    }
}
