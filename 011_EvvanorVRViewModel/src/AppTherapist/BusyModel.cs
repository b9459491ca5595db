/*
 * Holds one pluggable long-running action and its navigation key, which the busy screen starts
 * with a cancellation token.
 */
using Evvanor.VR.Contracts;
using System.Threading;
using System.Threading.Tasks;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class BusyModel
    {
        public interface IBusyAction
        {
            Task Start(CancellationToken cancellationToken);
            NavigationKeys Key { get; set; }
        }
        public IBusyAction BusyAction { get; set; }
    }
}
