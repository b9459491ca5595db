/*
 * Holds a distance range in centimetres, either as fixed Min and Max values or as a choice to
 * measure it at run time with a timed option. The runtime flag decides which half is copied and
 * compared. In XML the flag is encoded by writing empty Min and Max elements, which Initialize
 * reads back as the flag. Limits and presets depend on the Parent's hardware type, and the range
 * reports itself as shared.
 */
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamTelkoRange : BaseParam, IRangePercentageExable
    {
        #region Constructors

        public ParamTelkoRange()
        {
        }

        #endregion Constructors

        #region Properties

        public override ParamTileSize TileSize { get { return ParamTileSize.Width2Height2; } }

        public override ParamTypes Type
        {
            get { return ParamTypes.TelkoRange; }
        }

        /// <summary>
        /// The lower limit is 0 for every hardware type, and also when there is no Parent.
        /// </summary>
        public int MinTelko
        {
            get
            {
                if (Parent == null)
                {
                    return 0;
                }

                switch (Parent.HardwareType)
                {
                    case HardwareType.TelkoV2:
                    case HardwareType.Telko:
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// The upper limit is 50 in every case, with or without a Parent; Initialize uses it as Max
        /// when measuring at run time.
        /// </summary>
        public int MaxTelko
        {
            get
            {
                if (Parent == null)
                {
                    return 50;
                }

                switch (Parent.HardwareType)
                {
                    case HardwareType.TelkoV2:
                    case HardwareType.Telko:
                    default:
                        return 50;
                }
            }
        }

        public int Min
        {
            get { return _min; }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }

        public int Max
        {
            get { return _max; }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }

        public bool MeasureInRuntime
        {
            get { return _measureInRuntime; }
            set
            {
                _measureInRuntime = value;
                RaisePropertyChanged("MeasureInRuntime");
            }
        }

        public MeasureInRuntimeOptions MeasureInRuntimeOption
        {
            get { return _measureInRuntimeOption; }
            set
            {
                _measureInRuntimeOption = value;
                RaisePropertyChanged("MeasureInRuntimeOption");
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Copies the flag, then only the half it selects: the timed option when measuring at run
        /// time, otherwise Min and Max. The unselected values keep their current state, and Parent
        /// is not copied.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            var paramRange = param as ParamTelkoRange;
            MeasureInRuntime = paramRange.MeasureInRuntime;

            if (MeasureInRuntime)
            {
                MeasureInRuntimeOption = paramRange.MeasureInRuntimeOption;
            }
            else
            {
                Min = paramRange.Min;
                Max = paramRange.Max;
            }
        }

        /// <summary>
        /// Unlike AssignParamValues, this copies every value regardless of the flag and shares the
        /// Parent reference.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamTelkoRange() { Parent = Parent, MeasureInRuntime = MeasureInRuntime, MeasureInRuntimeOption = MeasureInRuntimeOption, Min = Min, Max = Max };
        }

        /// <summary>
        /// Parent must be non-null here. Only Telko and TelkoV2 get presets: a fixed 0 to 35 range
        /// and a runtime variant with the s15 option, both attached to this Parent. Other hardware
        /// gets an empty list.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> options = new List<IParam> { };

            switch (Parent.HardwareType)
            {
                case HardwareType.TelkoV2:
                case HardwareType.Telko:
                    options.Add(new ParamTelkoRange { Min = 0, Max = 35, MeasureInRuntime = false, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15, Parent = Parent });
                    options.Add(new ParamTelkoRange { Min = 0, Max = 35, MeasureInRuntime = true, MeasureInRuntimeOption = MeasureInRuntimeOptions.s15, Parent = Parent });
                    break;
            }
            return options;
        }

        /// <summary>
        /// Runtime measurement is inferred rather than stored: if either Min or Max is empty, the
        /// flag is set and the range falls back to the hardware limits. E.g. an empty Min with Max
        /// 30 gives MeasureInRuntime true, Min 0 and Max 50, while 5 and 30 give a fixed 5 to 30
        /// range. A missing Min or Max element throws on the Value access.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            string min = xElement.Element("Min").Value;
            string max = xElement.Element("Max").Value;

            MeasureInRuntime = string.IsNullOrEmpty(min) || string.IsNullOrEmpty(max);
            Min = MeasureInRuntime ? MinTelko : Convert.ToInt32(min);
            Max = MeasureInRuntime ? MaxTelko : Convert.ToInt32(max);
            // In both modes the helper restores the timed option from the whole element, pairing
            // with the time attribute that Serialize writes through the matching helper.
            MeasureInRuntimeOption = MeasureInRuntimeHelpers.ExtractMeasureInRuntimeOption(xElement);
        }

        /// <summary>
        /// The flags must match; then fixed ranges compare Min and Max, and runtime ranges compare
        /// only the timed option.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            var paramRange = param as ParamTelkoRange;

            if (paramRange.MeasureInRuntime != MeasureInRuntime) return false;

            return !MeasureInRuntime ? (Min == paramRange.Min && Max == paramRange.Max) : MeasureInRuntimeOption == paramRange.MeasureInRuntimeOption;
        }

        #endregion Public Methods

        #region IRange implementation

        /// <summary>
        /// Shared for every instance; Serialize also writes an IsShared attribute set to true.
        /// </summary>
        public override bool IsShared { get { return true; } }

        /// <summary>
        /// Start, End, MinimalValue and MaximalValue expose the selected range and the hardware
        /// limits as doubles, e.g. 0 to 35 within 0 to 50 cm.
        /// </summary>
        public double Start { get { return Min; } }

        public double End { get { return Max; } }

        public double MinimalValue { get { return MinTelko; } }

        public double MaximalValue { get { return MaxTelko; } }

        public string Unit { get { return "cm"; } }
        #endregion

        #region Serialization    
        /// <summary>
        /// When measuring at run time, Min and Max get null content and serialize as empty
        /// elements, which is exactly what Initialize takes as the runtime flag; otherwise they
        /// hold the integers. The time attribute is written in both modes.
        /// </summary>
        public override XElement Serialize()
        {
            return new XElement(SerializationParamName, new XAttribute("IsShared", true),
                new XAttribute("time", MeasureInRuntimeHelpers.GetMeasureInRuntimeString(_measureInRuntimeOption)),
                new XElement("Min", MeasureInRuntime ? (int?)null : Min), new XElement("Max", MeasureInRuntime ? (int?)null : Max));
        }
        #endregion

        #region Fields

        private bool _measureInRuntime;
        private MeasureInRuntimeOptions _measureInRuntimeOption;
        private int _min;
        private int _max;

        #endregion Fields
    }
}
