/*
 * Holds a robot move setting: an angle range (AngleMin..AngleMax) and a ForceThreshold, with a
 * property-change notice raised on every assignment. It mirrors the force variant with the roles
 * swapped. Here _cmId selects the angle range limits, while the threshold limits are fixed at
 * 2..20. Serialization uses mode="move" and the same element names the XML constructor reads. The
 * threshold moves in steps of 1.
 */
using System;
using System.Xml.Linq;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamRangeRobotMove : ObservableObject, IParamRangeRobot, ICloneable
    {
        private int _angleMin;
        private int _angleMax;
        private int _forceThreshold;
        private int _cmId;

        /// <summary>
        /// AngleMin, AngleMax and ForceThreshold must all exist as integer elements; a missing
        /// element throws on .Value, and bad text throws in int.Parse.
        /// </summary>
        public ParamRangeRobotMove(XElement xParam, int cmId = 0)
        {
            AngleMin = int.Parse(xParam.Element("AngleMin").Value);
            AngleMax = int.Parse(xParam.Element("AngleMax").Value);
            ForceThreshold = int.Parse(xParam.Element("ForceThreshold").Value);

            _cmId = cmId;
        }

        public ParamRangeRobotMove(int angleMin, int angleMax, int forceThreshold, int cmId = 0)
        {
            AngleMin = angleMin;
            AngleMax = angleMax;
            ForceThreshold = forceThreshold;
            _cmId = cmId;
        }

        /// <summary>
        /// _cmId is set first because the default AngleMin and AngleMax come from the cmId switch
        /// tables. For example, cmId 111 gives -60..60, and cmId 0 gives 0..0. ForceThreshold
        /// always starts at (2 + 20) / 2 = 11.
        /// </summary>
        public ParamRangeRobotMove(int cmId = 0)
        {
            _cmId = cmId;
            AngleMin = MinRangeValue;
            AngleMax = MaxRangeValue;
            ForceThreshold = (MinSecondaryValue + MaxSecondaryValue) / 2;
        }
        public int AngleMin
        {
            get => _angleMin;
            set
            {
                _angleMin = value;
                RaisePropertyChanged();
            }
        }

        public int AngleMax
        {
            get => _angleMax;
            set
            {
                _angleMax = value;
                RaisePropertyChanged();
            }
        }

        public int ForceThreshold
        {
            get => _forceThreshold;
            set
            {
                _forceThreshold = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlisted cmId values give a 0..0 angle range.
        /// </summary>
        public int MinRangeValue => _cmId switch
        {
            52 or 53 or 55 or 56 => -20,
            73 or 74 or 212 or 213 => 0,
            75 or 76 => -30,
            99 or 102 => -90,
            111 or 112 => -60,
            _ => 0
        };

        public int MaxRangeValue => _cmId switch
        {
            52 or 53 or 55 or 56 => 20,
            73 or 74 => 95,
            75 or 76 => 180,
            212 or 213 or 99 or 102 => 90,
            111 or 112 => 60,
            _ => 0
        };

        public int MinSecondaryValue => 2;
        public int MaxSecondaryValue => 20;

        /// <summary>
        /// The copy keeps _cmId, so its angle limits match the source.
        /// </summary>
        public object Clone() => new ParamRangeRobotMove(AngleMin, AngleMax, ForceThreshold, _cmId);
        public void FillSerialized(XElement xParent)
        {
            xParent.Add(new XAttribute("mode", "move"));
            xParent.Add(new XElement("AngleMin", AngleMin));
            xParent.Add(new XElement("AngleMax", AngleMax));
            xParent.Add(new XElement("ForceThreshold", ForceThreshold));
        }
        /// <summary>
        /// Equality ignores _cmId and compares only the three stored values.
        /// </summary>
        public bool IsParamEqual(IParamRangeRobot paramRangeRobot)
        {
            if (paramRangeRobot is not ParamRangeRobotMove move)
                return false;
            return move.AngleMin == AngleMin && move.AngleMax == AngleMax && move.ForceThreshold == ForceThreshold;
        }

        /// <summary>
        /// The threshold is clamped to 2..20. For example, at 20 AddToSecondary leaves it at 20,
        /// and at 3 SubtractFromSecondary gives 2.
        /// </summary>
        public void AddToSecondary() => ForceThreshold = Math.Min(ForceThreshold + 1, MaxSecondaryValue);
        public void SubtractFromSecondary() => ForceThreshold = Math.Max(ForceThreshold - 1, MinSecondaryValue);
    }
}
