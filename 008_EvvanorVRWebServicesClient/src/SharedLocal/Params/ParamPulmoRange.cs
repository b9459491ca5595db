/*
 * Models a pressure range in psi that either keeps fixed Min and Max values or is marked for
 * runtime measurement with a chosen duration option. The Min and Max setters copy each value into
 * a companion PulmoRange, RangeToShow, which the Range property exposes. That PulmoRange reads its
 * unit and its allowed bounds from the owning parameter and from that parameter's parent control
 * mode. In XML, empty Min and Max elements mean runtime measurement: Serialize writes them empty
 * in that mode, and Initialize turns empty values back into the device bounds -1 and 1.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamPulmoRange : BaseParam, IParamReferenceScalingRange, IParamMeasureInRuntime
    {
        /// <summary>
        /// Clamping limits for TrimMin and TrimMax: a preset minimum is kept at or below -0.1 and a
        /// maximum at or above 0.1, so every preset range spans zero.
        /// </summary>
        public const double MinimalSettableMaxValue = 0.1;
        public const double MaximalSettableMinValue = -0.1;

        private bool _measureInRuntime;
        private MeasureInRuntimeOptions _measureInRuntimeOption;
        private double _min;
        private double _max;
        private PulmoRange _rangeToShow;

        public ParamPulmoRange()
        {
            // RangeToShow must exist before Min or Max is set, because their setters write into
            // it; object initializers run after this constructor, so the order holds.
            RangeToShow = new PulmoRange(this);
        }

        public override bool IsShared => true;

        public double DeviceMin => -1;

        public double DeviceMax => 1;

        public string Unit => "psi";

        public string ImgPath => System.IO.Path.GetFullPath("../../Img/Others/ParamsIcons/PulmoRange.png");

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        public override ParamTypes Type => ParamTypes.PulmoRange;

        public IRange Range => RangeToShow;

        public PulmoRange RangeToShow
        {
            get => _rangeToShow;
            set
            {
                _rangeToShow = value;
                RaisePropertyChanged(nameof(RangeToShow));
            }
        }

        public double Min
        {
            get => _min;
            set
            {
                _min = value;
                RangeToShow.Min = value;
                RaisePropertyChanged(nameof(Min));
            }
        }

        public double Max
        {
            get => _max;
            set
            {
                _max = value;
                RangeToShow.Max = value;
                RaisePropertyChanged(nameof(Max));
            }
        }

        public bool MeasureInRuntime
        {
            get => _measureInRuntime;
            set
            {
                _measureInRuntime = value;
                RaisePropertyChanged(nameof(MeasureInRuntime));
            }
        }


        public MeasureInRuntimeOptions MeasureInRuntimeOption
        {
            get => _measureInRuntimeOption;
            set
            {
                _measureInRuntimeOption = value;
                RaisePropertyChanged(nameof(MeasureInRuntimeOption));
            }
        }

        public override void AssignParamValues(IParam param)
        {
            var paramRange = param as ParamPulmoRange;
            MeasureInRuntime = paramRange.MeasureInRuntime;
            // In runtime mode only the duration option is copied and Min and Max keep their
            // current values; in fixed mode the option is left unchanged.
            if (MeasureInRuntime)
            {
                MeasureInRuntimeOption = paramRange.MeasureInRuntimeOption;
            }
            else{
                Min = paramRange.Min;
                Max = paramRange.Max;
            }
        }

        public override IParam Clone()
        {
            return new ParamPulmoRange
            {
                Parent = Parent,
                MeasureInRuntime = MeasureInRuntime,
                MeasureInRuntimeOption = MeasureInRuntimeOption,
                Min = Min,
                Max = Max,
                RangeToShow = RangeToShow.Clone()
            };
        }

        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>()
            {
                new ParamPulmoRange
                {
                    // Trimming uses this instance's RangeToShow, so the bounds follow this
                    // parameter's control mode. For example, with mode 144 MaxRange is 0, and
                    // TrimMax(1) = max(min(1, 0), 0.1) = 0.1.
                    Min = TrimMin(-1), Max = TrimMax(1),
                    MeasureInRuntime = true, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                    Parent = Parent
                },
                new ParamPulmoRange
                {
                    Min = TrimMin(-1), Max = TrimMax(1),
                    MeasureInRuntime = false, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                    Parent = Parent
                },
                new ParamPulmoRange
                {
                    Min = TrimMin(-0.55), Max = TrimMax(0.95),
                    MeasureInRuntime = false, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                    Parent = Parent
                },
                new ParamPulmoRange
                {
                    Min = TrimMin(-0.4), Max = TrimMax(0.7),
                    MeasureInRuntime = false, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                    Parent = Parent
                },
                new ParamPulmoRange
                {
                    Min = TrimMin(-0.2), Max =TrimMax(0.35),
                    MeasureInRuntime = false, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                    Parent = Parent
                }
            };
        }

        public override void Initialize(XElement xElement)
        {
            var minString = xElement.Element(nameof(Min)).Value;
            var maxString = xElement.Element(nameof(Max)).Value;

            // Runtime mode is inferred rather than stored: if either element is empty, both limits
            // fall back to the device range, and the other value is not parsed.
            MeasureInRuntime = string.IsNullOrEmpty(minString) || string.IsNullOrEmpty(maxString);
            Min = MeasureInRuntime ? DeviceMin : Convert.ToDouble(minString, CultureInfo.InvariantCulture);
            Max = MeasureInRuntime ? DeviceMax : Convert.ToDouble(maxString, CultureInfo.InvariantCulture);

            // The duration option is read by the helper, which pairs with the "time" attribute
            // that Serialize writes.
            MeasureInRuntimeOption = MeasureInRuntimeHelpers.ExtractMeasureInRuntimeOption(xElement);
        }

        public override bool IsParamEqual(IParam param)
        {
            var pulmoRange = param as ParamPulmoRange;

            bool IsMeasureInRuntimeDependentStuffSame()
            {
                if (MeasureInRuntime)
                    return MeasureInRuntimeOption == pulmoRange.MeasureInRuntimeOption;

                // Fixed ranges are compared with a 0.001 tolerance, so 0.5 and 0.5004 are equal;
                // runtime ranges compare only their option.
                return Math.Abs(Min - pulmoRange.Min) < 0.001 && Math.Abs(Max - pulmoRange.Max) < 0.001;
            }

            return MeasureInRuntime == pulmoRange.MeasureInRuntime &&
                   IsMeasureInRuntimeDependentStuffSame();
        }

        public override XElement Serialize()
        {
            return new XElement(SerializationParamName,
                    new XAttribute(nameof(IsShared), IsShared),
                    new XAttribute("time", MeasureInRuntimeHelpers.GetMeasureInRuntimeString(_measureInRuntimeOption)),
                    new XElement(nameof(Min), MeasureInRuntime ? null : (double?)Min),
                    new XElement(nameof(Max), MeasureInRuntime ? null : (double?)Max));
        }

        /// <summary>
        /// Clamps to the displayed lower bound, then caps at -0.1. For example, with MinRange -1,
        /// TrimMin(-0.2) stays -0.2, while TrimMin(0) becomes -0.1.
        /// </summary>
        private double TrimMin(double min) => Math.Min(Math.Max(min, RangeToShow.MinRange), MaximalSettableMinValue);

        private double TrimMax(double max) => Math.Max(Math.Min(max, RangeToShow.MaxRange), MinimalSettableMaxValue);
    }

    /// <summary>
    /// A range whose unit and limit bounds are computed from the owning ParamPulmoRange instead of
    /// being stored. Control mode 146 sets the lower bound to 0, mode 144 sets the upper bound to
    /// 0, and otherwise the device bounds apply.
    /// </summary>
    public class PulmoRange : Range
    {
        private ParamPulmoRange _parent;

        public PulmoRange(ParamPulmoRange parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Used by Clone, which sets _parent afterwards through the initializer.
        /// </summary>
        protected PulmoRange(){}

        public override string Unit => _parent.Unit;

        public override double MinRange
        {
            get
            {
                // A missing Parent gives null here, which falls through to the device minimum.
                var controlMode = _parent.Parent?.ControlModeId;
                if (controlMode != null &&
                    controlMode == 146)
                {
                    return 0;
                }
                return _parent.DeviceMin;
            }
        }
        public override double MaxRange
        {
            get
            {
                var controlMode = _parent.Parent?.ControlModeId;
                if (controlMode != null)
                {
                    if (controlMode == 144)
                    {
                        return 0;
                    }
                }
                return _parent.DeviceMax;
            }
        }

        /// <summary>
        /// Copies the parent link and the stored limits; MinRange and MaxRange are still computed
        /// from that parent on each read.
        /// </summary>
        public PulmoRange Clone()
        {
            return new PulmoRange
            {
                _parent = _parent,
                _min = _min,
                _max = _max
            };
        }
    }
}
