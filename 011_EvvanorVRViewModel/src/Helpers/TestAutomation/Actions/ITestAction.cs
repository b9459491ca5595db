/*
 * Contract for one automated test action that exposes its XML element, type and id, and runs
 * asynchronously.
 */
using Evvanor.Common.Utility;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions
{
    public interface ITestAction
    {
        XElement xAction { get; }

        ActionTypes Type { get; }
        string Id { get; }

        Task PerformAction();
    }
}
