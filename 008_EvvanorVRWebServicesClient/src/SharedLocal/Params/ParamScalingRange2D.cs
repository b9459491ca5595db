/*
 * Extends the scaling range with a second axis, RangeY. RangeY is rewired on each read to the
 * RangeY of the first 2D reference parameter in the parent, using the same Subtype-based wrapping
 * as the X axis. Serialization uses MinX/MaxX/MinY/MaxY and writes no type attribute, and
 * Initialize reads no subtype. Presets are kept only when both axes are in range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamScalingRange2D : ParamScalingRange
    {
        public override ParamTypes Type => ParamTypes.ScalingRange2D;

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        /// <summary>
        /// Checking the type first keeps a plain ParamScalingRange from matching. The base call
        /// then compares the X range and Subtype, and the last step compares Y after rounding.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            if (param is not ParamScalingRange2D paramScalingRange2D)
                return false;

            if (!base.IsParamEqual(param))
                return false;

            return Math.Abs(TrimValue(RangeY.Min) - TrimValue(paramScalingRange2D.RangeY.Min)) < 0.001 &&
                   Math.Abs(TrimValue(RangeY.Max) - TrimValue(paramScalingRange2D.RangeY.Max)) < 0.001;
        }

        // looks the same as ParamScalingRange, but casts to ReferenceParam2D
        public override IParamReferenceScalingRange ReferenceParam => ReferenceParam2D;

        /// <summary>
        /// This cache and GetPresets are separate from the base class's private members. The
        /// overridden Presets uses only these.
        /// </summary>
        private List<ParamScalingRange2D> _presets;
        public override List<IParam> Presets
        {
            get
            {
                if (Parent == null)
                    return new List<IParam>();
                if (_presets == null)
                {
                    _presets = GetPresets();
                }
                return _presets.Where(preset => !preset.Range.IsOutOfRange && !preset.RangeY.IsOutOfRange).Cast<IParam>().ToList();
            }
        }

        /// <summary>
        /// A 2D reference also satisfies ReferenceParam through the override above, so the X axis
        /// and the Y axis both bind to this same parameter.
        /// </summary>
        public IParamReferenceScalingRange2D ReferenceParam2D =>
            Parent?.Parameters?.FirstOrDefault(param => param is IParamReferenceScalingRange2D) as IParamReferenceScalingRange2D;

        protected DelayableRange _rangeY = new DelayableRange();
        /// <summary>
        /// Like Range, RangeY rewires the same instance on every read. It uses the reference's
        /// RangeY, or null when no reference exists.
        /// </summary>
        public DelayableRange RangeY
        {
            get
            {
                IParamReferenceScalingRange2D referenceParamScaling = ReferenceParam2D;
                _rangeY.DelayableParam = referenceParamScaling;
                UpdateReferenceRangeBasedOnMySubtype(_rangeY, referenceParamScaling?.RangeY);
                return _rangeY;
            }
        }

        /// <summary>
        /// The base call copies the X range and Subtype. param must then be a ParamScalingRange2D;
        /// otherwise preset is null and reading RangeY throws.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            base.AssignParamValues(param);
            ParamScalingRange2D preset = param as ParamScalingRange2D;

            RangeY.Min = preset.RangeY.Min;
            RangeY.Max = preset.RangeY.Max;

            RaisePropertyChanged(nameof(RangeY));
        }

        /// <summary>
        /// Parent is shared and both axes get their own copies. Subtype is not set here, so the
        /// copy has the default none.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamScalingRange2D()
            {
                Parent = Parent,
                _range = _range.Clone(),
                _rangeY = _rangeY.Clone()
            };
        }

        /// <summary>
        /// All four elements must be present. Both change notices are raised after the values are
        /// set, so the display refreshes each axis.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            Range.Min = Convert.ToDouble(xElement.Element("MinX").Value);
            Range.Max = Convert.ToDouble(xElement.Element("MaxX").Value);

            RangeY.Min = Convert.ToDouble(xElement.Element("MinY").Value);
            RangeY.Max = Convert.ToDouble(xElement.Element("MaxY").Value);

            RaisePropertyChanged(nameof(Range));
            RaisePropertyChanged(nameof(RangeY));
        }

        /// <summary>
        /// Each bound is rounded as in the base class; for example, 74.5 is written as 74.
        /// </summary>
        public override XElement Serialize()
        {
            XElement paramSerialization = new XElement(SerializationParamName,
                    new XElement("MinX", TrimValue(Range.Min)),
                    new XElement("MaxX", TrimValue(Range.Max)),
                    new XElement("MinY", TrimValue(RangeY.Min)),
                    new XElement("MaxY", TrimValue(RangeY.Max)));

            return paramSerialization;
        }

        /// <summary>
        /// The presets are square ranges on both axes: 0..100, 25..75 and -5..105. Unlike the base
        /// presets, they do not take this object's Subtype.
        /// </summary>
        private List<ParamScalingRange2D> GetPresets()
        {
            List<ParamScalingRange2D> presets = new List<ParamScalingRange2D>();
            ParamScalingRange2D preset = new ParamScalingRange2D() { Parent = Parent };
            preset.Range.Min = 0;
            preset.Range.Max = 100;
            preset.RangeY.Min = 0;
            preset.RangeY.Max = 100;
            presets.Add(preset);

            preset = new ParamScalingRange2D() { Parent = Parent };
            preset.Range.Min = 25;
            preset.Range.Max = 75;
            preset.RangeY.Min = 25;
            preset.RangeY.Max = 75;
            presets.Add(preset);
            preset = new ParamScalingRange2D() { Parent = Parent };
            preset.Range.Min = -5;
            preset.Range.Max = 105;
            preset.RangeY.Min = -5;
            preset.RangeY.Max = 105;
            presets.Add(preset);
            return presets;
        }
    }
}
