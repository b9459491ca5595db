/*
 * Holds the pages of a brochure print-out together with its language, the Brochure object and
 * optional extra XML data, and exposes them through read-only properties; only subclasses can
 * replace the page list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    public class BrochurePrintOutModel
    {
        protected List<IBrochurePagePrintOutModel> _pages;
        protected string _language;
        protected Brochure _brochure;
        protected XElement _xBrochuresData;

        public BrochurePrintOutModel(List<IBrochurePagePrintOutModel> pages,
            Brochure brochure,
            String language,
            XElement xBrochuresData = null)
        {
            _pages = pages;
            _language = language;
            _brochure = brochure;
            _xBrochuresData = xBrochuresData;
        }

        /// <summary>
        /// Wraps a single page in a new list; XBrochuresData stays null.
        /// </summary>
        public BrochurePrintOutModel(IBrochurePagePrintOutModel page,
            Brochure brochure,
            String language)
        {
            _pages = new List<IBrochurePagePrintOutModel>();
            _pages.Add(page);
            _language = language;
            _brochure = brochure;
        }

        /// <summary>
        /// Leaves every field unset so that subclasses can fill them, as the screenshot brochure
        /// constructor does.
        /// </summary>
        protected BrochurePrintOutModel()
        {
        }

        /// <summary>
        /// The setter is protected, but the returned list can still be changed, which is how
        /// derived models add and insert pages.
        /// </summary>
        public List<IBrochurePagePrintOutModel> Pages
        {
            get
            {
                return _pages;
            }
            protected set
            {
                _pages = value;
            }
        }

        public string Language
        {
            get
            {
                return _language;
            }
        }

        public Brochure Brochure
        {
            get
            {
                return _brochure;
            }
        }

        public XElement XBrochuresData
        {
            get
            {
                return _xBrochuresData;
            }
        }
    }
}
