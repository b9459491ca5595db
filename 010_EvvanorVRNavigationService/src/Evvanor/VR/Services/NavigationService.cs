using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using Evvanor.VR.ViewModel.AppTherapist;

namespace Evvanor.VR.Services
{
    public class NavigationService : INavigationService
    {

        private NavigationKeys key;
        private Frame frame;
        private IViewModel _currentViewModel;
        private IView _currentView;
        private bool isNavigating;
        private bool navigatedBack;
        private Stack<object> parametersStack = null;
        private Stack<string> viewStatesStack = null;
        private string visualStateName = "";
        private object parameterBuffor;
        private bool isNavigationInitiatedByTheService;

        public Frame Frame
        {
            get { return frame; }
            set
            {
                frame = value;
                frame.Navigated += OnFrameNavigated;
                frame.Navigating += (s, e) =>
                {
                    if (!isNavigationInitiatedByTheService)
                    {
                        e.Cancel = true;
                    }
                };
            }
        }
        /// <summary>
        /// Used to get current ViewModel after page swtich. 
        /// </summary>
        public IViewModel CurrentViewModel { get => _currentViewModel; set => _currentViewModel = value; }
        public List<string> History
        {
            get
            {
                List<string> history = new List<string>();

                foreach (JournalEntry backJourneyEntry in frame.BackStack)
                {
                    history.Add(backJourneyEntry.Name);
                }

                history.Add(frame.CurrentSource.OriginalString);
                return history;
            }
        }
        /// <summary>
        /// Stack used to remember parameters of previous pages after GoBack() method call.
        /// </summary>
        public Stack<object> ParametersStack
        {
            get => parametersStack ?? (parametersStack = new Stack<object>());
            set => parametersStack = value;
        }
        /// <summary>
        /// Stack used to remember VisualStates of previous pages after GoBack() method call.
        /// </summary>
        public Stack<string> ViewStatesStack
        {
            get => viewStatesStack ?? (viewStatesStack = new Stack<string>());
            set => viewStatesStack = value;
        }

        public NavigationKeys GetNavigationPathKey()
        {
            return key;
        }

        /// <summary>
        /// Method used to handle navigation into inside of the training room (navigation to alternative path inside of the app).
        /// This method awaits until no other navigation is in progress.
        /// </summary>
        public async Task StartNavigateAlternativePath()
        {
            while (isNavigating)
            {
                await Task.Delay(10);
            }

            key = NavigationKeys.AlternativePath;
            Navigate("Views/TrainingRoomView.xaml");
            RequestMenuRefresh();
        }
        /// <summary>
        /// Method used to handle navigation into outside  of the training room (navigation from alternative path to Default).
        /// This method awaits until no other navigation is in progress.
        /// </summary>
        public async Task EndNavigateAlternativePath()
        {
            while (isNavigating)
            {
                await Task.Delay(10);
            }
            key = NavigationKeys.Default;
            RequestMenuRefresh();
            GoBack();
        }

        public async Task Navigate(string uri, NavigationKeys key, object parameter = null)
        {
            await WaitForRightKey(key);
            Navigate(uri, parameter);
        }
        public async Task GoBack(NavigationKeys key)
        {
            await WaitForRightKey(key);
            GoBack();
        }
        public void GoHome()
        {

        }
        /// <summary>
        /// Removes complete history of the frame.
        /// </summary>
        public void ClearBackStack()
        {
            if (ParametersStack.Count > 1) ParametersStack = new Stack<object>(new[] { ParametersStack.Peek() });
            if (ViewStatesStack.Count > 1) ViewStatesStack = new Stack<string>(new[] { ViewStatesStack.Peek() });
            if (!Frame.CanGoBack && !Frame.CanGoForward)
            {
                return;
            }
            for (JournalEntry entry = Frame.RemoveBackEntry(); entry != null; entry = Frame.RemoveBackEntry()) ;
        }
        /// <summary>
        ///  Removes {numberOfEntries} history entries without changing current page. 
        ///  eg. RemoveBackStackEntries(2): current {third} page - when going back current page will be {first} (instead of second) (and of course removes their {ParametersStack} and {ViewStatesStack} entries)
        /// </summary>
        /// <param name="numberOfEntries">If there is not enough pages in the frame it will cause an exception</param>
        public void RemoveBackStackEntries(int numberOfEntries)
        {
            for (int i = 0; i < numberOfEntries; i++)
            {
                Frame.NavigationService.RemoveBackEntry();
                ParametersStack.Pop();
                ViewStatesStack.Pop();
            }
        }
        /// <summary>
        /// Awaitable NavigationService.Navigate that notifies when navigation is done.
        /// </summary>
        /// <param name="uri"> Uri of the navigation destination. </param>
        /// <param name="parameter"> Parameter to be sent during navigation OnNavigateTo method of {IViewModel}. </param>
        public async Task AwaitableNavigate(string uri, object parameter, NavigationKeys key)
        {
            await AwaitableNavigate(uri, parameter, "", key);
        }
        /// <summary>
        /// Awaitable NavigationService.Navigate that notifies when navigation is done.
        /// </summary>
        /// <param name="uri"> Uri of the navigation destination. </param>
        /// <param name="parameter"> Parameter to be sent during navigation OnNavigateTo method of {IViewModel}. </param>
        /// <param name="visualStateName"> Name of VisualState to switch on page after navigation. </param>
        public async Task AwaitableNavigate(string uri, object parameter, string visualStateName, NavigationKeys key)
        {
            await WaitForRightKey(key);
            await AwaitableNavigate(uri, parameter, visualStateName);
        }
        /// <summary>
        /// Changes {VisualState} of current page of frame. After this method is called {NavigationService} remembers this visual state even when page is refreshed.
        /// </summary>
        public void ChangeVisualState(string visualStateName)
        {
            Page page = Frame.Content as Page;
            this.visualStateName = visualStateName;
            VisualStateManager.GoToElementState(page.Content as FrameworkElement, visualStateName, false);
        }
        /// <summary>
        /// Sends the menu update request placing current page values in {MenuUpdateRequest}.
        /// </summary>
        public void RequestMenuRefresh()
        {
            Messenger.Default.Send(new MenuUpdateRequest()
            {
                TargetUri = frame.CurrentSource.ToString(),
                TargetMenu = _currentView.MenuSettings,
                TargetViewModel = CurrentViewModel,
                Title = CurrentViewModel.Title,
                SubTitle = CurrentViewModel.SubTitle
            });
        }
        /// <summary>
        /// Sends the menu update request placing class-user defined values in {MenuUpdateRequest}.
        /// Used to update {ViewType} and {DataContext} of menu.
        /// </summary>
        public void RequestMenu(MenuType type)
        {
            Messenger.Default.Send(new MenuUpdateRequest()
            {
                TargetUri = frame.CurrentSource.ToString(),
                TargetMenu = type,
                TargetViewModel = CurrentViewModel,
                Title = CurrentViewModel.Title,
                SubTitle = CurrentViewModel.SubTitle
            });
        }
        /// <summary>
        /// Used to forcefully refresh page and trigger all its setter / getter
        /// </summary>
        public void RequestPageRefresh()
        {
            var page = (Frame.Content as Page);
            var context = page.DataContext;
            page.DataContext = null;
            page.DataContext = context;
        }
        /// <summary>
        /// Start new process and close oryginal.
        /// </summary>
        public void LogoutByRestart()
        {
            if (Frame.Source != new Uri("Views/LoginView.xaml", UriKind.Relative))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location);
                Process process = new Process();
                process.StartInfo = startInfo;
                process.Start();
                Environment.Exit(0);
            }
        }

        private async Task AwaitableNavigate(string uri, object parameter, string visualStateName)
        {
            var oldPath = GetNavigationPathKey();
            this.visualStateName = visualStateName;
            string oldUri = frame.CurrentSource.ToString();
            Navigate(uri, parameter);

            while (true)
            {
                if(oldPath == GetNavigationPathKey() && frame != null && frame.CurrentSource != null)
                {
                    var currentSource = frame.CurrentSource.ToString();
                    var source = frame.Source.ToString();
                    if(currentSource == oldUri && source == oldUri)
                    {
                        break;
                    }
                   
                }
                await Task.Delay(10);
            }
        }
        /// <summary>
        /// Based on Frame.GoBack.
        /// It changes back {JournalEntry} to previous page (back), updates {parameter} based on {ParametersStack} and invokes {ViewModel.OnNavigatedBack} on finished navigation.
        /// </summary>
        private void GoBack()
        {
            var oldView = _currentView;
            var oldModel = _currentViewModel;

            object backParameter = null;
            string backState = "";
            try
            {
                if (Frame.CanGoBack)
                {
                    isNavigating = true;
                    navigatedBack = true;
                    backParameter = ParametersStack.Pop();
                    backState = ViewStatesStack.Pop();
                    isNavigationInitiatedByTheService = true;
                    if (oldView != null)
                    {
                        oldView.Clean();
                    }
                    if (oldModel != null)
                    {
                        oldModel.OnNavigatingOut();
                    }
                    Frame.GoBack();
                    Frame.DataContext = null;
                }

            }
            catch (Exception e)
            {
                isNavigating = false;
                ExceptionHandler.Handle(e, "GoBack()");
                ParametersStack.Push(backParameter);
                ViewStatesStack.Push(backState);
            }
        }
        private void Navigate(string uri, object parameter = null)
        {

            try
            {
                if (Equals(frame.CurrentSource, uri))
                {
                    return;
                }

                // blocking is handled by calling await for this method beforehand what provides the arriving on the other side that frame is not busy
                isNavigating = true;
                if (parameter != null)
                {
                    parameterBuffor = parameter;
                }
                _currentView?.Clean();
                _currentViewModel?.OnNavigatingOut();
                isNavigationInitiatedByTheService = true;
                Frame.Navigate(new Uri(uri, UriKind.Relative));
            }
            catch
            {
                isNavigating = false;
                throw;
            }
        }
        private async Task WaitForRightKey(NavigationKeys key)
        {
            while (GetNavigationPathKey() != key)
            {
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Happens after navigation and after page OnLoad event.
        /// It updates {Parameter}, {VisualStateName}, {ViewStatesStack}, {ParametersState} and {ViewModel}. 
        /// It invokes {ViewModel.Initialize}, {ViewModel.OnNavigatedBack}.
        /// </summary>
        private void OnFrameNavigated(object sender, NavigationEventArgs e)
        {
            // method local to simplify when specific type of navigation took place
            bool IsNavigatingOutAlternativePath()
            {
                return ( _currentViewModel is TrainingRoomViewModel && GetNavigationPathKey() == NavigationKeys.Default );
            }
            try
            {
                bool isNavigatingOutAlternativePath = IsNavigatingOutAlternativePath();

                var newView = e.Content as IView;
                _currentView = newView;
                isNavigationInitiatedByTheService = false;

                // gets page after parent frame navigation. Used to get ViewModel.
                Page pageAfterFrameNavigation = Frame.Content as Page;
                var newModel = newView.ViewModel;
                _currentViewModel = newModel;

                Uri uriAfterFrameNavigation = new Uri(new Uri("http://temp.com"), Frame.NavigationService.CurrentSource);
                object param = null;
                if (navigatedBack)
                {
                    param = ParametersStack.Peek();
                    visualStateName = viewStatesStack.Peek();
                }
                else
                {
                    param = HttpUtility.ParseQueryString(uriAfterFrameNavigation.Query).Get("param");
                    if (parameterBuffor != null)
                    {
                        param = parameterBuffor;
                    }
                    ParametersStack.Push(param);
                    ViewStatesStack.Push(visualStateName);
                }
                VisualStateManager.GoToElementState(pageAfterFrameNavigation.Content as FrameworkElement, visualStateName, false);


                if (newModel != null && !navigatedBack)
                {
                    newModel.Initialize(param, visualStateName == string.Empty ? null : visualStateName);
                }

                if (navigatedBack)
                {
                    navigatedBack = false;

                    if (newModel != null)
                    {
                        newModel.OnNavigatedBack();
                    }
                }

                RequestMenuRefresh();

                parameterBuffor = null;
                visualStateName = string.Empty;
                if(isNavigatingOutAlternativePath)
                {
                    Messenger.Default.Send(NavigateAlternativePathMessages.Completed);
                }
            }

            finally
            {
                isNavigating = false;
            }
        }
    }
}
