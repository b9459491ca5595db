/*
 * Asks the therapist for a password and hands the answer back through the model object passed to
 * Initialize. BackCommand marks that model canceled, and FinishCommand copies the entered Password
 * into it. Both then navigate back, so the caller reads the outcome from that same instance.
 */
using System;
using GalaSoft.MvvmLight.Command;
using Evvanor.VR.Business.Shared;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  public class TherapistPasswordCheckerViewModel : BaseViewModel, IViewModel
  {
    #region Fields

    private readonly INavigationService navigationService;
    private readonly IDialogService dialogService;
    private readonly ITherapistService therapistService;

    private bool _isBusy;
    private TherapistPasswordCheckerModel _model;

    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// The parameterless constructor leaves the services, commands and model unset.
    /// </summary>
    public TherapistPasswordCheckerViewModel()
    {
    }

    public TherapistPasswordCheckerViewModel(
      INavigationService navigationService,
      IDialogService dialogService,
      ITherapistService therapistService)
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;

      this.InitializeCommands();
      this.RegisterMe<TherapistPasswordCheckerViewModel>(this);
    }

    #endregion
    #region Properties

    #region Settings        

    public string Title
    {
      get
      {
        return this.dialogService.GetText("provideTherapistPassword");
      }
    }

    public string SubTitle
    {
      get
      {
        return String.Empty;
      }
    }
    #endregion

    #region Commands

    public RelayCommand BackCommand { get; set; }

    public RelayCommand FinishCommand { get; set; }

    #endregion

    #region Data

    public bool IsBusy
    {
      get
      {
        return this._isBusy;
      }

      set
      {
        this._isBusy = value;
        this.RaisePropertyChanged("IsBusy");
      }
    }

    public TherapistPasswordCheckerModel Model
    {
      get
      {
        return this._model;
      }

      set
      {
        this._model = value;
        this.RaisePropertyChanged("Model");
      }
    }

    public String Password { get; set; }
    
    #endregion
    #endregion

    #region Methods

    #region Initialization

    public void Initialize(object therapistPasswordCheckerModel, string visualStateName = null)
    {
      // Uses an exact type comparison, so a subclass of TherapistPasswordCheckerModel is rejected.
      // A null argument throws on GetType before the check is made.
      if (therapistPasswordCheckerModel.GetType() == typeof(TherapistPasswordCheckerModel))
      {
        this.Model = (TherapistPasswordCheckerModel)therapistPasswordCheckerModel;
      }
      else {
        throw new EvvanorException("Invalid arguments when initializing admin password checker view model.");
      }
    }

    private void InitializeCommands()
    {
      this.BackCommand = new RelayCommand(async () =>
      {
        // Set before navigating back, so the flag is already on the model when the previous page
        // regains control.
        this.Model.Canceled = true;
        await this.navigationService.GoBack(this.Key);
      });

      this.FinishCommand = new RelayCommand(async () =>
      {
        // Copies the entered text unchanged into EncryptedPassword. Canceled is not touched, so it
        // keeps whatever value the caller's model already had.
        this.Model.EncryptedPassword = this.Password;
        await this.navigationService.GoBack(this.Key);
      });
    }

    #endregion

    #endregion
  }
}
