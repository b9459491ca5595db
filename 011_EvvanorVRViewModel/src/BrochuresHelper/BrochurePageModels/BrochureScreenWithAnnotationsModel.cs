using System.Collections.Generic;
using Evvanor.VR.Contracts;

namespace Evvanor.VR.ViewModel
{
    /// <summary>
    /// One brochure page: a screen (view model rendered through its XAML) or an image with numbered annotations,
    /// under the page title, with text sections above, beside and below it.
    /// </summary>
    public class BrochureScreenWithAnnotationsModel : IBrochurePagePrintOutModel
    {
        public BrochureScreenWithAnnotationsModel(string className, string xamlPath, IViewModel viewModel,
            string title, string subTitle, string stepInfo, List<ScreenshotAnnotation> annotations,
            List<IText> topSection, List<IText> mediaSection, List<IText> bottomSection,
            string panelName, string visualState, bool isSettingPopupVisible, bool isErrorTriangleVisible,
            ScreenShotPage screenShotPage)
        {
            ClassName = className;
            XamlPath = xamlPath;
            ViewModel = viewModel;
            Title = title;
            SubTitle = subTitle;
            StepInfo = stepInfo;
            Annotations = annotations;
            TopSection = topSection;
            MediaSection = mediaSection;
            BottomSection = bottomSection;
            PanelName = panelName;
            VisualState = visualState;
            IsSettingPopupVisible = isSettingPopupVisible;
            IsErrorTriangleVisible = isErrorTriangleVisible;
            ScreenShotPage = screenShotPage;
        }

        public BrochureScreenWithAnnotationsModel(string className, string xamlPath, IViewModel viewModel,
            string title, string subTitle, string stepInfo, List<ScreenshotAnnotation> annotations,
            List<IText> topSection, List<IText> mediaSection, List<IText> bottomSection,
            string panelName, string visualState = "")
            : this(className, xamlPath, viewModel, title, subTitle, stepInfo, annotations,
                topSection, mediaSection, bottomSection, panelName, visualState, false, false, null)
        {
        }

        public int PageNumber { get; set; }

        public string ClassName { get; }
        public string XamlPath { get; }
        public IViewModel ViewModel { get; }
        public string Title { get; }
        public string SubTitle { get; }
        public string StepInfo { get; }
        public List<ScreenshotAnnotation> Annotations { get; }
        public List<IText> TopSection { get; }
        public List<IText> MediaSection { get; }
        public List<IText> BottomSection { get; }
        public string PanelName { get; }
        public string VisualState { get; }
        public bool IsSettingPopupVisible { get; }
        public bool IsErrorTriangleVisible { get; }
        public ScreenShotPage ScreenShotPage { get; }
    }
}
