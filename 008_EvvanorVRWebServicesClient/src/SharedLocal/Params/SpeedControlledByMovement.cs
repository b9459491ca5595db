/*
 * SpeedControlledByMovement describes speed driven by movement. It holds a control mode, a
 * ProtectedRange with Min and Max inside a fixed 0–100 percent span, and a maximum speed bounded
 * by the task. The read-only forwarding properties mirror ControlModeInfo. Every change made
 * through the ControlModeInfo setter or through AssignValues raises notifications for all of them
 * together. Initialize reads the control mode, Range and MaxSpeed child elements.
 * SerializeAsContent writes them back as MaxSpeed, then control mode, then Range, with the range
 * bounds rounded to integers.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class SpeedControlledByMovement : ObservableObject
    {
        /// <summary>
        /// Fixed outer span for Range, in percent. Both constructors give Range these bounds.
        /// </summary>
        private static int _minRange = 0;
        private static int _maxRange = 100;
        private static string _rangeUnit = "%";

        public static string RangeXElementName = "Range";
        public static string RangeMinXElementName = "Min";
        public static string RangeMaxXElementName = "Max";

        public static string MaxSpeedXElementName = "MaxSpeed";

        private ProtectedRange _range;
        private ControlModeInfo _controlModeInfo;
        private SpeedValueLimitedByTask _maxSpeed;

        /// <summary>
        /// The parameterless form has no parent task. ParamSpeed's constructor and Clone start from
        /// it and then overwrite the members.
        /// </summary>
        public SpeedControlledByMovement()
        {
            ControlModeInfo = new ControlModeInfo();
            Range = new ProtectedRange()
            {
                MaxRange = _maxRange,
                MinRange = _minRange,
                Unit = _rangeUnit
            };
            MaxSpeed = new SpeedValueLimitedByTask();
        }

        /// <summary>
        /// parent must be non-null, because its Id bounds MaxSpeed.
        /// </summary>
        public SpeedControlledByMovement(int controlModeId, TherapeuticTask parent, double min, double max, double maxSpeed)
        {
            ControlModeInfo = new ControlModeInfo(controlModeId, parent);
            Range = new ProtectedRange()
            {
                Min = min,
                Max = max,
                MaxRange = _maxRange,
                MinRange = _minRange,
                Unit = _rangeUnit
            };
            MaxSpeed = new SpeedValueLimitedByTask(parent.Id, maxSpeed);
        }

        public string ImgPath => ControlModeInfo.ImgPath;

        public int ControlModeId => ControlModeInfo.ControlModeId;

        public bool IsHorizontal => ControlModeInfo.IsHorizontal;

        public bool IsVertical => ControlModeInfo.IsVertical;

        public bool IsHorizontalReversed => ControlModeInfo.IsHorizontalReversed;

        public bool IsVerticalReversed => ControlModeInfo.IsVerticalReversed;

        public int MinRangeWidth => 20;

        public ControlModeInfo ControlModeInfo
        {
            get
            {
                return _controlModeInfo;
            }
            set
            {
                _controlModeInfo = value;
                // The forwarding properties read through ControlModeInfo, so replacing it notifies
                // all of them.
                UpdateControlModeInfoBasedFields();
            }
        }

        public ProtectedRange Range
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
                RaisePropertyChanged("Range");
            }
        }

        public SpeedValueLimitedByTask MaxSpeed
        {
            get
            {
                return _maxSpeed;
            }
            set
            {
                _maxSpeed = value;
                RaisePropertyChanged("MaxSpeed");
            }
        }

        /// <summary>
        /// Copies into the existing Range, MaxSpeed and ControlModeInfo objects, so the same
        /// instances stay bound. Notifications are raised explicitly at the end, because the
        /// in-place copy of ControlModeInfo does not pass through its setter.
        /// </summary>
        public void AssignValues(SpeedControlledByMovement other)
        {
            Range.Min = other.Range.Min;
            Range.Max = other.Range.Max;
            MaxSpeed.AssignValues(other.MaxSpeed);
            ControlModeInfo.AssignValues(other.ControlModeInfo);
            UpdateControlModeInfoBasedFields();
        }

        public SpeedControlledByMovement Clone()
        {
            return new SpeedControlledByMovement()
            {
                Range = Range.Clone(),
                MaxSpeed = MaxSpeed.Clone() as SpeedValueLimitedByTask,
                ControlModeInfo = ControlModeInfo.Clone()
            };
        }

        /// <summary>
        /// other must be non-null. Range, control mode and MaxSpeed must all match.
        /// </summary>
        public bool IsEqual(SpeedControlledByMovement other)
        {
            return Range.IsEqual(other.Range)
                && ControlModeInfo.IsEqual(other.ControlModeInfo)
                && MaxSpeed.IsEqual(other.MaxSpeed);
        }

        public void Initialize(XElement xElement, TherapeuticTask parent)
        {
            // The control mode is fully read before it is assigned, so the setter's notifications
            // report the final values.
            ControlModeInfo cmInfo = new ControlModeInfo();
            cmInfo.Initialize(xElement.Element(ControlModeInfo.RootXElementName), parent);
            ControlModeInfo = cmInfo;

            var rangeElement = xElement.Element(RangeXElementName);
            // A missing Range, Min or Max element throws: either when the null rangeElement is
            // dereferenced, or in the cast of a null element to double.
            Range.Min = (double)rangeElement.Element(RangeMinXElementName);
            Range.Max = (double)rangeElement.Element(RangeMaxXElementName);

            MaxSpeed = new SpeedValueLimitedByTask(parent.Id,
                (double)xElement.Element(MaxSpeedXElementName));
        }

        public List<XElement> SerializeAsContent()
        {
            return new List<XElement>
            {
                SerializeMaxSpeed(),
                _controlModeInfo.Serialize(),
                SerializeRange()
            };
        }

        private XElement SerializeRange()
        {
            var rangeElement = new XElement(RangeXElementName);
            // Math.Round uses banker's rounding, so 20.5 is written as 20 and 21.5 as 22.
            // Fractional bounds do not survive a save and reload.
            rangeElement.Add(new XElement(RangeMinXElementName, (int)(System.Math.Round(Range.Min))));
            rangeElement.Add(new XElement(RangeMaxXElementName, (int)(System.Math.Round(Range.Max))));
            return rangeElement;
        }

        private XElement SerializeMaxSpeed()
        {
            return new XElement(MaxSpeedXElementName, MaxSpeed.Value);
        }

        private void UpdateControlModeInfoBasedFields()
        {
            RaisePropertyChanged("ControlModeInfo");
            RaisePropertyChanged("ImgPath");
            RaisePropertyChanged("ControlModeId");
            RaisePropertyChanged("IsHorizontal");
            RaisePropertyChanged("IsVertical");
            RaisePropertyChanged("IsHorizontalReversed");
            RaisePropertyChanged("IsVerticalReversed");
        }
    }
}
