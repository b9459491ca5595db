/*
 * Builds the distributor edition of the printable brochure: a title page, a table-of-contents page
 * and a run of annotated screen pages, each pairing a view model filled with demonstration data
 * with localized captions. GenerateBrochurePages, called once from the constructor, calls the
 * section builders in a fixed order. Each builder appends its pages to a shared list and records
 * its first page in a shared TableOfContent, using a running page counter passed by reference. The
 * title and contents pages are inserted at the front last, every page is then renumbered by list
 * position, and the finished list and contents are stored on the inherited Pages and
 * TableOfContent properties. Headings, titles, captions and paragraphs are looked up from the
 * dialog service by key and language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvanor.VR.ViewModel.ViewModels;
using Evvanor.VR.ViewModel.Models;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.ViewModel.AppDistributor;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// Supplies the distributor panel's user type, image folder, XML path and brochure factory to
    /// BrochurePanelUserPrintOutModel, and builds its own page list.
    /// </summary>
    public class BrochureDistributorPrintOutModel : BrochurePanelUserPrintOutModel
    {
        /// <summary>
        /// Reports the distributor user type as this brochure's panel.
        /// </summary>
        protected override WebServicesClient.Server.UserType _panelName
        {
            get
            {
                return WebServicesClient.Server.UserType.Distributor;
            }
        }
        /// <summary>
        /// Relative path to the screenshot image folder, returned exactly as written, so what it
        /// points to depends on the directory it is resolved against.
        /// </summary>
        protected override string PathToImageFolder => "../../Img/Others/Brochures/Screenshots/";
        /// <summary>
        /// The XML file name is turned into a full path by PathProvider each time the property is
        /// read.
        /// </summary>
        protected override string XmlBrochurePath => Common.Utility.PathProvider.GetXmlBrochurePath("BrochureDistributor.xml");

        /// <summary>
        /// The language and both services go to the base constructor; the inherited fields
        /// _language, _dialogService and _sharedService are read throughout this class but never
        /// assigned here.
        /// </summary>
        public BrochureDistributorPrintOutModel(string language, Common.Services.IDialogService dialogService, Contracts.ISharedService sharedService, System.Xml.Linq.XElement xBrochuresData = null) 
            : base(language, dialogService, sharedService)
        {
            // Pages are built eagerly, so the object is fully populated once construction
            // finishes. This body runs after the base constructor has completed.
            GenerateBrochurePages();
        }

        /// <summary>
        /// Gives the base class the distributor Brochure object returned by
        /// Brochure.GetDistributorBrochure.
        /// </summary>
        protected override Brochure CreateBrochure()
        {
            return Brochure.GetDistributorBrochure();
        }

        /// <summary>
        /// Rebuilds Pages and TableOfContent from scratch on each call. pageNumber starts at 1 for
        /// the first content page, and every section builder advances it exactly once per page it
        /// adds, so after a section it points at the next section's first page. Traced through:
        /// introduction pages 1 and 2, logging in 3, admins 4 and 5, station purchase 6 to 12,
        /// extension 13 to 16, new modules 17 to 20, home therapy 21 to 23, inventory 24 and 25,
        /// pricing 26, completed orders 27 and 28, USB key 29 and 30.
        /// </summary>
        public override void GenerateBrochurePages()
        {
            // Collects content pages in order; the title and contents pages are added to the front
            // of this same list at the end.
            List<IBrochurePagePrintOutModel> xPages = new List<IBrochurePagePrintOutModel>();
            TableOfContent tableOfContent = new TableOfContent();
            // Panel name handed to every page: the lower-cased name of the shared service's
            // PanelType followed by "Panel", so a value named Distributor becomes
            // "distributorPanel".
            string panelName = _sharedService.PanelType.ToString().ToLower() + "Panel";
            int pageNumber = 1;
            // First-level headings are added without incrementing the counter, so they share the
            // number of the second-level entry that follows; "introduction" and "whatIsDPFor" both
            // get 1.
            tableOfContent.Add(_dialogService.GetText("introduction", _language), pageNumber, TOCLevels.First);
            // The order of these calls fixes both the page order and the page numbers; moving or
            // removing a section shifts every later contents entry.
            IntroductionDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            LoggingInDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            // Takes page 4, the same number as the first admin-creation page.
            tableOfContent.Add(_dialogService.GetText("data", _language), pageNumber, TOCLevels.First);
            CreatingAdmin(_language, xPages, tableOfContent, ref pageNumber, panelName);
            // Takes page 6, the same number as the first station-purchase page.
            tableOfContent.Add(_dialogService.GetText("scenarios", _language), pageNumber, TOCLevels.First);
            BuyStationDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            ExtendStationDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            BuyNewModulesDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            BuyHomeTherapyDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            ManageInventoryDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            SetPricingDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            MarkOrderCompletedDistributor(_language, xPages, tableOfContent, ref pageNumber, panelName);
            ManageUSBProtectionKey(_language, xPages, tableOfContent, ref pageNumber, panelName);
            // Must run after every content section, because it places the title and contents pages
            // ahead of them and hands over the completed table of contents. These two pages are
            // not counted in pageNumber.
            TitlePageDistributor(_language, xPages, tableOfContent);
            // Renumbers by zero-based list position after the insertions, so the title page gets
            // 0, the contents page 1 and the first content page 2; the contents entries keep the
            // counter values recorded above.
            for (int i = 0; i < xPages.Count; i++)
                xPages[i].PageNumber = i;

            // The built list and contents replace the inherited properties only after every
            // section has been generated.
            Pages = xPages;
            TableOfContent = tableOfContent;
        }

        /// <summary>
        /// Adds two text-only pages: the empty type name, empty XAML path and null view model
        /// attach no screen, and each page carries one paragraph and no annotations.
        /// </summary>
        private void IntroductionDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            // Post-increment records this page's number in the contents and moves the counter on
            // to the next page.
            tableOfContent.Add(_dialogService.GetText("whatIsDPFor", language), pageNumber++, TOCLevels.Second);
            pages.Add(new BrochureScreenWithAnnotationsModel("", "", null,
                _dialogService.GetText("introduction", language), _dialogService.GetText("whatIsDPFor", language), "", 
                new List<ScreenshotAnnotation>(), new List<IText> { new TextParagraph(_dialogService.GetText("whatIsDPFor11", language)) }, 
                new List<IText>(), new List<IText>(), panelName));

            tableOfContent.Add(_dialogService.GetText("howInstallDP", language), pageNumber++, TOCLevels.Second);
            pages.Add(new BrochureScreenWithAnnotationsModel("", "", null,
                _dialogService.GetText("introduction", language), _dialogService.GetText("howInstallDP", language), "",
                new List<ScreenshotAnnotation>(), new List<IText> { new TextParagraph(_dialogService.GetText("howToInstallInfo", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// Adds one page showing the login view, with a view model from
        /// LoginViewModel.GetViewModelForBrochures for the current panel name.
        /// </summary>
        private void LoggingInDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("loggingIn", language), pageNumber++, TOCLevels.Second);
            // Built from the panel name computed in GenerateBrochurePages, so the login screen
            // matches the panel the brochure is printed for.
            var loginViewModel = LoginViewModel.GetViewModelForBrochures(panelName, true);
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.Views.LoginView", "Views/LoginView.xaml", loginViewModel,
                _dialogService.GetText("introduction", language), _dialogService.GetText("loggingIn", language), "", 
                new List<ScreenshotAnnotation>(), new List<IText> { new TextParagraph(_dialogService.GetText("loggingInDistributor11", language)) }, 
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// Creates the title page from the localized "distributorsGuide" text and a contents page
        /// bound to the finished TableOfContent object.
        /// </summary>
        private void TitlePageDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent)
        {
            var titlePage = new BrochureTitlePrintOutModel($"{_dialogService.GetText("distributorsGuide", language)}", 
                "", 0);
            // The contents page receives the same TableOfContent instance that
            // GenerateBrochurePages later stores, so both refer to one set of entries.
            var tOCPage = new BrochureTOCPrintOutModel(tableOfContent);
            // Inserting the contents page at 0 and then the title page at 0 leaves the title first
            // and the contents second; swapping these two lines would swap the pages.
            pages.Insert(0, tOCPage);
            pages.Insert(0, titlePage);
        }

        /// <summary>
        /// Two pages: the clients list, then the admin manager view model in its "Create" visual
        /// state. The same "Create" name is also passed as the final argument of the second page.
        /// </summary>
        private void CreatingAdmin(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            // Text keys follow one pattern throughout: the first digit of the suffix is the page
            // within the section and the second digit is the item, 1 for the paragraph and 2
            // onward for annotations, as in creatingAdmins11, creatingAdmins12 and
            // creatingAdmins21.
            tableOfContent.Add(_dialogService.GetText("creatingAdmins", language), pageNumber++, TOCLevels.Second);
            // Every page gets a newly constructed view model, so the data set up for one screen
            // sits in a separate object from every other screen's.
            var clients = new ClientsViewModel();
            // The "1/2" style text is written by hand for each page and is not derived from
            // pageNumber, so it does not change when pages are added or removed.
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.ClientsView", "DistributorViews/ClientsView.xaml", clients,
                _dialogService.GetText("data", language), _dialogService.GetText("creatingAdmins", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(100, 740, 90, "1", _dialogService.GetText("creatingAdmins12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("creatingAdmins11", language)) }, new List<IText>() , new List<IText>(), panelName));
            // Counts the second page before it is added. Each extra page in a section needs
            // exactly one such increment, or every later contents entry is off by one.
            pageNumber++;
            // The view model is put into the "Create" visual state before the page is built around
            // it.
            var adminManagerViewModel = AdminManagerViewModel.GetViewModelInVisualState("Create");
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.SharedViews.AdminManagerView", "SharedViews/AdminManagerView.xaml", adminManagerViewModel,
                _dialogService.GetText("data", language), _dialogService.GetText("creatingAdmins", language), "2/2",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(230, 450, 180, "1", _dialogService.GetText("creatingAdmins22", language)),
                    new ScreenshotAnnotation(1230, 730, 45, "2", _dialogService.GetText("creatingAdmins23", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("creatingAdmins21", language)) },
                new List<IText>(), new List<IText>(), panelName, "Create"));
        }

        /// <summary>
        /// Seven pages walking through buying a patient station: clients list, inventory with
        /// nothing selected, a new station entry, the date selector, the entry with the chosen
        /// date, the module selector and the final entry with modules added.
        /// </summary>
        private void BuyStationDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("buyAdditionalPatientStationDistributor", language), pageNumber++, TOCLevels.Second);
            var clients = new ClientsViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.ClientsView", "DistributorViews/ClientsView.xaml", clients,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStationDistributor", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(500, 150, 45, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;
            var inventory = new AdminInventoryViewModel();
            // Clears the selection so this inventory screen is shown with no station chosen.
            inventory.SelectedPatientPanelInstance = null;
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStationDistributor", language), "2/7",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(70, 730, 315, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor22", language)),
                    new ScreenshotAnnotation(135, 730, 45, "2", _dialogService.GetText("buyAdditionalPatientStationDistributor23", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor21", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var inventory2 = new AdminInventoryViewModel();
            // A demonstration station with a new random GlobalId, empty text fields,
            // DateTime.MinValue and no modules; ActiveToModified is then set to one year from
            // today's UTC date.
            var ppi2 = new AdminInventoryViewModel.PatientPanelInstanceEx(
                Guid.NewGuid(), "", "", DateTime.MinValue, "", new List<Module>());
            ppi2.ActiveToModified = DateTime.UtcNow.Date.AddYears(1);
            inventory2.InventoryPatientPanelInstances.Add(ppi2);
            // Selects the entry just added by matching its GlobalId.
            inventory2.SelectedPatientPanelInstance = inventory2.InventoryPatientPanelInstances.FirstOrDefault(p => p.GlobalId.Equals(ppi2.GlobalId));
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory2,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStation", language), "3/7",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(640, 265, 180, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor32", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor31", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            // The selector starts one year from the current UTC time, and its chosen date is moved
            // seven days past that start, so the page shows a one-week extension being picked.
            var dateSelector = new DateSelectorViewModel();           
            dateSelector.Model = new DateSelectorModel(DateTime.UtcNow.AddYears(1));
            dateSelector.Model.Date = dateSelector.Model.DateInitial.AddDays(7);
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DateSelectorView", "SharedViews/DateSelectorView.xaml", dateSelector,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStation", language), "4/7",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(200, 120, 45, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor42", language)),
                    new ScreenshotAnnotation(1215, 730, 45, "2", _dialogService.GetText("buyAdditionalPatientStationDistributor43", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor41", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            // Same setup as the third page, but the date now carries the extra week picked on the
            // selector page.
            var inventory3 = new AdminInventoryViewModel();
            var ppi3 = new AdminInventoryViewModel.PatientPanelInstanceEx(
                Guid.NewGuid(), "", "", DateTime.MinValue, "", new List<Module>());
            // One year plus seven days from today's UTC date, the same calendar day picked on the
            // previous page, so this screen shows the result of that choice.
            ppi3.ActiveToModified = DateTime.UtcNow.Date.AddYears(1).AddDays(7);
            inventory3.InventoryPatientPanelInstances.Add(ppi3);
            inventory3.SelectedPatientPanelInstance = inventory3.InventoryPatientPanelInstances.FirstOrDefault(p => p.GlobalId.Equals(ppi3.GlobalId));
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory3,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStation", language), "5/7",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(920, 145, 135, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor52", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor51", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            // Ticks the Gait, WholeBody and Balance modules among those available by comparing
            // integer ids; modules with other ids keep whatever IsSelected value they already had.
            var selector = new ModuleSelectorViewModel();
            foreach (var item in selector.Model.AvailableModules)
            {
                // These three ids match the AddNewModule calls on ppi4 below, so the final page
                // shows the same modules ticked here.
                if (new int[] { (int)PanelModuleTypes.GaitModule, (int)PanelModuleTypes.WholeBodyModule,
                (int)PanelModuleTypes.BalanceModule}.Contains(item.Id))
                {
                    item.IsSelected = true;
                }
            }
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.SharedViews.ModuleSelectorView", "SharedViews/ModuleSelectorView.xaml", selector,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStation", language), "6/7",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(250, 140, 45, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor62", language)),
                    new ScreenshotAnnotation(1220, 730, 45, "2", _dialogService.GetText("buyAdditionalPatientStationDistributor63", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor61", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            // Final station state: the extended date plus the three modules chosen on the selector
            // page.
            var inventory4 = new AdminInventoryViewModel();
            var ppi4 = new AdminInventoryViewModel.PatientPanelInstanceEx(
                Guid.NewGuid(), "", "", DateTime.MinValue, "", new List<Module>());
            ppi4.ActiveToModified = DateTime.UtcNow.Date.AddYears(1).AddDays(7);
            // Adds the three modules ticked on the selector page, one call each, before the
            // station is selected.
            ppi4.AddNewModule((int)PanelModuleTypes.GaitModule, false, "d");
            ppi4.AddNewModule((int)PanelModuleTypes.WholeBodyModule, false, "d");
            ppi4.AddNewModule((int)PanelModuleTypes.BalanceModule, false, "d");
            inventory4.InventoryPatientPanelInstances.Add(ppi4);
            inventory4.SelectedPatientPanelInstance = inventory4.InventoryPatientPanelInstances.FirstOrDefault(p => p.GlobalId.Equals(ppi4.GlobalId));
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory4,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyAdditionalPatientStation", language), "7/7",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(1230, 730, 45, "1", _dialogService.GetText("buyAdditionalPatientStationDistributor72", language)),
                    new ScreenshotAnnotation(1160, 730, 315, "2", _dialogService.GetText("buyAdditionalPatientStationDistributor73", language)),
                    new ScreenshotAnnotation(290, 355, 135, "3", _dialogService.GetText("buyAdditionalPatientStationDistributor74", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyAdditionalPatientStationDistributor71", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// Four pages for extending a station's active period: clients list, default inventory,
        /// date selector and the inventory with the new date applied.
        /// </summary>
        private void ExtendStationDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("extendActiveToDistributor", language), pageNumber++, TOCLevels.Second);
            var clients = new ClientsViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.ClientsView", "DistributorViews/ClientsView.xaml", clients,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("extendActiveToDistributor", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(500, 150, 45, "1", _dialogService.GetText("extendActiveToDistributor12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("extendActiveToDistributor11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;
            // The selection is left unchanged, so this page uses whichever station the
            // AdminInventoryViewModel constructor selects; the next step reads that selection.
            var inventory = new AdminInventoryViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("extendActiveToDistributor", language), "2/4",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(220, 145, 45, "1", _dialogService.GetText("extendActiveToDistributor22", language)),
                    new ScreenshotAnnotation(760, 360, 180, "2", _dialogService.GetText("extendActiveToDistributor23", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("extendActiveToDistributor21", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var dateSelector = new DateSelectorViewModel();
            // The starting date is the selected station's ActiveTo when it lies in the future and
            // the current UTC time otherwise. A station active until a past date starts the
            // selector at now; one active until a later date starts it there.
            // SelectedPatientPanelInstance must be set by the constructor, or this line throws.
            dateSelector.Model = new DateSelectorModel(inventory.SelectedPatientPanelInstance.ActiveTo > DateTime.UtcNow ?
                inventory.SelectedPatientPanelInstance.ActiveTo : DateTime.UtcNow);
            // The picked date is fixed at 100 days from now, whatever starting date was chosen
            // above.
            dateSelector.Model.Date = DateTime.UtcNow.AddDays(100);
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DateSelectorView", "SharedViews/DateSelectorView.xaml", dateSelector,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("extendActiveToDistributor", language), "3/4",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(200, 120, 45, "1", _dialogService.GetText("extendActiveToDistributor32", language)),
                    new ScreenshotAnnotation(1215, 730, 45, "2", _dialogService.GetText("extendActiveToDistributor33", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("extendActiveToDistributor31", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var inventory2 = new AdminInventoryViewModel();
            // Applies the same 100-day date to a new inventory's default selection so the last
            // page shows the extension; this also needs the constructor to have selected a
            // station.
            inventory2.SelectedPatientPanelInstance.ActiveToModified = DateTime.UtcNow.AddDays(100);
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory2,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("extendActiveToDistributor", language), "4/4",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(1220, 730, 45, "1", _dialogService.GetText("extendActiveToDistributor42", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("extendActiveToDistributor41", language)) },
                new List<IText>(), new List<IText>(), panelName));

        }

        /// <summary>
        /// Four pages for buying extra modules for an existing station, working on the second
        /// inventory entry throughout.
        /// </summary>
        private void BuyNewModulesDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("buyNewModulesDistributor", language), pageNumber++, TOCLevels.Second);
            var clients = new ClientsViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.ClientsView", "DistributorViews/ClientsView.xaml", clients,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyNewModulesDistributor", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(500, 150, 45, "1", _dialogService.GetText("buyNewModulesDistributor12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyNewModulesDistributor11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var inventory = new AdminInventoryViewModel();
            // Index 1 needs the default inventory to hold at least two stations; with fewer, the
            // list indexer throws.
            inventory.SelectedPatientPanelInstance = inventory.InventoryPatientPanelInstances[1];
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyNewModulesDistributor", language), "2/4",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(520, 100, 45, "1", _dialogService.GetText("buyNewModulesDistributor22", language)),
                    new ScreenshotAnnotation(1215, 210, 135, "2", _dialogService.GetText("buyNewModulesDistributor23", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyNewModulesDistributor21", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var selector = new ModuleSelectorViewModel();
            // Removes from the selector every module the selected station already has, matching by
            // Id. The matches are copied with ToList first, so removing them does not change the
            // collection while it is being enumerated.
            foreach (var item in selector.Model.AvailableModules.Where(item => 
            inventory.SelectedPatientPanelInstance.Modules.Select(module => module.Id).Contains(item.Id)).ToList())
            {
                selector.Model.AvailableModules.Remove(item);
            }
            // Gait and Hands are the modules bought in this scenario; the same list is used below
            // to add them to the follow-up inventory.
            var modulesToSelect = new int[] { (int)PanelModuleTypes.GaitModule, (int)PanelModuleTypes.HandsModule }.ToList();
            // Ticks Gait and Hands if they are still offered; a module the station already owns
            // was removed above and so stays unticked.
            foreach (var item in selector.Model.AvailableModules)
            {
                if (new int[] { (int)PanelModuleTypes.GaitModule, (int)PanelModuleTypes.HandsModule}.Contains(item.Id))
                {
                    item.IsSelected = true;
                }
            }
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.SharedViews.ModuleSelectorView", "SharedViews/ModuleSelectorView.xaml", selector,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyNewModulesDistributor", language), "3/4",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(250, 140, 45, "1", _dialogService.GetText("buyNewModulesDistributor32", language)),
                    new ScreenshotAnnotation(1220, 730, 45, "2", _dialogService.GetText("buyNewModulesDistributor33", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyNewModulesDistributor31", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            // A new inventory receives the bought modules on its second station before that
            // station is selected, so the final page shows them as added.
            var inventory2 = new AdminInventoryViewModel();
            foreach (var module in modulesToSelect)
            {
                inventory2.InventoryPatientPanelInstances[1].AddNewModule(module, false, "d");
            }
            inventory2.SelectedPatientPanelInstance = inventory2.InventoryPatientPanelInstances[1];
            var orderedProducts = inventory2.OrderedProducts;
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory2,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyNewModulesDistributor", language), "4/4",
                new List<ScreenshotAnnotation>  { new ScreenshotAnnotation(1230, 730, 45, "1", _dialogService.GetText("buyNewModulesDistributor42", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyNewModulesDistributor41", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// Three pages for buying home therapy time: clients list, inventory with no station
        /// selected, and the same screen with 200 days ordered.
        /// </summary>
        private void BuyHomeTherapyDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("buyHomeTherapyTimeDistributor", language), pageNumber++, TOCLevels.Second);
            var clients = new ClientsViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.ClientsView", "DistributorViews/ClientsView.xaml", clients,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyHomeTherapyTimeDistributor", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(500, 150, 45, "1", _dialogService.GetText("buyHomeTherapyTimeDistributor12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyHomeTherapyTimeDistributor11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var inventory = new AdminInventoryViewModel();
            // Clears the selection, as on the station-purchase pages, so no station is chosen on
            // this screen.
            inventory.SelectedPatientPanelInstance = null;
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyHomeTherapyTimeDistributor", language), "2/3",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(200, 400, 135, "1", _dialogService.GetText("buyHomeTherapyTimeDistributor22", language)),
                    new ScreenshotAnnotation(200, 730, 45, "2", _dialogService.GetText("buyHomeTherapyTimeDistributor23", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyHomeTherapyTimeDistributor21", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var inventory2 = new AdminInventoryViewModel();
            inventory2.SelectedPatientPanelInstance = null;
            // Only the final screen gets the 200 ordered days; the previous page keeps the
            // constructor's default value.
            inventory2.OrderedHomeTherapyDays = 200;
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminInventoryView", "SharedViews/AdminInventoryView.xaml", inventory2,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("buyHomeTherapyTimeDistributor", language), "3/3",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(1150, 730, 315, "1", _dialogService.GetText("buyHomeTherapyTimeDistributor32", language)),
                    new ScreenshotAnnotation(1230, 730, 45, "2", _dialogService.GetText("buyHomeTherapyTimeDistributor33", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("buyHomeTherapyTimeDistributor31", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// Two pages, the distributor dashboard and then the distributor inventory view, each with
        /// a default-constructed view model.
        /// </summary>
        private void ManageInventoryDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("manageInventory", language), pageNumber++, TOCLevels.Second);
            var dashboard = new DistributorDashboardViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminViews.DistributorDashboardView", "DistributorViews/DistributorDashboardView.xaml", dashboard,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("manageInventory", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(1000, 200, 45, "1", _dialogService.GetText("manageInventory12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("manageInventory11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var distributorInventory = new DistributorInventoryViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorInventoryView", "DistributorViews/DistributorInventoryView.xaml", distributorInventory,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("manageInventory", language), "2/3",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(920, 143, 30, "1", _dialogService.GetText("manageInventory22", language)),
                    new ScreenshotAnnotation(1220, 720, 45, "2", _dialogService.GetText("manageInventory23", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("manageInventory21", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// A single dashboard page. The counter advances only through the contents entry, so the
        /// next section starts exactly one page later.
        /// </summary>
        private void SetPricingDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("setPricingDistributor", language), pageNumber++, TOCLevels.Second);
            var dashboard = new DistributorDashboardViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminViews.DistributorDashboardView", "DistributorViews/DistributorDashboardView.xaml", dashboard,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("setPricingDistributor", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(1050, 260, 90, "1", _dialogService.GetText("setPricingDistributor12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("setPricingDistributor11", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }

        /// <summary>
        /// Two pages: the dashboard, then an orders screen filled with three fixed sample orders
        /// instead of whatever the view model loads itself.
        /// </summary>
        private void MarkOrderCompletedDistributor(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("markClientsOrderAsCompleted", language), pageNumber++, TOCLevels.Second);
            var dashboard = new DistributorDashboardViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminViews.DistributorDashboardView", "DistributorViews/DistributorDashboardView.xaml", dashboard,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("markClientsOrderAsCompleted", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(650, 270, 180, "1", _dialogService.GetText("markClientsOrderAsCompleted12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("markClientsOrderAsCompleted11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            pageNumber++;

            var orders = new OrdersViewModel();
            // Sample orders are timestamped relative to DateTime.Now in local time, unlike the UTC
            // dates in the station sections. Their statuses start as Completed, Paid and Rejected,
            // with OrderIds 2, 3 and 4, and each carries an XML order body as a literal string.
            var existingOrders = new Order() { ClientId = "3", ClientType = UserType.Client, Created = DateTime.Now.AddDays(-10),
                LastStatusChanged = DateTime.Now.AddDays(-2).AddHours(-2).AddMinutes(30), OrderId = 2, Status = OrderStatus.Completed, 
                VendorId = "1", VendorType = UserType.Distributor, xOrderBody = "<Order VendorType=\"Distributor\" VendorId=\"1\" ClientType=\"Admin\" ClientId=\"1\" SellerName=\"GREGORY HOUSE\" SellerId=\"1\" ClientName=\"New York Hospital\">\r\n" +
                "                <Product Id=\"2\" UnitPrice=\"1\" Currency=\"PLN\" Type=\"Online\" Name=\"Home therapy time\" Discount=\"0\">\r\n                <Targets>\r\n" +
                "                    <Admin Quantity=\"30\" />\r\n                </Targets>\r\n            </Product>\r\n            </Order>"};
            var existingOrders2 = new Order()
            {
                ClientId = "4",
                ClientType = UserType.Client,
                Created = DateTime.Now.AddDays(-15),
                LastStatusChanged = DateTime.Now.AddDays(-1).AddHours(1).AddMinutes(13),
                OrderId = 3,
                Status = OrderStatus.Paid,
                VendorId = "1",
                VendorType = UserType.Distributor,
                xOrderBody = "<Order VendorType=\"Distributor\" VendorId=\"1\" ClientType=\"Admin\" ClientId=\"1\" SellerName=\"GREGORY HOUSE\" SellerId=\"1\" ClientName=\"Tokio Hospital\">\r\n" +
                "                <Product Id=\"3\" UnitPrice=\"1\" Currency=\"PLN\" Type=\"Online\" Name=\"Kinect Base Pack\" Discount=\"0\">\r\n                <Targets>\r\n" +
                "                    <PPI GlobalId=\"49bc2aa0 - 30f0 - 4e75 - 8db9 - 39888a8b8607\" Quantity=\"42\" />\r\n                </Targets>\r\n            </Product>\r\n            </Order>"
            };
            var existingOrders3 = new Order() { ClientId = "4", ClientType = UserType.Client, Created = DateTime.Now.AddDays(-17),
                LastStatusChanged = DateTime.Now.AddDays(-1).AddMinutes(5), OrderId = 4, Status = OrderStatus.Rejected,
                VendorId = "1", VendorType = UserType.Distributor, xOrderBody = "<Order VendorType=\"Distributor\" VendorId=\"1\" ClientType=\"Admin\" ClientId=\"1\" SellerName=\"GREGORY HOUSE\" SellerId=\"1\" ClientName=\"New York Hospital\">\r\n" +
                "                <Product Id=\"2\" UnitPrice=\"1\" Currency=\"PLN\" Type=\"Online\" Name=\"Home therapy time\" Discount=\"0\">\r\n                <Targets>\r\n" +
                "                    <Admin Quantity=\"30\" />\r\n                </Targets>\r\n            </Product>\r\n            </Order>" };
            // Replaces the model and the order collection with fixed values, so the screen lists
            // exactly the three samples.
            orders.Model = new OrdersModel("1", UserType.Client, "1", UserType.Distributor, OrderStatus.Unknown, false);
            orders.Orders = new System.Collections.ObjectModel.ObservableCollection<Order>();
            orders.Orders.Add(existingOrders);
            orders.Orders.Add(existingOrders2);
            orders.Orders.Add(existingOrders3);
            // Selects the first Paid order, the second sample with OrderId 3. This runs before the
            // loop below, but the result would be the same afterwards, because the earlier
            // Completed order is never changed to Paid.
            orders.SelectedOrder = orders.Orders.Where(o => o.Status == OrderStatus.Paid).FirstOrDefault();
            // Every order that is not Completed becomes Paid, so the Rejected sample with OrderId
            // 4 is also shown as Paid, leaving one Completed and two Paid orders.
            foreach (var order in orders.Orders)
            {
                if (order.Status != OrderStatus.Completed)
                    order.Status = OrderStatus.Paid;
            }
            // Enables order confirmation on the model, and the page below is given the "Default"
            // visual state as its last argument.
            orders.Model.IsAllowedToConfirmOrders = true;
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.OrdersView", "SharedViews/OrdersView.xaml", orders,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("markClientsOrderAsCompleted", language), "2/2",
                new List<ScreenshotAnnotation>
                {
                    new ScreenshotAnnotation(270, 105, 45, "1", _dialogService.GetText("markClientsOrderAsCompleted22", language)),
                    new ScreenshotAnnotation(630, 150, 135, "2", _dialogService.GetText("markClientsOrderAsCompleted23", language)),
                    new ScreenshotAnnotation(1150, 730, 315, "3", _dialogService.GetText("markClientsOrderAsCompleted24", language))
                },
                new List<IText> { new TextParagraph(_dialogService.GetText("markClientsOrderAsCompleted21", language)) },
                new List<IText>(), new List<IText>(), panelName, "Default"));
        }

        /// <summary>
        /// Two pages for handling the USB protection key: the dashboard, then the clients list,
        /// each with one annotation.
        /// </summary>
        private void ManageUSBProtectionKey(string language, List<IBrochurePagePrintOutModel> pages, TableOfContent tableOfContent, ref int pageNumber, string panelName)
        {
            tableOfContent.Add(_dialogService.GetText("manageUSBProtectionKey", language), pageNumber++, TOCLevels.Second);
            var dashboard = new DistributorDashboardViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.AdminViews.DistributorDashboardView", "DistributorViews/DistributorDashboardView.xaml", dashboard,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("manageUSBProtectionKey", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(400, 200, 45, "1", _dialogService.GetText("manageUSBProtectionKey12", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("manageUSBProtectionKey11", language)) },
                new List<IText>(), new List<IText>(), panelName));
            // Counts the clients page before it is added, completing the last section at page 30.
            pageNumber++;

            var clients = new ClientsViewModel();
            pages.Add(new BrochureScreenWithAnnotationsModel("Evvanor.VR.AppTherapist.DistributorViews.ClientsView", "DistributorViews/ClientsView.xaml", clients,
                _dialogService.GetText("scenarios", language), _dialogService.GetText("manageUSBProtectionKey", language), "1/2",
                new List<ScreenshotAnnotation> { new ScreenshotAnnotation(450, 300, 135, "1", _dialogService.GetText("manageUSBProtectionKey22", language)) },
                new List<IText> { new TextParagraph(_dialogService.GetText("manageUSBProtectionKey21", language)) },
                new List<IText>(), new List<IText>(), panelName));
        }
    }
}
