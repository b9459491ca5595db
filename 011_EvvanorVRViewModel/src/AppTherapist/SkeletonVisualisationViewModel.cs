/*
 * Plays back a recorded skeleton for a patient as a timeline the user can move through. When the
 * SkeletonVisualisationModel passed to Initialize has frames, StartTime and EndTime are set to the
 * first and last frame timestamps and Time moves to the start. Every later Time change looks up
 * the matching frame and publishes it through Frame. HasData tells the view whether there is
 * anything to show.
 */
#region

using System.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight.Command;
using System;
using Server = Evvanor.VR.WebServicesClient.Server;
#endregion

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class SkeletonVisualisationViewModel : BaseViewModel, IViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IDialogService dialogService;
        private readonly ITherapistService therapistService;

        public SkeletonVisualisationViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        private SkeletonVisualisationViewModel()
        {
        }

        #region Public Members

        public string Title => dialogService.GetText("skeletonRecord");

        /// <summary>
        /// Needs Model and its Patient to be set.
        /// </summary>
        public string SubTitle => Model.Patient.DisplayedName;

        private SkeletonVisualisationModel _model;

        public SkeletonVisualisationModel Model
        {
            get => _model;
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        private WebServicesClient.Server.SkeletonData.SkeletonFrame _frame;

        public WebServicesClient.Server.SkeletonData.SkeletonFrame Frame
        {
            get => _frame;
            set
            {
                // The change notification is raised even when the same frame is assigned again.
                if (_frame != value)
                    _frame = value;

                RaisePropertyChanged("Frame");
            }
        }
        
        private uint _startTime;

        public uint StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        private uint _endTime;

        public uint EndTime
        {
            get => _endTime;
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        private uint _time;

        public uint Time
        {
            get => _time;
            set
            {
                _time = value;
                // Picks the first frame whose timestamp is at or after the value. With frames at
                // 0, 40 and 80, a Time of 50 shows the frame at 80. A value past the last
                // timestamp has no match and First throws, so Time must stay between StartTime and
                // EndTime.
                Frame = Model.Skeleton.Frames.First(f => f.TimeStamp >= value).Skeleton;
                RaisePropertyChanged("Time");
            }
        }

        /// <summary>
        /// False when no model is set or the recording has no frames.
        /// </summary>
        public bool HasData => Model?.Skeleton.Frames.Any() == true;

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public RelayCommand BackCommand { get; set; }

        #endregion

        #region Fake

        /// <summary>
        /// Design-time instance with no model, so HasData is false.
        /// </summary>
        public static SkeletonVisualisationViewModel Fake()
        {
            return new SkeletonVisualisationViewModel();
        }

        #endregion

        #region Public Methods

        public void Initialize(object param, string visualStateName = null)
        {
            // A param of another type leaves Model null and HasData false.
            Model = param as SkeletonVisualisationModel;

            if (HasData == true)
            {
                // StartTime is assigned first, then Time, whose setter selects the first frame.
                // This step needs Model to be set already.
                Time = StartTime = Model.Skeleton.Frames.First().TimeStamp;
                EndTime = Model.Skeleton.Frames.Last().TimeStamp;
            }

            // Raised explicitly because HasData is computed and has no setter of its own to
            // notify.
            RaisePropertyChanged("HasData");
        }

        #endregion

        #region Private Members

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));
        }

        #endregion

        #region IViewModel methods

        void IViewModel.OnNavigatedBack()
        {
            OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key => Key;

        #endregion
    }
}
