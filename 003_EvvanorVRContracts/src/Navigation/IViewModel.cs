namespace Evvanor.VR.Contracts
{
    /// <summary>
    /// A screen's view model as the navigation service drives it.
    /// </summary>
    public interface IViewModel
    {
        string Title { get; }

        string SubTitle { get; }

        NavigationKeys Key { get; }

        void Initialize(object parameter, string visualStateName = null);

        void OnNavigatedBack();

        void OnNavigatingOut();
    }
}
