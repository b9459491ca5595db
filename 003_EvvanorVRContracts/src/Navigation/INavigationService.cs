using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evvanor.VR.Contracts
{
    public interface INavigationService
    {
        IViewModel CurrentViewModel { get; set; }

        List<string> History { get; }

        Task Navigate(string uri, NavigationKeys key, object parameter = null);

        Task AwaitableNavigate(string uri, object parameter, NavigationKeys key);

        Task AwaitableNavigate(string uri, object parameter, string visualStateName, NavigationKeys key);

        Task GoBack(NavigationKeys key);

        void GoHome();

        void RequestMenuRefresh();

        void RequestMenu(MenuType type);

        void RequestPageRefresh();

        void ClearBackStack();

        void RemoveBackStackEntries(int numberOfEntries);

        void ChangeVisualState(string visualStateName);

        void LogoutByRestart();

        Task StartNavigateAlternativePath();

        Task EndNavigateAlternativePath();

        NavigationKeys GetNavigationPathKey();
    }
}
