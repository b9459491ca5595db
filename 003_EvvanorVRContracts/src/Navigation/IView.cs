namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// A page of the client as the navigation service drives it: its view model, the menu it asks for,
    /// and the clean-up done when the page is left.
    /// </summary>
    public interface IView
    {
        IViewModel ViewModel { get; }

        MenuType MenuSettings { get; }

        void Clean();
    }
}
