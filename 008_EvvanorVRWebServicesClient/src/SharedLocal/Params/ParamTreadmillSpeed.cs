/*
 * Stores a treadmill speed in km/h as a double, with the same IsAny wildcard as the elevation
 * parameter for equality, hashing and XML. It also derives the pace in minutes per kilometre for
 * the secondary unit.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamTreadmillSpeed : BaseParam
    {
        private const string IsAnyValueAttributeName = "IsAny";

        private double _valueKmh;
        private bool _isAnyValue;

        public override ParamTypes Type => ParamTypes.TreadmillSpeed;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height1;
        public override uint TilePriority => 2;

        /// <summary>
        /// Wildcard elements hash to their local name plus "=IsAny;"; all others use the standard
        /// string from BaseParam.
        /// </summary>
        public static string GetStringForHashEvaluationForSingleParam(XElement xelem)
        {
            if (xelem.Attribute(IsAnyValueAttributeName) != null && (bool)xelem.Attribute(IsAnyValueAttributeName))
            {
                return xelem.Name.LocalName + "=" + "IsAny" + ";";
            }
            else
            {
                return BaseParam.StandardGetStringForHashEvaluation(xelem);
            }
        }

        public override bool IsParamEqual(IParam param)
        {
            ParamTreadmillSpeed paramSpeed = param as ParamTreadmillSpeed;
            // Speeds within 1e-7 km/h count as equal, so values that differ only by floating-point
            // rounding match. Wildcards match each other at any speed.
            return paramSpeed.IsAnyValue == IsAnyValue && (paramSpeed.IsAnyValue || Math.Abs(paramSpeed.ValueKmh - ValueKmh) < 0.0000001);
        }

        public override void AssignParamValues(IParam param)
        {
            var paramToUpdate = param as ParamTreadmillSpeed;
            ValueKmh = paramToUpdate.ValueKmh;
            IsAnyValue = paramToUpdate.IsAnyValue;
        }

        public override IParam Clone()
        {
            return new ParamTreadmillSpeed()
            {
                Parent = Parent,
                ValueKmh = ValueKmh,
                IsAnyValue = IsAnyValue
            };
        }

        public double ValueKmh { get { return _valueKmh; } set { _valueKmh = value; RaisePropertyChanged(nameof(ValueKmh)); } }
        public bool IsAnyValue { get { return _isAnyValue; } set { _isAnyValue = value; RaisePropertyChanged(nameof(IsAnyValue)); } }

        public double Min => 0;
        public double Max => 25;
        public string Unit => "km/h";
        public string SecondaryUnit => "min/km";
        public double ValueInMinutesPerKm
        {
            get
            {
                // Below 0.01 km/h this returns 0 rather than a huge pace or a division by zero.
                // Otherwise the pace is 60 divided by the speed, so 10 km/h gives 6 min/km and 12
                // km/h gives 5.
                if(ValueKmh < 0.01)
                    return 0;
                return 60 / ValueKmh;
            }
        }
        public override void Initialize(XElement xElement)
        {
            // The explicit double conversion parses the element text in XML invariant form, such
            // as "7.5", and throws FormatException for anything else.
            ValueKmh = (double)xElement;
            IsAnyValue = xElement.Attribute(IsAnyValueAttributeName) != null && (bool)xElement.Attribute(IsAnyValueAttributeName);
        }

        public override XElement Serialize()
        {
            // XElement writes the double in XML invariant form, which the double cast in
            // Initialize reads back.
            return new XElement(SerializationParamName, ValueKmh,
                IsAnyValue ? new XAttribute(IsAnyValueAttributeName, true) : null);
        }

        public override List<IParam> GetPresetOptions()
        {
            // The presets cover 5 to 15 km/h plus a wildcard whose stored 0 is ignored by equality
            // and hashing.
            return new List<IParam>()
            {
                new ParamTreadmillSpeed { Parent = Parent, ValueKmh = 5},
                new ParamTreadmillSpeed { Parent = Parent, ValueKmh = 8},
                new ParamTreadmillSpeed { Parent = Parent, ValueKmh = 10},
                new ParamTreadmillSpeed { Parent = Parent, ValueKmh = 12},
                new ParamTreadmillSpeed { Parent = Parent, ValueKmh = 15},
                new ParamTreadmillSpeed { Parent = Parent, ValueKmh = 0, IsAnyValue = true}
            };
        }
    }
}
