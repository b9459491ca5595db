/*
 * Print-out models that carry a settable page number within a brochure.
 */
namespace Evvanor.VR.ViewModel
{
    public interface IBrochurePagePrintOutModel
    {
        public int PageNumber { get; set; }
    }
}
