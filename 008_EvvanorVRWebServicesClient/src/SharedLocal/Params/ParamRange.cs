/*
 * Holds a minimum–maximum range on an X axis, a Y axis or both, reads it from XML and writes it
 * back, offers preset ranges, and exposes values that a bound view uses to draw and edit it.
 * Whether one axis or two is used, and which one, is worked out on each read: first from the name
 * taken from the XML "type" attribute, otherwise from the parent's control mode. Initialize,
 * Serialize, IsParamEqual and GetPresetOptions all branch the same way on that answer. Stored
 * values are percentages; the ...ToDisplay properties convert them to and from slider units only
 * when the unit shown is kg. Setters raise change notifications for the derived properties a
 * binding may read.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using Evvanor.VR.Shared;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evvanor.VR.WebServicesClient.Server;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    /// <summary>
    /// A range parameter whose identity is its type plus NameId. Parent, from the base class,
    /// supplies the hardware type, control mode id and control mode, and these drive the axis
    /// choice, slider bounds, unit and presets. With no Parent and no fixed one-axis name, the
    /// instance takes the two-axis path everywhere.
    /// </summary>
    public class ParamRange : BaseParam
    {
        #region Members
        /// <summary>
        /// Name read from the XML "type" attribute. When it is null or empty, NameId falls back to
        /// "range", and the axis questions go to the parent's control mode. The names
        /// "balanceRange1D" and "balanceRange2D" select fixed layouts that ignore the control mode.
        /// </summary>
        private string _nameId;
        /// <summary>
        /// A new instance spans X 0..100 and Y 0..0 until values are assigned or read from XML.
        /// </summary>
        private int _xValueMax = 100;
        private int _xValueMin;
        private int _yValueMin;
        private int _yValueMax;
        /// <summary>
        /// When non-null, the axis minimum is pinned: presets use it in place of their own minimum,
        /// Serialize writes it as a Const attribute, and IsXValueMinConst or IsYValueMinConst
        /// reports true.
        /// </summary>
        private int? _xConstValue;
        private int? _yConstValue;
        /// <summary>
        /// Control mode ids for which XCogni hardware shows kg, uses a 0..20 slider and reports a
        /// minimum range width of 4. Checked with Contains against Parent.ControlModeId.
        /// </summary>
        private readonly ReadOnlyCollection<int> XCogniKgCms = new ReadOnlyCollection<int>
        (
            new List<int>
            {
                222,
                223,
                224,
                225,
                226,
            }
        );
        #endregion

        #region Properties

        /// <summary>
        /// Identity compared first in IsParamEqual: "Range" followed by NameId. For example,
        /// "Rangerange" when no name was read, or "RangebalanceRange1D".
        /// </summary>
        public override string Id => Type.ToString() + NameId;

        public bool Is1D
        {
            get
            {
                // Fixed names decide first and ignore Parent entirely: balanceRange1D is one axis
                // and balanceRange2D is two. Any other name falls through to the control mode.
                if (!String.IsNullOrEmpty(_nameId))
                {
                    switch (_nameId)
                    {
                        case "balanceRange1D":
                            return true;
                        case "balanceRange2D":
                            return false;
                    }
                }

                // One axis unless the mode is both vertical and horizontal. A mode that is neither
                // also counts as one axis, which leaves the other methods with no axis to read,
                // write or preset. No parent or no control mode gives false, the two-axis path.
                var parentControlMode = Parent?.ControlMode;
                return parentControlMode != null && (!parentControlMode.IsVertical || !parentControlMode.IsHorizontal);
            }
        }

        public bool IsVertical
        {
            get
            {
                if (Parent != null)
                {
                    // Only an unnamed range ("range") follows the parent's control mode. When
                    // there is no parent or there is a fixed name, balanceRange2D counts as
                    // vertical and every other name as not vertical.
                    if (NameId == Type.ToString().ToLower())
                    {
                        return Parent.ControlMode.IsVertical;
                    }
                }
                switch (_nameId)
                {
                    case "balanceRange1D":
                        return false;
                    case "balanceRange2D":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsVerticalReversed
        {
            get
            {
                // Reversal comes only from the parent's control mode for an unnamed range; every
                // named or parentless case reports false.
                if (Parent != null)
                {
                    if (NameId == Type.ToString().ToLower())
                    {
                        return Parent.ControlMode.IsVerticalReversed;
                    }
                }

                switch (_nameId)
                {
                    case "balanceRange1D":
                        return false;
                    case "balanceRange2D":
                        return false;
                    default:
                        return false;
                }
            }
        }

        public bool IsHorizontal
        {
            get
            {
                // For an unnamed range with a parent the control mode answers; otherwise both
                // balanceRange1D and balanceRange2D count as horizontal and any other name does
                // not. So balanceRange1D is horizontal-only, and balanceRange2D is both horizontal
                // and vertical.
                if (Parent != null)
                {
                    if (NameId == Type.ToString().ToLower())
                    {
                        return Parent.ControlMode.IsHorizontal;
                    }
                }

                switch (_nameId)
                {
                    case "balanceRange1D":
                        return true;
                    case "balanceRange2D":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsHorizontalReversed
        {
            get
            {
                if (Parent != null)
                {
                    if (NameId == Type.ToString().ToLower())
                    {
                        return Parent.ControlMode.IsHorizontalReversed;
                    }
                }

                switch (_nameId)
                {
                    case "balanceRange1D":
                        return false;
                    case "balanceRange2D":
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Paths resolve against the process's current directory through Path.GetFullPath, two
        /// levels up into Img/Others. With no parent the result is an empty string.
        /// </summary>
        public string ImgPath
        {
            get
            {
                string imgPath = "";
                ParamRange paramRange = this;
                if (paramRange.Parent != null)
                {
                    // AlfaPlatform hardware gets the sticker whatever the name or mode, because
                    // the name checks sit in the other branch.
                    if (paramRange.Parent.HardwareType == HardwareType.AlfaPlatform)
                    {
                        imgPath = Path.GetFullPath("../../Img/Others/alfaSticker.png");
                    }
                    else
                    {
                        if (_nameId != null)
                        {
                            switch (_nameId)
                            {
                                case "balanceRange1D":
                                    imgPath = Path.GetFullPath("../../Img/Others/BalanceAxes/1D.png");
                                    return imgPath;
                                case "balanceRange2D":
                                    imgPath = Path.GetFullPath("../../Img/Others/BalanceAxes/2D.png");
                                    return imgPath;
                            }
                        }

                        // A new ControlMode built from the parent's mode id with the BalanceRange
                        // variant supplies the logo path. For the listed ids, each ".png" in that
                        // path becomes "r.png", so "a/b.png" turns into "a/br.png".
                        ControlMode controlMode = new ControlMode(paramRange.Parent.ControlModeId, null,
                            Variants.BalanceRange);
                        switch (controlMode.Id)
                        {
                            case 12:
                            case 13:
                            case 22:
                            case 23:
                            case 84:
                            case 85:
                            case 86:
                            case 88:
                            case 201:
                            case 202:
                            {
                                imgPath = controlMode.LogoPath.Replace(".png", "r.png");
                                break;
                            }
                            default:
                            {
                                imgPath = controlMode.LogoPath;
                                break;
                            }
                        }
                    }
                }
                return imgPath;
            }
        }

        public override ParamTypes Type => ParamTypes.Range;

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        /// <summary>
        /// Falls back to the lower-cased type name "range" when no name was read. Many branches
        /// test NameId == Type.ToString().ToLower() to mean "no fixed name, follow the parent's
        /// control mode".
        /// </summary>
        public override string NameId
        {
            get
            {
                if (!String.IsNullOrEmpty(_nameId))
                {
                    return _nameId;
                }

                return Type.ToString().ToLower();
            }
        }

        /// <summary>
        /// Drawing geometry on a 0..20 grid. The subtraction and division are integer and run
        /// before the float conversion, so remainders drop. Y 30..70 gives Height 8 and Bottom 6,
        /// while Y 33..70 gives Height 37/5 = 7 and Bottom 6.
        /// </summary>
        public float Height => (YValueMax - YValueMin) / 5;

        public float Width => (XValueMax - XValueMin) / 5;

        public float Bottom => YValueMin / 5;

        public float Left => XValueMin / 5;

        public string UnitToDisplay
        {
            get
            {
                // kg applies only to XCogni hardware whose mode id is in XCogniKgCms; everything
                // else shows "%". The converters below compare this with Unit to decide whether to
                // convert at all.
                if (Parent?.HardwareType is HardwareType.XCogni &&
                    XCogniKgCms.Contains(Parent.ControlModeId))
                {
                    return "kg";
                }
                return Unit;
            }
        }

        public int XValueMinToDisplay
        {
            // The stored value stays a percentage. Only when the unit shown is not "%" is it
            // mapped through StaticHelpers into the axis slider bounds and rounded with
            // Math.Round, which rounds ties to even. In "%" mode the value passes through
            // unchanged, whatever the slider bounds are.
            get => ConvertPercentToValueInRange(XValueMin, XSliderMinimum, XSliderMaximum);
            set => XValueMin = ConvertValueInRangeToPercent(value, XSliderMinimum, XSliderMaximum);
        }

        public int XValueMaxToDisplay
        {
            get => ConvertPercentToValueInRange(XValueMax, XSliderMinimum, XSliderMaximum);
            set => XValueMax = ConvertValueInRangeToPercent(value, XSliderMinimum, XSliderMaximum);
        }

        public int YValueMinToDisplay
        {
            get => ConvertPercentToValueInRange(YValueMin, YSliderMinimum, YSliderMaximum);
            set => YValueMin = ConvertValueInRangeToPercent(value, YSliderMinimum, YSliderMaximum);
        }

        public int YValueMaxToDisplay
        {
            get => ConvertPercentToValueInRange(YValueMax, YSliderMinimum, YSliderMaximum);
            set => YValueMax = ConvertValueInRangeToPercent(value, YSliderMinimum, YSliderMaximum);
        }

        public string Unit => "%";

        public int XValueMin
        {
            get => _xValueMin;
            set
            {
                // Values are stored as given, with no ordering, bounds or MinRangeWidth applied
                // here. Each write notifies the raw value, its display form, the drawing geometry
                // and the const flag, so a new derived property has to be added to these lists to
                // refresh in the view.
                _xValueMin = value;
                RaisePropertyChanged("XValueMin");
                RaisePropertyChanged("XValueMinToDisplay");
                RaisePropertyChanged("Width");
                RaisePropertyChanged("Left");
                RaisePropertyChanged("IsXValueMinConst");
            }
        }

        public int XValueMax
        {
            get => _xValueMax;
            set
            {
                // Notifies Width and Left along with the raw and display values, so geometry bound
                // to either side updates.
                _xValueMax = value;
                RaisePropertyChanged("XValueMax");
                RaisePropertyChanged("XValueMaxToDisplay");
                RaisePropertyChanged("Width");
                RaisePropertyChanged("Left");
            }
        }

        public int YValueMin
        {
            get => _yValueMin;
            set
            {
                // Same pattern as XValueMin on the Y axis: raw value, display form, Height, Bottom
                // and the const flag.
                _yValueMin = value;
                RaisePropertyChanged("YValueMin");
                RaisePropertyChanged("YValueMinToDisplay");
                RaisePropertyChanged("Height");
                RaisePropertyChanged("Bottom");
                RaisePropertyChanged("IsYValueMinConst");
            }
        }

        public int YValueMax
        {
            get => _yValueMax;
            set
            {
                _yValueMax = value;
                RaisePropertyChanged("YValueMax");
                RaisePropertyChanged("YValueMaxToDisplay");
                RaisePropertyChanged("Height");
                RaisePropertyChanged("Bottom");
            }
        }

        /// <summary>
        /// A minimum counts as constant exactly when its const value is non-null; the stored
        /// minimum itself may hold a different number.
        /// </summary>
        public bool IsXValueMinConst => _xConstValue.HasValue;

        public bool IsYValueMinConst => _yConstValue.HasValue;

        public int? XConstValue
        {
            get => _xConstValue;
            set
            {
                // Setting the const value only raises the flag notification. It does not move
                // XValueMin, which changes only when a preset, AssignParamValues or Initialize
                // assigns it.
                _xConstValue = value;
                RaisePropertyChanged("IsXValueMinConst");
            }
        }

        public int? YConstValue
        {
            get => _yConstValue;
            set
            {
                _yConstValue = value;
                RaisePropertyChanged("IsYValueMinConst");
            }
        }

        public int XSliderMinimum
        {
            get
            {
                // X slider bounds by case: 40..60 for TreadmillWebcam in the stabilometry mode, a
                // minimum of -100 for the calibration-init mode, a maximum of 20 for XCogni kg
                // modes, and 0..100 otherwise. The treadmill check runs first, so it wins where
                // cases overlap.
                if ( Parent?.HardwareType is HardwareType.TreadmillWebcam )
                {
                    if ( Parent?.ControlModeId is (int) ControlModes.BalancePoolStabilometry )
                    {
                        return 40;
                    }
                }

                if ( Parent?.ControlModeId is (int) ControlModes.Tools_CalibrationInit )
                {
                    return -100;
                }
                return 0;
            }
        }

        public int XSliderMaximum
        {
            get
            {
                if (Parent?.HardwareType is HardwareType.TreadmillWebcam)
                {
                    if (Parent?.ControlModeId is (int)ControlModes.BalancePoolStabilometry)
                    {
                        return 60;
                    }
                }
                if (Parent?.HardwareType is HardwareType.XCogni &&
                    XCogniKgCms.Contains(Parent.ControlModeId))
                {
                    return 20;
                }
                return 100;
            }
        }

        /// <summary>
        /// The Y slider always starts at 0; only its maximum varies.
        /// </summary>
        public int YSliderMinimum => 0;

        public int YSliderMaximum
        {
            get
            {
                // Matches the X maximum for XCogni kg modes, so both axes of those modes use 0..20
                // in kg.
                if (Parent?.HardwareType is HardwareType.XCogni &&
                    XCogniKgCms.Contains(Parent.ControlModeId))
                {
                    return 20;
                }
                return 100;
            }
        }

        public int MinRangeWidth
        {
            get
            {
                // Smallest min-to-max distance reported to callers: 4 for the treadmill
                // stabilometry mode and for XCogni kg modes, 20 otherwise. Only reported here; the
                // value setters store whatever they are given.
                if (Parent?.HardwareType is HardwareType.TreadmillWebcam)
                {
                    if (Parent?.ControlModeId is (int)ControlModes.BalancePoolStabilometry)
                    {
                        return 4;
                    }
                }
                if (Parent?.HardwareType is HardwareType.XCogni &&
                    XCogniKgCms.Contains(Parent.ControlModeId))
                {
                    return 4;
                }
                return 20;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Returns false for a null param, a different type or a different Id. For one axis it
        /// compares only that axis's min and max; for two axes it compares all four. Const values
        /// are never compared.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            ParamRange paramRange = (param as ParamRange);
            if (paramRange == null)
            {
                return false;
            }

            if (Id != paramRange.Id)
            {
                return false;
            }

            // balanceRange1D is horizontal and not vertical, so it compares X only. A one-axis
            // mode that is neither vertical nor horizontal skips both tests and ends at the final
            // false, even against an equal copy.
            if (Is1D)
            {
                if (IsVertical || IsVerticalReversed)
                {
                    return (YValueMax == paramRange.YValueMax) && (YValueMin == paramRange.YValueMin);
                }
                else if (IsHorizontal || IsHorizontalReversed)
                {
                    return (XValueMax == paramRange.XValueMax) && (XValueMin == paramRange.XValueMin);
                }
            }
            else
            {
                return
                (
                    (XValueMax == paramRange.XValueMax) &&
                    (XValueMin == paramRange.XValueMin) &&
                    (YValueMax == paramRange.YValueMax) &&
                    (YValueMin == paramRange.YValueMin)
                );
            }

            return false;
        }

        public override void AssignParamValues(IParam param)
        {
            // Precondition: param must be a ParamRange. Any other type makes the cast null, and
            // the first read throws NullReferenceException. Values go through the setters, so
            // every change notification fires. Parent is not copied.
            ParamRange paramRange = (param as ParamRange);
            XValueMax = paramRange.XValueMax;
            XValueMin = paramRange.XValueMin;
            YValueMax = paramRange.YValueMax;
            YValueMin = paramRange.YValueMin;
            XConstValue = paramRange.XConstValue;
            YConstValue = paramRange.YConstValue;
            // Takes NameId rather than the raw field, so an empty name arrives as "range". Id and
            // the axis branches treat the two the same.
            _nameId = paramRange.NameId;
        }

        public override IParam Clone()
        {
            // The copy shares the same Parent reference and takes the effective name plus all six
            // values, so it has the same Id and axis layout as the source.
            return new ParamRange
            {
                Parent = Parent,
                _nameId = NameId,
                XValueMax = XValueMax,
                XValueMin = XValueMin,
                YValueMax = YValueMax,
                YValueMin = YValueMin,
                XConstValue = XConstValue,
                YConstValue = YConstValue
            };
        }

        public override void Initialize(XElement xElement)
        {
            // The name has to be set before anything else, because Is1D, NameId and the axis
            // properties all read it. A missing attribute gives an empty name. Convert.ToInt16
            // throws FormatException on non-numeric text and OverflowException outside
            // -32768..32767.
            _nameId = xElement.Attribute("type") != null ? (string)xElement.Attribute("type") : string.Empty;

            if (Is1D)
            {
                if (Parent != null)
                {
                    if (NameId == Type.ToString().ToLower())
                    {
                        // An unnamed one-axis range follows the parent's mode. The single Min/Max
                        // pair, plus an optional Const on Min, goes to X for a horizontal mode or
                        // Y for a vertical one, and the other axis is reset to 0..100. A missing
                        // Min or Max element throws NullReferenceException. A mode that is neither
                        // reads nothing.
                        ControlMode controlMode = Parent.ControlMode;
                        if (controlMode.IsHorizontal)
                        {
                            XValueMin = Convert.ToInt16(xElement.Element("Min").Value);
                            XValueMax = Convert.ToInt16(xElement.Element("Max").Value);
                            XConstValue = xElement.Element("Min").Attribute("Const") != null
                                ? Convert.ToInt32(xElement.Element("Min").Attribute("Const").Value)
                                : (int?)null;
                            YValueMin = 0;
                            YValueMax = 100;
                        }
                        if (controlMode.IsVertical)
                        {
                            YValueMin = Convert.ToInt16(xElement.Element("Min").Value);
                            YValueMax = Convert.ToInt16(xElement.Element("Max").Value);
                            YConstValue = xElement.Element("Min").Attribute("Const") != null
                                ? Convert.ToInt32(xElement.Element("Min").Attribute("Const").Value)
                                : (int?)null;
                            XValueMin = 0;
                            XValueMax = 100;
                        }
                        // Returning here keeps the fixed-name switch below from running again on
                        // an unnamed range.
                        return;
                    }
                }

                if (_nameId != null)
                {
                    switch (_nameId)
                    {
                        // balanceRange1D reads the same Min/Max layout into X that a horizontal
                        // mode uses, and resets Y to 0..100.
                        case "balanceRange1D":
                        {
                            XValueMin = Convert.ToInt16(xElement.Element("Min").Value);
                            XValueMax = Convert.ToInt16(xElement.Element("Max").Value);
                            XConstValue = xElement.Element("Min").Attribute("Const") != null
                                ? Convert.ToInt32(xElement.Element("Min").Attribute("Const").Value)
                                : (int?)null;
                            YValueMin = 0;
                            YValueMax = 100;
                            break;
                        }
                        case "balanceRange2D":
                        {
                            XValueMin = Convert.ToInt16(xElement.Element("MinX").Value);
                            XValueMax = Convert.ToInt16(xElement.Element("MaxX").Value);
                            YValueMin = Convert.ToInt16(xElement.Element("MinY").Value);
                            YValueMax = Convert.ToInt16(xElement.Element("MaxY").Value);
                            XConstValue = xElement.Element("MinX").Attribute("Const") != null
                                ? Convert.ToInt32(xElement.Element("MinX").Attribute("Const").Value)
                                : (int?)null;
                            YConstValue = xElement.Element("MinY").Attribute("Const") != null
                                ? Convert.ToInt32(xElement.Element("MinY").Attribute("Const").Value)
                                : (int?)null;
                            break;
                        }
                    }
                }
            }
            else
            {
                // The two-axis path uses null-conditional access. Convert.ToInt16 of a null string
                // returns 0, so any missing MinX, MaxX, MinY or MaxY becomes 0, and a missing
                // Const leaves the const value null. For example, an element holding only MinX 30
                // and MaxX 70 yields X 30..70 and Y 0..0.
                XValueMin = Convert.ToInt16(xElement.Element("MinX")?.Value);
                XValueMax = Convert.ToInt16(xElement.Element("MaxX")?.Value);
                YValueMin = Convert.ToInt16(xElement.Element("MinY")?.Value);
                YValueMax = Convert.ToInt16(xElement.Element("MaxY")?.Value);
                XConstValue = xElement.Element("MinX")?.Attribute("Const") != null
                    ? Convert.ToInt32(xElement.Element("MinX")?.Attribute("Const")?.Value)
                    : (int?)null;
                YConstValue = xElement.Element("MinY")?.Attribute("Const") != null
                    ? Convert.ToInt32(xElement.Element("MinY")?.Attribute("Const")?.Value)
                    : (int?)null;
            }
        }

        public override XElement Serialize()
        {
            // The type attribute carries NameId, which is "range" when no name was read, so
            // Initialize reads back the same effective name. The branches mirror Initialize's
            // element names, axis choice and optional Const attribute. The axis in use
            // round-trips; the unused axis of a one-axis range is not written and comes back as
            // 0..100.
            var paramsData = new XElement
            (
                SerializationParamName,
                string.IsNullOrEmpty(NameId) ? null : new XAttribute("type", NameId)
            );

            if (Is1D)
            {
                if (Parent != null)
                {
                    if (NameId == Type.ToString().ToLower())
                    {
                        // Writes one Min/Max pair for the axis the parent's mode uses. Const
                        // appears only when a const value is set. A mode that is neither
                        // horizontal nor vertical leaves the element with just its type attribute.
                        ControlMode controlMode = Parent.ControlMode;
                        if (controlMode.IsHorizontal)
                        {
                            var xVal = new XElement("Min", XValueMin);
                            if (IsXValueMinConst)
                            {
                                xVal.SetAttributeValue("Const", XConstValue);
                            }
                            paramsData.Add(xVal);
                            paramsData.Add(new XElement("Max", XValueMax));
                        }
                        if (controlMode.IsVertical)
                        {
                            var yVal = new XElement("Min", YValueMin);
                            if (IsYValueMinConst)
                            {
                                yVal.SetAttributeValue("Const", YConstValue);
                            }
                            paramsData.Add(yVal);
                            paramsData.Add(new XElement("Max", YValueMax));
                        }
                        return paramsData;
                    }
                }

                if (_nameId != null)
                {
                    switch (_nameId)
                    {
                        case "balanceRange1D":
                        {
                            // balanceRange1D writes only the X pair under the same Min/Max names
                            // as a horizontal mode, matching what Initialize expects for that
                            // name.
                            var xVal = new XElement("Min", XValueMin);
                            if (IsXValueMinConst)
                            {
                                xVal.SetAttributeValue("Const", XConstValue);
                            }
                            paramsData.Add(xVal);
                            paramsData.Add(new XElement("Max", XValueMax));
                            break;
                        }
                        case "balanceRange2D":
                        {
                            var xVal = new XElement("MinX", XValueMin);
                            if (IsXValueMinConst)
                            {
                                xVal.SetAttributeValue("Const", XConstValue);
                            }
                            paramsData.Add(xVal);
                            paramsData.Add(new XElement("MaxX", XValueMax));
                            var yVal = new XElement("MinY", YValueMin);
                            if (IsYValueMinConst)
                            {
                                yVal.SetAttributeValue("Const", YConstValue);
                            }
                            paramsData.Add(yVal);
                            paramsData.Add(new XElement("MaxY", YValueMax));
                            break;
                        }
                    }
                }
            }
            else
            {
                // Two axes write MinX, MaxX, MinY and MaxY, each minimum with an optional Const.
                // Initialize reads these same element names.
                var xVal = new XElement("MinX", XValueMin);
                if (IsXValueMinConst)
                {
                    xVal.SetAttributeValue("Const", XConstValue);
                }
                paramsData.Add(xVal);
                paramsData.Add(new XElement("MaxX", XValueMax));
                var yVal = new XElement("MinY", YValueMin);
                if (IsYValueMinConst)
                {
                    yVal.SetAttributeValue("Const", YConstValue);
                }
                paramsData.Add(yVal);
                paramsData.Add(new XElement("MaxY", YValueMax));
            }
            return paramsData;
        }

        /// <summary>
        /// Builds candidate ranges for a picker. The choice goes by hardware and mode first, then
        /// by axis layout, then by fixed name. Each preset's minimum uses this instance's const
        /// value when set, so a pinned minimum stays pinned. The list is empty when no branch
        /// matches, such as a one-axis mode that is neither horizontal nor vertical, or an
        /// unrecognised name.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> returnList = new List<IParam>();

            ControlMode controlMode = Parent?.ControlMode;
            // Checked before the axis layout, so these presets apply to the treadmill stabilometry
            // mode whatever the name. They stay within its 40..60 slider bounds. With XConstValue
            // 48, the first preset becomes 48..54 rather than 46..54.
            if (Parent?.HardwareType is HardwareType.TreadmillWebcam &&
                Parent?.ControlModeId is (int) ControlModes.BalancePoolStabilometry)
            {
                returnList.Add
                (new ParamRange
                    {XValueMin = XConstValue ?? 46, XValueMax = 54, YValueMin = 0, YValueMax = 0});
                returnList.Add
                    (new ParamRange {XValueMin = XConstValue ?? 45, XValueMax = 55, YValueMin = 0, YValueMax = 0});
                returnList.Add
                    (new ParamRange {XValueMin = XConstValue ?? 44, XValueMax = 56, YValueMin = 0, YValueMax = 0});
                returnList.Add
                    (new ParamRange {XValueMin = XConstValue ?? 40, XValueMax = 60, YValueMin = 0, YValueMax = 0});
            }
            else if (Is1D)
            {
                if (Parent != null && NameId == Type.ToString().ToLower())
                {
                    if (controlMode.IsHorizontal)
                    {
                        // The calibration-init mode gets ranges symmetric around zero, inside its
                        // -100 slider minimum. Every other horizontal mode gets the 30..70 to
                        // 0..100 list.
                        if (new []
                            {
                                (int)ControlModes.Tools_CalibrationInit
                            }.Contains(
                                controlMode.Id))
                        {
                                returnList.Add
                                (new ParamRange
                                    { XValueMin = XConstValue ?? -20, XValueMax = 20, YValueMin = 0, YValueMax = 0 });
                                returnList.Add
                                (new ParamRange
                                    { XValueMin = XConstValue ?? -10, XValueMax = 10, YValueMin = 0, YValueMax = 0 });
                                returnList.Add
                                (new ParamRange
                                    { XValueMin = XConstValue ?? -5, XValueMax = 5, YValueMin = 0, YValueMax = 0 });
                        }
                        else
                        {
                            returnList.Add
                                (new ParamRange {XValueMin = XConstValue ?? 30, XValueMax = 70, YValueMin = 0, YValueMax = 0});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 25, XValueMax = 75, YValueMin = 0, YValueMax = 0});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 20, XValueMax = 80, YValueMin = 0, YValueMax = 0});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 0, XValueMax = 100, YValueMin = 0, YValueMax = 0});
                        }
                    }
                    if (controlMode.IsVertical)
                    {
                        // Vertical presets fill Y and leave X at 0..0. Ids 222 and 223 get maxima
                        // from 20 to 100 in steps of 20, each from a minimum of 0 unless a Y const
                        // value is pinned.
                        if (controlMode.Id == 222 || controlMode.Id == 223)
                        {
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 20});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 40});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 60});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 80});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 100});
                        }
                        else if (Parent.Id == (int) HardwareType.FreeSBIONG_Ng_Android && new[] {
                            (int) ControlModes.FreeSBIONG_Ng_Android_GameGoumaan_HighJump,
                            (int) ControlModes.FreeSBIONG_Ng_Android_GameGoumaan_HighJumpFullscreen,
                            (int) ControlModes.FreeSBIONG_Ng_Android_GameGoumaan_HighJumpFullscreenSeance
                        } .Contains( controlMode.Id))
                        {
                            // Reached when the parent's Id equals the FreeSBIONG_Ng_Android
                            // hardware value and the mode is one of the three listed. These
                            // presets are the same as those for ids 222 and 223.
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 20});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 40});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 60});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 80});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 100});
                        }
                        else if (new []
                            {
                                (int) ControlModes.BalancePool_Flag_Small
                            }.Contains(controlMode.Id))
                        {
                            // For this mode the unpinned minimum is 5 for the maxima 30 to 90, and
                            // the last entry falls back to a minimum of 0 with a maximum of 100.
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 30});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 40});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 50});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 60});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 70});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 80});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 5, YValueMax = 90});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 100});
                        }
                        else
                        {
                            // General vertical list. Entries are not sorted by width: 30..70 comes
                            // before 30..60, and the last entry is the full 0..100.
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 30, YValueMax = 70});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 30, YValueMax = 60});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 25, YValueMax = 75});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 20, YValueMax = 40});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 20, YValueMax = 80});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 10, YValueMax = 30});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 10, YValueMax = 50});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 10, YValueMax = 70});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 10, YValueMax = 90});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = 0, XValueMax = 0, YValueMin = YConstValue ?? 0, YValueMax = 100});
                        }
                    }
                }
                else if (_nameId != null)
                {
                    switch (_nameId)
                    {
                        // balanceRange1D offers the same X presets as an unnamed horizontal mode.
                        case "balanceRange1D":
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 30, XValueMax = 70, YValueMin = 0, YValueMax = 0});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 25, XValueMax = 75, YValueMin = 0, YValueMax = 0});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 20, XValueMax = 80, YValueMin = 0, YValueMax = 0});
                            returnList.Add
                                (new ParamRange
                                    {XValueMin = XConstValue ?? 0, XValueMax = 100, YValueMin = 0, YValueMax = 0});
                            break;
                        case "balanceRange2D":
                        {
                            returnList.Add
                            (new ParamRange
                                {
                                    XValueMin = XConstValue ?? 0,
                                    XValueMax = 100,
                                    YValueMin = YConstValue ?? 0,
                                    YValueMax = 100
                                });
                            returnList.Add
                            (new ParamRange
                                {
                                    XValueMin = XConstValue ?? 30,
                                    XValueMax = 70,
                                    YValueMin = YConstValue ?? 30,
                                    YValueMax = 70
                                });
                            returnList.Add
                            (new ParamRange
                                {
                                    XValueMin = XConstValue ?? 40,
                                    XValueMax = 70,
                                    YValueMin = YConstValue ?? 40,
                                    YValueMax = 70
                                });
                            returnList.Add
                            (new ParamRange
                                {
                                    XValueMin = XConstValue ?? 25,
                                    XValueMax = 75,
                                    YValueMin = YConstValue ?? 25,
                                    YValueMax = 75
                                });
                            break;
                        }
                    }
                }
            }
            else
            {
                // Two-axis presets, from a centred 40..60 square out to the full 0..100 on both
                // axes. Each minimum yields to its const value when one is set.
                returnList.Add
                    (new ParamRange
                        {
                            XValueMin = XConstValue ?? 40,
                            XValueMax = 60,
                            YValueMin = YConstValue ?? 40,
                            YValueMax = 60
                        });
                returnList.Add
                    (new ParamRange
                        {
                            XValueMin = XConstValue ?? 30,
                            XValueMax = 70,
                            YValueMin = YConstValue ?? 40,
                            YValueMax = 60
                        });
                returnList.Add
                    (new ParamRange
                        {
                            XValueMin = XConstValue ?? 30,
                            XValueMax = 70,
                            YValueMin = YConstValue ?? 40,
                            YValueMax = 70
                        });
                returnList.Add
                    (new ParamRange
                        {
                            XValueMin = XConstValue ?? 30,
                            XValueMax = 70,
                            YValueMin = YConstValue ?? 30,
                            YValueMax = 70
                        });
                returnList.Add
                    (new ParamRange
                        {
                            XValueMin = XConstValue ?? 25,
                            XValueMax = 75,
                            YValueMin = YConstValue ?? 25,
                            YValueMax = 75
                        });
                returnList.Add
                    (new ParamRange
                        {
                            XValueMin = XConstValue ?? 0,
                            XValueMax = 100,
                            YValueMin = YConstValue ?? 0,
                            YValueMax = 100
                        });
            }
            // Preset entries were created without a Parent or name. Copying this instance's name,
            // Parent and const values gives them the same Id and axis layout, so IsParamEqual can
            // match the current value against a preset and AssignParamValues can apply one.
            // Setting the const values here does not change the minimums already chosen above.
            foreach (ParamRange t in returnList)
            {
                t._nameId = _nameId;
                t.Parent = Parent;
                t.XConstValue = XConstValue;
                t.YConstValue = YConstValue;
            }
            return returnList;
        }

        #endregion

        #region Methods

        private int ConvertPercentToValueInRange(int percentValue, int minRange, int maxRange)
        {
            // Percent display needs no conversion, so the stored percentage is returned as is.
            // Otherwise StaticHelpers maps it into minRange..maxRange, and the result is rounded
            // to the nearest int.
            if (UnitToDisplay == Unit)
            {
                return percentValue;
            }
            return (int)Math.Round(StaticHelpers.ConvertPercentToValueInRange(percentValue, minRange, maxRange));
        }

        private int ConvertValueInRangeToPercent(int value, int minRange, int maxRange)
        {
            // The inverse of the method above, used by the ...ToDisplay setters. A kg value is
            // mapped back to a percentage of minRange..maxRange and rounded, while a "%" value is
            // stored unchanged.
            if (UnitToDisplay == Unit)
            {
                return value;
            }
            return (int)Math.Round(StaticHelpers.ConvertValueInRangeToPercent(value, minRange, maxRange));
        }

        #endregion
    }
}
