/*
 * Observable on/off toggle for one control-mode tag. ControlModePresenter.Get hides every mode
 * whose Tags contain the Id of an unselected filter.
 */
using GalaSoft.MvvmLight;
using System.IO;

namespace Evvanor.VR.WorkoutGeneratorCode
{
    public class ControlModesFilter : ObservableObject
    {
        private string _id;
        private bool _isSelected;

        public ControlModesFilter(string id, bool isSelected = false)
        {
            _id = id;
            _isSelected = isSelected;
        }

        public string Id
        {
            get { return _id; }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// The path is resolved against the process's current directory, two levels up, with the
        /// file named after the id. For an id "a", this gives the absolute form of
        /// ../../Img/ControlModesFilters/a.png.
        /// </summary>
        public string LogoPath { get { return Path.GetFullPath("../../Img/ControlModesFilters/" + _id + ".png"); } }
        public string AsString { get { return ToString(); } }

        /// <summary>
        /// The id of the ControlModeFilter as used in automated test configuration
        /// </summary>
        /// <returns> A string used in automated test configuration</returns>
        public override string ToString()
        {
            return $"ControlModeFilter_{_id}";
        }
    }
}
