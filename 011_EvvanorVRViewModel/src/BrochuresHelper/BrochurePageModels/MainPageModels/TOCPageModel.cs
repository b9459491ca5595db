/*
 * Page model for the table-of-contents page: it wraps a TableOfContent fixed at construction and
 * carries a settable page number and a logo path.
 */
using System.IO;
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel
{
    public class BrochureTOCPrintOutModel : IBrochurePagePrintOutModel
    {
        private int _pageNumber;

        public BrochureTOCPrintOutModel(TableOfContent tableOfContent)
        {
            TableOfContent = tableOfContent;
        }

        /// <summary>
        /// Resolved against the process's current working directory on every read, two directory
        /// levels up.
        /// </summary>
        public string VastLogoPath { get { return Path.GetFullPath("../../Img/Others/VastLogo.png"); } }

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

        public TableOfContent TableOfContent { get; }
    }
}
