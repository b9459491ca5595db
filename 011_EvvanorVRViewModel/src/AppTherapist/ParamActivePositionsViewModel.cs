/*
 * Edits an active-positions parameter made of nine flags, P00 to P22, which the view toggles one
 * at a time through ChangeCustomPositionCommand. After each toggle the base class reruns preset
 * matching. A grid that equals a known preset becomes that preset's selection; otherwise no preset
 * is selected.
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
    public class ParamActivePositionsViewModel : ParamViewModel, IViewModel
  {
    #region Fields


    private readonly INavigationService navigationService;
    private readonly IDialogService dialogService;
    private readonly ITherapistService therapistService;

    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// Designer-style constructor with sample flags P00, P10 and P20 set; it sets no services or
    /// commands.
    /// </summary>
    public ParamActivePositionsViewModel()
    {
      this.Model = new ParamModel
      {
        IsModificationsAllowed = true,
        Parameter = new ParamActivePositions
        {
          P00 = true,
          P01 = false,
          P02 = false,

          P10 = true,
          P11 = false,
          P12 = false,

          P20 = true,
          P21 = false,
          P22 = false,

        }
      };
    }

    public ParamActivePositionsViewModel(
      INavigationService navigationService,
      IDialogService dialogService,
      ITherapistService therapistService)
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;

      this.InitializeCommands();
      this.RegisterMe<ParamActivePositionsViewModel>(this);
    }

    #endregion

    #region Properties

    #region user interface

    public RelayCommand<string> ChangeCustomPositionCommand { get; set; }


    #endregion

    #endregion

    #region Methods

    #region Initialization

    private void InitializeCommands()
    {

      this.ChangeCustomPositionCommand = new RelayCommand<string>(arg =>
      {
        // The cast assumes Initialize was given a ParamModel whose Parameter is a
        // ParamActivePositions; any other type throws here.
        var aux = (ParamActivePositions)this.Model.Parameter;
        // Keys are lower-case, so "p12" flips P12. An unknown key changes nothing but still reruns
        // preset matching below.
        switch (arg) {
          case "p00" : aux.P00 = !aux.P00; break;
          case "p01" : aux.P01 = !aux.P01; break;
          case "p02" : aux.P02 = !aux.P02; break;
          case "p10" : aux.P10 = !aux.P10; break;
          case "p11" : aux.P11 = !aux.P11; break;
          case "p12" : aux.P12 = !aux.P12; break;
          case "p20" : aux.P20 = !aux.P20; break;
          case "p21" : aux.P21 = !aux.P21; break;
          case "p22" : aux.P22 = !aux.P22; break;
        }

        // Must run after the toggle: it clears the selection, then picks the last preset equal to
        // the new flags and copies its values into the model.
        this.UpdatePresetSelection();
        this.RaisePropertyChanged("Model");
      });
    }

    #endregion

    #endregion
  }
}
