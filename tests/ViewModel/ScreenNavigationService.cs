using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evvanor.VR.Contracts;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The navigation of the tests: as 011's StubNavigationService, it opens no page, but it keeps the pages asked
    /// for and lets a test play the part of a sub-page the user fills in (writing its answer into the page's
    /// parameter, as that page's view model does).
    /// </summary>
    public class ScreenNavigationService : INavigationService
    {
        public Dictionary<string, Action<object>> SubPages { get; } = new Dictionary<string, Action<object>>();

        public List<string> Pages { get; } = new List<string>();

        public IViewModel CurrentViewModel { get; set; }

        public List<string> History => Pages;

        public Task Navigate(string uri, NavigationKeys key, object parameter = null)
        {
            Pages.Add(uri);
            return Task.CompletedTask;
        }

        public Task AwaitableNavigate(string uri, object parameter, NavigationKeys key) => AwaitableNavigate(uri, parameter, null, key);

        public Task AwaitableNavigate(string uri, object parameter, string visualStateName, NavigationKeys key)
        {
            Pages.Add(uri);
            if (SubPages.TryGetValue(uri, out var subPage))
            {
                subPage(parameter);
            }
            return Task.CompletedTask;
        }

        public Task GoBack(NavigationKeys key) => Task.CompletedTask;
        public void GoHome() { }
        public void RequestMenuRefresh() { }
        public void RequestMenu(MenuType type) { }
        public void RequestPageRefresh() { }
        public void ClearBackStack() { }
        public void RemoveBackStackEntries(int numberOfEntries) { }
        public void ChangeVisualState(string visualStateName) { }
        public void LogoutByRestart() { }
        public Task StartNavigateAlternativePath() => Task.CompletedTask;
        public Task EndNavigateAlternativePath() => Task.CompletedTask;
        public NavigationKeys GetNavigationPathKey() => default(NavigationKeys);
    }
}
