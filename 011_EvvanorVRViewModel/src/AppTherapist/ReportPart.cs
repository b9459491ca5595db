/*
 * Pairs one GammaPartType with a show flag, one entry per phase summary in the multitest
 * configurator. Both values can be changed after construction.
 */
namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPart
    {

        private GammaPartType _part;
        private bool _showPart;

        public ReportPart(GammaPartType part, bool showPart)
        {
            _part = part;
            _showPart = showPart;
        }

        public GammaPartType Part
        {
            get
            {
                return _part;
            }

            set
            {
                _part = value;
            }
        }

        public bool ShowPart
        {
            get
            {
                return _showPart;
            }

            set
            {
                _showPart = value;
            }
        }
        /// <summary>
        /// Enum ToString gives the member name, or the numeric value as text when _part holds an
        /// undefined value.
        /// </summary>
        public string PartName
        {
            get
            {
                return _part.ToString();
            }            
        }

    }
}
