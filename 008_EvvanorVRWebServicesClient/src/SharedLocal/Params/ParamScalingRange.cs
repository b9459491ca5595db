/*
 * Stores a scaling range whose Min/Max live in a DelayableRange. On every read of Range, that
 * DelayableRange is re-linked to the range of a reference parameter found among the parent's
 * parameters. Subtype decides how that reference is wrapped first: inhalation uses a reversed
 * max-limited view, exhalation a min-limited view, and any other value the raw reference. Values
 * are written to XML rounded to whole numbers, with an optional type attribute carrying the
 * subtype. Presets are three fixed ranges built once and filtered against the reference's limits
 * on each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamScalingRange : BaseParam
    {
        public enum ScalingRangeSubtypes
        {
            none,
            inhalation,
            exhalation
        };

        /// <summary>
        /// Subtype inhalation yields "inhalation", and none yields "rangeAdjustment". Id joins the
        /// enum name of Type with this, for example "ScalingRangeinhalation".
        /// </summary>
        public override string NameId => Subtype switch
        {
            ScalingRangeSubtypes.inhalation or ScalingRangeSubtypes.exhalation => Subtype.ToString(),
            _ => "rangeAdjustment"
        };
        public override string Id => Type + NameId;

        public override ParamTypes Type => ParamTypes.ScalingRange;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;
        public override bool IsShared => false;

        /// <summary>
        /// Both sides are rounded to integers before comparing, so 49.6 and 50.4 both become 50 and
        /// match. The 0.001 tolerance then acts on whole-number differences.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            if (param is not ParamScalingRange paramScalingRange)
                return false;

            return Math.Abs(TrimValue(Range.Min) - TrimValue(paramScalingRange.Range.Min)) < 0.001
                   && Math.Abs(TrimValue(Range.Max) - TrimValue(paramScalingRange.Range.Max)) < 0.001
                   && Subtype == paramScalingRange.Subtype;
        }

        public virtual ScalingRangeSubtypes Subtype { get; set; }

        /// <summary>
        /// This is null when there is no parent or no parameter implements the interface. The first
        /// match wins.
        /// </summary>
        public virtual IParamReferenceScalingRange ReferenceParam =>
            Parent?.Parameters?.FirstOrDefault(param => param is IParamReferenceScalingRange) as IParamReferenceScalingRange;

        /// <summary>
        /// Each read re-fetches the reference and rewires the same _range instance, so a changed
        /// parent list or Subtype takes effect on the next read without replacing the object
        /// callers hold.
        /// </summary>
        public DelayableRange Range
        {
            get
            {
                IParamReferenceScalingRange referenceParamScaling = ReferenceParam;
                _range.DelayableParam = referenceParamScaling;
                // With no reference, null is passed in. The default case then clears
                // ReferenceRange, and the limited wrappers report 0 for their bounds.
                UpdateReferenceRangeBasedOnMySubtype(_range, referenceParamScaling?.Range);
                return _range;
            }
        }

        protected DelayableRange _range = new DelayableRange();

        /// <summary>
        /// param must be a ParamScalingRange; otherwise preset is null and reading preset.Range
        /// throws. Min and Max are written through this object's Range, which is wired for its
        /// current Subtype, and Subtype is copied only afterwards.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamScalingRange preset = param as ParamScalingRange;

            Range.Min = preset.Range.Min;
            Range.Max = preset.Range.Max;
            Subtype = preset.Subtype;

            RaisePropertyChanged(nameof(Range));
        }

        /// <summary>
        /// The clone shares Parent, gets its own range copy and keeps Subtype. The preset cache is
        /// not carried over and is rebuilt on demand.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamScalingRange()
            {
                Parent = Parent,
                _range = _range.Clone(),
                Subtype = Subtype
            };
        }

        /// <summary>
        /// Min and Max elements are required. The type attribute is optional and falls back to
        /// none, so older XML without it still loads.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            Range.Min = Convert.ToDouble(xElement.Element("Min").Value);
            Range.Max = Convert.ToDouble(xElement.Element("Max").Value);
            RaisePropertyChanged(nameof(Range));

            XAttribute subtypeXAttribute = xElement.Attribute("type");
            Subtype = subtypeXAttribute == null ? ScalingRangeSubtypes.none : StaticHelpers.ParseEnum<ScalingRangeSubtypes>((string)subtypeXAttribute);
        }

        /// <summary>
        /// A null child is skipped by the XElement constructor, so subtype none writes no type
        /// attribute. Values are rounded; for example, 12.6 is written as 13.
        /// </summary>
        public override XElement Serialize()
        {
            XElement paramSerialization = new XElement(SerializationParamName,
                Subtype == ScalingRangeSubtypes.none ? null : new XAttribute("type", Subtype.ToString()),
                new XElement("Min", TrimValue(Range.Min)),
                new XElement("Max", TrimValue(Range.Max)));

            return paramSerialization;
        }

        /// <summary>
        /// Pins the lower bound at 0 and takes the upper bound from the reference. For example, a
        /// reference of -40..60 becomes 0..60; it is used for exhalation.
        /// </summary>
        protected class MinLimitedRange : IDependentRange
        {
            public MinLimitedRange(IRange referenceRange)
            {
                ReferenceRange = referenceRange;
            }

            public IRange ReferenceRange { get; set; }
            public double Min => 0;
            public double Max => ReferenceRange?.Max ?? 0;
            public double MinRange => 0;
            public double MaxRange => ReferenceRange?.MaxRange ?? 0;
            public string Unit => ReferenceRange?.Unit ?? "";
        }

        /// <summary>
        /// Keeps the reference's lower bound and pins the upper at 0. For example, -40..60 becomes
        /// -40..0; inhalation wraps this in a ReversedRange.
        /// </summary>
        protected class MaxLimitedRange : IDependentRange
        {
            public MaxLimitedRange(IRange referenceRange)
            {
                ReferenceRange = referenceRange;
            }

            public IRange ReferenceRange { get; set; }
            public double Min => ReferenceRange?.Min ?? 0;
            public double Max => 0;
            public double MinRange => ReferenceRange?.MinRange ?? 0;
            public double MaxRange => 0;
            public string Unit => ReferenceRange?.Unit ?? "";
        }

        private List<ParamScalingRange> _presets;
        public override List<IParam> GetPresetOptions()
        {
            return Presets;
        }
        /// <summary>
        /// Without a parent there is no reference to test limits against, so the list is empty. The
        /// presets are built once and cached, but the out-of-range filter runs on every call
        /// against the current reference.
        /// </summary>
        public virtual List<IParam> Presets
        {
            get
            {
                if (Parent == null)
                    return new List<IParam>();
                if (_presets == null)
                {
                    _presets = GetPresets();
                }
                return _presets.Where(preset => !preset.Range.IsOutOfRange).Cast<IParam>().ToList();
            }
        }

        /// <summary>
        /// Three ranges are built: 0..100, 25..75 and -5..105. The caller's Subtype is copied at
        /// build time, so later Subtype changes do not reach the cached presets.
        /// </summary>
        private List<ParamScalingRange> GetPresets()
        {
            List<ParamScalingRange> presets = new List<ParamScalingRange>();
            ParamScalingRange preset = new ParamScalingRange() { Parent = Parent };
            preset.Range.Min = 0;
            preset.Range.Max = 100;
            presets.Add(preset);

            preset = new ParamScalingRange() { Parent = Parent };
            preset.Range.Min = 25;
            preset.Range.Max = 75;
            presets.Add(preset);
            preset = new ParamScalingRange() { Parent = Parent };
            preset.Range.Min = -5;
            preset.Range.Max = 105;
            presets.Add(preset);

            foreach (var brPreset in presets)
            {
                brPreset.Subtype = Subtype;
            }

            return presets;
        }
        /// <summary>
        /// Existing wrappers are reused when their shape already fits, and only their inner
        /// reference is updated. This avoids allocating new objects on every Range read; a new
        /// wrapper is created only when the current one is of another kind.
        /// </summary>
        protected void UpdateReferenceRangeBasedOnMySubtype(IDependentRange rangeToUpdate, IRange parent)
        {
            switch (Subtype)
            {
                case ScalingRangeSubtypes.inhalation:
                    if (rangeToUpdate.ReferenceRange is ReversedRange reversedRange)
                    {
                        if (reversedRange.ReferenceRange is MaxLimitedRange maxLimitedRange)
                            maxLimitedRange.ReferenceRange = parent;
                        else
                            rangeToUpdate.ReferenceRange = new MaxLimitedRange(parent);
                    }
                    else
                    {
                        rangeToUpdate.ReferenceRange = new ReversedRange(new MaxLimitedRange(parent));
                    }
                    break;
                case ScalingRangeSubtypes.exhalation:
                    if (rangeToUpdate.ReferenceRange is MinLimitedRange minLimitedRange)
                    {
                        minLimitedRange.ReferenceRange = parent;
                    }
                    else
                    {
                        rangeToUpdate.ReferenceRange = new MinLimitedRange(parent);
                    }
                    break;
                default:
                    rangeToUpdate.ReferenceRange = parent;
                    break;
            }
        }

        /// <summary>
        /// Math.Round rounds midpoints to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        protected int TrimValue(double value)
        {
            return (int)Math.Round(value);
        }
    }
}
