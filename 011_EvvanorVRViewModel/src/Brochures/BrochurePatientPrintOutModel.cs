/*
 * Produces the patient brochure's print-out pages in the constructor, once the base constructor
 * has finished. The brochure object comes from Brochure.GetPatientBrochure. The XML file, image
 * folder and panel type are supplied through overrides. Page creation is handed to a
 * BrochureFromXmlCreator that receives this model, and a contents page is added afterwards.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Services;
using Evvanor.Common.Utility;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders;
using Evvanor.VR.WebServicesClient.Server;
using Brochure = Evvanor.VR.WebServicesClient.Server.Brochure;

namespace Evvanor.VR.ViewModel
{
    public class BrochurePatientPrintOutModel : BrochurePanelUserPrintOutModel
    {
        protected override UserType _panelName => UserType.LocalServerManager;

        protected override string PathToImageFolder => "../../Img/Others/Brochures/Screenshots/";

        protected override string XmlBrochurePath =>
            Common.Utility.PathProvider.GetXmlBrochurePath("BrochurePatient.xml"); 

        public BrochurePatientPrintOutModel(string language, IDialogService dialogService, ISharedService sharedService, XElement xBrochuresData = null) :
            base(language, dialogService, sharedService, xBrochuresData: null)
        {
            GenerateBrochurePages();
        }

        protected override Brochure CreateBrochure()
        {
            return Brochure.GetPatientBrochure();
        }

        /// <summary>
        /// Each call starts from an empty page list, an empty table of contents and page number 3,
        /// then fills the pages and adds the contents page.
        /// </summary>
        public override void GenerateBrochurePages()
        {
            Pages = new List<IBrochurePagePrintOutModel>();
            TableOfContent = new TableOfContent();
            PageNumber = 3;

            BrochureFromXmlCreator creator = new BrochureFromXmlCreator(this);
            creator.FillPrintOutModelPages();

            InsertTOC();
        }

        /// <summary>
        /// The contents page is built from a fresh TableOfContent holding the same entries. It goes
        /// at index 1, directly after the first generated page, and that index only exists once the
        /// creator has produced a page.
        /// </summary>
        private void InsertTOC()
        {
            TableOfContent tabeOfContent = new TableOfContent();
            foreach (var tocElement in TableOfContent.Elements)
            {
                tabeOfContent.Add(tocElement.Name, tocElement.PageNr, tocElement.Level);
            }
            Pages.Insert(1, new BrochureTOCPrintOutModel(tabeOfContent));
        }
    }
}
