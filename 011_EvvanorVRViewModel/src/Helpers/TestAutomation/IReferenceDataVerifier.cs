/*
 * Verifies a therapeutic task's test files against reference data, located through a path
 * provider, and exposes the comparison report.
 */
using Evvanor.Common.DataComparer;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
    public interface IReferenceDataVerifier
    {
        Report Report { get; }

        bool Verify(ITestRunPathProvider pathProvider, TestFiles reportElements, TherapeuticTask tt);
    }
}
