/*
 * An image verifier that accepts any path without looking at it. Every read of Report returns a
 * new empty report, so nothing added to it persists.
 */
using Evvanor.Common.DataComparer;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
  public class StubImageVerifier : IImageVerifier
  {
    public Report Report => new Report("Stub image verifier report");

    public bool Verify(string imagePath)
    {
      return true;
    }
  }
}
