/*
 * Edits a patient's heart-rate zone thresholds, which are stored inside the XML string in the
 * patient's xSettings. HRZonesModel reads the HRZonesConfiguration element into seven nullable
 * ints when it is built, and ApplyNewSettings writes them back into that string. The view model
 * receives the model through Initialize and exposes each value as a proxy property; every setter
 * writes to the model and reruns Validate. Validate rebuilds the error dictionary that is reported
 * through INotifyDataErrorInfo. FinishCommand applies the settings and navigates back, while
 * BackCommand navigates back without rewriting xSettings, although the model keeps the edited
 * values in memory.
 */
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.WebServicesClient.Server;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System;
using System.Windows.Input;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class HRZonesViewModel : BaseViewModel, IViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Maps a property name to its error messages. A key exists only while that property has
        /// errors, so HasErrors simply checks whether any key is present.
        /// </summary>
        Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();
        #region Fields
        private bool _isBusy;
        private HRZonesModel _model;
        private IDialogService dialogService;
        private INavigationService navigationService;
        #endregion
        #region Constructor
        /// <summary>
        /// Gets only the dialog service; no commands are created and navigationService stays null.
        /// </summary>
        public HRZonesViewModel()
        {
            dialogService = InstanceFactory.GetInstance<IDialogService>();
        }
        public HRZonesViewModel(IDialogService dialogService, INavigationService navigationService)
        {
            this.dialogService = dialogService;
            this.navigationService = navigationService;

            InitializeCommands();
            RegisterMe<HRZonesViewModel>(this);
        }
        #endregion
        #region Properities
        public RelayCommand BackCommand { get; set; }
        public RelayCommand FinishCommand { get; set; }
        public bool IsBusy

        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                this.RaisePropertyChanged(() => IsBusy);
            }
        }
        public string Title
        {
            get { return dialogService.GetText("hrZones"); }
        }
        public string SubTitle
        {
            get
            {
                // Returns an empty subtitle when there is no model or no patient.
                if (Model?.PatientToManage == null) return string.Empty;

                return Model?.PatientToManage.DisplayedName;
            }
        }
        public HRZonesModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                // Every proxy reads through the model, so replacing the model must notify all of
                // them before validation runs.
                this.RaisePropertyChanged(() => Model);
                this.RaisePropertyChanged(() => Alarm);
                this.RaisePropertyChanged(() => MaxRed);
                this.RaisePropertyChanged(() => MaxOrange);
                this.RaisePropertyChanged(() => MaxYellow);
                this.RaisePropertyChanged(() => MaxGreen);
                this.RaisePropertyChanged(() => MaxBlue);
                this.RaisePropertyChanged(() => MinBlue);

                // With a null Model every proxy returns null, so every field gets the "notSet"
                // error.
                this.Validate();
            }
        }

        // Proxies for view.
        public int? Alarm
        {
            get => Model?.Alarm;
            // The proxy setters need a non-null Model and raise no PropertyChanged of their own;
            // the view learns of problems through ErrorsChanged.
            set { Model.Alarm = value; this.Validate(); }
        }
        public int? MaxRed
        {
            get => Model?.MaxRed;
            set { Model.MaxRed = value; this.Validate(); }
        }
        public int? MaxOrange
        {
            get => Model?.MaxOrange;
            set { Model.MaxOrange = value; this.Validate(); }
        }
        public int? MaxYellow
        {
            get => Model?.MaxYellow;
            set { Model.MaxYellow = value; this.Validate(); }
        }
        public int? MaxGreen
        {
            get => Model?.MaxGreen;
            set { Model.MaxGreen = value; this.Validate(); }
        }
        public int? MaxBlue
        {
            get => Model?.MaxBlue;
            set { Model.MaxBlue = value; this.Validate(); }
        }
        public int? MinBlue
        {
            get => Model?.MinBlue;
            set { Model.MinBlue = value; this.Validate(); }
        }

        #region Validation related
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // Returns null, meaning no errors, for an empty name or a property without errors, so
            // errors for the whole object (empty name) are never reported.
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
                return null;
            return _validationErrors[propertyName];
        }

        public bool HasErrors
        {
            get { return _validationErrors.Count > 0; }
        }

        #endregion
        #endregion
        #region Methods

        public void Initialize(object parameter, string visualStateName = null)
        {
            // A parameter that is not an HRZonesModel leaves Model null, and every field is then
            // flagged as not set.
            Model = parameter as HRZonesModel;
        }

        private void InitializeCommands()
        {
            BackCommand = new RelayCommand(async () => await navigationService.GoBack(Key));
            FinishCommand = new RelayCommand(async () =>
            {
                // Writes the current values into the patient's xSettings before navigating back.
                Model.ApplyNewSettings();
                await navigationService.GoBack(Key);
            });
        }

        private void Validate()
        {
            // Each call first resets its property's entry, either to a single "notSet" message or
            // by removing it. All seven resets must therefore run before the ordering checks, so
            // those checks append to fresh lists rather than to stale ones.
            CheckIfEmptyAndSetResetValidationError(MinBlue, nameof(MinBlue));
            CheckIfEmptyAndSetResetValidationError(MaxBlue, nameof(MaxBlue));
            CheckIfEmptyAndSetResetValidationError(MaxGreen, nameof(MaxGreen));
            CheckIfEmptyAndSetResetValidationError(MaxYellow, nameof(MaxYellow));
            CheckIfEmptyAndSetResetValidationError(MaxOrange, nameof(MaxOrange));
            CheckIfEmptyAndSetResetValidationError(MaxRed, nameof(MaxRed));
            CheckIfEmptyAndSetResetValidationError(Alarm, nameof(Alarm));

            #region "Less Than / Greater Than but null" (Inspired by EF Code First Validation)
            // The thresholds must rise strictly in this order: MinBlue, MaxBlue, MaxGreen,
            // MaxYellow, MaxOrange, MaxRed. A pair is checked only when both values are set. For
            // example, MaxGreen 140 with MaxYellow 140 marks both fields, because equal values
            // fail the strict test.
            if (MinBlue != null && MaxBlue != null && MinBlue >= MaxBlue)
            {
                // Each message joins a localized phrase with the other field's localized label,
                // which is looked up by the camel-cased property name, such as "maxBlue".
                AddValidationError(nameof(MinBlue), dialogService.GetText("mustBeLessThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxBlue))) + "\"");
                AddValidationError(nameof(MaxBlue), dialogService.GetText("mustBeGreaterThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MinBlue))) + "\"");
            }

            if (MaxBlue != null && MaxGreen != null && MaxBlue >= MaxGreen)
            {
                AddValidationError(nameof(MaxBlue), dialogService.GetText("mustBeLessThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxGreen))) + "\"");
                AddValidationError(nameof(MaxGreen), dialogService.GetText("mustBeGreaterThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxBlue))) + "\"");
            }

            if (MaxGreen != null && MaxYellow != null && MaxGreen >= MaxYellow)
            {
                AddValidationError(nameof(MaxGreen), dialogService.GetText("mustBeLessThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxYellow))) + "\"");
                AddValidationError(nameof(MaxYellow), dialogService.GetText("mustBeGreaterThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxGreen))) + "\"");
            }

            if (MaxYellow != null && MaxOrange != null && MaxYellow >= MaxOrange)
            {
                AddValidationError(nameof(MaxYellow), dialogService.GetText("mustBeLessThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxOrange))) + "\"");
                AddValidationError(nameof(MaxOrange), dialogService.GetText("mustBeGreaterThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxYellow))) + "\"");
            }

            if (MaxOrange != null && MaxRed != null && MaxOrange >= MaxRed)
            {
                AddValidationError(nameof(MaxOrange), dialogService.GetText("mustBeLessThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxRed))) + "\"");
                AddValidationError(nameof(MaxRed), dialogService.GetText("mustBeGreaterThan") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxOrange))) + "\"");
            }

            // Alarm must lie within MinBlue and MaxRed, inclusive. For example, with MinBlue 60
            // and MaxRed 180, an Alarm of 185 is flagged and an Alarm of 180 passes.
            if (Alarm != null && MaxRed != null && Alarm > MaxRed)
            {
                AddValidationError(nameof(Alarm), dialogService.GetText("mustBeLessThanOrEqualTo") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MaxRed))) + "\"");
            }

            if (Alarm != null && MinBlue != null && Alarm < MinBlue)
            {
                AddValidationError(nameof(Alarm), dialogService.GetText("mustBeGreaterThanOrEqualTo") + " \"" + dialogService.GetText(variableNameToCamel(nameof(MinBlue))) + "\"");
            }
            #endregion
            // HasErrors is raised once, after all the entries have changed.
            this.RaisePropertyChanged(() => HasErrors);
        }
        private void CheckIfEmptyAndSetResetValidationError(int? value, string propertyName)
        {
            if (value == null)
            {
                // Replaces any earlier messages for this property.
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
            // Appends to the list, so a field between two bad pairs, such as MaxGreen, can carry
            // two messages.
            if (_validationErrors.ContainsKey(propertyName))
                _validationErrors[propertyName].Add(message);
            else
                _validationErrors[propertyName] = new List<string>() { message };

            RaiseErrorsChanged(propertyName);
        }
        /// <summary>
        /// Lowercases only the first character, so "MaxBlue" becomes "maxBlue".
        /// </summary>
        private string variableNameToCamel(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return string.Empty;

            return char.ToLowerInvariant(s[0]) + s.Substring(1);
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

    public class HRZonesModel
    {
        /// <summary>
        /// Needs a non-null patient, because the settings are parsed right away.
        /// </summary>
        public HRZonesModel(Patient patient)
        {
            PatientToManage = patient;
            ParseSettings();
        }
        public Patient PatientToManage { get; }
        public int? Alarm { get; set; }
        public int? MaxRed { get; set; }
        public int? MaxOrange { get; set; }
        public int? MaxYellow { get; set; }
        public int? MaxGreen { get; set; }
        public int? MaxBlue { get; set; }
        public int? MinBlue { get; set; }

        private void ParseSettings()
        {
            // A null settings string is replaced on the patient itself with an empty root, so
            // ApplyNewSettings can parse it later.
            if (PatientToManage.xSettings == null) PatientToManage.xSettings = "<Settings />";

            var xTherapeuticSetting = XElement.Parse(PatientToManage.xSettings)
                .Element("HRZonesConfiguration");

            // Without an HRZonesConfiguration section, all seven values are null.
            if (xTherapeuticSetting == null)
            {
                Alarm = default(int?);
                MaxRed = default(int?);
                MaxOrange = default(int?);
                MaxYellow = default(int?);
                MaxGreen = default(int?);
                MaxBlue = default(int?);
                MinBlue = default(int?);
                return;
            }

            // When the section exists, each of the seven child elements must be present and hold
            // integer text. A missing element makes Element return null, and text that is not an
            // integer makes int.Parse throw.
            Alarm = int.Parse(xTherapeuticSetting.Element("Alarm").Value);
            MaxRed = int.Parse(xTherapeuticSetting.Element("MaxRed").Value);
            MaxOrange = int.Parse(xTherapeuticSetting.Element("MaxOrange").Value);
            MaxYellow = int.Parse(xTherapeuticSetting.Element("MaxYellow").Value);
            MaxGreen = int.Parse(xTherapeuticSetting.Element("MaxGreen").Value);
            MaxBlue = int.Parse(xTherapeuticSetting.Element("MaxBlue").Value);
            MinBlue = int.Parse(xTherapeuticSetting.Element("MinBlue").Value);
            return;
        }
        public void ApplyNewSettings()
        {
            // A null value produces an empty element.
            var xTherapeuticSetting = new XElement("HRZonesConfiguration");
            xTherapeuticSetting.Add(new XElement("Alarm", Alarm));
            xTherapeuticSetting.Add(new XElement("MaxRed", MaxRed));
            xTherapeuticSetting.Add(new XElement("MaxOrange", MaxOrange));
            xTherapeuticSetting.Add(new XElement("MaxYellow", MaxYellow));
            xTherapeuticSetting.Add(new XElement("MaxGreen", MaxGreen));
            xTherapeuticSetting.Add(new XElement("MaxBlue", MaxBlue));
            xTherapeuticSetting.Add(new XElement("MinBlue", MinBlue));

            // The current string is parsed again so that other sections are kept; only
            // HRZonesConfiguration is replaced, or appended if it is absent.
            var xExisting = XElement.Parse(PatientToManage.xSettings);
            var exTherapeuticSetting = xExisting.Element("HRZonesConfiguration");
            if (exTherapeuticSetting == null)
            {
                xExisting.Add(xTherapeuticSetting);
            }
            else
            {
                exTherapeuticSetting.ReplaceWith(xTherapeuticSetting);
            }

            // The result is stored back as the serialized string.
            PatientToManage.xSettings = xExisting.ToString();
        }

    }

}
