namespace Evvanor.Common.Infrastructure
{
    /// <summary>
    /// The observable base the project's models import from Evvanor.Common.Infrastructure: MvvmLight's ObservableObject.
    /// </summary>
    public class ObservableObject : GalaSoft.MvvmLight.ObservableObject
    {
    }
}
