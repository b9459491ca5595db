/*
 * Edits an alfa configuration parameter that holds a left and a right leg setting. Fixed pick
 * lists for angles, ankle numbers and ankle letters feed the view's selectors. Customization is
 * switched off for one specific parent id. Finishing validates both legs when a custom setting is
 * used, and only then navigates back. Model comes from the ParamViewModel base, and the
 * parameterless constructor fills it with sample values.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamAlfaConfigurationViewModel : ParamViewModel, IViewModel
    {
        private INavigationService navigationService;
        private IDialogService dialogService;
        private ITherapistService therapistService;

        private ObservableCollection<int> _anglesRange;
        private ObservableCollection<int> _ankleNumsRange;
        private ObservableCollection<string> _ankleLettersRange;
        /// <summary>
        /// Builds a modifiable model in which both legs are created with the same arguments (10, 5,
        /// "A"). No services are supplied.
        /// </summary>
        public ParamAlfaConfigurationViewModel()
        {
            Model = new Models.ParamModel
            {
                IsModificationsAllowed = true,
                Parameter = new WebServicesClient.SharedLocal.Params.ParamAlfaConfiguration
                {
                    LeftLegConfiguration = new AlfaLegConfiguration(10, 5, "A"),
                    RightLegConfiguration = new AlfaLegConfiguration(10, 5, "A")
                }
            };
        }
        /// <summary>
        /// No commands are created here, because FinishEditingCommand is produced by its own
        /// getter.
        /// </summary>
        public ParamAlfaConfigurationViewModel(INavigationService navigationService, IDialogService dialogService, ITherapistService therapistService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.therapistService = therapistService;

            RegisterMe(this);
        }

        /// <summary>
        /// Created on first read and cached after that: nine values from 5 to 45 in steps of 5.
        /// </summary>
        public ObservableCollection<int> AngleRange
        {
            get
            {
                if (_anglesRange == null)
                {
                    _anglesRange = new ObservableCollection<int>() { 5, 10, 15, 20, 25, 30, 35, 40, 45 };
                    return _anglesRange;
                }
                else return _anglesRange;
            }
        }
        /// <summary>
        /// Returns false only when Model, Parameter and Parent are all present and Parent.Id equals
        /// 123. Any missing link in that chain gives true.
        /// </summary>
        public override bool IsCustomizationAvailable
        {
            get
            {
                if (Model != null && Model.Parameter != null && Model.Parameter.Parent != null && Model.Parameter.Parent.Id == 123)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Created on first read and cached after that: the integers 1 through 11.
        /// </summary>
        public ObservableCollection<int> AnkleNumsRange
        {
            get
            {
                if (_ankleNumsRange == null)
                {
                    _ankleNumsRange = new ObservableCollection<int>() { 1,2,3,4,5,6,7,8,9,10,11 };
                    return _ankleNumsRange;
                }
                else return _ankleNumsRange;
            }
        }
        /// <summary>
        /// Created on first read and cached after that: twelve letters, A through L.
        /// </summary>
        public ObservableCollection<string> AnkleLettersRange
        {
            get
            {
                if (_ankleLettersRange == null)
                {
                    _ankleLettersRange = new ObservableCollection<string>() { "A","B","C","D","E","F","G","H","I","J","K","L" };
                    return _ankleLettersRange;
                }
                else return _ankleLettersRange;
            }
        }

        /// <summary>
        /// Each read of this getter builds a new RelayCommand. With a null Model the checks are
        /// skipped and navigation goes straight back.
        /// </summary>
        public override RelayCommand FinishEditingCommand
        {
            get
            {
                return new RelayCommand(async () => 
                {
                    if (Model != null)
                    {
                        var param = Model.Parameter as ParamAlfaConfiguration;
                        // Legs are checked only for a custom setting. If either leg is not
                        // completed, the "deviceConfigurationError" message is shown and the
                        // screen stays open.
                        if(param.IsCustomSetting)
                        {
                            if (!param.LeftLegConfiguration.IsCompleted || !param.RightLegConfiguration.IsCompleted)
                            {
                                await dialogService.ShowMessage("deviceConfigurationError", "", true);
                                return;
                            }
                        }
                    }

                    // The navigation service is resolved through InstanceFactory here, not taken
                    // from the injected field.
                    await InstanceFactory.GetInstance<INavigationService>().GoBack(Key);

                });
            }
        }
    }
}
