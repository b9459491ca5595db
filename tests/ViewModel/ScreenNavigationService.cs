using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Evvanor.VR.Contracts;

namespace Evvanor.Tests.ViewModel
{
    /// <summary>
    /// The navigation of the tests: as 011's StubNavigationService, it opens no page, but it keeps the pages asked
    /// for and lets a test play the part of a sub-page the user fills in (writing its answer into the page's
    /// parameter, as that page's view model does). INavigationService names WPF's Frame, and Mono has no
    /// PresentationFramework: no class implementing the interface loads there (StubNavigationService neither), so the
    /// interface is served by a proxy that answers each call.
    /// </summary>
    public class ScreenNavigationService : RealProxy
    {
        public ScreenNavigationService()
            : base(typeof(INavigationService))
        {
        }

        public Dictionary<string, Action<object>> SubPages { get; } = new Dictionary<string, Action<object>>();

        public List<string> Pages { get; } = new List<string>();

        public IViewModel CurrentViewModel { get; set; }

        public INavigationService Service => (INavigationService)GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object result = null;
            switch (call.MethodName)
            {
                case nameof(INavigationService.Navigate):
                    Pages.Add((string)call.Args[0]);
                    result = Task.CompletedTask;
                    break;
                case nameof(INavigationService.AwaitableNavigate):
                    Pages.Add((string)call.Args[0]);
                    if (SubPages.TryGetValue((string)call.Args[0], out var subPage))
                    {
                        subPage(call.Args[1]);
                    }
                    result = Task.CompletedTask;
                    break;
                case "get_" + nameof(INavigationService.CurrentViewModel):
                    result = CurrentViewModel;
                    break;
                case "set_" + nameof(INavigationService.CurrentViewModel):
                    CurrentViewModel = (IViewModel)call.Args[0];
                    break;
                case "get_" + nameof(INavigationService.History):
                    result = Pages;
                    break;
                case nameof(INavigationService.GoBack):
                case nameof(INavigationService.StartNavigateAlternativePath):
                case nameof(INavigationService.EndNavigateAlternativePath):
                    result = Task.CompletedTask;
                    break;
                case nameof(INavigationService.GetNavigationPathKey):
                    result = default(NavigationKeys);
                    break;
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
