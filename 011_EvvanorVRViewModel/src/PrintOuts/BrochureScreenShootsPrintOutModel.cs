/*
 * Holds the data for one printed brochure page that shows a task's settings next to screenshots:
 * task name, category and id, a list of SettingsPresenter entries, translated settings text and a
 * page number. Every value is fixed at construction except PageNumber. The logo paths are computed
 * on each read rather than stored.
 */
using Evvanor.Common.Utility;
using System.Collections.Generic;
using System.IO;

namespace Evvanor.VR.ViewModel
{
    public class BrochureScreenShootsPrintOutModel : IBrochurePagePrintOutModel
    {
        #region Private Members
        private List<SettingsPresenter> _settingsPresenter;
        private string _settingsText;
        private int _pageNumber;
        private string _taskName;
        private string _taskCategory;
        private int _taskID;
        #endregion

        #region Constructor
        public BrochureScreenShootsPrintOutModel(string taskName, int taskID, string taskCategory, List<SettingsPresenter> presenter, int pageNumber, string translatedText)
        {
            this._taskName = taskName;
            this._taskCategory = taskCategory;
            this._taskID = taskID;
            this._pageNumber = pageNumber;
            // The list is kept by reference, not copied, so later changes the caller makes to it
            // show on this page.
            this._settingsPresenter = presenter;
            this._settingsText = translatedText;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Task logo path.
        /// </summary>
        public string TaskLogoPath
        {
            get
            {
                return PathProvider.GetTherapeuticTaskLogoPath(this._taskID);
            }
        }

        /// <summary>
        /// Task name.
        /// </summary>
        public string TaskName
        {
            get
            {
                // Upper-cased on every read; a null name passed to the constructor makes this
                // getter throw.
                return this._taskName.ToUpper();
            }
        }

        /// <summary>
        /// Task category.
        /// </summary>
        public string TaskCategory
        {
            get
            {
                // Upper-cased on every read in the same way as TaskName, so a null category also
                // throws here.
                return this._taskCategory.ToUpper();
            }
        }

        /// <summary>
        /// The settings and the screen shoot.
        /// </summary>
        public List<SettingsPresenter> SettingsPresenter
        {
            get
            {
                return this._settingsPresenter;
            }
        }

        /// <summary>
        /// The settings in a string with the corresponding language.
        /// </summary>
        public string SettingsText
        {
            get
            {
                return this._settingsText;
            }
        }

        /// <summary>
        /// Vast logo absolute path
        /// </summary>
        public string VastLogoPath
        {
            get
            {
                // Path.GetFullPath resolves the relative path against the process's current
                // directory, two folders up, so the result depends on where the application is
                // started.
                return Path.GetFullPath("../../Img/Others/VastLogo.png");
            }
        }

        /// <summary>
        /// The page number.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return this._pageNumber;
            }
            set
            {
                // This is the only settable member, so a page can be renumbered after it is
                // created.
                this._pageNumber = value;
            }
        }

        #endregion
    }
}
