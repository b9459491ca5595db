/*
 * A view model for editing a two-leg ParamSigmaConfiguration through the ParamViewModel and
 * ParamModel flow. It exposes fixed choice lists, the numbers 1 to 12 and the letters A to F, each
 * built once on first read. Its FinishEditingCommand checks custom settings before leaving: both
 * leg configurations must report IsCompleted, or a message is shown and the screen stays open.
 * When the check passes or does not apply, it navigates back with this view model's Key, using a
 * navigation service resolved from InstanceFactory. The parameterless constructor builds a sample
 * model, while the three-argument one stores the services and registers the instance.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.AppTherapist
{

    public class ParamSigmaConfigurationViewModel : ParamViewModel, IViewModel
    {
        INavigationService navigationService;
        IDialogService dialogService;
        ITherapistService therapistService;

        /// <summary>
        /// The sample model allows modifications and gives both legs the same starting values.
        /// </summary>
        public ParamSigmaConfigurationViewModel()
        {
            Model = new ParamModel
            {
                IsModificationsAllowed = true,
                Parameter =
                new ParamSigmaConfiguration
                {
                    LeftLegConfiguration = new SigmaLegConfiguration(0, "A", 0, "A"),
                    RightLegConfiguration = new SigmaLegConfiguration(0, "A", 0, "A"),
                }
            };
        }

        public ParamSigmaConfigurationViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;
            RegisterMe(this);
        }

        /// <summary>
        /// Built lazily and cached, so every read after the first returns the same collection
        /// instance.
        /// </summary>
        private ObservableCollection<int> _numsRange;
        public ObservableCollection<int> NumsRange
        {
            get
            {
                // Filled once with 1 through 12 in ascending order and never rebuilt.
                if (_numsRange == null)
                {
                    _numsRange = new ObservableCollection<int>();
                    _numsRange.Add(1);
                    _numsRange.Add(2);
                    _numsRange.Add(3);
                    _numsRange.Add(4);
                    _numsRange.Add(5);
                    _numsRange.Add(6);
                    _numsRange.Add(7);
                    _numsRange.Add(8);
                    _numsRange.Add(9);
                    _numsRange.Add(10);
                    _numsRange.Add(11);
                    _numsRange.Add(12);
                    return _numsRange;
                }
                else return _numsRange;
            }
        }

        private ObservableCollection<string> _lettersRange;
        public ObservableCollection<string> LettersRange
        {
            get
            {
                // Filled once with A through F in that order, on the same lazy pattern as
                // NumsRange.
                if (_lettersRange == null)
                {
                    _lettersRange = new ObservableCollection<string>();
                    _lettersRange.Add("A");
                    _lettersRange.Add("B");
                    _lettersRange.Add("C");
                    _lettersRange.Add("D");
                    _lettersRange.Add("E");
                    _lettersRange.Add("F");
                    
                    return _lettersRange;
                }
                else return _lettersRange;
            }
        }
        
        /// <summary>
        /// Each read of this property creates a new RelayCommand, so two reads return different
        /// command objects with the same behaviour.
        /// </summary>
        public override RelayCommand FinishEditingCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    // When Model is null, validation is skipped and the command goes straight to
                    // navigating back.
                    if (Model != null)
                    {
                        ParamSigmaConfiguration param = Model.Parameter as ParamSigmaConfiguration;
                        // Leg completeness is checked only for custom settings; otherwise the
                        // command navigates back without looking at the legs.
                        if (param.IsCustomSetting)
                        {
                            // If either leg is incomplete, the message keyed
                            // "deviceConfigurationError" is shown and the command returns before
                            // GoBack. For example, a complete left leg with an incomplete right
                            // leg shows the message and keeps the screen open.
                            if (param.LeftLegConfiguration.IsCompleted == false ||
                                param.RightLegConfiguration.IsCompleted == false)
                            {
                                await dialogService.ShowMessage("deviceConfigurationError", "", true);
                                
                                return;//bad model => do nothing
                            }
                        }
                    }

                    // The navigation service is resolved from InstanceFactory when the command
                    // runs, not taken from the injected field.
                    var navService = InstanceFactory.GetInstance<INavigationService>();
                    await navService.GoBack(Key);
                   
                });
            }
        }

        /// <summary>
        /// The explicit IViewModel members forward to the base class implementations.
        /// </summary>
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

        
    }
}
