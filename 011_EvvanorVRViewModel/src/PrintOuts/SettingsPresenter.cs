/*
 * Pairs a screenshot path with the TherapeuticTaskFactory whose settings it shows;
 * BrochureScreenShootsPrintOutModel keeps a list of these for its page.
 */
using Evvanor.VR.ViewModel.Helpers;

namespace Evvanor.VR.ViewModel
{
    public class SettingsPresenter
    {
        #region Private Members
        private string _screenShootPath;
        private TherapeuticTaskFactory _ttf;
        #endregion

        #region Constructor
        public SettingsPresenter(string screenShootPath, TherapeuticTaskFactory ttf)
        {
            // Both values are stored as given, with no null check, and neither can change after
            // construction.
            this._screenShootPath = screenShootPath;
            this._ttf = ttf;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// The screen shoot path.
        /// </summary>
        public string ScreenShootPath
        {
            get
            {
                return this._screenShootPath;
            }
        }

        /// <summary>
        /// The therapeutic task factory with the settings.
        /// </summary>
        public TherapeuticTaskFactory Ttf
        {
            get
            {
                return this._ttf;
            }
        }
        #endregion
    }
}
