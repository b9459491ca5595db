/*
 * Holds the settings of a waveform graph (sinusoid, trapezoid or square, plus a border width and
 * timing values) as a parameter with a fixed type and name id. It moves those settings through
 * XML, cloning, copying and comparison. Serialize and Initialize agree on which elements belong to
 * each shape: a sinusoid carries only its period, trapezoid and square carry four time values, and
 * border width is always written and read. IsParamEqual checks the same per-shape subset, so
 * values a shape doesn't serialize don't affect equality either. Setters raise property-change
 * notifications, and IsTaskHorizontal reads the Parent's hardware type and control mode.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamGraphConfiguration : BaseParam
    {
        private string _nameId;

        #region Id

        /// <summary>
        /// Constant for every instance; Id combines it with the Type name.
        /// </summary>
        public override string NameId
        {
            get { return "graphconfiguration"; }
        }

        public override string DescriptionId
        {
            get { return "graphConfigurationDesc"; }
        }

        #endregion Id

        #region Constructors

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Concatenates the enum name of Type with NameId, e.g. GraphConfiguration followed by
        /// graphconfiguration gives "GraphConfigurationgraphconfiguration".
        /// </summary>
        public override string Id
        {
            get { return Type + NameId; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Builds three presets, all with border width 20: a sinusoid with period 4, and a
        /// trapezoid and a square each with rest 2, up 2, transition 1 and return 1. Every branch,
        /// including a null Parent and hardware types not listed, produces this same list, and none
        /// of the presets gets a Parent assigned.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> options = new List<IParam>();

            if (Parent != null)
            {
                // Alfa, Gamma and Sigma platforms each have their own case, but each case adds the
                // same three presets as the default case.
                switch (Parent.HardwareType)
                {
                    case HardwareType.AlfaPlatform:
                        // The sinusoid preset leaves the four time fields at their field defaults;
                        // Serialize and IsParamEqual ignore them for this shape.
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Sinusoid,
                            BorderWidth = 20,
                            SinusoidPeriod = 4f
                        });

                        // The trapezoid and square presets leave SinusoidPeriod at its default of
                        // 2, which is not serialized or compared for these shapes.
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Trapezoid,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Square,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        break;

                    case HardwareType.GammaPlatform:
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Sinusoid,
                            BorderWidth = 20,
                            SinusoidPeriod = 4f
                        });

                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Trapezoid,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Square,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        break;

                    case HardwareType.SigmaPlatform:
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Sinusoid,
                            BorderWidth = 20,
                            SinusoidPeriod = 4f
                        });

                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Trapezoid,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Square,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        break;

                    default:
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Sinusoid,
                            BorderWidth = 20,
                            SinusoidPeriod = 4f
                        });

                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Trapezoid,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        options.Add(new ParamGraphConfiguration
                        {
                            TypeGraph = GraphType.Square,
                            BorderWidth = 20,
                            RestTime = 2,
                            UpTime = 2,
                            TransitionTime = 1,
                            ReturnTime = 1
                        });
                        break;
                }
            }
            else
            {
                options.Add(new ParamGraphConfiguration
                {
                    TypeGraph = GraphType.Sinusoid,
                    BorderWidth = 20,
                    SinusoidPeriod = 4f
                });

                options.Add(new ParamGraphConfiguration
                {
                    TypeGraph = GraphType.Trapezoid,
                    BorderWidth = 20,
                    RestTime = 2,
                    UpTime = 2,
                    TransitionTime = 1,
                    ReturnTime = 1
                });
                options.Add(new ParamGraphConfiguration
                {
                    TypeGraph = GraphType.Square,
                    BorderWidth = 20,
                    RestTime = 2,
                    UpTime = 2,
                    TransitionTime = 1,
                    ReturnTime = 1
                });
            }

            return options;
        }

        public override ParamTileSize TileSize
        {
            get { return ParamTileSize.Width4Height2; }
        }

        public override ParamTypes Type
        {
            get { return ParamTypes.GraphConfiguration; }
        }
        /// <summary>
        /// The argument must be a ParamGraphConfiguration; any other type leaves the cast null and
        /// the next line throws. Every shape value is copied, including those the current shape
        /// doesn't use, so switching TypeGraph later exposes the copied values; Parent is not
        /// copied, unlike in Clone.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            var paramGraphConfiguration = param as ParamGraphConfiguration;
            _nameId = paramGraphConfiguration.NameId;
            BorderWidth = paramGraphConfiguration.BorderWidth;
            // TypeGraph is assigned through its property, so listeners get TypeGraph and
            // IsSignalSinusoid notifications; each following assignment raises its own
            // notification.
            TypeGraph = paramGraphConfiguration.TypeGraph;
            SinusoidPeriod = paramGraphConfiguration.SinusoidPeriod;
            RestTime = paramGraphConfiguration.RestTime;
            ReturnTime = paramGraphConfiguration.ReturnTime;
            UpTime = paramGraphConfiguration.UpTime;
            TransitionTime = paramGraphConfiguration.TransitionTime;
        }

        /// <summary>
        /// Shares the same Parent reference and copies every shape value, including the ones the
        /// current shape does not use.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamGraphConfiguration() { Parent = Parent, _nameId = NameId, BorderWidth = BorderWidth, TypeGraph = TypeGraph, SinusoidPeriod = SinusoidPeriod, RestTime = RestTime, ReturnTime = ReturnTime, UpTime = UpTime, TransitionTime = TransitionTime };
        }

        #endregion Public Methods

        #region Fields

        /// <summary>
        /// Defaults for an instance built without initializers. Initialize overwrites only the
        /// fields its shape reads, so the other fields keep these values or whatever was set
        /// before.
        /// </summary>
        private GraphType _typeGraph = GraphType.Square;
        private float _borderWidth = 1;
        private float _sinusoidPeriod = 2;
        private float _restTime = 2;
        private float _returnTime = 1;
        private float _upTime = 2;
        private float _transitionTime = 1;

        #endregion Fields

        #region Properties

        public GraphType TypeGraph
        {
            get { return _typeGraph; }
            // Setting the shape also notifies IsSignalSinusoid, because that property is derived
            // from TypeGraph and has no setter of its own to raise the change.
            set
            {
                _typeGraph = value;
                RaisePropertyChanged("TypeGraph");
                RaisePropertyChanged("IsSignalSinusoid");
            }
        }

        public bool IsSignalSinusoid
        {
            get { return TypeGraph == GraphType.Sinusoid; }
        }

        /// <summary>
        /// Decides from the Parent's hardware type, and for some types from its control mode,
        /// whether the task is horizontal; with no Parent the result is false.
        /// </summary>
        public bool IsTaskHorizontal
        {
            get
            {
                if (Parent == null) return false;

                HardwareType hardwareType = Parent.HardwareType;

                switch (hardwareType)
                {
                    case HardwareType.RealSense:
                        // RealSense: only control mode ids 52 and 55 give true; 53, 56 and any
                        // other id give false.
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

                    case HardwareType.KinectOne:
                    case HardwareType.Kinect4A:
                    case HardwareType.XCogni:

                        // These sensors defer to the control mode object's own flag; when that
                        // flag is false, the break leads to the final return false.
                        if (Parent.ControlMode.IsHorizontal) return true;
                        break;

                    case HardwareType.AlfaPlatform:
                        // Alfa platform: only control mode id 83 gives true; 84 or any other id
                        // gives false.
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
                        // Sigma platform: ids 106, 107 and 108 give true, and any other id gives
                        // false.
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

                    // The Cubito roll types and the Vectis types listed below return true
                    // regardless of control mode. The other Cubito planes, the Vectis Legs types,
                    // Jupiter and Gamma return false.
                    case HardwareType.Cubito_RollLeft:
                    case HardwareType.Cubito_RollRight:
                        return true;

                    case HardwareType.Cubito_SagittalPlaneLeft:
                    case HardwareType.Cubito_SagittalPlaneRight:
                    case HardwareType.Cubito_FrontalPlaneLeft:
                    case HardwareType.Cubito_FrontalPlaneRight:
                        return false;

                    case HardwareType.VectisMini_Left:
                    case HardwareType.VectisMini_Right:
                    case HardwareType.VectisV2Angle_Left:
                    case HardwareType.VectisV2Angle_Right:
                    case HardwareType.VectisV2Force_Left:
                    case HardwareType.VectisV2Force_Right:
                    case HardwareType.VectisMiniV2Angle_Left:
                    case HardwareType.VectisMiniV2Angle_Right:
                    case HardwareType.VectisMiniV2Force_Left:
                    case HardwareType.VectisMiniV2Force_Right:
                    case HardwareType.VectisForce_Left:
                    case HardwareType.VectisForce_Right:
                    case HardwareType.VectisAngle_Left:
                    case HardwareType.VectisAngle_Right:
                        return true;

                    case HardwareType.VectisLegsAngle_Left:
                    case HardwareType.VectisLegsAngle_Right:
                    case HardwareType.VectisLegsForce_Left:
                    case HardwareType.VectisLegsForce_Right:
                        return false;

                    case HardwareType.JupiterAngle:
                    case HardwareType.JupiterForce:
                        return false;
                }
                // Hardware types not listed in the switch, and Kinect-style sensors whose control
                // mode is not horizontal, end here as false.
                return false;
            }
        }

        /// <summary>
        /// Serialized, read and compared for every shape, unlike the timing values.
        /// </summary>
        public float BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                _borderWidth = value;
                RaisePropertyChanged("BorderWidth");
            }
        }
        /// <summary>
        /// Serialized, read and compared only when TypeGraph is Sinusoid, though Clone and
        /// AssignParamValues copy it for every shape.
        /// </summary>
        public float SinusoidPeriod
        {
            get
            { return _sinusoidPeriod; }
            set
            {
                _sinusoidPeriod = value;
                RaisePropertyChanged("SinusoidPeriod");
            }
        }
        /// <summary>
        /// RestTime, ReturnTime, UpTime and TransitionTime are serialized, read and compared only
        /// for Trapezoid and Square.
        /// </summary>
        public float RestTime
        {
            get
            { return _restTime; }
            set
            {
                _restTime = value;
                RaisePropertyChanged("RestTime");
            }
        }
        public float ReturnTime
        {
            get
            { return _returnTime; }
            set
            {
                _returnTime = value;
                RaisePropertyChanged("ReturnTime");
            }
        }
        public float UpTime
        {
            get
            { return _upTime; }
            set
            {
                _upTime = value;
                RaisePropertyChanged("UpTime");
            }
        }
        public float TransitionTime
        {
            get
            { return _transitionTime; }
            set
            {
                _transitionTime = value;
                RaisePropertyChanged("TransitionTime");
            }
        }

        /// <summary>
        /// Resolves against the process's current directory, two levels up, then
        /// Img/Others/GraphTypes and the shape's enum name; e.g. Square gives a full path ending in
        /// Img/Others/GraphTypes/Square.png.
        /// </summary>
        public string LogoPath
        {
            get
            {
                return Path.GetFullPath("../../Img/Others/GraphTypes/" + TypeGraph + ".png");
            }
        }
        #endregion Properties

        #region Serialization        
        /// <summary>
        /// Reads BorderWidth and the shape first, then only the elements that belong to that shape,
        /// matching what Serialize writes. A missing required element makes Element return null,
        /// and the Value access throws. An unknown shape name makes Enum.Parse throw.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            BorderWidth = Convert.ToSingle(xElement.Element("BorderWidth").Value);
            // The element name is the enum type's name, GraphType, which is the same name
            // Serialize writes.
            TypeGraph = (GraphType)Enum.Parse(typeof(GraphType), xElement.Element(typeof(GraphType).Name).Value);

            // Must run after TypeGraph is set, since the shape decides which elements are read;
            // the fields of the other shapes keep their current values.
            switch (TypeGraph)
            {
                case GraphType.Sinusoid:
                    SinusoidPeriod = Convert.ToSingle(xElement.Element("SinusoidPeriod").Value);
                    break;

                case GraphType.Trapezoid:
                case GraphType.Square:
                    RestTime = Convert.ToSingle(xElement.Element("RestTime").Value);
                    UpTime = Convert.ToSingle(xElement.Element("UpTime").Value);
                    TransitionTime = Convert.ToSingle(xElement.Element("TransitionTime").Value);
                    ReturnTime = Convert.ToSingle(xElement.Element("ReturnTime").Value);
                    break;
            }
        }

        /// <summary>
        /// Writes the shape, then that shape's own values, then BorderWidth, under the base class's
        /// element name. For example, the sinusoid preset gives child elements GraphType=Sinusoid,
        /// SinusoidPeriod=4 and BorderWidth=20. A shape outside the three cases gets only GraphType
        /// and BorderWidth.
        /// </summary>
        public override XElement Serialize()
        {
            XElement toReturn = new XElement(SerializationParamName);
            toReturn.Add(new XElement(typeof(GraphType).Name, TypeGraph.ToString()));

            switch (TypeGraph)
            {
                case GraphType.Sinusoid:
                    toReturn.Add(new XElement("SinusoidPeriod", SinusoidPeriod));
                    break;

                case GraphType.Trapezoid:
                case GraphType.Square:
                    toReturn.Add(new XElement("RestTime", RestTime), new XElement("UpTime", UpTime), new XElement("TransitionTime", TransitionTime), new XElement("ReturnTime", ReturnTime));
                    break;
            }

            toReturn.Add(new XElement("BorderWidth", BorderWidth));
            return toReturn;
        }

        #endregion Serialization

        /// <summary>
        /// Shape and border width must match first; after that only the shape's own fields are
        /// compared, using exact float equality. For example, two sinusoids with period 4 and
        /// border 20 are equal even if their RestTime values differ. Any shape other than Sinusoid
        /// falls to the timed comparison through the default label.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            var paramGraphConfiguration = param as ParamGraphConfiguration;
            if (paramGraphConfiguration.TypeGraph != TypeGraph) return false;
            if (BorderWidth != paramGraphConfiguration.BorderWidth) return false;

            switch (TypeGraph)
            {
                case GraphType.Sinusoid:
                    return SinusoidPeriod == paramGraphConfiguration.SinusoidPeriod;

                case GraphType.Trapezoid:
                case GraphType.Square:
                default:
                    return _upTime == paramGraphConfiguration._upTime && RestTime == paramGraphConfiguration.RestTime && TransitionTime == paramGraphConfiguration.TransitionTime && ReturnTime == paramGraphConfiguration.ReturnTime;
            }
        }
    }
}
