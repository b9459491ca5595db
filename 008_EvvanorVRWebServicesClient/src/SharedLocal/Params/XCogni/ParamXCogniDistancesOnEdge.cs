/*
 * Parameter with three edge distances in percent whose relevant parts depend on the parent task's
 * control mode: IsHorizontal enables the bottom distance, IsVertical the left one and
 * IsDoubleVertical the right one. Serialize writes and IsParamEqual compares only the enabled
 * distances, while Initialize and AssignParamValues fill all three. The three LimitedValue objects
 * are created in the constructor, and later code, including the preset initializers, sets their
 * Value in place. Control mode ids outside the supported lists make IsHorizontal and IsVertical
 * throw, which also stops presets, loading and saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamXCogniEdgeDistance : BaseParam
    {
        private LimitedValue _distanceToBottom;
        private LimitedValue _distanceToLeft;
        private LimitedValue _distanceToRight;

        #region Init

        public override ParamTypes Type => ParamTypes.XCogniEdgeDistance;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        /// <summary>
        /// The values must exist before any object initializer runs, because nested initializers
        /// such as DistanceToBottom = { Value = 10 } set Value on these instances instead of
        /// assigning new ones.
        /// </summary>
        public ParamXCogniEdgeDistance()
        {
            DistanceToBottom = new LimitedValue
            {
                MinRange = MinRange,
                MaxRange = MaxRange,
                Unit = Unit
            };
            DistanceToLeft = new LimitedValue
            {
                MinRange = MinRange,
                MaxRange = MaxRange,
                Unit = Unit
            };
            DistanceToRight = new LimitedValue
            {
                MinRange = MinRange,
                MaxRange = MaxRange,
                Unit = Unit
            };
        }

        #endregion Init

        #region Properties

        /// <summary>
        /// Fixed range and unit given to all three distances.
        /// </summary>
        public int MinRange => 0;
        public int MaxRange => 100;
        public string Unit => "%";

        public bool IsHorizontal
        {
            get
            {
                // With no parent, or a control mode id of 0, both axes count as enabled.
                if (Parent == null || Parent.ControlModeId == 0) { return true; }
                switch (Parent.ControlModeId)
                {
                    case 161:
                    case 162:
                    case 222:
                    case 223:
                    case 224:
                    case 225:
                    case 226:
                    case 231:
                    case 232:
                        return true;
                    case 218:
                    case 219:
                        return false;
                    default:
                        // Any other control mode id throws, so an unsupported mode fails on the
                        // first read of the flag.
                        throw new Exception("NotSupportedControlMode " + Parent.ControlModeId);
                }
            }
        }
        public bool IsVertical
        {
            get
            {
                if (Parent == null || Parent.ControlModeId == 0) { return true; }
                switch (Parent.ControlModeId)
                {
                    case 218:
                    case 219:
                    case 222:
                    case 223:
                    case 224:
                    case 225:
                    case 226:
                    case 231:
                    case 232:
                        return true;
                    case 161:
                    case 162:
                        return false;
                    default:
                        throw new Exception("NotSupportedControlMode " + Parent.ControlModeId);
                }
            }
        }

        /// <summary>
        /// True only for control mode 226 or when there is no Parent; unlike the axis flags, an id
        /// of 0 gives false here.
        /// </summary>
        public bool IsDoubleVertical
        {
            get
            {
                if (Parent == null) { return true; }
                return (Parent.ControlModeId == 226);
            }
        }

        public LimitedValue DistanceToBottom
        {
            get => _distanceToBottom;
            set { _distanceToBottom = value; RaisePropertyChanged(nameof(DistanceToBottom)); }
        }

        public LimitedValue DistanceToLeft
        {
            get => _distanceToLeft;
            set { _distanceToLeft = value; RaisePropertyChanged(nameof(DistanceToLeft)); }
        }

        public LimitedValue DistanceToRight
        {
            get => _distanceToRight;
            set { _distanceToRight = value; RaisePropertyChanged(nameof(DistanceToRight)); }
        }

        #endregion Properties

        public override void AssignParamValues(IParam param)
        {
            var p = param as ParamXCogniEdgeDistance;
            // Throws rather than returning for a wrong type. All three values are copied into the
            // existing instances regardless of which axes are enabled, so ranges and units stay as
            // they are here.
            if (p == null) { throw new ArgumentException(); }
            this.DistanceToBottom.Value = p.DistanceToBottom.Value;
            this.DistanceToLeft.Value = p.DistanceToLeft.Value;
            this.DistanceToRight.Value = p.DistanceToRight.Value;
        }

        /// <summary>
        /// Each value goes through LimitedValue.Clone, while Parent is copied by reference.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamXCogniEdgeDistance
            {
                Parent = Parent,
                DistanceToBottom = DistanceToBottom.Clone(),
                DistanceToLeft = DistanceToLeft.Clone(),
                DistanceToRight = DistanceToRight.Clone(),
            };
        }

        public override List<IParam> GetPresetOptions()
        {
            // Nine bottom/left pairs: bottom climbs from 10 to 50 and falls back to 10, while left
            // rises from 10 to 90. DistanceToRight keeps its constructed value.
            var presetOptions = new List<ParamXCogniEdgeDistance>
            {
                new ParamXCogniEdgeDistance
                {
                    // Parent is passed on so the presets report the same axis flags as this
                    // parameter when compared.
                    Parent = Parent,
                    DistanceToBottom = { Value = 10 },
                    DistanceToLeft = { Value = 10 }
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 20 },
                    DistanceToLeft = { Value = 20 }
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 30 },
                    DistanceToLeft = { Value = 30 }
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 40 },
                    DistanceToLeft = { Value = 40 }
                },
                 new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 50 },
                    DistanceToLeft = { Value = 50 }
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 40 },
                    DistanceToLeft = { Value = 60 }
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 30 },
                    DistanceToLeft = { Value = 70 }
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 20 },
                    DistanceToLeft = { Value = 80 }
                },
                 new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 10 },
                    DistanceToLeft = { Value = 90 }
                },
            };
            // For horizontal-only modes, the first preset for each bottom value is kept in list
            // order. For example, bottom 40 keeps left 40 and drops left 60, which leaves five
            // presets with bottom 10 to 50.
            if (IsHorizontal && !IsVertical)
            {
                presetOptions =
                    presetOptions
                        .GroupBy(x => x.DistanceToBottom.Value)
                        .Select(y => y.First()).ToList();
            }

            // Double-vertical presets keep bottom at 10 and vary left and right so that they
            // always sum to 100.
            var presetDoubleVertical = new List<ParamXCogniEdgeDistance>
            {
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 10 },
                    DistanceToLeft = { Value = 10 },
                    DistanceToRight = {Value = 90}
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 10 },
                    DistanceToLeft = { Value = 20 },
                    DistanceToRight = {Value = 80}
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 10 },
                    DistanceToLeft = { Value = 30 },
                    DistanceToRight = {Value = 70}
                },
                new ParamXCogniEdgeDistance
                {
                    Parent = Parent,
                    DistanceToBottom = { Value = 10 },
                    DistanceToLeft = { Value = 40 },
                    DistanceToRight = {Value = 60}
                }
            };

            // A null Parent makes IsDoubleVertical true, so the double-vertical list is returned
            // in that case as well.
            return (IsDoubleVertical ? presetDoubleVertical : presetOptions).Cast<IParam>().ToList();
        }

        public override void Initialize(XElement xElement)
        {
            // A missing element gives the default; element text goes through Convert.ToInt32, so
            // fractional text such as "12.5" throws FormatException.
            void SetValueIfDistanceExists(ref LimitedValue limitedValue, XElement xDistance,
                double defaultValue)
            {
                string value = xDistance?.Value;
                limitedValue.Value = value != null ? Convert.ToInt32(value) : defaultValue;
            }

            // The axis flags are read first, so an unsupported control mode throws before any
            // value is changed.
            if (!IsHorizontal && !IsVertical) { throw new Exception("NotSupported"); }

            // All three distances are read whatever the mode; absent ones fall back to 0, 0 and
            // 100.
            SetValueIfDistanceExists(ref _distanceToBottom, xElement.Element("DistanceToBottom"), 0);
            SetValueIfDistanceExists(ref _distanceToLeft, xElement.Element("DistanceToLeft"), 0);
            SetValueIfDistanceExists(ref _distanceToRight, xElement.Element("DistanceToRight"), 100);
        }

        public override bool IsParamEqual(IParam param)
        {
            bool AreValuesEqual(LimitedValue value1, LimitedValue value2)
            {
                // Values within 0.001 of each other count as equal, absorbing floating-point
                // noise.
                return Math.Abs(value1.Value - value2.Value) < 0.001;
            }

            var p = param as ParamXCogniEdgeDistance;
            // A non-matching type yields false here, while AssignParamValues throws for it.
            if (p == null) { return false; }

            // Parameters under control modes with different axis flags are never equal, even with
            // identical values.
            if (IsVertical != p.IsVertical || IsHorizontal != p.IsHorizontal ||
                IsDoubleVertical != p.IsDoubleVertical)
            {
                return false;
            }

            var isEqual = true;

            // Only enabled distances are compared, e.g. under a vertical-only mode differing
            // bottom distances are ignored and only left is checked.
            if (IsHorizontal)
            {
                isEqual = AreValuesEqual(this.DistanceToBottom, p.DistanceToBottom);
            }

            if (IsVertical)
            {
                isEqual &= AreValuesEqual(DistanceToLeft, p.DistanceToLeft);
            }

            if (IsDoubleVertical)
            {
                isEqual &= AreValuesEqual(DistanceToRight, p.DistanceToRight);
            }

            return isEqual;
        }

        public override XElement Serialize()
        {
            int? GetValue(double value)
            {
                // Math.Round uses banker's rounding by default, so 12.5 becomes 12 and 13.5
                // becomes 14.
                return (int)Math.Round(value);
            }

            var xParam = new XElement(SerializationParamName);
            // Only enabled distances are written; on reading back, Initialize supplies the
            // defaults for the rest.
            if (IsHorizontal) { xParam.Add(new XElement("DistanceToBottom", GetValue(DistanceToBottom.Value))); }

            if (IsVertical) { xParam.Add(new XElement("DistanceToLeft", GetValue(DistanceToLeft.Value))); }

            if (IsDoubleVertical) { xParam.Add(new XElement("DistanceToRight", GetValue(DistanceToRight.Value))); }

            return xParam;
        }
    }
}
