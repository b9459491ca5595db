using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace Evvanor.VR.ViewModel.AppAdmin
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ActivityLogViewModel : BaseViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        public ActivityLogViewModel()
        {
        }

        public ActivityLogViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();
        }

        #region Properties

        public RelayCommand BackCommand { get; set; }

        public string Title
        {
            get { return dialogService.GetText("viewLog"); }
        }

        public string SubTitle
        {
            get { return string.Empty; }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }
        #endregion

        #region Methods

        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key
        {
            get { return base.Key; }
        }

        public void Initialize(object p, string visualStateName = null)
        {
        }
        #endregion

        #region Command methods

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(() =>
            {
                navigationService.GoBack(Key);
            });
        }

        #endregion
    }
}
