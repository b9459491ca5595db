/*
 * Edits a therapeutic task duration parameter. Preset handling, titles and the back and finish
 * commands all come from the base class.
 */
using GalaSoft.MvvmLight.Command;
using Evvanor.Common.Services;
using Evvanor.VR.Business.Shared;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.WebServicesClient.SharedLocal.Params;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  public class ParamTherapeuticTaskDurationViewModel : ParamViewModel, IViewModel
  {
    #region Fields


    private readonly INavigationService navigationService;
    private readonly IDialogService dialogService;
    private readonly ITherapistService therapistService;

    

    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// Designer-style constructor with a selected 75-second duration; the services stay unset.
    /// </summary>
    public ParamTherapeuticTaskDurationViewModel()
    {
      this.Model = new ParamModel
      {
          IsModificationsAllowed = true,
          Parameter = new ParamDuration
              {
                  IsSelected = true,
                  DurationInSeconds = 75,
              }
      };
    }

    public ParamTherapeuticTaskDurationViewModel(
      INavigationService navigationService,
      IDialogService dialogService,
      ITherapistService therapistService)
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;


      // No InitializeCommands call is made here, since every command this editor uses comes from
      // the base class.
      this.RegisterMe<ParamTherapeuticTaskDurationViewModel>(this);
    }

    #endregion
  }
}
