/*
 * Describes one screen to capture: the class name, XAML path, view model, visual state, popup and
 * error-triangle flags, subscription message, sandbox flag and model name and parameter.
 */
using Evvanor.VR.Contracts;
using System;

namespace Evvanor.VR.ViewModel
{
    public class ScreenShotPage
    {
        public string XamlPath { get; set; }
        public IViewModel ViewModel { get; set; }
        public string VisualState { get; set; }
        public string ClassName { get; set; }
        public bool IsSettingPopupVisible { get; set; }
        public bool IsErrorTriangleVisible { get; set; }
        public string SubscriptionInfoMessage { get; set; }
        /// <summary>
        /// This is true only for a non-null, non-empty message, so the default "" from the
        /// constructor counts as no subscription.
        /// </summary>
        public bool IsThereAnySubscription => !String.IsNullOrEmpty(SubscriptionInfoMessage);
        public bool IsSandbox { get; set; }
        public string ModelName { get; set; }
        public string ModelParameter { get; set; }

        /// <summary>
        /// The parameterless constructor leaves the strings null and the flags false, so that
        /// callers can fill in the properties with an object initializer.
        /// </summary>
        public ScreenShotPage() { }

        /// <summary>
        /// IsSandbox, ModelName and ModelParameter are not set here and can only be set through
        /// their properties.
        /// </summary>
        public ScreenShotPage(string className, string xamlPath, IViewModel viewModel, 
                              string visualState = "", bool isSettingPopupVisible = false,
                              bool showTriangleErrors = false, string subscriptionInfoMessage = "")
        {
            ClassName = className;
            XamlPath = xamlPath;
            ViewModel = viewModel;
            VisualState = visualState;
            IsSettingPopupVisible = isSettingPopupVisible;
            IsErrorTriangleVisible = showTriangleErrors;
            SubscriptionInfoMessage = subscriptionInfoMessage;
        }
    }
}
