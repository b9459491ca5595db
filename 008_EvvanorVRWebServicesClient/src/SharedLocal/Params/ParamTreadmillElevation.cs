/*
 * Stores a treadmill incline as an integer percentage, shown against Min 0 and Max 28, or an "any
 * value" wildcard flagged by an IsAny XML attribute. The flag governs equality and hashing: two
 * wildcards match whatever their numbers, and the hash string drops the number.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamTreadmillElevation : BaseParam
    {
        private const string IsAnyValueAttributeName = "IsAny";

        private int _value;
        private bool _isAnyValue;

        #region Base Param

        public override ParamTypes Type => ParamTypes.TreadmillElevation;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height1;
        public override uint TilePriority => 1;

        /// <summary>
        /// With IsAny="true" this returns the element's local name followed by "=IsAny;", so
        /// wildcard elements hash alike whatever their text. Otherwise the standard per-element
        /// string is used. A present but non-boolean attribute makes the bool cast throw
        /// FormatException.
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
            ParamTreadmillElevation paramElevation = param as ParamTreadmillElevation;
            // The flags must match. When both params are wildcards the values are ignored, so
            // IsAny with 0 equals IsAny with 10, while plain 5 and 10 differ.
            return paramElevation.IsAnyValue == IsAnyValue && (paramElevation.IsAnyValue || paramElevation.Value == Value);
        }

        public override void AssignParamValues(IParam param)
        {
            var paramToUpdate = param as ParamTreadmillElevation;
            Value = paramToUpdate.Value;
            IsAnyValue = paramToUpdate.IsAnyValue;
        }

        public override IParam Clone()
        {
            return new ParamTreadmillElevation()
            {
                Parent = Parent,
                Value = Value,
                IsAnyValue = IsAnyValue
            };
        }

        public int Value { get { return _value; } set { _value = value; RaisePropertyChanged(nameof(Value)); } }
        public bool IsAnyValue { get { return _isAnyValue; } set { _isAnyValue = value; RaisePropertyChanged(nameof(IsAnyValue)); } }

        public int Min => 0;
        public int Max => 28;
        public string Unit => "%";

        public override void Initialize(XElement xElement)
        {
            // Parsed as Int16, so non-numeric text or a number outside -32768 to 32767 throws. A
            // missing IsAny attribute means false.
            Value = Convert.ToInt16(xElement.Value);
            IsAnyValue = xElement.Attribute(IsAnyValueAttributeName) != null && (bool)xElement.Attribute(IsAnyValueAttributeName);
        }

        public override XElement Serialize()
        {
            // XElement ignores null content, so the IsAny attribute appears only when the flag is
            // set.
            return new XElement(SerializationParamName, Value,
                IsAnyValue ? new XAttribute(IsAnyValueAttributeName, true) : null);
        }

        public override List<IParam> GetPresetOptions()
        {
            // The wildcard preset stores 0, which equality and hashing ignore.
            return new List<IParam>()
            {
                new ParamTreadmillElevation { Parent = Parent, Value = 0 },
                new ParamTreadmillElevation { Parent = Parent, Value = 5 },
                new ParamTreadmillElevation { Parent = Parent, Value = 10 },
                new ParamTreadmillElevation { Parent = Parent, Value = 0, IsAnyValue = true }
            };
        }

        #endregion
    }
}
