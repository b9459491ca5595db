/*
 * Wraps one of two inner range parameters, a move variant or a force variant, and forwards
 * comparison, serialization and the range limits to whichever is current. The XML mode attribute
 * picks the variant when loading, and IsForceMode swaps it at runtime for a new instance built for
 * the parent's control mode. Presets depend on the parent's control mode id. Most members
 * dereference InnerParam, so it must be set first.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamRangeRobot : BaseParam
    {
        #region Properties
        public override ParamTypes Type => ParamTypes.RangeRobot;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        /// <summary>
        /// Backing field for InnerParam; it is null until Initialize, an initializer or IsForceMode
        /// sets it.
        /// </summary>
        private IParamRangeRobot _innerParam;
        #endregion Properties

        #region Methods (public)

        public override void AssignParamValues(IParam param)
        {
            var range = param as ParamRangeRobot;
            // The source must be a ParamRangeRobot; its inner parameter is cloned and cast back,
            // so that Clone must return an IParamRangeRobot. IsForceMode is announced because it
            // is derived from the inner type.
            InnerParam = (IParamRangeRobot)range.InnerParam.Clone();

            RaisePropertyChanged(nameof(IsForceMode));
        }

        public override IParam Clone()
        {
            return new ParamRangeRobot
            {
                Parent = Parent,
                InnerParam = (IParamRangeRobot)InnerParam.Clone()
            };
        }

        /// <summary>
        /// With no parent the list stays empty. Otherwise two force presets, built from (0, 5, 0)
        /// and (0, 10, 0), always come first, and listed control mode ids add move presets after
        /// them; unlisted ids get only the force presets.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> presets = new List<IParam>();
            if (this.Parent != null)
            {
                presets.Add(new ParamRangeRobot()
                {
                    Parent = Parent,
                    InnerParam = new ParamRangeRobotForce(0, 5, 0, Parent.ControlModeId),
                });
                presets.Add(new ParamRangeRobot()
                {
                    Parent = Parent,
                    InnerParam = new ParamRangeRobotForce(0, 10, 0, Parent.ControlModeId),
                });
                // For example, id 73 yields five presets: the two force presets, then move presets
                // built from (0, 30, 5), (0, 60, 5) and (0, 95, 5).
                switch (Parent.ControlModeId)
                {
                    case 52:
                    case 55:
                    case 53:
                    case 56:
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-10, 10, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-20, 20, 5, Parent.ControlModeId)
                        });
                        break;
                    case 73:
                    case 74:
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 30, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 60, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 95, 5, Parent.ControlModeId)
                        });
                        break;
                    case 75:
                    case 76:
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 60, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 120, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-30, 180, 5, Parent.ControlModeId)
                        });
                        break;
                    case 99:
                    case 102:
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-60, 60, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-90, 90, 5, Parent.ControlModeId)
                        });
                        break;
                    case 111:
                    case 112:
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-30, 30, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(-60, 60, 5, Parent.ControlModeId)
                        });
                        break;
                    case 212:
                    case 213:
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 60, 5, Parent.ControlModeId)
                        });
                        presets.Add(new ParamRangeRobot()
                        {
                            Parent = this.Parent,
                            InnerParam = new ParamRangeRobotMove(0, 90, 5, Parent.ControlModeId)
                        });
                        break;

                }
            }
            return presets;
        }
        public override void Initialize(XElement xElement)
        {
            // Casting a missing attribute to string gives null, which, like any value other than
            // "move" or "force", reaches the default and throws. Without a parent, control mode 0
            // is passed.
            switch ((string)xElement.Attribute("mode"))
            {
                case "move":
                    InnerParam = new ParamRangeRobotMove(xElement, Parent?.ControlModeId ?? 0);
                    break;
                case "force":
                    InnerParam = new ParamRangeRobotForce(xElement, Parent?.ControlModeId ?? 0);
                    break;
                default:
                    throw new Exception("Not supported type");
            }
        }
        public override bool IsParamEqual(IParam param)
        {
            var pc = param as ParamRangeRobot;
            // Equality is decided by the inner parameters, so the rules differ between the move
            // and force variants.
            return InnerParam.IsParamEqual(pc.InnerParam);
        }
        public override XElement Serialize()
        {
            var root = new XElement(this.SerializationParamName);
            // The wrapper only supplies the root element named SerializationParamName; the inner
            // parameter adds its own content.
            InnerParam.FillSerialized(root);
            return root;
        }
        #endregion Methods (public)
        #region Properties
        public IParamRangeRobot InnerParam
        {
            get => _innerParam;
            set
            {
                _innerParam = value;
                this.RaisePropertyChanged(nameof(InnerParam));
            }
        }
        public bool IsForceMode
        {
            get => InnerParam is ParamRangeRobotForce;
            set
            {
                // InnerParam is replaced only when the variant actually changes, and the
                // replacement is a new instance with default values, so earlier values are
                // dropped. The limit properties are announced in every case.
                if (value && InnerParam is ParamRangeRobotForce == false)
                {
                    InnerParam = new ParamRangeRobotForce(Parent?.ControlModeId ?? 0);
                }
                else if (!value && InnerParam is ParamRangeRobotMove == false)
                {
                    InnerParam = new ParamRangeRobotMove(Parent?.ControlModeId ?? 0);
                }
                RaisePropertyChanged(nameof(IsForceMode));
                RaisePropertyChanged(nameof(InnerParam));

                RaisePropertyChanged(nameof(MinRangeValue));
                RaisePropertyChanged(nameof(MaxRangeValue));
                RaisePropertyChanged(nameof(MinSecondaryValue));
                RaisePropertyChanged(nameof(MaxSecondaryValue));
            }
        }

        /// <summary>
        /// Each one forwards to the current inner parameter, so the limits change whenever
        /// IsForceMode swaps it, and each throws while InnerParam is null.
        /// </summary>
        public int MinRangeValue => InnerParam.MinRangeValue;
        public int MaxRangeValue => InnerParam.MaxRangeValue;
        public int MinSecondaryValue => InnerParam.MinSecondaryValue;
        public int MaxSecondaryValue => InnerParam.MaxSecondaryValue;
        #endregion
    }
}
