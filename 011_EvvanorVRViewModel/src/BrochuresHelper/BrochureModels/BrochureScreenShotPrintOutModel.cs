/*
 * Base for brochures made of screenshot, text and image pages. Callers declare sections with
 * AddSection and then add pages, and the class tracks the current section titles so that each page
 * gets a title, a subtitle and a step counter such as "2/3" for sections that span several pages.
 * AddSection records a TOC entry at the current PageNumber, and AddPage assigns that number to the
 * next page before incrementing it. Texts are translated through the dialog service unless they
 * start with '#', and images resolve to per-language files with an English fallback. Derived
 * classes supply the panel type, image folder, brochure object and page-generating routine.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Linq;
using Evvanor.Common.Services;
using Evvanor.VR.Contracts;
using Evvanor.VR.ViewModel.Helpers;
using Evvanor.VR.ViewModel.PrintOuts.BrochuresPrintOutModels.BrochureFromXmlProviders;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.ViewModel
{
    public abstract class BrochureScreenShotPrintOutModel : BrochureWithTOCPrintOutModel
    {
        #region Fields

        protected IDialogService _dialogService;
        protected ISharedService _sharedService;

        /// <summary>
        /// Latest title at each TOC level, already translated; deeper levels use these to build
        /// page titles, and BrochureFromXml reuses them.
        /// </summary>
        protected string _currentFirstSectionTitle;
        protected string _currentSecondSectionTitle;
        protected string _currentThirdSectionTitle;

        /// <summary>
        /// Title and subtitle given to every page created until the next section is added.
        /// </summary>
        protected string _currentPageTitle;
        protected string _currentPageSubtitle;

        /// <summary>
        /// One-based position within the current section, and the page count that AddSection's
        /// noPage declared for it.
        /// </summary>
        protected int _currentSectionPage;
        protected int _noSectionPages;
        #endregion

        protected abstract UserType _panelName { get; }
        protected abstract string PathToImageFolder { get; }

        public abstract void GenerateBrochurePages();
        protected abstract Brochure CreateBrochure();

        protected IDialogService dialogService
        {
            get
            {
                return _dialogService;
            }
        }

        protected string _multiPageCounter
        {
            get
            {
                // For example, with noPage 3, after one page has been added this reads "2/3".
                return string.Format("{0}/{1}", _currentSectionPage, _noSectionPages);
            }
        }

        public string PanelName
        {
            get
            {
                // The string form of _panelName, lower-cased, with "Panel" appended; a value whose
                // string is "Admin" gives "adminPanel".
                return _panelName.ToString().ToLower() + "Panel";
            }
        }
        /// <summary>
        /// Number the next added page will receive; it starts at the int default of 0, and AddPage
        /// increments it.
        /// </summary>
        public int PageNumber { get; protected set; }

        protected BrochureScreenShotPrintOutModel()
        {
        }

        public BrochureScreenShotPrintOutModel(string language
            , IDialogService dialogService
            , ISharedService sharedService
            , Brochure brochure
            , XElement xBrochuresData)
        {
            _language = language;
            _dialogService = dialogService;
            _sharedService = sharedService;
            _xBrochuresData = xBrochuresData;
            _brochure = brochure;
            // When no brochure is passed, the derived class's CreateBrochure supplies one.
            if (_brochure == null)
            {
                _brochure = CreateBrochure();
            }
        }

        #region Overrides

        public virtual TextImage GetImageForBrochure(string imageName)
        {
            return new TextImage("", PathToImageByLanguage(imageName));
        }

        public virtual string GetBrochureText(string text)
        {
            // A leading '#' marks literal text that is not translated. Replace removes every '#',
            // not only the first, so "#Step #2" becomes "Step 2". text must not be null.
            if (text.StartsWith("#"))
            {
                return text.Replace("#", "");
            }
            return _dialogService.GetText(text, _language);
        }

        public virtual string StandardLinkToPageDescription(int pageNumber)
        {
            // The translated entry is used as a format string, with the page number as {0}.
            return string.Format(GetBrochureText("standardLinkDescription"), pageNumber.ToString());
        }

        public virtual void AddSection(string sectionName, TOCLevels level, int noPage = 1, bool skipTranslation = false)
        {
            // The name is translated or unescaped before both the TOC and the page titles use it.
            sectionName = GetBrochureText(sectionName);
            // The entry points at PageNumber, which is the number the section's first page will
            // get.
            AddSectionToTOC(sectionName, level, PageNumber);
            EnsurePageTitles(sectionName, level);
            // Resets the step counter so the next page shows 1/noPage.
            _noSectionPages = noPage;
            _currentSectionPage = 1;
        }

        public virtual void InsertTitlePage(string brochureName, string softwareVersion)
        {
            var softwareVersionTranslated = string.Format("{0}: {1}", GetBrochureText("softwareVersion"), softwareVersion);
            var firstPage = new BrochureTitlePrintOutModel(GetBrochureText(brochureName), softwareVersionTranslated, 0);
            // Placed in front of all existing pages with page number 0; PageNumber is not
            // advanced.
            Pages.Insert(0, firstPage);
        }

        public virtual void AddTextPage(List<IText> topSection = null, List<IText> mediaSection = null, List<IText> bottomSection = null)
        {
            var page = CreateTextPage(topSection, mediaSection, bottomSection);
            AddPage(page);
        }

        public virtual void AddImagePage(List<ScreenshotAnnotation> annotations = null,
            List<IText> imageSection = null,
            List<IText> topSection = null,
            List<IText> bottomSection = null)
        {
            // imageSection is passed in the media position, so the images end up in the page's
            // media section.
            var page = CreateImagePage(annotations, topSection, imageSection, bottomSection);
            AddPage(page);
        }

        public virtual void AddScreenShotPage(ScreenShotPage screenShotPage, List<ScreenshotAnnotation> annotations = null,
            List<IText> topSection = null,
            List<IText> mediaSection = null,
            List<IText> bottomSection = null)
        {
            var page = CreateScreenShotPage(screenShotPage, annotations, topSection, mediaSection, bottomSection);
            AddPage(page);
        }

        #endregion

        #region Methods

        protected virtual string PathToImageByLanguage(string imageName)
        {
            // For example, language "de" and "menu.png" first try PathToImageFolder +
            // "de_menu.png", then PathToImageFolder + "/en_menu.png".
            var name = Language + "_" + imageName;
            var path = Path.GetFullPath(PathToImageFolder + name);
            if (!File.Exists(path))
            {
                path = Path.GetFullPath(PathToImageFolder + "/en_" + imageName);
            }
            if (!File.Exists(path))
            {
                // When the image is missing in both languages this throws, reporting the English
                // path that was tried last.
                throw new ArgumentException(string.Format("Image {0} doesn't exist (path: {1})", imageName, path));
            }
            return path;
        }

        protected string GetApplicationText(string text)
        {
            // Unlike GetBrochureText, null or empty input gives an empty string, and no '#'
            // handling is applied.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return _dialogService.GetText(text, _language);
        }

        protected void EnsurePageTitles(string sectionName, TOCLevels level)
        {
            // Levels outside First to Third fall through without changing any title.
            switch (level)
            {
                case TOCLevels.First:
                    FirstSectionAdded(sectionName);
                    break;

                case TOCLevels.Second:
                    SecondSectionAdded(sectionName);
                    break;

                case TOCLevels.Third:
                    ThirdSectionAdded(sectionName);
                    break;
            }
        }

        private void FirstSectionAdded(string sectionName)
        {
            _currentFirstSectionTitle = sectionName;
            // The subtitle is left as an earlier section set it.
            _currentPageTitle = _currentFirstSectionTitle;
        }

        private void SecondSectionAdded(string sectionName)
        {
            _currentSecondSectionTitle = sectionName;
            _currentPageTitle = _currentFirstSectionTitle;
            _currentPageSubtitle = _currentSecondSectionTitle;
        }

        private void ThirdSectionAdded(string sectionName)
        {
            _currentThirdSectionTitle = sectionName;
            // For example, first "Setup", second "Network" and third "Wi-Fi" give the title
            // "Setup: Network" and the subtitle "Wi-Fi".
            _currentPageTitle = _currentFirstSectionTitle + ": " + _currentSecondSectionTitle;
            _currentPageSubtitle = _currentThirdSectionTitle;
        }

        protected BrochureScreenWithAnnotationsModel CreateTextPage(List<IText> topSection = null,
            List<IText> mediaSection = null,
            List<IText> bottomSection = null)
        {
            // Text and image pages carry no class name, XAML path or view model.
            return CreatePanelBrochureScreenWithAnnotationsPage("", "", null, null, topSection, mediaSection, bottomSection);
        }

        protected BrochureScreenWithAnnotationsModel CreateImagePage(List<ScreenshotAnnotation> annotations = null,
            List<IText> topSection = null, List<IText> mediaSection = null, List<IText> bottomSection = null)
        {
            return CreatePanelBrochureScreenWithAnnotationsPage("", "", null, annotations, topSection, mediaSection, bottomSection);
        }

        protected BrochureScreenWithAnnotationsModel CreateScreenShotPage(ScreenShotPage screenShotPage, List<ScreenshotAnnotation> annotations = null,
            List<IText> topSection = null,
            List<IText> mediaSection = null,
            List<IText> bottomSection = null)
        {
            return CreatePanelBrochureScreenWithAnnotationsPage(screenShotPage.ClassName, screenShotPage.XamlPath, screenShotPage.ViewModel, annotations, topSection, mediaSection, bottomSection,
                screenShotPage.VisualState, screenShotPage.IsSettingPopupVisible, screenShotPage.IsErrorTriangleVisible, screenShotPage);
        }


        protected BrochureScreenWithAnnotationsModel CreatePanelBrochureScreenWithAnnotationsPage(string className, string xamlPath, IViewModel viewModel,
            List<ScreenshotAnnotation> annotations = null, List<IText> topSection = null, List<IText> mediaSection = null, List<IText> bottomSection = null,
            string visualState = "", bool isSettingPopupVisible = false, bool isErrorTriangleVisible = false, ScreenShotPage screenshotPage = null)
        {
            var stepInfo = "";
            // Step info is shown only for sections declared with more than one page; otherwise it
            // stays empty.
            if (_noSectionPages > 1)
            {
                stepInfo = _multiPageCounter;
            }
            return CreateBrochureScreenWithAnnotationsPage(className, xamlPath, viewModel,
                _currentPageTitle, _currentPageSubtitle, stepInfo, annotations, topSection, mediaSection, bottomSection,
                PanelName, visualState, isSettingPopupVisible, isErrorTriangleVisible, screenshotPage);
        }

        protected void AddPage(IBrochurePagePrintOutModel page)
        {
            // Numbers are assigned in the order pages are added.
            page.PageNumber = PageNumber;
            Pages.Add(page);
            PageNumber += 1;

            // The step counter moves only for multi-page sections, so single-page sections show no
            // step info.
            if (_noSectionPages > 1)
            {
                _currentSectionPage++;
            }
        }

        protected void AddPages(List<BrochureScreenWithAnnotationsModel> pages)
        {
            foreach (var page in pages)
            {
                AddPage(page);
            }
        }
        #endregion

        private BrochureScreenWithAnnotationsModel CreateBrochureScreenWithAnnotationsPage(string className, string xamlPath, IViewModel viewModel,
          string title, string subTitle, string stepInfo,
          List<ScreenshotAnnotation> annotations = null, List<IText> topSection = null, List<IText> mediaSection = null, List<IText> bottomSection = null,
          string panelName = "", string visualState = "", bool isSettingPopupVisible = false, bool isErrorTriangleVisible = false, ScreenShotPage screenshotPage = null)
        {
            // Null lists become empty ones, so the page model always receives non-null
            // collections.
            annotations = annotations ?? new List<ScreenshotAnnotation>();
            topSection = topSection ?? new List<IText>();
            mediaSection = mediaSection ?? new List<IText>();
            bottomSection = bottomSection ?? new List<IText>();
            var model = new BrochureScreenWithAnnotationsModel(className, xamlPath, viewModel, title, subTitle, stepInfo, annotations,
                topSection, mediaSection, bottomSection,
                panelName, visualState, isSettingPopupVisible, isErrorTriangleVisible, screenshotPage);
            return model;
        }
    }
}
