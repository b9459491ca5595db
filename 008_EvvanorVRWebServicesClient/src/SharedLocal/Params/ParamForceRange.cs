/*
 * Holds a force range setting for a piece of hardware, either as fixed Min and Max values or as a
 * flag saying the range is measured at runtime with a chosen duration option. Initialize reads the
 * setting from XML and Serialize writes it back; an empty Min or Max element is what marks runtime
 * mode, so the two methods round-trip. The values that matter depend on the mode:
 * AssignParamValues, IsParamEqual and Serialize use only the range in manual mode and only the
 * option in runtime mode. Parent's HardwareType picks the name id, the unit and the preset list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    /// <summary>
    /// Exposes Min and Max as Start and End, and the hardware bounds as MinimalValue and
    /// MaximalValue, through IRangePercentageExable.
    /// </summary>
    public class ParamForceRange : BaseParam,IRangePercentageExable
    {
        /// <summary>
        /// When true, _min and _max are not written by Serialize and are ignored by equality and
        /// assignment.
        /// </summary>
        private bool _measureInRuntime;
        /// <summary>
        /// Kept and serialized in both modes, but compared and assigned only in runtime mode.
        /// </summary>
        private MeasureInRuntimeOptions _measureInRuntimeOption;
        private int _min;
        private int _max;

        public ParamForceRange()
        {
        }

        public override ParamTileSize TileSize
        {
            get { return ParamTileSize.Width2Height2; }
        }

        public override ParamTypes Type
        {
            get { return ParamTypes.ForceRange; }
        }

        /// <summary>
        /// Manualex force types get a distinct id by appending "ActuallyForce" to the base id. For
        /// example, a base id of "X" becomes "XActuallyForce". All other types, and a null Parent,
        /// use the base id unchanged.
        /// </summary>
        public override string NameId
        {
            get
            {
                if (Parent != null)
                {
                    switch (Parent.HardwareType)
                    {
                        case HardwareType.VectisForce_Left:
                        case HardwareType.VectisForce_Right:
                        case HardwareType.JupiterForce:
                        case HardwareType.VectisLegsForce_Left:
                        case HardwareType.VectisLegsForce_Right:
                        case HardwareType.VectisMiniV2Force_Left:
                        case HardwareType.VectisMiniV2Force_Right:
                        case HardwareType.VectisV2Force_Left:
                        case HardwareType.VectisV2Force_Right:
                        case HardwareType.VectisLegsAngle_Left:
                        case HardwareType.VectisLegsAngle_Right:
                        case HardwareType.VectisMiniV2Angle_Left:
                        case HardwareType.VectisMiniV2Angle_Right:
                            return base.NameId;

                        case HardwareType.ManualexProForce_FingerFlexionExtension:
                        case HardwareType.ManualexProForce_FlexionExtension_Left:
                        case HardwareType.ManualexProForce_FlexionExtension_Right:
                        case HardwareType.ManualexProForce_FlexionExtensionStick:
                        case HardwareType.ManualexProForce_GripScissors:
                        case HardwareType.ManualexProForce_GripStraight:
                        case HardwareType.ManualexProForce_Jar:
                        case HardwareType.ManualexProForce_PronationSupination_Left:
                        case HardwareType.ManualexProForce_PronationSupination_Right:
                        case HardwareType.ManualexProForce_RadialUlnarDeviation:
                        case HardwareType.ManualexProForce_Thumb:
                            return base.NameId + "ActuallyForce";
                    }
                }

                return base.NameId;
            }
        }

        /// <summary>
        /// Lower bound of the range in hardware units. It returns 0 for every listed type, for
        /// unlisted types and for a null Parent. Initialize uses it as Min in runtime mode.
        /// </summary>
        public int MinimalForce
        {
            get
            {
                if (Parent != null)
                {
                    switch (Parent.HardwareType)
                    {
                        case HardwareType.VectisForce_Left:
                        case HardwareType.VectisForce_Right:
                        case HardwareType.JupiterForce:
                        case HardwareType.ManualexProForce_FlexionExtension_Left:
                        case HardwareType.ManualexProForce_FlexionExtension_Right:
                        case HardwareType.ManualexProForce_FingerFlexionExtension:
                        case HardwareType.ManualexProForce_FlexionExtensionStick:
                        case HardwareType.ManualexProForce_GripScissors:
                        case HardwareType.ManualexProForce_GripStraight:
                        case HardwareType.ManualexProForce_Jar:
                        case HardwareType.ManualexProForce_PronationSupination_Left:
                        case HardwareType.ManualexProForce_PronationSupination_Right:
                        case HardwareType.ManualexProForce_RadialUlnarDeviation:
                        case HardwareType.ManualexProForce_Thumb:
                        case HardwareType.VectisLegsForce_Left:
                        case HardwareType.VectisLegsForce_Right:
                        case HardwareType.VectisMiniV2Force_Left:
                        case HardwareType.VectisMiniV2Force_Right:
                        case HardwareType.VectisV2Force_Left:
                        case HardwareType.VectisV2Force_Right:
                            return 0;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Upper bound of the range. It returns 300 on every path, whatever the hardware or Parent,
        /// and Initialize uses it as Max in runtime mode.
        /// </summary>
        public int MaximalForce
        {
            get
            {
                if (Parent != null)
                {
                    switch (Parent.HardwareType)
                    {
                        case HardwareType.VectisForce_Left:
                        case HardwareType.VectisForce_Right:
                        case HardwareType.JupiterForce:
                        case HardwareType.ManualexProForce_FingerFlexionExtension:
                        case HardwareType.ManualexProForce_FlexionExtension_Left:
                        case HardwareType.ManualexProForce_FlexionExtension_Right:
                        case HardwareType.ManualexProForce_FlexionExtensionStick:
                        case HardwareType.ManualexProForce_GripScissors:
                        case HardwareType.ManualexProForce_GripStraight:
                        case HardwareType.ManualexProForce_Jar:
                        case HardwareType.ManualexProForce_PronationSupination_Left:
                        case HardwareType.ManualexProForce_PronationSupination_Right:
                        case HardwareType.ManualexProForce_RadialUlnarDeviation:
                        case HardwareType.ManualexProForce_Thumb:
                        case HardwareType.VectisLegsForce_Left:
                        case HardwareType.VectisLegsForce_Right:
                        case HardwareType.VectisMiniV2Force_Left:
                        case HardwareType.VectisMiniV2Force_Right:
                        case HardwareType.VectisV2Force_Left:
                        case HardwareType.VectisV2Force_Right:
                            return 300;
                    }
                }

                return 300;
            }
        }

        public int Min
        {
            get
            {
                return _min;
            }

            set
            {
                _min = value;
                // Raised on every set, even when the value does not change.
                RaisePropertyChanged("Min");
            }
        }

        public int Max
        {
            get
            {
                return _max;
            }

            set
            {
                _max = value;
                RaisePropertyChanged("Max");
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
                RaisePropertyChanged("MeasureInRuntime");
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
                RaisePropertyChanged("MeasureInRuntimeOption");
            }
        }

        /// <summary>
        /// param must be a ParamForceRange: the "as" cast gives null for any other type, and the
        /// next line then throws. The flag is copied first, so the branch tests the copied mode.
        /// Only the half of the state that matters in that mode is copied, and the other half keeps
        /// this instance's current values.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamForceRange range = param as ParamForceRange;

            MeasureInRuntime = range.MeasureInRuntime;

            if (MeasureInRuntime)
            {
                MeasureInRuntimeOption = range.MeasureInRuntimeOption;
            }
            else
            {
                Min = range.Min;
                Max = range.Max;
            }
        }

        /// <summary>
        /// Unlike AssignParamValues, this copies both the range and the option, so a clone keeps
        /// values that are hidden in the current mode. Parent is the same object reference, not a
        /// copy.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamForceRange()
            {
                Parent = Parent,
                MeasureInRuntime = MeasureInRuntime,
                MeasureInRuntimeOption = MeasureInRuntimeOption,
                Min = Min,
                Max = Max
            };
        }

        /// <summary>
        /// Parent must be set, because HardwareType is read here without the null check the other
        /// members use. VentriForce is listed here but not in the other switches, so it gets
        /// presets while falling to the defaults elsewhere.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> list = new List<IParam>();

            // Any hardware type not listed returns an empty list.
            switch (Parent.HardwareType)
            {
                case HardwareType.VectisForce_Left:
                case HardwareType.VectisForce_Right:
                case HardwareType.JupiterForce:
                case HardwareType.VentriForce:
                case HardwareType.ManualexProForce_FingerFlexionExtension:
                case HardwareType.ManualexProForce_FlexionExtension_Left:
                case HardwareType.ManualexProForce_FlexionExtension_Right:
                case HardwareType.ManualexProForce_FlexionExtensionStick:
                case HardwareType.ManualexProForce_GripScissors:
                case HardwareType.ManualexProForce_GripStraight:
                case HardwareType.ManualexProForce_Jar:
                case HardwareType.ManualexProForce_PronationSupination_Left:
                case HardwareType.ManualexProForce_PronationSupination_Right:
                case HardwareType.ManualexProForce_RadialUlnarDeviation:
                case HardwareType.ManualexProForce_Thumb:
                case HardwareType.VectisLegsForce_Left:
                case HardwareType.VectisLegsForce_Right:
                case HardwareType.VectisMiniV2Force_Left:
                case HardwareType.VectisMiniV2Force_Right:
                case HardwareType.VectisV2Force_Left:
                case HardwareType.VectisV2Force_Right:
                {
                    // Full manual range, matching the 0 to 300 bounds of MinimalForce and
                    // MaximalForce.
                    list.Add(new ParamForceRange()
                    {
                        Min = 0,
                        Max = 300,
                        MeasureInRuntime = false,
                        MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                        Parent = Parent
                    });

                    // Narrower manual range from 50 to 200.
                    list.Add(new ParamForceRange()
                    {
                        Min = 50,
                        Max = 200,
                        MeasureInRuntime = false,
                        MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                        Parent = Parent
                    });

                    // Runtime-measured preset; its Min and Max are not used in runtime mode.
                    list.Add(new ParamForceRange()
                    {
                        Min = 0,
                        Max = 300,
                        MeasureInRuntime = true,
                        MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                        Parent = Parent
                    });
                    break;
                }
            }

            return list;
        }

        /// <summary>
        /// Both child elements must exist: Element returns null for a missing name, and reading
        /// Value on it throws.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            string minimal = xElement.Element("Min").Value;
            string maximal = xElement.Element("Max").Value;

            // An empty Min or Max switches to runtime mode. For example, <Min /> with
            // <Max>200</Max> gives runtime mode with Min 0 and Max 300, and the 200 is discarded.
            MeasureInRuntime =
                string.IsNullOrEmpty(minimal) || string.IsNullOrEmpty(maximal);

            // In manual mode the text must parse as an int, or Convert.ToInt32 throws.
            Min = MeasureInRuntime ? MinimalForce : Convert.ToInt32(minimal);
            Max = MeasureInRuntime ? MaximalForce : Convert.ToInt32(maximal);

            // The option is read in both modes, so a manual setting still keeps a stored duration.
            MeasureInRuntimeOption =
                MeasureInRuntimeHelpers.ExtractMeasureInRuntimeOption(xElement);
        }

        /// <summary>
        /// param must be a ParamForceRange, since the "as" cast yields null otherwise and the
        /// property access throws. Settings in different modes are never equal. Manual settings
        /// match on Min and Max, and runtime settings match only on the option. For example, two
        /// runtime settings with different Min values but the same option are equal.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            ParamForceRange range = param as ParamForceRange;

            if (range.MeasureInRuntime == MeasureInRuntime)
            {
                if (MeasureInRuntime == false)
                {
                    return Min == range.Min && Max == range.Max;
                }

                return MeasureInRuntimeOption == range.MeasureInRuntimeOption;
            }

            return false;
        }

        /// <summary>
        /// Serialize writes this as the literal true in the IsShared attribute, not by reading this
        /// property.
        /// </summary>
        public override bool IsShared
        {
            get { return true; }
        }

        /// <summary>
        /// Min widened to double for the range interface.
        /// </summary>
        public double Start
        {
            get
            {
                return Min;
            }
        }

        public double End
        {
            get
            {
                return Max;
            }
        }

        /// <summary>
        /// The hardware lower bound, 0, against which Start is placed.
        /// </summary>
        public double MinimalValue
        {
            get
            {
                return MinimalForce;
            }
        }

        /// <summary>
        /// The hardware upper bound, 300, against which End is placed.
        /// </summary>
        public double MaximalValue
        {
            get
            {
                return MaximalForce;

            }
        }

        /// <summary>
        /// Manualex force types report "N". Vectis, Jupiter and Special report "Nm", and so does
        /// every other type, including a null Parent, through the fallback return.
        /// </summary>
        public string Unit
        {
            get
            {
                if (Parent != null)
                {
                    switch (Parent.HardwareType)
                    {
                        case HardwareType.VectisForce_Left:
                        case HardwareType.VectisForce_Right:
                        case HardwareType.JupiterForce:
                        case HardwareType.VectisLegsForce_Left:
                        case HardwareType.VectisLegsForce_Right:
                        case HardwareType.VectisMiniV2Force_Left:
                        case HardwareType.VectisMiniV2Force_Right:
                        case HardwareType.VectisV2Force_Left:
                        case HardwareType.VectisV2Force_Right:
                        case HardwareType.VectisLegsAngle_Left:
                        case HardwareType.VectisLegsAngle_Right:
                        case HardwareType.VectisMiniV2Angle_Left:
                        case HardwareType.VectisMiniV2Angle_Right:
                        case HardwareType.Special:
                            return "Nm";

                        case HardwareType.ManualexProForce_FingerFlexionExtension:
                        case HardwareType.ManualexProForce_FlexionExtension_Left:
                        case HardwareType.ManualexProForce_FlexionExtension_Right:
                        case HardwareType.ManualexProForce_FlexionExtensionStick:
                        case HardwareType.ManualexProForce_GripScissors:
                        case HardwareType.ManualexProForce_GripStraight:
                        case HardwareType.ManualexProForce_Jar:
                        case HardwareType.ManualexProForce_PronationSupination_Left:
                        case HardwareType.ManualexProForce_PronationSupination_Right:
                        case HardwareType.ManualexProForce_RadialUlnarDeviation:
                        case HardwareType.ManualexProForce_Thumb:
                            return "N";
                    }
                }

                return "Nm";
            }
        }

        /// <summary>
        /// The time attribute always carries the option, even in manual mode. In runtime mode Min
        /// and Max get null content, which makes empty elements; Initialize reads those as empty
        /// strings and switches back to runtime mode.
        /// </summary>
        public override XElement Serialize()
        {
            return new XElement(
                SerializationParamName,
                new XAttribute("IsShared", true),
                new XAttribute("time", _measureInRuntimeOption.GetMeasureInRuntimeString()),
                new XElement("Min", MeasureInRuntime ? (int?) null : Min),
                new XElement("Max", MeasureInRuntime ? (int?) null : Max));
        }
    }
}
