/*
 * Holds the pages of a printout, its report type and whether the printout was accepted; the pages
 * list and type are set only at construction, and only the acceptance flag can change afterwards.
 */
using System.Collections.Generic;

namespace Evvanor.VR.ViewModel.ViewModels
{
    public class PrintOutModel
    {
        private List<BasePrintOutModel> _pages;
        private bool _isPrintOutAccepted;
        private ReportType _reportType;

        public PrintOutModel(List<BasePrintOutModel> pages, ReportType reportType = ReportType.None)
        {
            // The caller's list is stored by reference, so later changes to it show through Pages.
            _pages = pages;
            _isPrintOutAccepted = false;
            _reportType = reportType;
        }

        /// <summary>
        /// Wraps a single page in a new one-element list.
        /// </summary>
        public PrintOutModel(BasePrintOutModel page, ReportType reportType = ReportType.None)
        {
            _pages = new List<BasePrintOutModel>();
            _pages.Add(page);
            _reportType = reportType;
            _isPrintOutAccepted = false;
        }

        public List<BasePrintOutModel> Pages
        {
            get
            {
                return _pages;
            }
        }

        public bool IsPrintOutAccepted
        {
            get
            {
                return _isPrintOutAccepted;
            }
            set
            {
                _isPrintOutAccepted = value;
            }
        }

        /// <summary>
        /// ReportType.None, the default, marks a report with nothing to configure, which
        /// PrintOutViewModel uses to hide configuration.
        /// </summary>
        public ReportType ReportType
        {
            get
            {
                return _reportType;
            }
        }
    }
}
