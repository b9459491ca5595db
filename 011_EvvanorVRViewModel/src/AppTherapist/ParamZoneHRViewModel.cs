/*
 * Edits a heart-rate zone parameter on top of ParamViewModel. MinProxy and MaxProxy read and write
 * the parameter's MinHR and MaxHR, and each write reruns Validate. Validation runs only while a
 * custom setting is selected; otherwise it clears every error. Changing the custom settings
 * updates the preset, revalidates and refreshes both proxies. Finishing blocks an invalid custom
 * range with a message and otherwise navigates back.
 */
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using static Evvanor.VR.WebServicesClient.SharedLocal.Params.ParamZoneHR;

using GalaSoft.MvvmLight.Command;
using Evvanor.Common;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ParamZoneHRViewModel : ParamViewModel, IViewModel, INotifyDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Maps a property name to its messages; an entry exists only while the property has
        /// errors.
        /// </summary>
        Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();
        private INavigationService navigationService;
        private IDialogService dialogService;
        private RelayCommand _changeCustomSettingsCommand;
        #endregion - Constructor --------------------
        /// <summary>
        /// Constructor de binding.
        /// </summary>
        public ParamZoneHRViewModel()
        {
            // The model built without services starts with the Moderate zone selected.
            Model = new ParamModel()
            {
                IsModificationsAllowed = true,
                Parameter = new ParamZoneHR
                {
                    SelectedZone = Zones.Moderate
                },
            };
        }
        public ParamZoneHRViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            // Validate runs before any Model is set. Param is null at that point, so the else
            // branch clears the errors and raises change events for both proxies.
            Validate();
            RegisterMe<ParamZoneHRViewModel>(this);
        }

        #region Properties ---------------------
        public int? MinProxy
        {
            // Returns null when the model holds no ParamZoneHR.
            get { return Param?.MinHR; }
            set
            {
                // Without a parameter, an assignment is dropped and no notification is raised.
                if (Param != null)
                {
                    Param.MinHR = value;
                    this.Validate();
                    this.RaisePropertyChanged(() => MinProxy);
                }
            }
        }
        public int? MaxProxy
        {
            get { return Param?.MaxHR; }
            set
            {
                if (Param != null)
                {
                    Param.MaxHR = value;
                    this.Validate();
                    this.RaisePropertyChanged(() => MaxProxy);
                }
            }
        }
        #endregion

        #region Commands -----------------------

        /// <summary>
        /// The as cast yields null when Parameter is some other type.
        /// </summary>
        private ParamZoneHR Param
        {
            get
            {
                if (Model != null && Model.Parameter != null)
                    return Model.Parameter as ParamZoneHR;
                else
                    return null;
            }
        }
        public override RelayCommand ChangeCustomSettingsCommand
        {
            get
            {
                // Created once on first read and then cached.
                return _changeCustomSettingsCommand
                       ?? (_changeCustomSettingsCommand = new RelayCommand(
                           () =>
                           {
                               // After the preset update the proxies are revalidated and
                               // re-raised, so the bindings read MinHR and MaxHR again.
                               this.UpdatePresetSelection();
                               this.Validate();
                               this.RaisePropertyChanged(() => MinProxy);
                               this.RaisePropertyChanged(() => MaxProxy);
                           }));
            }
        }

        public override RelayCommand FinishEditingCommand
        {
            get
            {
                // A new command is built on every read, unlike the cached command above.
                return new RelayCommand(async () =>
                {
                    if (Model != null)
                    {
                        var zone = Model.Parameter as ParamZoneHR;
                        // Only a custom setting is checked; with a preset selected the page
                        // returns at once.
                        if (zone.IsCustomSettingSelected)
                        {
                            // A custom range is rejected when IsMinMaxAvailable is false or when
                            // the minimum is not below the maximum. For example, 120 and 120 is
                            // rejected, and the page stays open.
                            if (!zone.IsMinMaxAvailable || zone.MinHR >= zone.MaxHR)
                            {
                                await dialogService.ShowMessage(nameof(Evvanor.Common.Properties.Resources.invalidData), "", true);
                                return;
                            }
                        }
                    }
                    // The navigation service is fetched from InstanceFactory here rather than
                    // taken from the field.
                    await InstanceFactory.GetInstance<INavigationService>().GoBack(Key);
                });
            }
        }
        #endregion
        #region Validation
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
                return null;
            return _validationErrors[propertyName];
        }
        public bool HasErrors
        {
            get { return _validationErrors.Count > 0; }
        }
        private void Validate()
        {
            if (Param != null && Param.IsCustomSettingSelected)
            {
                CheckIfEmptyAndSetResetValidationError(MinProxy, nameof(MinProxy));
                CheckIfEmptyAndSetResetValidationError(MaxProxy, nameof(MaxProxy));

                #region "Less Than / Greater Than but null" (Inspired by EF Code First Validation)
                // The minimum must be strictly below the maximum; 100 and 100 marks both fields.
                if (MinProxy != null && MaxProxy != null && MinProxy >= MaxProxy)
                {
                    AddValidationError(nameof(MinProxy), dialogService.GetText("mustBeLessThan") + " " + GetPropertyNameFromDialogService(nameof(MaxProxy)));
                    AddValidationError(nameof(MaxProxy), dialogService.GetText("mustBeGreaterThan") + " " + GetPropertyNameFromDialogService(nameof(MinProxy)));
                }
                #endregion
            }
            else
            {
                // Outside custom mode no error applies, so every entry is removed and both fields
                // are notified.
                _validationErrors.Clear();
                RaiseErrorsChanged(nameof(MinProxy));
                RaiseErrorsChanged(nameof(MaxProxy));
            }
            this.RaisePropertyChanged(() => HasErrors);
        }
        private void CheckIfEmptyAndSetResetValidationError(int? value, string propertyName)
        {
            if (value == null)
            {
                _validationErrors[propertyName] = new List<string>() { dialogService.GetText("notSet") };
                RaiseErrorsChanged(propertyName);
            }
            else
            {
                _validationErrors.Remove(propertyName);
                RaiseErrorsChanged(propertyName);
            }
        }
        private void AddValidationError(string propertyName, string message)
        {
            if (_validationErrors.ContainsKey(propertyName))
                _validationErrors[propertyName].Add(message);
            else
                _validationErrors[propertyName] = new List<string>() { message };

            RaiseErrorsChanged(propertyName);
        }
        /// <summary>
        /// Returns the localized "min" or "max" label in quotes, or an empty string for any other
        /// name.
        /// </summary>
        private string GetPropertyNameFromDialogService(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(MinProxy):
                    return $"\"{dialogService.GetText("min")}\"";
                case nameof(MaxProxy):
                    return $"\"{dialogService.GetText("max")}\"";
                default:
                    return "";
            }
        }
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
            get { return Key; }
        }
        #endregion
    }

}
