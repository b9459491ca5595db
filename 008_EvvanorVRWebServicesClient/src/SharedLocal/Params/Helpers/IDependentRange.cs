/*
 * Adds to IRange a reference range that callers can both get and set.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers
{
    public interface IDependentRange : IRange
    {
        IRange ReferenceRange { get; set; }
    }
}
