/*
 * Satisfies INavigationService without navigating anything. Each Task-returning member completes
 * at once and each void member does nothing. CurrentViewModel is the only member that keeps state,
 * and it simply stores what it is given.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using Evvanor.VR.Contracts;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class StubNavigationService : INavigationService
    {
        /// <summary>
        /// The setter discards its value, so reads return null whatever was assigned.
        /// </summary>
        public Frame Frame { get { return null; } set { } }
        public IViewModel CurrentViewModel { get; set; }
        /// <summary>
        /// This property has no setter or initializer, so it is always null and callers must not
        /// enumerate it.
        /// </summary>
        public List<string> History { get; }
        public Task Navigate(string uri, NavigationKeys key, object parameter = null) => Task.CompletedTask;
        public Task AwaitableNavigate(string uri, object parameter, NavigationKeys key) => Task.CompletedTask;
        public Task AwaitableNavigate(string uri, object parameter, string visualStateName, NavigationKeys key) => Task.CompletedTask;
        public Task GoBack(NavigationKeys key) => Task.CompletedTask;
        public void GoHome() {}
        public void RequestMenuRefresh() {}
        public void RequestMenu(MenuType type) {}
        public void RequestPageRefresh() {}
        public void ClearBackStack() {}
        public void RemoveBackStackEntries(int numberOfEntries) {}
        public void ChangeVisualState(string visualStateName) {}
        public void LogoutByRestart() {}
        public Task StartNavigateAlternativePath() => Task.CompletedTask;
        public Task EndNavigateAlternativePath() => Task.CompletedTask;
        /// <summary>
        /// Returns the enum's default value whatever navigation calls came before.
        /// </summary>
        public NavigationKeys GetNavigationPathKey() => default(NavigationKeys);
    }
}
