/*
 * Page model for a printable validation form: it holds one CMValidationCase given at construction,
 * a settable page number and a logo path resolved from the current working directory.
 */
using System.IO;

namespace Evvanor.VR.ViewModel
{
    public class ValidationFormForControlModesPageModel : IBrochurePagePrintOutModel
    {
        private int _pageNumber;
        private CMValidationCase _case;

        public ValidationFormForControlModesPageModel(CMValidationCase caseToUse)
        {
            _case = caseToUse;
        }

        public string VastLogoPath { get { return Path.GetFullPath("../../Img/Others/VastLogo.png"); } }

        public CMValidationCase Case { get { return _case; } }

        public int PageNumber { get { return _pageNumber; } set { _pageNumber = value; } }
    }
}
