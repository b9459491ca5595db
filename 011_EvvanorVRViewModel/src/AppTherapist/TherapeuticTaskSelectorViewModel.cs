/*
 * Lets the therapist pick one therapeutic task from a list and hands the choice back through a
 * shared TherapeuticTaskSelectorModel. Initialize takes that model as the navigation parameter and
 * copies its list and selection into bindable properties. The view edits SelectedTherapeuticTask;
 * FinishEditingCommand writes it back to the model before going back, while BackCommand clears the
 * model's selection. Because the model is passed by reference, the page that navigated here reads
 * the result from the same object after returning.
 */
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.AppTherapist;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WorkoutGeneratorCode;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;

namespace Evvanor.VR.ViewModel.AppTherapist
{
  public class TherapeuticTaskSelectorViewModel : BaseViewModel,IViewModel
  {
    INavigationService navigationService;

    IDialogService dialogService;

    ITherapistService therapistService;


    TherapeuticTaskSelectorModel _model;

    bool _isBusy;

    TherapeuticTaskElement _selectedTherapeuticTask;
    ObservableCollection<TherapeuticTaskElement> _avaiableTherapeuticTasks;

    /// <summary>
    /// Sample data without services: two Triune tasks, the first flagged IsSelected and the second
    /// set as the model's selection. No commands are created and Title is empty.
    /// </summary>
    public TherapeuticTaskSelectorViewModel()
    {
      ObservableCollection<TherapeuticTaskElement> avaiableTherapeuticTasks =
        new ObservableCollection<TherapeuticTaskElement>();

      var selectedTask = new TherapeuticTaskElement(
        (int)TherapeuticTaskKeys.RiseFromChair,
        new Device(HardwareType.Triune));
      selectedTask.IsSelected = true;
      avaiableTherapeuticTasks.Add(selectedTask);
      var oneLegStandingTask = new TherapeuticTaskElement(
        (int)TherapeuticTaskKeys.OneLegStanding,
        new Device(HardwareType.Triune));
      avaiableTherapeuticTasks.Add(oneLegStandingTask);
      TherapeuticTaskSelectorModel model = new TherapeuticTaskSelectorModel(avaiableTherapeuticTasks, oneLegStandingTask);
      Model = model;
    }

    /// <summary>
    /// Creates the commands and passes itself to the base class's RegisterMe; Model stays null
    /// until Initialize receives one.
    /// </summary>
    public TherapeuticTaskSelectorViewModel(
      INavigationService navigationService, 
      IDialogService dialogService,
      ITherapistService therapistService)
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.therapistService = therapistService;
      InitializeCommands();


      RegisterMe(this);
    }

    public RelayCommand BackCommand { get; set; }
    public RelayCommand FinishEditingCommand { get; set; }
    /// <summary>
    /// Empty when built without a dialog service; otherwise the localized text for select.
    /// </summary>
    public string Title => dialogService == null ? "" : dialogService.GetText("select");

    public string SubTitle => string.Empty;
    public bool IsBusy
    {
      get { return _isBusy; }
      set
      {
        _isBusy = value;
        RaisePropertyChanged(nameof(IsBusy));
      }
    }

    public TherapeuticTaskSelectorModel Model
    {
      get { return _model; }
      set { _model = value; RaisePropertyChanged(nameof(Model)); }
    }

    public TherapeuticTaskElement SelectedTherapeuticTask
    {
      get { return _selectedTherapeuticTask; }
      set { _selectedTherapeuticTask = value; RaisePropertyChanged(nameof(SelectedTherapeuticTask)); }
    }

    public ObservableCollection<TherapeuticTaskElement> AvaiableTherapeuticTasks
    {
      get { return _avaiableTherapeuticTasks; }
      set { _avaiableTherapeuticTasks = value; RaisePropertyChanged(nameof(AvaiableTherapeuticTasks)); }
    }
    /// <summary>
    /// When param is not a TherapeuticTaskSelectorModel, Model must already be set, since the next
    /// two lines read from it.
    /// </summary>
    public void Initialize(object param, string visualStateName = null)
    {
      if (param is TherapeuticTaskSelectorModel)
        Model = (TherapeuticTaskSelectorModel)param;

      AvaiableTherapeuticTasks = Model.AvaiableTherapeuticTasks;
      SelectedTherapeuticTask = Model.SelectedTherapeuticTask;
    }
    private void InitializeCommands()
    {
      BackCommand = new RelayCommand(async () =>
      {
        // Back discards the choice: the shared model's selection becomes null before leaving.
        Model.SelectedTherapeuticTask = null;
        await navigationService.GoBack(Key);
      });

      FinishEditingCommand = new RelayCommand(async () =>
      {
        // A null selection leaves the model's earlier choice in place.
        if (SelectedTherapeuticTask != null)
          Model.SelectedTherapeuticTask = SelectedTherapeuticTask;

        await navigationService.GoBack(Key);
      });
    }

    /// <summary>
    /// The explicit IViewModel members forward to the base class, including its Key.
    /// </summary>
    void IViewModel.OnNavigatedBack()
    {
      base.OnNavigatedBack();
    }

    void IViewModel.OnNavigatingOut()
    {
      base.OnNavigatingOut();
    }

    NavigationKeys IViewModel.Key => base.Key;
  }

  /// <summary>
  /// Carries the task list and the chosen task between the caller and the selector, raising change
  /// notices on each assignment.
  /// </summary>
  public class TherapeuticTaskSelectorModel : ObservableObject
  {
    TherapeuticTaskElement _selectedTherapeuticTask;
    ObservableCollection<TherapeuticTaskElement> _avaiableTherapeuticTasks;

    public TherapeuticTaskSelectorModel(ObservableCollection<TherapeuticTaskElement> avaiableTherapeuticTasks, TherapeuticTaskElement selectedTherapeuticTask)
    {
      AvaiableTherapeuticTasks = avaiableTherapeuticTasks;
      SelectedTherapeuticTask = selectedTherapeuticTask;
    }

    public TherapeuticTaskElement SelectedTherapeuticTask
    {
      get { return _selectedTherapeuticTask; }
      set { _selectedTherapeuticTask = value; RaisePropertyChanged(nameof(SelectedTherapeuticTask)); }
    }

    public ObservableCollection<TherapeuticTaskElement> AvaiableTherapeuticTasks
    {
      get { return _avaiableTherapeuticTasks; }
      set { _avaiableTherapeuticTasks = value; RaisePropertyChanged(nameof(AvaiableTherapeuticTasks)); }
    }
  }
}
