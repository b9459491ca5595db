/*
 * Verifies an image at a given path, returning success and exposing the comparison report.
 */
using Evvanor.Common.DataComparer;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
    public interface IImageVerifier
    {
        Report Report { get; }

        bool Verify(string imagePath);
    }
}
