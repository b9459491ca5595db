/*
 * Stores the angular range of motion for a CarpiMini device as separate X and Y ProtectedRange
 * objects, bounded by the -60 to 60 degree device limits set in the constructor. IsHorizontal and
 * IsVertical decide which axes are active from the parent's HardwareType. Two-axis devices use
 * both, so their XML carries MinX/MaxX/MinY/MaxY, while single-axis devices use one Min/Max pair
 * for their one axis. Parent should be set before Initialize or Serialize: with no Parent both
 * axes count as active and the four-value names are used. In runtime mode the limits give way to a
 * MeasureInRuntimeOption and are written as empty elements, which Initialize reads back as runtime
 * mode.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using Evvanor.VR.Shared;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamCarpiMiniRange : BaseParam, IParamReferenceScalingRange2D, IParamMeasureInRuntime
    {
        public override ParamTypes Type => ParamTypes.CarpiMiniRange;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        private ProtectedRange _protectedRangeX;
        private ProtectedRange _protectedRangeY;
        private bool _measureInRuntime;
        private MeasureInRuntimeOptions _measureInRuntimeOption;

        /// <summary>
        /// Both ranges start at the device limits. Presets and Initialize later set only Min and
        /// Max on these same instances.
        /// </summary>
        public ParamCarpiMiniRange()
        {
            ProtectedRangeX = new ProtectedRange() { MinRange = DeviceMinX, MaxRange = DeviceMaxX, Unit = Unit };
            ProtectedRangeY = new ProtectedRange() { MinRange = DeviceMinY, MaxRange = DeviceMaxY, Unit = Unit };
        }

        public int DeviceMinX => -60;
        public int DeviceMaxX => 60;
        public int DeviceMinY => -60;
        public int DeviceMaxY => 60;
        public string Unit => "°";

        /// <summary>
        /// Gives the single-axis view used by Serialize for the Min/Max format: the X range when
        /// horizontal, otherwise the Y range.
        /// </summary>
        public IRange Range => IsHorizontal ? ProtectedRangeX as IRange : ProtectedRangeY;
        public IRange RangeY => ProtectedRangeY as IRange;

        public string ImgPath => System.IO.Path.GetFullPath("../../Img/Others/ParamsIcons/CarpiMiniRange.png");

        /// <summary>
        /// This nested conditional works as follows. For any TaskType other than TREBasket,
        /// including when there is no Parent, a missing ControlMode shows the range. A ControlMode
        /// that is neither vertical nor horizontal falls back to the hardware's IsVertical, and
        /// otherwise ControlMode.IsVertical decides. TREBasket tasks use IsVertical directly. For
        /// example, with no Parent both Show properties are true.
        /// </summary>
        public bool ShowVerticalRange => Parent?.TaskType != TherapeuticTaskTypes.TREBasket ? Parent?.ControlMode == null ? true : (!Parent.ControlMode.IsVertical && !Parent.ControlMode.IsHorizontal) ? IsVertical : Parent.ControlMode.IsVertical : IsVertical;
        /// <summary>
        /// Same decision as ShowVerticalRange, using the horizontal flags.
        /// </summary>
        public bool ShowHorizontalRange => Parent?.TaskType != TherapeuticTaskTypes.TREBasket ? Parent?.ControlMode == null ? true : (!Parent.ControlMode.IsVertical && !Parent.ControlMode.IsHorizontal) ? IsHorizontal : Parent.ControlMode.IsHorizontal : IsHorizontal;

        /// <summary>
        /// True with no Parent and for the 2D and H hardware families, false for the V family. Any
        /// other HardwareType throws, so every orientation-dependent member needs CarpiMini
        /// hardware.
        /// </summary>
        public bool IsHorizontal
        {
            get
            {
                if (Parent == null)
                    return true;

                switch (Parent.HardwareType)
                {
                    case HardwareType.CarpiMini_2D_L:
                    case HardwareType.CarpiMini_2D_R:
                    case HardwareType.CarpiMini_2DA_L:
                    case HardwareType.CarpiMini_2DA_R:
                    case HardwareType.CarpiMini_2DB_L:
                    case HardwareType.CarpiMini_2DB_R:
                    case HardwareType.CarpiMini_H_L:
                    case HardwareType.CarpiMini_H_R:
                    case HardwareType.CarpiMini_HA_L:
                    case HardwareType.CarpiMini_HA_R:
                    case HardwareType.CarpiMini_HB_L:
                    case HardwareType.CarpiMini_HB_R:
                        return true;
                    case HardwareType.CarpiMini_V_L:
                    case HardwareType.CarpiMini_V_R:
                    case HardwareType.CarpiMini_VA_L:
                    case HardwareType.CarpiMini_VA_R:
                    case HardwareType.CarpiMini_VB_L:
                    case HardwareType.CarpiMini_VB_R:
                        return false;
                    default:
                        throw new Exception("NotSupportedDevice " + Parent.HardwareType.ToString());
                }
            }
        }

        /// <summary>
        /// Mirror of IsHorizontal: the 2D and V families are vertical. A 2D device therefore
        /// reports both orientations, which selects the four-value XML format.
        /// </summary>
        public bool IsVertical
        {
            get
            {
                if (Parent == null)
                    return true;

                switch (Parent.HardwareType)
                {
                    case HardwareType.CarpiMini_2D_L:
                    case HardwareType.CarpiMini_2D_R:
                    case HardwareType.CarpiMini_2DA_L:
                    case HardwareType.CarpiMini_2DA_R:
                    case HardwareType.CarpiMini_2DB_L:
                    case HardwareType.CarpiMini_2DB_R:
                    case HardwareType.CarpiMini_V_L:
                    case HardwareType.CarpiMini_V_R:
                    case HardwareType.CarpiMini_VA_L:
                    case HardwareType.CarpiMini_VA_R:
                    case HardwareType.CarpiMini_VB_L:
                    case HardwareType.CarpiMini_VB_R:
                        return true;
                    case HardwareType.CarpiMini_H_L:
                    case HardwareType.CarpiMini_H_R:
                    case HardwareType.CarpiMini_HA_L:
                    case HardwareType.CarpiMini_HA_R:
                    case HardwareType.CarpiMini_HB_L:
                    case HardwareType.CarpiMini_HB_R:
                        return false;
                    default:
                        throw new Exception("NotSupportedDevice " + Parent.HardwareType.ToString());
                }
            }
        }

        public ProtectedRange ProtectedRangeX
        {
            get
            {
                return _protectedRangeX;
            }
            set
            {
                _protectedRangeX = value;
                RaisePropertyChanged(nameof(ProtectedRangeX));
            }
        }
        public ProtectedRange ProtectedRangeY
        {
            get
            {
                return _protectedRangeY;
            }
            set
            {
                _protectedRangeY = value;
                RaisePropertyChanged(nameof(ProtectedRangeY));
            }
        }

        public bool MeasureInRuntime
        {
            get
            {
                return _measureInRuntime;
            }
            set
            {
                _measureInRuntime = value;
                RaisePropertyChanged(nameof(MeasureInRuntime));
            }
        }

        public MeasureInRuntimeOptions MeasureInRuntimeOption
        {
            get
            {
                return _measureInRuntimeOption;
            }
            set
            {
                _measureInRuntimeOption = value;
                RaisePropertyChanged(nameof(MeasureInRuntimeOption));
            }
        }

        public override bool IsShared => true;

        /// <summary>
        /// Other param types are rejected with ArgumentException. In runtime mode only the option
        /// is copied and the current limits stay. Otherwise the limits are written into the
        /// existing range objects, so no ProtectedRangeX/Y notification fires and the option is
        /// left as it was.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamCarpiMiniRange paramToUpdate = param as ParamCarpiMiniRange;
            if (paramToUpdate == null)
                throw new ArgumentException();

            MeasureInRuntime = paramToUpdate.MeasureInRuntime;
            if(MeasureInRuntime)
            {
                MeasureInRuntimeOption = paramToUpdate.MeasureInRuntimeOption;
            }
            else
            {
                ProtectedRangeX.Min = paramToUpdate.ProtectedRangeX.Min;
                ProtectedRangeX.Max = paramToUpdate.ProtectedRangeX.Max;

                ProtectedRangeY.Min = paramToUpdate.ProtectedRangeY.Min;
                ProtectedRangeY.Max = paramToUpdate.ProtectedRangeY.Max;
            }
        }

        /// <summary>
        /// Calls Clone on each range, so the copy is not handed the same range instances.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamCarpiMiniRange()
            {
                Parent = Parent,
                MeasureInRuntime = MeasureInRuntime,
                MeasureInRuntimeOption = MeasureInRuntimeOption,
                ProtectedRangeX = ProtectedRangeX.Clone(),
                ProtectedRangeY = ProtectedRangeY.Clone()
            };
        }

        /// <summary>
        /// Builds four presets: ±30, ±45, the full device span, and a runtime-measured preset with
        /// option s15. Nested initializers such as ProtectedRangeX = { Min = -30 } set values on
        /// the range the constructor created rather than replacing it.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            var options = new List<ParamCarpiMiniRange>();
            options.Add(new ParamCarpiMiniRange()
            {
                Parent = Parent,
                ProtectedRangeX = { Min = -30, Max = 30 },
                ProtectedRangeY = { Min = -30, Max = 30 }
            });
            options.Add(new ParamCarpiMiniRange()
            {
                Parent = Parent,
                ProtectedRangeX = { Min = -45, Max = 45 },
                ProtectedRangeY = { Min = -45, Max = 45 }
            });
            options.Add(new ParamCarpiMiniRange()
            {
                Parent = Parent,
                ProtectedRangeX = { Min = DeviceMinX, Max = DeviceMaxX },
                ProtectedRangeY = { Min = DeviceMinY, Max = DeviceMaxY }
            });

            var measureInRuntimeOption = new ParamCarpiMiniRange()
            {
                Parent = Parent,
                MeasureInRuntime = true,
                MeasureInRuntimeOption = MeasureInRuntimeOptions.s15
            };

            // Gives the runtime preset the full device limits, so its ranges hold the same values
            // as the full-span preset when the filter below checks them.
            measureInRuntimeOption.ProtectedRangeX.Min = DeviceMinX;
            measureInRuntimeOption.ProtectedRangeX.Max = DeviceMaxX;
            measureInRuntimeOption.ProtectedRangeY.Min = DeviceMinY;
            measureInRuntimeOption.ProtectedRangeY.Max = DeviceMaxY;
            options.Add(measureInRuntimeOption);

            // Keeps a preset unless an axis that is shown reports IsOutOfRange. Hidden axes are
            // not checked, so for a horizontal-only device only the X range matters.
            return options.Where((preset) => (!preset.ShowHorizontalRange || !preset.ProtectedRangeX.IsOutOfRange) &&
                                             (!preset.ShowVerticalRange || !preset.ProtectedRangeY.IsOutOfRange)).Cast<IParam>().ToList();
        }

        public override void Initialize(XElement xElement)
        {
            // The option is read before and independently of the range format, and is kept even
            // when numeric limits follow.
            MeasureInRuntimeOption = MeasureInRuntimeHelpers.ExtractMeasureInRuntimeOption(xElement);

            // Only two-axis hardware, or a missing Parent, has both flags true and reads the four
            // X/Y elements. Each named child must exist, because Element returns null for a
            // missing one and reading Value then throws.
            if (IsHorizontal && IsVertical)
            {
                var minX = xElement.Element("MinX").Value;
                var maxX = xElement.Element("MaxX").Value;

                var minY = xElement.Element("MinY").Value;
                var maxY = xElement.Element("MaxY").Value;

                // An empty value in any of the four elements switches to runtime mode and resets
                // both axes to the device limits, ignoring numbers that are present. For example,
                // MinX "-20" with an empty MaxX gives X and Y both -60 to 60.
                MeasureInRuntime = string.IsNullOrEmpty(minX) || string.IsNullOrEmpty(maxX) || string.IsNullOrEmpty(minY) || string.IsNullOrEmpty(maxY);

                // Convert.ToInt32 throws FormatException for non-numeric text.
                ProtectedRangeX.Min = MeasureInRuntime ? DeviceMinX : Convert.ToInt32(minX);
                ProtectedRangeX.Max = MeasureInRuntime ? DeviceMaxX : Convert.ToInt32(maxX);
                ProtectedRangeY.Min = MeasureInRuntime ? DeviceMinY : Convert.ToInt32(minY);
                ProtectedRangeY.Max = MeasureInRuntime ? DeviceMaxY : Convert.ToInt32(maxY);
            }
            else
            {
                var min = xElement.Element("Min").Value;
                var max = xElement.Element("Max").Value;

                // Single-axis devices store one Min/Max pair, and only the axis named by the
                // hardware is updated. The other axis keeps its constructor limits.
                MeasureInRuntime = string.IsNullOrEmpty(min) || string.IsNullOrEmpty(max);

                if (IsHorizontal)
                {
                    ProtectedRangeX.Min = MeasureInRuntime ? DeviceMinX : Convert.ToInt32(min);
                    ProtectedRangeX.Max = MeasureInRuntime ? DeviceMaxX : Convert.ToInt32(max);
                }
                else if (IsVertical)
                {
                    ProtectedRangeY.Min = MeasureInRuntime ? DeviceMinY : Convert.ToInt32(min);
                    ProtectedRangeY.Max = MeasureInRuntime ? DeviceMaxY : Convert.ToInt32(max);
                }
                else
                    throw new Exception("NotSupported");
            }
        }

        /// <summary>
        /// Checks run in order: a different type, a different runtime flag or a different
        /// orientation gives false. In runtime mode only the option is compared and the stored
        /// limits are ignored.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            if (!(param is ParamCarpiMiniRange paramCarpiRange))
                return false;

            // The 0.001 tolerance lets limits that differ only by floating-point noise match; for
            // example, Min 30 and 30.0004 compare equal.
            bool AreRangesSame(IRange range1, IRange range2) => Math.Abs(range1.Min - range2.Min) < 0.001 && Math.Abs(range1.Max - range2.Max) < 0.001;

            if (MeasureInRuntime != paramCarpiRange.MeasureInRuntime)
                return false;

            if (IsVertical != paramCarpiRange.IsVertical || IsHorizontal != paramCarpiRange.IsHorizontal)
                return false;

            if (MeasureInRuntime)
                return MeasureInRuntimeOption == paramCarpiRange.MeasureInRuntimeOption;

            bool result = true;
            // Only the axes in use are compared, so two horizontal-only params with different Y
            // limits still count as equal.
            if (IsHorizontal)
                result = AreRangesSame(ProtectedRangeX, paramCarpiRange.ProtectedRangeX);

            if (IsVertical)
                result &= AreRangesSame(ProtectedRangeY, paramCarpiRange.ProtectedRangeY);
            return result;
        }

        public override XElement Serialize()
        {
            // Returns null in runtime mode. XElement treats null as no content, producing an empty
            // element that Initialize reads back as runtime mode. Otherwise the limit is rounded
            // with Math.Round's default to-even rule, so 44.5 becomes 44.
            int? GetValue(double value)
            {
                if (MeasureInRuntime)
                    return null;

                return (int)Math.Round(value);
            }

            // Every serialized element carries IsShared="true" and the time attribute, whether or
            // not runtime mode is on.
            var element = new XElement(SerializationParamName, new XAttribute("IsShared", true),
                new XAttribute("time", MeasureInRuntimeHelpers.GetMeasureInRuntimeString(_measureInRuntimeOption)));

            if (IsHorizontal && IsVertical)
            {
                element.Add(new XElement("MinX", GetValue(ProtectedRangeX.Min)));
                element.Add(new XElement("MaxX", GetValue(ProtectedRangeX.Max)));

                element.Add(new XElement("MinY", GetValue(ProtectedRangeY.Min)));
                element.Add(new XElement("MaxY", GetValue(ProtectedRangeY.Max)));
            }
            else
            {
                // Range is X for horizontal hardware and Y for vertical hardware, matching the
                // axis Initialize fills from Min/Max.
                element.Add(new XElement("Min", GetValue(Range.Min)));
                element.Add(new XElement("Max", GetValue(Range.Max)));
            }
            return element;
        }
    }
}
