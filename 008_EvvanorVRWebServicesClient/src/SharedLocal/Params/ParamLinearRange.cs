/*
 * Holds a linear range in millimetres, either as fixed Min and Max values or as a request to
 * measure the range at runtime with a chosen option. The runtime flag has no element of its own in
 * XML. Serialize writes empty Min and Max elements in that case, and Initialize treats an empty
 * Min or Max as the flag, filling both bounds with machine limits. AssignParamValues and
 * IsParamEqual follow the same split: they touch only the option in runtime mode and only the
 * bounds otherwise.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.WebServicesClient.Server;
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamLinearRange : BaseParam, IRangePercentageExable
    {
        private bool _measureInRuntime;
        private MeasureInRuntimeOptions _measureInRuntimeOption;
        private int _min;
        private int _max;

        /// <summary>
        /// Maps the range onto IRangePercentageExable, with current bounds as Start and End and
        /// machine limits as MinimalValue and MaximalValue.
        /// </summary>
        public double Start => Min;
        public double End => Max;
        public double MinimalValue => MinMachine;
        public double MaximalValue => MaxMachine;
        public string Unit => "mm";

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        public override ParamTypes Type => ParamTypes.LinearRange;

        public int Min
        {
            get => _min;
            set
            {
                _min = value;
                RaisePropertyChanged(nameof(Min));
            }
        }

        public int Max
        {
            get => _max;
            set
            {
                _max = value;
                RaisePropertyChanged(nameof(Max));
            }
        }

        public int MinMachine => 0;

        /// <summary>
        /// Upper machine limit chosen by hardware type; it is 200 when there is no parent task or
        /// the hardware type has no case.
        /// </summary>
        public int MaxMachine
        {
            get
            {
                if (Parent == null)
                {
                    return 200;
                }

                switch (Parent.HardwareType)
                {
                    case HardwareType.ManualexProAngle_Thumb:
                        return 150;
                    case HardwareType.ManualexProAngle_GripStraight:
                        return 140;
                    case HardwareType.ManualexProAngle_GripScissors:
                        return 45;
                    default:
                        return 200;
                }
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

        #region BaseParam

        public override void AssignParamValues(IParam param)
        {
            var linearRange = param as ParamLinearRange;

            MeasureInRuntime = linearRange.MeasureInRuntime;

            // In runtime mode this instance's Min and Max keep their previous values; otherwise
            // its option keeps its previous value.
            if (MeasureInRuntime)
            {
                MeasureInRuntimeOption = linearRange.MeasureInRuntimeOption;
            }
            else
            {
                Min = linearRange.Min;
                Max = linearRange.Max;
            }
        }

        public override IParam Clone()
        {
            return new ParamLinearRange
            {
                Parent = Parent,
                MeasureInRuntime = MeasureInRuntime,
                MeasureInRuntimeOption = MeasureInRuntimeOption,
                Min = Min,
                Max = Max
            };
        }

        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>
            {
                new ParamLinearRange
                {
                    // MaxMachine is read now from the current Parent, so the preset's upper bound
                    // follows that task's hardware type.
                    Min = MinMachine,
                    Max = MaxMachine,
                    MeasureInRuntime = false,
                    MeasureInRuntimeOption = MeasureInRuntimeOptions.s15,
                    Parent = Parent
                }
            };
        }

        public override void Initialize(XElement xElement)
        {
            // Both Min and Max child elements must exist; a missing one makes Element return null
            // and the Value read throw.
            var min = xElement.Element("Min").Value;
            var max = xElement.Element("Max").Value;

            // Example: <Min></Min><Max>80</Max> turns on runtime mode and sets Min=0 and
            // Max=MaxMachine, ignoring the 80.
            MeasureInRuntime = string.IsNullOrEmpty(min) || string.IsNullOrEmpty(max);
            // Convert.ToInt32 throws on non-numeric text.
            Min = MeasureInRuntime ? MinMachine : System.Convert.ToInt32(min);
            Max = MeasureInRuntime ? MaxMachine : System.Convert.ToInt32(max);

            MeasureInRuntimeOption = MeasureInRuntimeHelpers.ExtractMeasureInRuntimeOption(xElement);
        }

        public override bool IsParamEqual(IParam param)
        {
            // Expects a ParamLinearRange argument.
            var linear = param as ParamLinearRange;

            if (linear.MeasureInRuntime != MeasureInRuntime)
            {
                return false;
            }

            return MeasureInRuntime
                ? MeasureInRuntimeOption == linear.MeasureInRuntimeOption
                : Min == linear.Min && Max == linear.Max;
        }

        #endregion BaseParam

        /// <summary>
        /// Always shared, so BaseParam.IsEditable allows editing only without a parent, inside the
        /// config task, or in its container branch when no other task there has the same type.
        /// </summary>
        public override bool IsShared => true;

        public override XElement Serialize()
        {
            // In runtime mode the null content produces empty <Min /> and <Max /> elements, which
            // Initialize reads back as runtime mode.
            var element = new XElement(SerializationParamName,
                new XAttribute("IsShared", true),
                new XAttribute("time", MeasureInRuntimeHelpers.GetMeasureInRuntimeString(_measureInRuntimeOption)),
                new XElement("Min", MeasureInRuntime ? (int?)null : Min),
                new XElement("Max", MeasureInRuntime ? (int?)null : Max));

            return element;
        }
    }
}
