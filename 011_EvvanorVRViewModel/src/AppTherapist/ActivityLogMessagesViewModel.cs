/*
 * Shows a therapist the activity log for a date range, loaded through the therapist service into
 * an observable collection on the model. Initialize resets the range to the last two days and
 * loads at once. The GetActivityLogMessages command reloads using whatever range the model
 * currently holds. IsBusy is raised around each load so the view can show progress, and an
 * EvvanorException leaves the previous list in place.
 */
using System;
using System.Collections.ObjectModel;
using Evvanor.VR.Business.Shared;
using GalaSoft.MvvmLight.Command;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  using Evvanor.Common;
  
  public class ActivityLogMessagesViewModel : BaseViewModel, IViewModel
  {
    #region Fields

    private readonly INavigationService navigationService;
    private readonly IDialogService dialogService;
    private readonly ITherapistService therapistService;

    private bool _isBusy;
    private ActivityLogMessagesModel _model;

    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// Designer-style constructor: it fills the model with two sample entries an hour apart. It
    /// leaves the services and commands unset, so Title and the commands cannot be used on an
    /// instance built this way.
    /// </summary>
    public ActivityLogMessagesViewModel()
    {
      this.Model = new ActivityLogMessagesModel
      {
        ActivityLogMessages = new ObservableCollection<ActivityLogMessage>()
      };
      this.Model.ActivityLogMessages.Add(new ActivityLogMessage
      {
        Date = DateTime.Now,
        UserID = "1",
        Performer = UserType.Patient,
        ActionType = "add",
        ActionParameters = "test",
      });

      this.Model.ActivityLogMessages.Add(new ActivityLogMessage
      {
        Date = DateTime.Now.AddHours(-1),
        UserID = "2",
        Performer = UserType.Patient,
        ActionType = "add",
        ActionParameters = "test",
      });
    }

    public ActivityLogMessagesViewModel(
      INavigationService navigationService,
      IDialogService dialogService,
      ITherapistService therapistService)
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;

      this.InitializeCommands();
      this.RegisterMe<ActivityLogMessagesViewModel>(this);
    }

    #endregion
    #region Properties

    #region Settings

    public string Title
    {
      get
      {
        return this.dialogService.GetText(String.Empty);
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

    public RelayCommand GetActivityLogMessages { get; set; }

    #endregion

    #region properties for data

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
    
    public ActivityLogMessagesModel Model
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

    #endregion
    #endregion

    #region Methods

    #region Initialization

    public void Initialize(object param, string visualStateName = null)
    {
      // The range is in UTC: called at 10:00 UTC, it covers 10:00 two days earlier up to now.
      this.Model = new ActivityLogMessagesModel
      {
        DateFrom = DateTime.UtcNow.AddDays(-2),
        DateTo = DateTime.UtcNow,
        ActivityLogMessages = new ObservableCollection<ActivityLogMessage>(),
      };

      this.fillActivityLogMessagesInModel();
    }

    private void InitializeCommands()
    {
      this.BackCommand = new RelayCommand(async () =>
      {
        await this.navigationService.GoBack(this.Key);
      });

      this.GetActivityLogMessages = new RelayCommand(this.fillActivityLogMessagesInModel);
    }

    /// <summary>
    /// Async void, so callers cannot await it; IsBusy is the only sign that a load is still
    /// running.
    /// </summary>
    private async void fillActivityLogMessagesInModel()
    {
      this.IsBusy = true;
      try
      {
        var tmp = await this.therapistService.GetActivityLog(this.Model.DateFrom, this.Model.DateTo);
        // Replaces the collection with a new one rather than adding to it, so entries from a
        // previous range never linger.
        this.Model.ActivityLogMessages = new ObservableCollection<ActivityLogMessage>(tmp);
      }
      catch (EvvanorException)
      {
        // Only EvvanorException is handled here; returning before raising Model leaves the view
        // showing the old list.
        this.IsBusy = false;
        return;
      }
      this.IsBusy = false;
      // Raised after the load so bindings re-read the model and its replaced collection.
      this.RaisePropertyChanged("Model");
    }
    #endregion

    #endregion
  }
}
