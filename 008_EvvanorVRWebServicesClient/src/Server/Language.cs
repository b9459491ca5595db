/*
 * Represents a selectable language by its id. The display name is resolved through the dialog
 * service on each read, and IsSelected raises change notification.
 */
namespace Evvanor.VR.WebServicesClient.Server
{
  using Evvanor.Common.Infrastructure;
  using Evvanor.Common.Services;

  public class Language : ObservableObject
  {
    private bool _isSelected;

    public Language(string id)
    {
      this.Id = id;
    }

    public string Id { get; private set; }

    public string Name
    {
      get
      {
        var dialogService = Evvanor.Common.InstanceFactory.GetInstance<IDialogService>();
        // The name is not cached, so it follows whatever the dialog service currently returns for
        // this id.
        return dialogService.GetFullLanguageNameFromLanguageId(this.Id);
      }
    }

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        _isSelected = value;
        this.RaisePropertyChanged("IsSelected");
      }
    }
  }
}
