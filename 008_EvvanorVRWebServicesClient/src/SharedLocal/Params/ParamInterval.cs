/*
 * Represents a numeric interval parameter whose name comes from the XML element's type attribute.
 * Initialize parses the element text and attribute into the backing fields, and Serialize writes
 * them back in the same shape, so the two round-trip. When no type attribute was read, NameId
 * falls back to the enum name, and that resolved name feeds Id, equality and the preset lists.
 * GetPresetOptions picks a fixed list of values from NameId and the parent's Id. Changes to Value
 * raise property-changed notifications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamInterval : BaseParam
    {
        #region Attributes

        /// <summary>
        /// Interval length as parsed from the element text; no unit or range is enforced here, so
        /// zero or negative values pass through unchanged.
        /// </summary>
        double _value;
        /// <summary>
        /// Raw type attribute, null when the element had none; kept apart from NameId so Serialize
        /// can omit the attribute instead of writing the fallback name.
        /// </summary>
        string _nameId;

        #endregion Attributes

        #region Constructors

        public ParamInterval() : base() { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Concatenates the enum name and NameId, e.g. type attribute "period" gives
        /// "Intervalperiod", and no attribute gives "IntervalInterval".
        /// </summary>
        public override string Id => (Type.ToString() + NameId);

        public override ParamTypes Type => ParamTypes.Interval;

        public override ParamTileSize TileSize => ParamTileSize.Width2Height1;

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public override string NameId
        {
            get
            {
                // Null and empty attribute values both fall back to the enum name, so NameId never
                // returns null or an empty string.
                if (!string.IsNullOrEmpty(_nameId))
                    return _nameId;

                return Type.ToString();
    }
        }
        #endregion Properties

        #region Methods

        public override void Initialize(XElement xElement)
        {
            // Invariant culture makes "1.5" parse as one and a half whatever the machine locale;
            // text that is not a number makes Convert throw FormatException. Going through the
            // Value setter also raises a change notification.
            Value = Convert.ToDouble(xElement.Value, CultureInfo.InvariantCulture);
            // Casting a missing attribute to string yields null, which NameId later replaces with
            // the enum name.
            _nameId = (string)xElement.Attribute("type");
        }

        public override XElement Serialize()
        {
            // XElement ignores null content, so the type attribute appears only when _nameId has
            // text; the double is written in invariant form, which matches what Initialize parses.
            return new XElement(SerializationParamName, Value, string.IsNullOrEmpty(_nameId) ? null : new XAttribute("type", _nameId));
        }

        public override List<IParam> GetPresetOptions()
        {
            List<IParam> paramsOptions = new List<IParam>();

            // Without a parent there is no Id to choose by, so an empty list is returned rather
            // than the default values.
            if (Parent == null)
                return paramsOptions;

            // Selection is by NameId first, then by the parent's Id, with unlisted names or Ids
            // falling to the default branches. Example: NameId "period" with Parent.Id 144 yields
            // 2, 3, 4, 5, 6, and any other parent yields 1, 5, 10, 15, 20.
            switch (NameId)
            {
                case "timeToReact":
                    switch (Parent.Id)
                    {
                        case 130: paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 6 }); paramsOptions.Add(new ParamInterval() { Value = 8 }); paramsOptions.Add(new ParamInterval() { Value = 10 }); paramsOptions.Add(new ParamInterval() { Value = 12 });  break;
                        case 141: 
                        case 153:
                            paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 3 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); paramsOptions.Add(new ParamInterval() { Value = 10 }); break;
                        // This list is descending, and callers receive the options in exactly the
                        // order they are added.
                        case 192: paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 1.5 }); paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 0.5 }); paramsOptions.Add(new ParamInterval() { Value = 0.25 }); break;
                        default: paramsOptions.Add(new ParamInterval() { Value = 0.5}); paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 1.5 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 2.5 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); paramsOptions.Add(new ParamInterval() { Value = 10 }); break;
                    }
                    break;
                case "timeBetweenObjects":
                    switch (Parent.Id)
                    {
                        case 163: paramsOptions.Add(new ParamInterval() { Value = 1.5 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 2.5 }); paramsOptions.Add(new ParamInterval() { Value = 3 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); break;
                        case 165: paramsOptions.Add(new ParamInterval() { Value = 3 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); break;
                        case 140: paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 1.5 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 2.5 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 4.5 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); break;
                        default: paramsOptions.Add(new ParamInterval() { Value = 0.5 }); paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 1.5 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 2.5 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 4.5 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); break;
                    }
                    break;
                case "period":
                    if (Parent.Id == 144)
                        { paramsOptions.Add(new ParamInterval() { Value = 2
                        }); 
                        paramsOptions.Add(new ParamInterval()
                        { Value = 3
                        }); 
                        paramsOptions.Add(new ParamInterval() { Value = 4 }); 
                        paramsOptions.Add(new ParamInterval() { Value = 5 }); 
                        paramsOptions.Add(new ParamInterval() { Value = 6 }); }
                        else
                        { paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); paramsOptions.Add(new ParamInterval() { Value = 10 }); paramsOptions.Add(new ParamInterval() { Value = 15 }); paramsOptions.Add(new ParamInterval() { Value = 20 }); }break;
                case "timeBetweenCannonballs":
                    if (Parent.Id == 137)
                    { paramsOptions.Add(new ParamInterval() { Value = 0.5 }); paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); }
                    else
                    { paramsOptions.Add(new ParamInterval() { Value = 0.2 }); paramsOptions.Add(new ParamInterval() { Value = 0.5 }); paramsOptions.Add(new ParamInterval() { Value = 1 }); }break;
                case "maxTimePerFloor":
                     // Does not depend on the parent's Id; every parent gets the same ten values.
                     paramsOptions.Add(new ParamInterval() { Value = 3 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); paramsOptions.Add(new ParamInterval() { Value = 7}); paramsOptions.Add(new ParamInterval() { Value = 10 }); paramsOptions.Add(new ParamInterval() { Value = 15 }); paramsOptions.Add(new ParamInterval() { Value = 20 }); paramsOptions.Add(new ParamInterval() { Value = 25 }); paramsOptions.Add(new ParamInterval() { Value = 30 }); paramsOptions.Add(new ParamInterval() { Value = 35 }); paramsOptions.Add(new ParamInterval() { Value = 40 }); break;
                case "timeToRememberPoses":
                    paramsOptions.Add(new ParamInterval() { Value = 1 }); paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 3 }); paramsOptions.Add(new ParamInterval() { Value = 4 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); paramsOptions.Add(new ParamInterval() { Value = 6 }); paramsOptions.Add(new ParamInterval() { Value = 7 }); paramsOptions.Add(new ParamInterval() { Value = 8 }); paramsOptions.Add(new ParamInterval() { Value = 9 }); paramsOptions.Add(new ParamInterval() { Value = 10 }); paramsOptions.Add(new ParamInterval() { Value = 11 }); paramsOptions.Add(new ParamInterval() { Value = 12 }); break;
                case "timeToRepeatPose":
                    paramsOptions.Add(new ParamInterval() { Value = 2 }); paramsOptions.Add(new ParamInterval() { Value = 5 }); paramsOptions.Add(new ParamInterval() { Value = 10 }); break;
                // Any NameId not matched above, including the enum-name fallback used when no type
                // attribute exists, gets the values 1 through 5.
                default:
                    paramsOptions.Add(new ParamInterval() { Value = 1 });
                    paramsOptions.Add(new ParamInterval() { Value = 2 });
                    paramsOptions.Add(new ParamInterval() { Value = 3 });
                    paramsOptions.Add(new ParamInterval() { Value = 4 });
                    paramsOptions.Add(new ParamInterval() { Value = 5 });
                    break;
            }

            // Copies the raw field rather than NameId, so an option carries a type attribute only
            // if this param does, and its resolved NameId equals this one for IsParamEqual. The
            // options get no Parent.
            foreach (ParamInterval paramOption in paramsOptions)
                paramOption._nameId = _nameId;

            return paramsOptions;
        }

        public override IParam Clone()
        {
            // Stores the resolved NameId in _nameId, so a source read without a type attribute
            // produces a clone whose Serialize writes type with the enum name. Parent is shared,
            // not copied.
            return new ParamInterval()
            {
                Parent = this.Parent,
                Value = this.Value,
                _nameId = this.NameId,
            };
        }

        public override bool IsParamEqual(IParam param)
        {
            ParamInterval paramInterval = param as ParamInterval;
            // Exact double comparison: values parsed from the same text match, but values produced
            // by arithmetic can differ in the last bit. NameId is compared after fallback, so a
            // null type and a type equal to the enum name count as the same.
            if (paramInterval.Value == Value && paramInterval.NameId == NameId)
                return true;

            return false;
        }

        public override void AssignParamValues(IParam param)
        {
            ParamInterval paramInterval = param as ParamInterval;
            // Parent is left as it is; only value and name are taken from the source, and the
            // Value setter raises its notification.
            Value = paramInterval.Value;
            _nameId = paramInterval.NameId;
        }

        #endregion Methods
    }
}
