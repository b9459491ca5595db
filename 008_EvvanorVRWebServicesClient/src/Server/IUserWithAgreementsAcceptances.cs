/*
 * Contract exposing a user's agreement acceptances as a collection clients can observe for
 * changes.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace Evvanor.VR.WebServicesClient.Server
{
    public interface IUserWithAgreementsAcceptances
    {
        ObservableCollection<AgreementAcceptance> Agreements { get; set; }
        bool AnyAcceptanceNeedsUpdating { get; }
    }
}
