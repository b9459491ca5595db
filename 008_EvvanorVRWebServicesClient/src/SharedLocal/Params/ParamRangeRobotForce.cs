/*
 * Holds a robot force setting: a force range (ForceMin..ForceMax) and an Angle, with a
 * property-change notice raised on every assignment. An instance is built from XML, from explicit
 * values or from defaults. _cmId only selects the angle limits from two switch tables.
 * FillSerialized writes the same element names the XML constructor reads, plus a mode="force"
 * attribute on the parent. AddToSecondary and SubtractFromSecondary move Angle in steps of 5,
 * clamped to those limits.
 */
using System;
using System.Xml.Linq;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamRangeRobotForce : ObservableObject, IParamRangeRobot, ICloneable
    {
        private int _forceMin;
        private int _forceMax;
        private int _angle;
        private int _cmId;

        /// <summary>
        /// Each of ForceMin, ForceMax and Angle must be present and hold an integer; a missing
        /// element makes .Value throw on null, and a non-integer text makes int.Parse throw.
        /// </summary>
        public ParamRangeRobotForce(XElement xParam, int cmId = 0)
        {
            ForceMin = int.Parse(xParam.Element("ForceMin").Value);
            ForceMax = int.Parse(xParam.Element("ForceMax").Value);
            Angle = int.Parse(xParam.Element("Angle").Value);
            _cmId = cmId;
        }

        public ParamRangeRobotForce(int forceMin, int forceMax, int angle, int cmId = 0)
        {
            ForceMin = forceMin;
            ForceMax = forceMax;
            Angle = angle;
            _cmId = cmId;
        }

        /// <summary>
        /// _cmId must be assigned before Angle, because the default angle is the midpoint of the
        /// cmId-dependent limits. For example, cmId 75 gives (-30 + 180) / 2 = 75, cmId 99 gives
        /// (-90 + 90) / 2 = 0, and an unlisted id gives 0.
        /// </summary>
        public ParamRangeRobotForce(int cmId = 0)
        {
            _cmId = cmId;
            ForceMin = MinRangeValue;
            ForceMax = MaxRangeValue;
            Angle = (MinSecondaryValue + MaxSecondaryValue) / 2;
        }

        public int ForceMin
        {
            get => _forceMin;
            set
            {
                _forceMin = value;
                RaisePropertyChanged();
            }
        }

        public int ForceMax
        {
            get => _forceMax;
            set
            {
                _forceMax = value;
                RaisePropertyChanged();
            }
        }

        public int Angle
        {
            get => _angle;
            set
            {
                _angle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The force limits are fixed at -20..20 for every cmId, unlike the angle limits below.
        /// </summary>
        public int MinRangeValue => -20;
        public int MaxRangeValue => 20;

        /// <summary>
        /// For cmId values not listed, both angle limits are 0, so stepping pins Angle at 0.
        /// </summary>
        public int MinSecondaryValue => _cmId switch
        {
            52 or 53 or 55 or 56 => -20,
            73 or 74 or 212 or 213 => 0,
            75 or 76 => -30,
            99 or 102 => -90,
            111 or 112 => -60,
            _ => 0
        };

        public int MaxSecondaryValue => _cmId switch
        {
            52 or 53 or 55 or 56 => 20,
            73 or 74 => 95,
            75 or 76 => 180,
            99 or 102 or 212 or 213 => 90,
            111 or 112 => 60,
            _ => 0
        };

        /// <summary>
        /// Passing _cmId lets the copy keep the same angle limits.
        /// </summary>
        public object Clone() => new ParamRangeRobotForce(ForceMin, ForceMax, Angle, _cmId);

        public void FillSerialized(XElement xParent)
        {
            xParent.Add(new XAttribute("mode", "force"));
            xParent.Add(new XElement("ForceMin", ForceMin));
            xParent.Add(new XElement("ForceMax", ForceMax));
            xParent.Add(new XElement("Angle", Angle));
        }

        /// <summary>
        /// Only the three values are compared; two instances with different _cmId but equal values
        /// count as equal.
        /// </summary>
        public bool IsParamEqual(IParamRangeRobot paramRangeRobot)
        {
            if (paramRangeRobot is not ParamRangeRobotForce forceRangeRobot)
                return false;
            return forceRangeRobot.ForceMin == ForceMin && forceRangeRobot.ForceMax == ForceMax && forceRangeRobot.Angle == Angle;
        }

        /// <summary>
        /// The result is clamped to the limit. For example, with cmId 73 and Angle 93, Min(98, 95)
        /// sets Angle to 95.
        /// </summary>
        public void AddToSecondary() => Angle = Math.Min(Angle + 5, MaxSecondaryValue);
        public void SubtractFromSecondary() => Angle = Math.Max(Angle - 5, MinSecondaryValue);
    }
}
