/*
 * Wraps one threshold choice as a bindable item: the value it shows and whether it is selected,
 * with each setter raising a change notification for the view.
 */
using Evvanor.Common.Utility;

namespace Evvanor.VR.ViewModel.AppTherapist
{
    public class ReportPatientThresholdButton : GalaSoft.MvvmLight.ObservableObject
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private RoundedValueWithUnit _thresholdValue;

        public RoundedValueWithUnit ThresholdValue
        {
            get => _thresholdValue;
            set
            {
                _thresholdValue = value;
                RaisePropertyChanged("ThresholdValue");
            }
        }

        public ReportPatientThresholdButton(RoundedValueWithUnit thresholdValue)
        {
            ThresholdValue = thresholdValue;
        }

        /// <summary>
        /// Produces a label made of THRESHOLD_OPTION_ and the value's ValueToShow text, so
        /// ThresholdValue must be non-null when this is called.
        /// </summary>
        public override string ToString()
        {
            return $"THRESHOLD_OPTION_{ThresholdValue.ValueToShow}";
        }
    }
}
