/*
 * Describes one validation-form print-out page. Casess returns the same case list given to the
 * constructor, and the page number is set by whatever lays out the pages.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel
{
    public class ValidationFormForAppsPageModel : IBrochurePagePrintOutModel
    {
        private int _pageNumber;
        private List<ValidationCase> _cases;
        /// <summary>
        /// GetFullPath resolves the relative path against the current directory on every read.
        /// </summary>
        public string VastLogoPath => System.IO.Path.GetFullPath("../../Img/Others/VastLogo.png");

        public ValidationFormForAppsPageModel(List<ValidationCase> cases)
        {
            _cases = cases;
        }

        public List<ValidationCase> Casess => _cases;

        public int PageNumber
        {
            get
            {
                return _pageNumber;
            }
            set
            {
                _pageNumber = value;
            }
        }
    }
}
