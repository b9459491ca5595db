namespace Evvanor.VR.ViewModel.AppTherapist
{
  using System.Collections.Generic;
  using System.Linq;
  using Evvanor.Common;
  using Evvanor.Common.Services;
  using Evvanor.VR.Business.Shared;
  using Evvanor.VR.Contracts;
  using Evvanor.VR.ViewModel.Models;
  using Evvanor.VR.WebServicesClient.Server;
  using Evvanor.VR.WebServicesClient.SharedLocal.Params;
  using GalaSoft.MvvmLight.Command;

  /// <summary>
  /// Base view model for param editors
  /// </summary>
  public abstract class ParamViewModel : BaseViewModel, IViewModel
  {
    #region Fields

    private IParam _selectedPresetOption;

    private RelayCommand _changeCustomSettingsCommand;

    protected List<IParam> _presetOptions;



    #endregion
    #region Methods

    #region Initialization

    /// <summary>
    /// Initializes the view, with a given param
    /// Each ViewModel must implement this, as some pages need arguments to initialize
    /// </summary>
    /// <param name="parameter"> param to modifying</param>
    /// <param name="visualStateName"> </param>
    public void Initialize(object parameter, string visualStateName = null)
    {
      // Clears the preset cache before the model changes, so presets of the previous parameter are
      // not reused.
      this._presetOptions = null;
      this.Model = parameter as ParamModel;

      // A null argument or one that is not a ParamModel throws EvvanorException.
      if (this.Model == null)
      {
        throw new EvvanorException("Invalid arguments when initializing param editor view model.");
      }

      // The selection is resolved before the raises, so bindings see the matched preset together
      // with the new model.
      this.UpdatePresetSelection();
      this.RaisePropertyChanged("Model");
      this.RaisePropertyChanged("PresetOptions");
      this.RaisePropertyChanged("IsCustomizationAvailable");
      this.RaisePropertyChanged("Description");
      this.RaisePropertyChanged("Title");
    }

    #endregion

    /// <summary>
    /// Checks if custom settings button should be available
    /// As known params can always change into custom one, 
    /// it will differ, if edition in modifiable for given param
    /// For a few editing is possible only on presets selections
    /// </summary>
    public virtual bool IsCustomizationAvailable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// A command for getting back to previous View Model, discarding the edited param
    /// </summary>
    public virtual RelayCommand BackCommand
    {
      get
      {
        // A new command is built on each read. Setting Parameter to null tells the caller the edit
        // was discarded.
        return new RelayCommand(
        async () =>
        {
          this.Model.Parameter = null;
          await InstanceFactory.GetInstance<INavigationService>().GoBack(this.Key);
        });
      }
    }

    /// <summary>
    /// A command for getting back to previous View Model
    /// </summary>
    public virtual RelayCommand FinishEditingCommand
    {
      get
      {
        return new RelayCommand(
        async () =>
        {
          await InstanceFactory.GetInstance<INavigationService>().GoBack(this.Key);
        });
      }
    }

    /// <summary>
    /// set model to custom
    /// </summary>
    public virtual RelayCommand ChangeCustomSettingsCommand
    {
      get
      {
        // Created once and cached, unlike the Back and FinishEditing commands.
        return this._changeCustomSettingsCommand ??
               (this._changeCustomSettingsCommand = new RelayCommand(this.UpdatePresetSelection));
      }
    }

    /// <summary>
    /// Called after the selected preset option has changed
    /// </summary>
    public virtual void CallOnSelectedPresetOptionUpdate() { }

    /// <summary>
    /// get current models preset value on selected preset list
    /// It will select last preset, which has the same value as its current preset
    /// If it will be empty, then selects customized preset
    /// </summary>
    public void UpdatePresetSelection()
    {
      // Clearing first runs the setter with null, which fires the hook and the change
      // notifications without touching the parameter.
      this.SelectedPresetOption = null;
      // When several presets equal the current value, the last one wins. When none matches, the
      // selection stays null, meaning custom.
      var newSelection = this.PresetOptions.LastOrDefault(preset => preset.IsParamEqual(this.Model.Parameter));

      if (newSelection != null)
      {
        this.SelectedPresetOption = newSelection;
      }
    }
    #endregion

    #region Properties

    #region data for current model


    /// <summary>
    /// Plain property that raises no change. Initialize raises "Model" itself.
    /// </summary>
    public ParamModel Model { get; set; }

    /// <summary>
    /// Get list of available presets
    /// </summary>
    public List<IParam> PresetOptions
    {
      get
      {
        // With no parameter, a fresh empty list is returned on each call and nothing is cached.
        if (this.Model?.Parameter == null)
        {
          return new List<IParam>();
        }

        // Presets are fetched once per Initialize and then reused.
        return this._presetOptions ?? (this._presetOptions = this.Model.Parameter.GetPresetOptions());
      }
    }

    public bool IsBusy { get; set; }
    #endregion

    /// <summary>
    /// Title for other things than presets is based on selected parameter 
    /// </summary>
    public string Title
    {
      get
      {
        if (this.Model?.Parameter == null)
        {
          return "";
        }

        var dialogService = InstanceFactory.GetInstance<IDialogService>();
        return $"{dialogService.GetText("editing")}: {dialogService.GetText(this.Model.Parameter.NameId)}";
      }
    }

    /// <summary>
    /// Default description, if nothing else is returned is blank
    /// </summary>
    public string Description
    {
      get
      {
        if (this.Model?.Parameter == null)
        {
          return "";
        }

        var dialogService = InstanceFactory.GetInstance<IDialogService>();
        // An empty description id, or a translation starting with "toAdd", falls back to the
        // "pleaseChooseAPreset" text.
        if (string.IsNullOrEmpty(this.Model.Parameter.DescriptionId))
        {
          return dialogService.GetText("pleaseChooseAPreset");
        }

        var description = dialogService.GetText(this.Model.Parameter.DescriptionId);
        if (description.StartsWith("toAdd")) {
          return dialogService.GetText("pleaseChooseAPreset");
        }
                
        return description;
      }
    }

    public string SubTitle
    {
      get
      {
        return string.Empty;
      }
    }

    public IParam SelectedPresetOption
    {
      get
      {
        return this._selectedPresetOption;
      }

      set
      {
        this._selectedPresetOption = value;

        // A preset's values are copied into the existing parameter, not put in its place. Null
        // only clears the selection.
        if (this._selectedPresetOption != null)
        {
        this.Model.Parameter.AssignParamValues(this._selectedPresetOption);
        }
        
        // The hook runs before the notifications, so overrides can adjust the model before the UI
        // reads it.
        this.CallOnSelectedPresetOptionUpdate();
        this.RaisePropertyChanged("Model");
        this.RaisePropertyChanged("SelectedPresetOption");
      }
    }

    #endregion
  }
}
