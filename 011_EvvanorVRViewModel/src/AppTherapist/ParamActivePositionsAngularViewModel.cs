/*
 * Lets the user toggle single active positions of a ParamActivePositionsAngular parameter held in
 * the inherited Model. ChangeCustomPositionCommand receives a key such as "p3", flips the matching
 * flag on the parameter object, and then calls UpdatePresetSelection. It then raises a change for
 * Model as a whole, so bindings re-read every flag. The parameterless constructor builds a
 * standalone model with preset flags and leaves services and commands unset.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamActivePositionsAngularViewModel : ParamViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        public ParamActivePositionsAngularViewModel()
        {
            // P0–P2 and P7–P9 start on and P3–P6 off. P10 and P11 are not set here, so they keep
            // whatever the parameter type gives them.
            Model = new ParamModel()
            {
                IsModificationsAllowed = true,
                Parameter = new ParamActivePositionsAngular()
                {
                    P0 = true,
                    P1 = true,
                    P2 = true,
                    P3 = false,
                    P4 = false,
                    P5 = false,
                    P6 = false,
                    P7 = true,
                    P8 = true,
                    P9 = true
                }
            };
        }

        /// <summary>
        /// The services are stored but not used by the command below; InitializeCommands runs
        /// before RegisterMe.
        /// </summary>
        public ParamActivePositionsAngularViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe<ParamActivePositionsAngularViewModel>(this);
        }

        public RelayCommand<string> ChangeCustomPositionCommand { get; set; }
        private void InitializeCommands()
        {
            ChangeCustomPositionCommand = new RelayCommand<string>((arg) =>
            {
                // Expects Model.Parameter to be a ParamActivePositionsAngular; for any other type
                // the as cast yields null.
                ParamActivePositionsAngular activepositions = ((Model.Parameter as ParamActivePositionsAngular));
                // Matching is case-sensitive and expects lower case, so "P3" matches no case. An
                // unmatched or null key changes no flag, but UpdatePresetSelection and the Model
                // notification below still run.
                switch (arg)
                {
                    case "p0":
                        activepositions.P0 = !activepositions.P0;
                        break;
                    case "p1":
                        activepositions.P1 = !activepositions.P1;
                        break;
                    case "p2":
                        activepositions.P2 = !activepositions.P2;
                        break;
                    case "p3":
                        activepositions.P3 = !activepositions.P3;
                        break;
                    case "p4":
                        activepositions.P4 = !activepositions.P4;
                        break;
                    case "p5":
                        activepositions.P5 = !activepositions.P5;
                        break;
                    case "p6":
                        activepositions.P6 = !activepositions.P6;
                        break;
                    case "p7":
                        activepositions.P7 = !activepositions.P7;
                        break;
                    case "p8":
                        activepositions.P8 = !activepositions.P8;
                        break;
                    case "p9":
                        activepositions.P9 = !activepositions.P9;
                        break;
                    // p10 and p11 are accepted here even though the parameterless constructor
                    // never sets those two flags.
                    case "p10":
                        activepositions.P10 = !activepositions.P10;
                        break;
                    case "p11":
                        activepositions.P11 = !activepositions.P11;
                        break;
                }
                // This runs after every toggle so the preset choice follows the new flag set.
                UpdatePresetSelection();
                // The flags are changed on the parameter object, not through a property of this
                // view model, so Model is raised to refresh bindings.
                RaisePropertyChanged("Model");

            });
        }

        /// <summary>
        /// IViewModel is implemented explicitly, and these members forward to the base hooks and
        /// Key.
        /// </summary>
        void IViewModel.OnNavigatedBack()
        {
            base.OnNavigatedBack();
        }

        void IViewModel.OnNavigatingOut()
        {
            base.OnNavigatingOut();
        }

        NavigationKeys IViewModel.Key { get { return Key; } }
    }
}
