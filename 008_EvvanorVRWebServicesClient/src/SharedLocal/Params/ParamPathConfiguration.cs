/*
 * Describes the shape of a motion path: a graph type plus either a sinusoid period or four timings
 * for squared-sinus and trapezoid profiles. Initialize and Serialize read and write only the group
 * that belongs to the current TypeGraph. IsParamEqual compares the period for sinusoids and the
 * timings for every other type. IsTaskHorizontal maps the parent's hardware and control mode to an
 * orientation, which picks the position labels and the rotation. Setters raise property changes so
 * bound views follow edits, and presets receive the caller's Parent before they are returned.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamPathConfiguration : BaseParam
    {
        #region Fields

        /// <summary>
        /// Defaults that stay in effect until Initialize, AssignParamValues or an initializer
        /// overwrites them: a square graph, a period of 2 and timings of 2, 1, 2 and 1.
        /// </summary>
        private GraphType _typeGraph = GraphType.Square;
        private float _sinusoidPeriod = 2;
        private float _aTime = 2;
        private float _returnTime = 1;
        private float _bTime = 2;
        private float _transitionTime = 1;
        private string _nameId;

        #endregion

        #region Constructors

        public ParamPathConfiguration() { }

        #endregion

        #region Properties

        public override string NameId => "path";


        public override string DescriptionId => "path";


        /// <summary>
        /// The type name is concatenated with the fixed NameId, so every instance yields the same
        /// Id, "PathConfigurationpath".
        /// </summary>
        public override string Id => Type.ToString() + NameId;

        public override bool IsParamEqual(IParam param)
        {
            var path = param as ParamPathConfiguration;
            // Different graph types are never equal. For sinusoids only the period counts. For
            // every other type the four timings are compared as exact float equality, and the
            // period is ignored.
            if (path.TypeGraph == TypeGraph)
            {
                // The source must be a ParamPathConfiguration, since the cast result is
                // dereferenced without a check.
                return TypeGraph == GraphType.Sinusoid
                    ? SinusoidPeriod == path.SinusoidPeriod
                    : _bTime == path._bTime && ATime == path.ATime &&
                      TransitionTime == path.TransitionTime && ReturnTime == path.ReturnTime;
            }
            return false;
        }

        /// <summary>
        /// Orientation comes from the parent's hardware and, for some hardware, its control mode
        /// id; with no parent it is horizontal. Unlisted ids and unlisted hardware types count as
        /// not horizontal.
        /// </summary>
        public bool IsTaskHorizontal
        {
            get
            {
                if (Parent == null)
                    return true;

                switch (Parent.HardwareType)
                {
                    case HardwareType.RealSense:
                        // Only ids 52 and 55 count as horizontal; 53, 56 and any other id fall to
                        // false.
                        switch (Parent.ControlModeId)
                        {
                            case 52:
                            case 55:
                                return true;
                            case 53:
                            case 56:
                                return false;
                            default:
                                return false;
                        }
                    case HardwareType.Kinect4A:
                    case HardwareType.KinectOne:

                        // Kinect hardware uses the control mode's own IsHorizontal flag instead of
                        // a list of ids.
                        if (Parent.ControlMode.IsHorizontal)
                            return true;
                        return false;

                    case HardwareType.AlfaPlatform:
                        // Only id 83 is horizontal; 84 and any other id are not.
                        switch (Parent.ControlModeId)
                        {
                            case 83:
                                return true;
                            case 84:
                                return false;
                            default:
                                return false;
                        }

                    case HardwareType.SigmaPlatform:
                        // Ids 106, 107 and 108 are horizontal; 109 and anything else are not.
                        switch (Parent.ControlModeId)
                        {
                            case 106:
                            case 107:
                            case 108:
                                return true;
                            case 109:
                                return false;
                            default:
                                return false;
                        }

                    case HardwareType.GammaPlatform:
                        return false;

                    case HardwareType.Cubito_SagittalPlaneLeft:
                    case HardwareType.Cubito_SagittalPlaneRight:
                    case HardwareType.Cubito_FrontalPlaneLeft:
                    case HardwareType.Cubito_FrontalPlaneRight:
                        return false;

                    // Roll variants are the only Cubito types treated as horizontal; the sagittal
                    // and frontal planes are vertical.
                    case HardwareType.Cubito_RollLeft:
                    case HardwareType.Cubito_RollRight:
                        return true;

                    // Every VectisMini and Vectis arm variant, angle or force, left or right, is
                    // horizontal, while the legs variants below are not.
                    case HardwareType.VectisMini_Left:
                    case HardwareType.VectisMini_Right:
                    case HardwareType.VectisMiniV2Angle_Left:
                    case HardwareType.VectisMiniV2Angle_Right:
                    case HardwareType.VectisMiniV2Force_Left:
                    case HardwareType.VectisMiniV2Force_Right:
                        return true;

                    case HardwareType.VectisAngle_Left:
                    case HardwareType.VectisAngle_Right:
                    case HardwareType.VectisForce_Left:
                    case HardwareType.VectisForce_Right:
                    case HardwareType.VectisV2Angle_Left:
                    case HardwareType.VectisV2Angle_Right:
                    case HardwareType.VectisV2Force_Left:
                    case HardwareType.VectisV2Force_Right:
                        return true;

                    case HardwareType.VectisLegsAngle_Left:
                    case HardwareType.VectisLegsAngle_Right:
                    case HardwareType.VectisLegsForce_Left:
                    case HardwareType.VectisLegsForce_Right:
                        return false;

                    case HardwareType.JupiterAngle:
                    case HardwareType.JupiterForce:
                        return false;

                    default:
                        return false;
                }
            }
        }

        #endregion Properties

        public override void AssignParamValues(IParam param)
        {
            var path = param as ParamPathConfiguration;
            // Copies both value groups whatever the type, each through its setter, so every copied
            // field raises its own change notification.
            _nameId = path.NameId;
            TypeGraph = path.TypeGraph;
            SinusoidPeriod = path.SinusoidPeriod;
            ATime = path.ATime;
            ReturnTime = path.ReturnTime;
            BTime = path.BTime;
            TransitionTime = path.TransitionTime;
        }

        public override IParam Clone()
        {
            // Copies Parent and every value, including the group the current type does not use, so
            // a clone keeps the inactive values too.
            return new ParamPathConfiguration
            {
                Parent = Parent,
                _nameId = NameId,
                TypeGraph = TypeGraph,
                SinusoidPeriod = SinusoidPeriod,
                ATime = ATime,
                ReturnTime = ReturnTime,
                BTime = BTime,
                TransitionTime = TransitionTime,
            };
        }

        #region IParam Properties

        public override ParamTypes Type => ParamTypes.PathConfiguration;

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        public GraphType TypeGraph
        {
            get => _typeGraph;
            set
            {
                _typeGraph = value;
                // IsSignalSinusoid is derived from TypeGraph, so it is announced here; otherwise
                // views bound to it would keep the old state.
                RaisePropertyChanged(nameof(TypeGraph));
                RaisePropertyChanged(nameof(IsSignalSinusoid));
            }
        }

        /// <summary>
        /// Label keys for the two end positions: "left" and "right" for horizontal tasks,
        /// "restTime" and "upTime" otherwise, evaluated on each read.
        /// </summary>
        public string NamePositionA => IsTaskHorizontal ? "left" : "restTime";

        public string NamePositionB => IsTaskHorizontal ? "right" : "upTime";

        public bool IsSignalSinusoid => TypeGraph == GraphType.Sinusoid;

        public float SinusoidPeriod
        {
            get => _sinusoidPeriod;
            set
            {
                _sinusoidPeriod = value;
                RaisePropertyChanged(nameof(SinusoidPeriod));
            }
        }

        public float ATime
        {
            get => _aTime;
            set
            {
                _aTime = value;
                RaisePropertyChanged(nameof(ATime));
            }
        }

        public float ReturnTime
        {
            get => _returnTime;
            set
            {
                _returnTime = value;
                RaisePropertyChanged(nameof(ReturnTime));
            }
        }

        public float BTime
        {
            get => _bTime;
            set
            {
                _bTime = value;
                RaisePropertyChanged(nameof(BTime));
            }
        }

        public float TransitionTime
        {
            get => _transitionTime;
            set
            {
                _transitionTime = value;
                RaisePropertyChanged(nameof(TransitionTime));
            }
        }

        /// <summary>
        /// Path.GetFullPath resolves the relative path against the current directory; for example,
        /// a Trapezoid graph maps to ../../Img/Others/GraphTypes/Trapezoid.png from there.
        /// </summary>
        public string LogoPath => System.IO.Path.GetFullPath("../../Img/Others/GraphTypes/" + TypeGraph.ToString() + ".png");

        #endregion

        #region Methods

        public override void Initialize(XElement xElement)
        {
            // The element is named after the enum type, GraphType, and parsed by member name; an
            // unknown name makes Enum.Parse throw, and a missing element throws on Value.
            TypeGraph = (GraphType)Enum.Parse(typeof(GraphType), xElement.Element(typeof(GraphType).Name).Value);

            switch (TypeGraph)
            {
                case GraphType.Sinusoid:
                    // Only the values the current graph type uses are read; the rest keep their
                    // defaults or earlier values.
                    SinusoidPeriod = Convert.ToSingle(xElement.Element(nameof(SinusoidPeriod)).Value);

                    break;
                case GraphType.SquaredSinus:
                case GraphType.Trapezoid:
                    ATime = Convert.ToSingle(xElement.Element(nameof(ATime)).Value);
                    BTime = Convert.ToSingle(xElement.Element(nameof(BTime)).Value);
                    TransitionTime = Convert.ToSingle(xElement.Element(nameof(TransitionTime)).Value);
                    ReturnTime = Convert.ToSingle(xElement.Element(nameof(ReturnTime)).Value);
                    break;

                // Other graph types, such as Square, store no extra values.
                default:
                    break;
            }
        }

        public override XElement Serialize()
        {
            var xml = new XElement(SerializationParamName);
            // The enum is written by name, which matches the Enum.Parse call in Initialize.
            xml.Add(new XElement(typeof(GraphType).Name, TypeGraph));
            // Mirrors Initialize: the sinusoid writes its period, squared sinus and trapezoid
            // write the four timings, and other types write nothing more.
            switch (TypeGraph)
            {
                case GraphType.Sinusoid:
                    xml.Add(new XElement(nameof(SinusoidPeriod), SinusoidPeriod));
                    break;
                case GraphType.SquaredSinus:
                case GraphType.Trapezoid:
                    xml.Add(new XElement(nameof(ATime), ATime),
                            new XElement(nameof(BTime), BTime),
                            new XElement(nameof(TransitionTime), TransitionTime),
                            new XElement(nameof(ReturnTime), ReturnTime));
                    break;

                default:
                    break;
            }

            return xml;
        }
        #endregion

        /// <summary>
        /// Returns 90 for horizontal tasks and 0 otherwise, recomputed from IsTaskHorizontal on
        /// each read.
        /// </summary>
        public int Rotation
        {
            get
            {
                if (IsTaskHorizontal)
                    return 90;

                return 0;
            }
        }

        /// <summary>
        /// Whatever the hardware, and also with no parent, the list holds the same two presets: a
        /// sinusoid with period 4 and a trapezoid with A and B times of 2 and transition and return
        /// times of 1.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> list = new List<IParam>();

            if (Parent != null &&
                (Parent.HardwareType == HardwareType.AlfaPlatform || Parent.HardwareType == HardwareType.SigmaPlatform
                    || Parent.HardwareType == HardwareType.GammaPlatform))
                    switch (Parent.HardwareType)
                    {
                        case HardwareType.AlfaPlatform:
                        case HardwareType.GammaPlatform:
                            list.Add(new ParamPathConfiguration
                            {
                                TypeGraph = GraphType.Sinusoid,
                                SinusoidPeriod = 4.0f
                            });
                            list.Add(new ParamPathConfiguration
                            {
                                TypeGraph = GraphType.Trapezoid,
                                ATime = 2.0f,
                                BTime = 2.0f,
                                TransitionTime = 1.0f,
                                ReturnTime = 1.0f
                            });
                            break;
                        case HardwareType.SigmaPlatform:
                            list.Add(new ParamPathConfiguration
                            {
                                TypeGraph = GraphType.Sinusoid,
                                SinusoidPeriod = 4.0f
                            });
                            list.Add(new ParamPathConfiguration
                            {
                                TypeGraph = GraphType.Trapezoid,
                                ATime = 2.0f,
                                BTime = 2.0f,
                                TransitionTime = 1.0f,
                                ReturnTime = 1.0f
                            });
                            break;
                        default:
                            list.Add(new ParamPathConfiguration
                            {
                                TypeGraph = GraphType.Sinusoid,
                                SinusoidPeriod = 4.0f
                            });
                            list.Add(new ParamPathConfiguration
                            {
                                TypeGraph = GraphType.Trapezoid,
                                ATime = 2.0f,
                                BTime = 2.0f,
                                TransitionTime = 1.0f,
                                ReturnTime = 1.0f
                            });
                            break;
                    }
            else
            {
                list.Add(new ParamPathConfiguration
                {
                    TypeGraph = GraphType.Sinusoid,
                    SinusoidPeriod = 4.0f
                });
                list.Add(new ParamPathConfiguration
                {
                    TypeGraph = GraphType.Trapezoid,
                    ATime = 2.0f,
                    BTime = 2.0f,
                    TransitionTime = 1.0f,
                    ReturnTime = 1.0f
                });
            }

            // Presets are created without a parent and receive it here, so their IsTaskHorizontal,
            // labels and rotation follow the caller's hardware.
            foreach (var element in list)
                element.Parent = Parent;

            return list;
        }
    }
}
