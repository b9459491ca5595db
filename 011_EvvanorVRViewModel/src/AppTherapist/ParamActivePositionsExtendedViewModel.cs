/*
 * Offers the same toggle flow as the angular editor, but for a ParamActivePositionsExtended
 * parameter whose flags are named by two digits: a leading digit from 0 to 4 and a trailing digit
 * from 0 to 6, which gives 35 keys. The command lower-cases its argument before matching, so "P23"
 * and "p23" flip the same flag. After any key, including one that matches nothing, it calls
 * UpdatePresetSelection and raises Model. The parameterless constructor seeds a standalone model
 * with some flags set and leaves the services and commands unset.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamActivePositionsExtendedViewModel : ParamViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        public ParamActivePositionsExtendedViewModel()
        {
            // Only the nine keys whose digits are both 0–2 are set here. Those ending in 0 (P00,
            // P10, P20) are on and the other six are off. Every key with a digit of 3 or higher
            // keeps the parameter type's own initial value.
            Model = new ParamModel()
            {
                IsModificationsAllowed = true,
                Parameter = new ParamActivePositionsExtended()
                {
                    P00 = true,
                    P01 = false,
                    P02 = false,
                    P10 = true,
                    P11 = false,
                    P12 = false,
                    P20 = true,
                    P21 = false,
                    P22 = false
                }
            };
        }

        /// <summary>
        /// The services are stored but not used by the command below; InitializeCommands runs
        /// before RegisterMe.
        /// </summary>
        public ParamActivePositionsExtendedViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            InitializeCommands();
            RegisterMe<ParamActivePositionsExtendedViewModel>(this);
        }

        public RelayCommand<string> ChangeCustomPositionCommand { get; set; }
        private void InitializeCommands()
        {
            ChangeCustomPositionCommand = new RelayCommand<string>((arg) =>
            {
                // Expects Model.Parameter to be a ParamActivePositionsExtended; for any other type
                // the as cast yields null.
                ParamActivePositionsExtended activepositions = ((Model.Parameter as ParamActivePositionsExtended));
                // Lower-casing first lets callers pass either case. Unlike the angular editor, a
                // null argument throws here at ToLower instead of falling through the switch.
                switch (arg.ToLower())
                {
                    // The first group covers leading digit 0, from p00 to p06. Each following
                    // group repeats the same seven trailing digits for leading digits 1 to 4.
                    case "p00":
                        activepositions.P00 = !activepositions.P00;
                        break;
                    case "p01":
                        activepositions.P01 = !activepositions.P01;
                        break;
                    case "p02":
                        activepositions.P02 = !activepositions.P02;
                        break;
                    case "p03":
                        activepositions.P03 = !activepositions.P03;
                        break;
                    case "p04":
                        activepositions.P04 = !activepositions.P04;
                        break;
                    case "p05":
                        activepositions.P05 = !activepositions.P05;
                        break;
                    case "p06":
                        activepositions.P06 = !activepositions.P06;
                        break;
                    // Leading digit 1: p10 to p16.
                    case "p10":
                        activepositions.P10 = !activepositions.P10;
                        break;
                    case "p11":
                        activepositions.P11 = !activepositions.P11;
                        break;
                    case "p12":
                        activepositions.P12 = !activepositions.P12;
                        break;
                    case "p13":
                        activepositions.P13 = !activepositions.P13;
                        break;
                    case "p14":
                        activepositions.P14 = !activepositions.P14;
                        break;
                    case "p15":
                        activepositions.P15 = !activepositions.P15;
                        break;
                    case "p16":
                        activepositions.P16 = !activepositions.P16;
                        break;
                    // Leading digit 2: p20 to p26.
                    case "p20":
                        activepositions.P20 = !activepositions.P20;
                        break;
                    case "p21":
                        activepositions.P21 = !activepositions.P21;
                        break;
                    case "p22":
                        activepositions.P22 = !activepositions.P22;
                        break;
                    case "p23":
                        activepositions.P23 = !activepositions.P23;
                        break;
                    case "p24":
                        activepositions.P24 = !activepositions.P24;
                        break;
                    case "p25":
                        activepositions.P25 = !activepositions.P25;
                        break;
                    case "p26":
                        activepositions.P26 = !activepositions.P26;
                        break;
                    // Leading digit 3: p30 to p36.
                    case "p30":
                        activepositions.P30 = !activepositions.P30;
                        break;
                    case "p31":
                        activepositions.P31 = !activepositions.P31;
                        break;
                    case "p32":
                        activepositions.P32 = !activepositions.P32;
                        break;
                    case "p33":
                        activepositions.P33 = !activepositions.P33;
                        break;
                    case "p34":
                        activepositions.P34 = !activepositions.P34;
                        break;
                    case "p35":
                        activepositions.P35 = !activepositions.P35;
                        break;
                    case "p36":
                        activepositions.P36 = !activepositions.P36;
                        break;
                    // This is the last group. Keys outside it, such as "p47" or "p50", match no
                    // case and change no flag, but still reach the two calls after the switch.
                    case "p40":
                        activepositions.P40 = !activepositions.P40;
                        break;
                    case "p41":
                        activepositions.P41 = !activepositions.P41;
                        break;
                    case "p42":
                        activepositions.P42 = !activepositions.P42;
                        break;
                    case "p43":
                        activepositions.P43 = !activepositions.P43;
                        break;
                    case "p44":
                        activepositions.P44 = !activepositions.P44;
                        break;
                    case "p45":
                        activepositions.P45 = !activepositions.P45;
                        break;
                    case "p46":
                        activepositions.P46 = !activepositions.P46;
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
