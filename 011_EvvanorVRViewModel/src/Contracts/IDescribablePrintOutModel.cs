/*
 * Print-out models that carry a settable text description of themselves.
 */
namespace Evvanor.VR.ViewModel
{
    public interface IDescribablePrintOutModel
    {
        public string PrintOutDescription { get; set; }
    }
}
