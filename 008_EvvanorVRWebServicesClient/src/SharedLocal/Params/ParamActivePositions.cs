/*
 * Holds nine on/off positions named P plus two digits, in a grid of three columns and two or three
 * rows. The owning task comes from Parent: task id 198 gives two rows, its own background image
 * and its own presets, and for that task the presets are narrowed further by the parent's control
 * mode. The flags load from and serialize to nine child elements. Every flag setter also announces
 * IsAnyPositionChecked, so anything bound to that summary updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamActivePositions : BaseParam
    {
        public override string NameId { get => "activePositions"; }
        public override string DescriptionId { get => "activePositionsDesc"; }
        public override ParamTypes Type { get => ParamTypes.ActivePositions; }
        public override ParamTileSize TileSize { get => ParamTileSize.Width2Height2; }
        /// <summary>
        /// Path.GetFullPath resolves the relative path against the process's current directory, so
        /// the result depends on where the program was started.
        /// </summary>
        public string BackgroundImgPath
        {
            get => GetTaskId() == 198
                ? Path.GetFullPath("../../Img/Others/position-presenter-198.png")
                : Path.GetFullPath("../../Img/Others/position-presenter.png");
        }

        /// <summary>
        /// Fixed at three for every task; only the row count varies.
        /// </summary>
        public int Columns { get => 3; }

        private int _rows;
        public int Rows
        {
            get
            {
                // Zero means not yet chosen. The first read picks 2 for task 198 and 3 otherwise,
                // then keeps it, so a read made before Parent is assigned fixes 3. Setting 0 makes
                // the next read choose again.
                if (_rows == 0)
                {
                    _rows = GetTaskId() == 198 ? 2 : 3;
                }
                return _rows;
            }
            set
            {
                _rows = value;
                RaisePropertyChanged(nameof(Rows));
                RaisePropertyChanged(nameof(Is3RowActive));
            }
        }

        public bool Is3RowActive
        {
            get => Rows == 3;
        }

        #region IParam methods
        public override bool IsParamEqual(IParam param)
        {
            // Expects param to be a ParamActivePositions. Only the nine flags are compared, so
            // Rows and Parent do not affect equality.
            var p = param as ParamActivePositions;

            if (p.P00 == P00
            && p.P01 == P01
            && p.P02 == P02
            && p.P10 == P10
            && p.P11 == P11
            && p.P12 == P12
            && p.P20 == P20
            && p.P21 == P21
            && p.P22 == P22)
            {
                return true;
            }
            return false;
        }
        public override void AssignParamValues(IParam param)
        {
            // Copies the flags through their setters, so each one raises its change events; this
            // instance keeps its own Rows and Parent.
            var p = param as ParamActivePositions;

            P00 = p.P00;
            P01 = p.P01;
            P02 = p.P02;
            P10 = p.P10;
            P11 = p.P11;
            P12 = p.P12;
            P20 = p.P20;
            P21 = p.P21;
            P22 = p.P22;
        }
        public override IParam Clone()
        {
            // Rows is not copied; the clone shares Parent, so on first read its row count is
            // chosen again from the same task.
            var clone = new ParamActivePositions
            {
                Parent = Parent,
                P00 = this.P00,
                P01 = this.P01,
                P02 = this.P02,
                P10 = this.P10,
                P11 = this.P11,
                P12 = this.P12,
                P20 = this.P20,
                P21 = this.P21,
                P22 = this.P22
            };
            return clone;
        }
        /// <summary>
        /// True when at least one of the nine flags is set.
        /// </summary>
        public virtual bool IsAnyPositionChecked
        {
            get => P00 || P01 || P02 || P10 || P11 || P12 || P20 || P21 || P22;
        }
        private bool _p00;
        private bool _p01;
        private bool _p02;
        private bool _p10;
        private bool _p11;
        private bool _p12;
        private bool _p20;
        private bool _p21;
        private bool _p22;

        public bool P00
        {
            get => _p00;
            set
            {
                _p00 = value;
                RaisePropertyChanged(nameof(P00));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P01
        {
            get => _p01;
            set
            {
                _p01 = value;
                RaisePropertyChanged(nameof(P01));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P02
        {
            get => _p02;
            set
            {
                _p02 = value;
                RaisePropertyChanged(nameof(P02));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P10
        {
            get => _p10;
            set
            {
                _p10 = value;
                RaisePropertyChanged(nameof(P10));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P11
        {
            get => _p11;
            set
            {
                _p11 = value;
                RaisePropertyChanged(nameof(P11));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P12
        {
            get => _p12;
            set
            {
                _p12 = value;
                RaisePropertyChanged(nameof(P12));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P20
        {
            get => _p20;
            set
            {
                _p20 = value;
                RaisePropertyChanged(nameof(P20));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P21
        {
            get => _p21;
            set
            {
                _p21 = value;
                RaisePropertyChanged(nameof(P21));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }
        public bool P22
        {
            get => _p22;
            set
            {
                _p22 = value;
                RaisePropertyChanged(nameof(P22));
                RaisePropertyChanged(nameof(IsAnyPositionChecked));
            }
        }


        /// <summary>
        /// All nine child elements must be present. Each is found by name, so their order in the
        /// XML does not matter, and Convert.ToBoolean accepts true or false in any letter case.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            P00 = Convert.ToBoolean(xElement.Element("P00").Value);
            P10 = Convert.ToBoolean(xElement.Element("P10").Value);
            P20 = Convert.ToBoolean(xElement.Element("P20").Value);

            P01 = Convert.ToBoolean(xElement.Element("P01").Value);
            P11 = Convert.ToBoolean(xElement.Element("P11").Value);
            P21 = Convert.ToBoolean(xElement.Element("P21").Value);

            P02 = Convert.ToBoolean(xElement.Element("P02").Value);
            P12 = Convert.ToBoolean(xElement.Element("P12").Value);
            P22 = Convert.ToBoolean(xElement.Element("P22").Value);
        }

        public override XElement Serialize()
        {
            // The root takes SerializationParamName, and each bool is written as true or false,
            // which Initialize reads back. The children are grouped by their second digit, in the
            // same order Initialize reads them.
            return new XElement(SerializationParamName,
                new XElement("P00", P00),
                new XElement("P10", P10),
                new XElement("P20", P20),

                new XElement("P01", P01),
                new XElement("P11", P11),
                new XElement("P21", P21),

                new XElement("P02", P02),
                new XElement("P12", P12),
                new XElement("P22", P22));
        }
        public override List<IParam> GetPresetOptions()
        {
            // Presets are built without a Parent, so in this branch each sets Rows = 2 explicitly;
            // otherwise the lazy rule in Rows would pick 3 for them.
            if (GetTaskId() == 198)
            {
                // Parent cannot be null here, because GetTaskId returned 198. Control mode 15 gets
                // a single preset with only P11 on.
                if (Parent.ControlMode.Id == 15)
                {
                    return new List<IParam> 
                    { 
                        new ParamActivePositions
                        { 
                            P00 = false, 
                            P10 = false, 
                            P20 = false, 
                            P01 = false, 
                            P11 = true, 
                            P21 = false, 
                            P02 = false, 
                            P12 = false, 
                            P22 = false,
                            Rows = 2
                        }
                    };
                }

                // Task 198 under any other control mode gets four presets, and P02, P12 and P22
                // stay off in all of them.
                return new List<IParam>
                { 
                    new ParamActivePositions
                    { 
                        P00 = false, 
                        P10 = true, 
                        P20 = false, 
                        P01 = false, 
                        P11 = true, 
                        P21 = false, 
                        P02 = false, 
                        P12 = false, 
                        P22 = false,
                        Rows = 2
                    },
                    new ParamActivePositions
                    { 
                        P00 = true, 
                        P10 = true, 
                        P20 = false, 
                        P01 = true, 
                        P11 = true, 
                        P21 = false, 
                        P02 = false, 
                        P12 = false, 
                        P22 = false,
                        Rows = 2
                    },
                    new ParamActivePositions
                    { 
                        P00 = true, 
                        P10 = false, 
                        P20 = true, 
                        P01 = false, 
                        P11 = true, 
                        P21 = false, 
                        P02 = false, 
                        P12 = false, 
                        P22 = false,
                        Rows = 2
                    },
                    new ParamActivePositions
                    { 
                        P00 = true, 
                        P10 = true, 
                        P20 = true, 
                        P01 = true, 
                        P11 = true, 
                        P21 = true, 
                        P02 = false, 
                        P12 = false, 
                        P22 = false,
                        Rows = 2
                    }
                };
            }

            // Every other task, including one with no Parent, gets three presets: all nine
            // positions on, then all but P11 and the three ending in 2, then only P00, P10 and
            // P20.
            return new List<IParam>
            {
                new ParamActivePositions
                { 
                    P00 = true,
                    P10 = true,
                    P20 = true,
                    P01 = true,
                    P11 = true,
                    P21 = true,
                    P02 = true,
                    P12 = true,
                    P22 = true
                },
                new ParamActivePositions
                { 
                    P00 = true,
                    P10 = true,
                    P20 = true,
                    P01 = true,
                    P11 = false,
                    P21 = true,
                    P02 = false,
                    P12 = false,
                    P22 = false
                },
                new ParamActivePositions
                {
                    P00 = true,
                    P10 = true,
                    P20 = true,
                    P01 = false,
                    P11 = false,
                    P21 = false,
                    P02 = false,
                    P12 = false,
                    P22 = false
                }
            };
        }

        /// <summary>
        /// A missing Parent reads as 0, which selects the default branches everywhere above.
        /// </summary>
        private int GetTaskId() => Parent?.Id ?? 0;
        #endregion
    }
}
