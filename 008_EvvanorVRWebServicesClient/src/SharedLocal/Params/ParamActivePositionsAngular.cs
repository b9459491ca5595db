/*
 * Holds twelve on/off flags, P0 through P11, as one parameter, and exposes them for data binding,
 * comparison, copying and XML persistence. Each flag setter stores its value and then raises
 * change notifications for both that flag and the derived IsAnyPositionChecked, so anything bound
 * to the summary stays current. Initialize reads the same child element names that Serialize
 * writes, so a serialized element can be fed back to rebuild an equal set of flags. IsParamEqual,
 * AssignParamValues and Clone all cover the same twelve flags, and GetPresetOptions offers three
 * fixed flag patterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamActivePositionsAngular : BaseParam
    {
        /// <summary>
        /// A fixed key, paired with the DescriptionId key below; it is the same for every instance.
        /// </summary>
        public override string NameId
        {
            get
            {
                return "activePositions";
            }
        }

        public override string DescriptionId
        {
            get
            {
                return "activePositionsDesc";
            }
        }

        /// <summary>
        /// Compares only the twelve flags, not Parent. The argument must be a
        /// ParamActivePositionsAngular: the 'as' cast yields null for any other type or for null,
        /// and reading objParam.P0 then throws NullReferenceException.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            ParamActivePositionsAngular objParam = param as ParamActivePositionsAngular;

            // The result is true only when every pair matches; a single difference, such as P7
            // true on one side and false on the other, gives false.
            if (objParam.P0 == P0 &&
                objParam.P1 == P1 &&
                objParam.P2 == P2 &&
                objParam.P3 == P3 &&
                objParam.P4 == P4 &&
                objParam.P5 == P5 &&
                objParam.P6 == P6 &&
                objParam.P7 == P7 &&
                objParam.P8 == P8 &&
                objParam.P9 == P9 &&
                objParam.P10 == P10 &&
                objParam.P11 == P11)
                return true;
            else
                return false; ;
        }

        /// <summary>
        /// Copies the flags into this instance through the property setters, so each of the twelve
        /// assignments raises its own two notifications. It has the same cast precondition as
        /// IsParamEqual, and Parent is left unchanged.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamActivePositionsAngular objParam = param as ParamActivePositionsAngular;
            P0 = objParam.P0;
            P1 = objParam.P1;
            P2 = objParam.P2;
            P3 = objParam.P3;
            P4 = objParam.P4;
            P5 = objParam.P5;
            P6 = objParam.P6;
            P7 = objParam.P7;
            P8 = objParam.P8;
            P9 = objParam.P9;
            P10 = objParam.P10;
            P11 = objParam.P11;
        }

        public override IParam Clone()
        {
            // The new instance shares the same Parent reference. Because the object initializer
            // goes through the setters, the copy raises notifications while it is being filled.
            return new ParamActivePositionsAngular() { Parent = Parent, P0 = P0, P1 = P1, P2 = P2, P3 = P3, P4 = P4, P5 = P5, P6 = P6, P7 = P7, P8 = P8, P9 = P9, P10 = P10, P11 = P11 };
        }

        /// <summary>
        /// Backing fields default to false, so a new instance starts with no flag set and
        /// IsAnyPositionChecked false.
        /// </summary>
        private bool _p0;
        private bool _p1;
        private bool _p2;
        private bool _p3;
        private bool _p4;
        private bool _p5;
        private bool _p6;
        private bool _p7;
        private bool _p8;
        private bool _p9;
        private bool _p10;
        private bool _p11;

        /// <summary>
        /// True when at least one flag is set. For example, if only P5 is true, the filter yields
        /// one element and Any returns true; if all twelve are false, the sequence is empty and the
        /// result is false. It has no field of its own, so the flag setters' explicit notification
        /// is the only signal that its value may have changed.
        /// </summary>
        public bool IsAnyPositionChecked
        {
            get
            {
                return new List<bool> { P0, P1, P2, P3, P4, P5, P6, P7, P8, P9, P10, P11 }.Where(x => x).Any();
            }
        }

        public override ParamTypes Type
        {
            get
            {
                return ParamTypes.ActivePositionsAngular;
            }
        }

        /// <summary>
        /// P1 through P11 follow the same pattern. A setter notifies even when the new value equals
        /// the old one.
        /// </summary>
        public bool P0
        {
            get
            {
                return _p0;
            }
            set
            {
                // The field is written before notifying, so handlers that read P0 or
                // IsAnyPositionChecked see the new value.
                _p0 = value;
                RaisePropertyChanged("P0");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P1
        {
            get
            {
                return _p1;
            }
            set
            {
                _p1 = value;
                RaisePropertyChanged("P1");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P2
        {
            get
            {
                return _p2;
            }
            set
            {
                _p2 = value;
                RaisePropertyChanged("P2");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P3
        {
            get
            {
                return _p3;
            }
            set
            {
                _p3 = value;
                RaisePropertyChanged("P3");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P4
        {
            get
            {
                return _p4;
            }
            set
            {
                _p4 = value;
                RaisePropertyChanged("P4");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P5
        {
            get
            {
                return _p5;
            }
            set
            {
                _p5 = value;
                RaisePropertyChanged("P5");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P6
        {
            get
            {
                return _p6;
            }
            set
            {
                _p6 = value;
                RaisePropertyChanged("P6");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P7
        {
            get
            {
                return _p7;
            }
            set
            {
                _p7 = value;
                RaisePropertyChanged("P7");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P8
        {
            get
            {
                return _p8;
            }
            set
            {
                _p8 = value;
                RaisePropertyChanged("P8");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P9
        {
            get
            {
                return _p9;
            }
            set
            {
                _p9 = value;
                RaisePropertyChanged("P9");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P10
        {
            get
            {
                return _p10;
            }
            set
            {
                _p10 = value;
                RaisePropertyChanged("P10");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        public bool P11
        {
            get
            {
                return _p11;
            }
            set
            {
                _p11 = value;
                RaisePropertyChanged("P11");
                RaisePropertyChanged("IsAnyPositionChecked");
            }
        }

        /// <summary>
        /// The tile size is fixed for this parameter and does not depend on the flags.
        /// </summary>
        public override ParamTileSize TileSize
        {
            get
            {
                return ParamTileSize.Width2Height2;
            }
        }

        /// <summary>
        /// All twelve child elements must be present: Element returns null for a missing name, and
        /// reading Value then throws NullReferenceException. Convert.ToBoolean accepts "true" or
        /// "false" in any letter case and throws FormatException for other text such as "1". Flags
        /// are set in order, so a failure partway leaves the earlier flags already updated.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            P0 = Convert.ToBoolean(xElement.Element(XName.Get("P0")).Value);
            P1 = Convert.ToBoolean(xElement.Element(XName.Get("P1")).Value);
            P2 = Convert.ToBoolean(xElement.Element(XName.Get("P2")).Value);
            P3 = Convert.ToBoolean(xElement.Element(XName.Get("P3")).Value);
            P4 = Convert.ToBoolean(xElement.Element(XName.Get("P4")).Value);
            P5 = Convert.ToBoolean(xElement.Element(XName.Get("P5")).Value);
            P6 = Convert.ToBoolean(xElement.Element(XName.Get("P6")).Value);
            P7 = Convert.ToBoolean(xElement.Element(XName.Get("P7")).Value);
            P8 = Convert.ToBoolean(xElement.Element(XName.Get("P8")).Value);
            P9 = Convert.ToBoolean(xElement.Element(XName.Get("P9")).Value);
            P10 = Convert.ToBoolean(xElement.Element(XName.Get("P10")).Value);
            P11 = Convert.ToBoolean(xElement.Element(XName.Get("P11")).Value);
        }

        public override XElement Serialize()
        {
            // Writes one child per flag under SerializationParamName. XElement writes bool content
            // as "true" or "false", which Initialize reads back with Convert.ToBoolean.
            return new XElement(SerializationParamName,
                    new XElement(XName.Get("P0"), P0),
                    new XElement(XName.Get("P1"), P1),
                    new XElement(XName.Get("P2"), P2),
                     new XElement(XName.Get("P3"), P3),
                    new XElement(XName.Get("P4"), P4),
                    new XElement(XName.Get("P5"), P5),
                    new XElement(XName.Get("P6"), P6),
                    new XElement(XName.Get("P7"), P7),
                    new XElement(XName.Get("P8"), P8),
                    new XElement(XName.Get("P9"), P9),
                     new XElement(XName.Get("P10"), P10),
                    new XElement(XName.Get("P11"), P11));
        }

        /// <summary>
        /// Three fixed patterns: all twelve set; only P0–P2 and P9–P11 set; and only P3–P8 set,
        /// which is exactly the complement of the second. None of the new instances is given a
        /// Parent.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>
            {
                new ParamActivePositionsAngular { P0=true, P1=true, P2=true, P3=true, P4=true,P5=true,P6=true,P7=true,P8=true,P9=true,P10=true,P11=true },
                new ParamActivePositionsAngular { P0=true, P1=true, P2=true, P3=false, P4=false,P5=false,P6=false,P7=false,P8=false,P9=true,P10=true,P11=true },
                new ParamActivePositionsAngular { P0=false, P1=false, P2=false, P3=true, P4=true,P5=true,P6=true,P7=true,P8=true,P9=false,P10=false,P11=false }
            };
        }
    }
}
