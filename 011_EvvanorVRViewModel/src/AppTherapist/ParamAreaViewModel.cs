/*
 * Lets the therapist position and size an area with step commands. Four commands move the center
 * by one unit and two change ObjectSize by two units. Each step is clamped to the min and max
 * bounds exposed by the ParamArea itself. All commands act through Param, which reads
 * Model.Parameter again on every access. The parameterless constructor supplies a sample area
 * centered at 0,0 with size 20.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamAreaViewModel : ParamViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        public ParamAreaViewModel()
        {
            Model = new Models.ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new WebServicesClient.SharedLocal.Params.ParamArea
                {
                    CenterX = 0,
                    CenterY = 0,
                    ObjectSize = 20
                }
            };

        }
        /// <summary>
        /// Commands are created before RegisterMe so the view can bind to them once the view model
        /// is registered.
        /// </summary>
        public ParamAreaViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            InitializeCommands();

            RegisterMe(this);
        }

        public RelayCommand MoveCenterDownCommand { get; set; }
        public RelayCommand MoveCenterUpCommand { get; set; }
        public RelayCommand MoveCenterLeftCommand { get; set; }
        public RelayCommand MoveCenterRightCommand { get; set; }
        public RelayCommand AreaSizeUpCommand { get; set; }
        public RelayCommand AreaSizeDownCommand { get; set; }
        /// <summary>
        /// Casts Model.Parameter to ParamArea on every read. When Model or Parameter is null, each
        /// read returns a fresh ParamArea, so a command's change lands on a throwaway object and is
        /// not kept.
        /// </summary>
        private ParamArea Param
        {
            get
            {
                if (Model != null && Model.Parameter != null)
                {
                    return Model.Parameter as ParamArea;
                }
                else return new ParamArea();
            }
        }
        private void InitializeCommands()
        {
            // "Down" raises CenterY by one. At CenterYMax the value stays at CenterYMax instead of
            // going past it.
            MoveCenterDownCommand = new RelayCommand(() =>
            {
                if (Param.CenterY + 1 > Param.CenterYMax)
                {
                    Param.CenterY = Param.CenterYMax;
                }
                else Param.CenterY = Param.CenterY + 1;
            });
            // "Up" lowers CenterY by one. At CenterYMin it stays at CenterYMin.
            MoveCenterUpCommand = new RelayCommand(() =>
            {
                if (Param.CenterY - 1 < Param.CenterYMin)
                {
                    Param.CenterY = Param.CenterYMin;
                }
                else Param.CenterY = Param.CenterY - 1;
            });
            // Left lowers CenterX by one, clamped at CenterXMin.
            MoveCenterLeftCommand = new RelayCommand(() =>
            {
                if (Param.CenterX - 1 < Param.CenterXMin)
                {
                    Param.CenterX = Param.CenterXMin;
                }
                else Param.CenterX = Param.CenterX - 1;
            });
            // Right raises CenterX by one, clamped at CenterXMax.
            MoveCenterRightCommand = new RelayCommand(() =>
            {
                if (Param.CenterX + 1 > Param.CenterXMax)
                {
                    Param.CenterX = Param.CenterXMax;
                }
                else Param.CenterX = Param.CenterX + 1;
            });


            // Shrinks by two units. Example: with ObjectSize 11 and ObjectSizeMin 10, 9 is below
            // 10, so the size becomes 10 rather than 9.
            AreaSizeDownCommand = new RelayCommand(() =>
            {
                if (Param.ObjectSize - 2 < Param.ObjectSizeMin)
                {
                    Param.ObjectSize = Param.ObjectSizeMin;
                }
                else Param.ObjectSize = Param.ObjectSize - 2;
            });
            // Grows by two units. Example: with ObjectSize 39 and ObjectSizeMax 40, 41 is above
            // 40, so the size becomes 40.
            AreaSizeUpCommand = new RelayCommand(() =>
            {
                if (Param.ObjectSize + 2 > Param.ObjectSizeMax)
                {
                    Param.ObjectSize = Param.ObjectSizeMax;
                }
                else Param.ObjectSize = Param.ObjectSize + 2;
            });
        }
    }
}
