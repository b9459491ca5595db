using Evvanor.Common;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// The base of the screens' view models: property change notification (MvvmLight), the navigation path
    /// the screen was opened on, and its registration in the InstanceFactory so other screens can reach it.
    /// </summary>
    public class BaseViewModel : ObservableObject
    {
        public BaseViewModel()
        {
            var navigationService = InstanceFactory.GetInstance<INavigationService>();
            Key = navigationService == null ? NavigationKeys.Default : navigationService.GetNavigationPathKey();
        }

        /// <summary>
        /// The navigation path (INavigationService.GetNavigationPathKey) the screen belongs to; its navigation requests wait for it.
        /// </summary>
        public NavigationKeys Key { get; protected set; }

        public virtual void OnNavigatedBack()
        {
        }

        public virtual void OnNavigatingOut()
        {
        }

        /// <summary>
        /// Registers the view model in the InstanceFactory as the instance of its type.
        /// </summary>
        protected void RegisterMe<T>(T viewModel)
        {
            InstanceFactory.RegisterInstance(viewModel);
        }
    }
}
