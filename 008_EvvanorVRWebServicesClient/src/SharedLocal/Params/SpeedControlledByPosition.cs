/*
 * SpeedControlledByPosition describes speed driven by position. It holds a control mode, a single
 * position value limited to 0–100 percent, and a maximum speed bounded by the task. The forwarding
 * properties mirror ControlModeInfo. Every change made through the ControlModeInfo setter or
 * through AssignValues raises notifications for all of them. Initialize reads the control mode,
 * MaxSpeed and PositionValue child elements. SerializeAsContent writes MaxSpeed, then control
 * mode, then the position value.
 */
using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class SpeedControlledByPosition : ObservableObject
    {
        /// <summary>
        /// Fixed limits for PositionValue, in percent. Both constructors give it these limits.
        /// </summary>
        private static int _minRange = 0;
        private static int _maxRange = 100;
        private static string _valueUnit = "%";

        public static string PositionValueXElementName = "PositionValue";
        public static string MaxSpeedXElementName = "MaxSpeed";

        private ControlModeInfo _controlModeInfo;
        private SpeedValueLimitedByTask _maxSpeed;
        private Helpers.LimitedValue _positionValue;

        public SpeedControlledByPosition()
        {
            ControlModeInfo = new ControlModeInfo();
            MaxSpeed = new SpeedValueLimitedByTask();
            PositionValue = new Helpers.LimitedValue()
            {
                MaxRange = _maxRange,
                MinRange = _minRange,
                Unit = _valueUnit
            };
        }

        /// <summary>
        /// parent must be non-null, because its Id bounds MaxSpeed.
        /// </summary>
        public SpeedControlledByPosition(int controlModeId, TherapeuticTask parent, double positionValue, double maxSpeed)
        {
            ControlModeInfo = new ControlModeInfo(controlModeId, parent);
            MaxSpeed = new SpeedValueLimitedByTask(parent.Id, maxSpeed);
            PositionValue = new Helpers.LimitedValue()
            {
                Value = positionValue,
                MaxRange = _maxRange,
                MinRange = _minRange,
                Unit = _valueUnit
            };
        }

        public string ImgPath => ControlModeInfo.ImgPath;

        public int ControlModeId => ControlModeInfo.ControlModeId;

        public bool IsHorizontal => ControlModeInfo.IsHorizontal;

        public bool IsVertical => ControlModeInfo.IsVertical;

        public bool IsHorizontalReversed => ControlModeInfo.IsHorizontalReversed;

        public bool IsVerticalReversed => ControlModeInfo.IsVerticalReversed;

        public ControlModeInfo ControlModeInfo
        {
            get
            {
                return _controlModeInfo;
            }
            set
            {
                _controlModeInfo = value;
                // Replacing the control mode notifies every property that forwards to it.
                UpdateControlModeInfoBasedFields();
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

        public Helpers.LimitedValue PositionValue
        {
            get
            {
                return _positionValue;
            }
            set
            {
                _positionValue = value;
                RaisePropertyChanged("PositionValue");
            }
        }

        /// <summary>
        /// Copies into the existing objects, so the same instances stay bound. ControlModeInfo is
        /// changed in place, so the derived notifications are raised explicitly afterwards.
        /// </summary>
        public void AssignValues(SpeedControlledByPosition other)
        {
            MaxSpeed.AssignValues(other.MaxSpeed);
            PositionValue.AssignValues(other.PositionValue);
            ControlModeInfo.AssignValues(other.ControlModeInfo);
            UpdateControlModeInfoBasedFields();
        }

        public SpeedControlledByPosition Clone()
        {
            return new SpeedControlledByPosition()
            {
                MaxSpeed = MaxSpeed.Clone() as SpeedValueLimitedByTask,
                PositionValue = PositionValue.Clone(),
                ControlModeInfo = ControlModeInfo.Clone()
            };
        }

        /// <summary>
        /// other must be non-null. Control mode, position value and MaxSpeed must all match.
        /// </summary>
        public bool IsEqual(SpeedControlledByPosition other)
        {
            return ControlModeInfo.IsEqual(other.ControlModeInfo)
                && PositionValue.IsEqual(other.PositionValue)
                && MaxSpeed.IsEqual(other.MaxSpeed);
        }

        public void Initialize(XElement xElement, TherapeuticTask parent)
        {
            // The control mode is built completely before assignment, so the setter notifies with
            // the final values.
            ControlModeInfo cmInfo = new ControlModeInfo();
            cmInfo.Initialize(xElement.Element(ControlModeInfo.RootXElementName), parent);

            ControlModeInfo = cmInfo;
            MaxSpeed = new SpeedValueLimitedByTask(parent.Id,
                (double)xElement.Element(MaxSpeedXElementName));
            // A missing PositionValue element throws in the cast. The value is set in place on the
            // existing LimitedValue, which bypasses the property setter, so the notification is
            // raised by hand.
            PositionValue.Value = (double)xElement.Element(PositionValueXElementName);
            RaisePropertyChanged("PositionValue");
        }

        public List<XElement> SerializeAsContent()
        {
            return new List<XElement>
            {
                SerializeMaxSpeed(),
                _controlModeInfo.Serialize(),
                SerializePositionValue()
            };
        }

        private XElement SerializePositionValue()
        {
            // Unlike the movement range, the position value is written without rounding.
            return new XElement(PositionValueXElementName, PositionValue.Value);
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
