/*
 * Holds a two-leg foot setup parameter in one of three modes: any position, set at runtime, or
 * custom. In custom mode each leg carries an angle, an ankle number and an ankle letter.
 * ConfigurationOption is the master switch: its setter rewrites both backing flags and notifies
 * every dependent property, while the AllowAnyPosition and SetPositionInRuntime setters move the
 * option only when set to true. Initialize reads the XML written by Serialize, which stores the
 * two non-custom modes as bare element text and the custom mode as nested leg elements.
 * AssignParamValues and IsParamEqual look at leg values only in custom mode; Clone copies
 * everything.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamAlfaConfiguration : BaseParam
    {
        /// <summary>
        /// A fresh instance's _configurationOption holds SetInRuntime, the zero value of this enum,
        /// until the setter, Initialize or Clone writes it.
        /// </summary>
        public enum ConfigurationOptions
        {
            SetInRuntime, AnyPosition, Custom
        }

        public override string NameId
        {
            get
            {
                return "feet";
            }
        }

        /// <summary>
        /// Both legs start with all three values null, so IsAnyValueSet is false for each until
        /// something is assigned.
        /// </summary>
        public ParamAlfaConfiguration()
        {
            LeftLegConfiguration = new AlfaLegConfiguration(null, null, null);
            RightLegConfiguration = new AlfaLegConfiguration(null, null, null);
        }

        public override ParamTileSize TileSize
        {
            get
            {
                return ParamTileSize.Width2Height2;
            }
        }

        public override ParamTypes Type
        {
            get
            {
                return ParamTypes.AlfaConfiguration;
            }
        }

        private AlfaLegConfiguration _rightLegConfiguration;
        /// <summary>
        /// Only replacing the whole object triggers a notification here. Changing Angle or another
        /// member on the existing object raises nothing, because AlfaLegConfiguration has no
        /// notifications of its own.
        /// </summary>
        public AlfaLegConfiguration RightLegConfiguration
        {
            get
            {
                return _rightLegConfiguration;
            }
            set
            {
                _rightLegConfiguration = value;
                RaisePropertyChanged("RightLegConfiguration");
            }
        }

        private AlfaLegConfiguration _leftLegConfiguration;
        public AlfaLegConfiguration LeftLegConfiguration
        {
            get
            {
                return _leftLegConfiguration;
            }
            set
            {
                _leftLegConfiguration = value;
                RaisePropertyChanged("LeftLegConfiguration");
            }
        }

        private bool _allowAnyPosition = false;
        /// <summary>
        /// Setting true goes through ConfigurationOption, which also clears SetPositionInRuntime
        /// and raises the notifications. Setting false only clears this flag, leaves
        /// ConfigurationOption as it was and raises no notification.
        /// </summary>
        public bool AllowAnyPosition
        {
            get
            {
                return _allowAnyPosition;
            }
            set
            {
                _allowAnyPosition = value;
                if (value == true)
                    ConfigurationOption = ConfigurationOptions.AnyPosition;
            }
        }

        private bool _setPositionInRuntime = false;
        /// <summary>
        /// Mirrors AllowAnyPosition: true switches the option to SetInRuntime and clears the other
        /// flag; false only clears this flag.
        /// </summary>
        public bool SetPositionInRuntime
        {
            get
            {
                return _setPositionInRuntime;
            }
            set
            {
                _setPositionInRuntime = value;
                if (value == true)
                    ConfigurationOption = ConfigurationOptions.SetInRuntime;
            }
        }

        /// <summary>
        /// Derived from the two flags, not from ConfigurationOption. It is true exactly when
        /// neither flag is set, for example after ConfigurationOption = Custom.
        /// </summary>
        public bool IsCustomSetting
        {
            get
            {
                if (!AllowAnyPosition && !SetPositionInRuntime)
                    return true;
                else
                    return false;
            }
        }


        private ConfigurationOptions _configurationOption;
        public ConfigurationOptions ConfigurationOption
        {
            get
            {
                return _configurationOption;
            }
            set
            {
                // The switch writes the backing fields, not the flag properties, so the flag
                // setters never call back into this setter.
                _configurationOption = value;

                switch (value)
                {
                    case ConfigurationOptions.SetInRuntime:
                        _setPositionInRuntime = true;
                        _allowAnyPosition = false;
                        break;
                    case ConfigurationOptions.AnyPosition:
                        _setPositionInRuntime = false;
                        _allowAnyPosition = true;
                        break;
                    case ConfigurationOptions.Custom:
                        _setPositionInRuntime = false;
                        _allowAnyPosition = false;
                        break;
                }

                RaisePropertyChanged("ConfigurationOption");
                RaisePropertyChanged("IsCustomSetting");
                // The leg properties are notified here because in-place leg edits, such as the
                // nulling in AssignParamValues, raise nothing themselves.
                RaisePropertyChanged("LeftLegConfiguration");
                RaisePropertyChanged("RightLegConfiguration");
            }
        }
        /// <summary>
        /// Expects param to be a ParamAlfaConfiguration. Copies its mode, and its leg values only
        /// when it is custom.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            // When the parent's Id is 123, the call leaves this instance unchanged.
            if (!checkWhetherParamsAllowCustomization())
                return;

            ParamAlfaConfiguration paramAlfaConfiguration = param as ParamAlfaConfiguration;

            // For the two non-custom modes the existing leg objects are blanked in place rather
            // than replaced, so anything holding those objects sees the nulls.
            if (paramAlfaConfiguration.AllowAnyPosition || paramAlfaConfiguration.SetPositionInRuntime)
            {
                LeftLegConfiguration.Angle = null;
                LeftLegConfiguration.AnkleNum = null;
                LeftLegConfiguration.AnkleLetter = null;
                RightLegConfiguration.Angle = null;
                RightLegConfiguration.AnkleNum = null;
                RightLegConfiguration.AnkleLetter = null;
            }
            else
            {
                // The copy constructors give this instance its own leg objects, so later edits to
                // either parameter do not reach the other.
                LeftLegConfiguration = new AlfaLegConfiguration(paramAlfaConfiguration.LeftLegConfiguration);
                RightLegConfiguration = new AlfaLegConfiguration(paramAlfaConfiguration.RightLegConfiguration);
            }

            // Set last: it syncs both flags from the source's option and raises the leg
            // notifications after the legs above have been updated.
            ConfigurationOption = paramAlfaConfiguration.ConfigurationOption;
        }

        /// <summary>
        /// Returns false only when a parent exists and its Id is 123; having no parent counts as
        /// allowed.
        /// </summary>
        private bool checkWhetherParamsAllowCustomization()
        {
            if (this.Parent == null)
                return true;

            if (this.Parent.Id == 123)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The object initializer writes the private flag and option fields directly, bypassing the
        /// setters, so they are copied as they are without cross-updates. The legs are deep-copied
        /// through the copy constructor, and Parent is shared.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamAlfaConfiguration()
            {
                Parent = this.Parent,
                LeftLegConfiguration = new AlfaLegConfiguration(this.LeftLegConfiguration),
                RightLegConfiguration = new AlfaLegConfiguration(this.RightLegConfiguration),
                _allowAnyPosition = this.AllowAnyPosition,
                _setPositionInRuntime = this.SetPositionInRuntime,
                _configurationOption = this.ConfigurationOption,
            };
        }

        /// <summary>
        /// Each call builds fresh instances with null leg values. When the parent's Id is 123 it
        /// returns only an AnyPosition preset; otherwise, and also with no parent, it returns
        /// AnyPosition followed by SetInRuntime.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> options = new List<IParam>();
            if (Parent != null)
            {
                if (Parent.Id == 123)
                {
                    // ConfigurationOption is assigned after the flag field, so its setter runs,
                    // sets both flags again and raises the notifications.
                    options.Add(new ParamAlfaConfiguration()
                    {
                        _allowAnyPosition = true,
                        ConfigurationOption = ConfigurationOptions.AnyPosition
                    });
                }
                else
                {
                    options.Add(new ParamAlfaConfiguration()
                    {
                        _allowAnyPosition = true,
                        ConfigurationOption = ConfigurationOptions.AnyPosition
                    });
                    options.Add(new ParamAlfaConfiguration()
                    {
                        _setPositionInRuntime = true,
                        ConfigurationOption = ConfigurationOptions.SetInRuntime
                    });
                }
            }
            else
            {
                options.Add(new ParamAlfaConfiguration()
                {
                    _allowAnyPosition = true,
                    ConfigurationOption = ConfigurationOptions.AnyPosition
                });
                options.Add(new ParamAlfaConfiguration()
                {
                    _setPositionInRuntime = true,
                    ConfigurationOption = ConfigurationOptions.SetInRuntime
                });
            }

            return options;
        }
        public override void Initialize(XElement xElement)
        {
            // The legs are reset to 0, 0 and an empty letter first, so the two non-custom modes
            // end with these values rather than nulls.
            RightLegConfiguration = new AlfaLegConfiguration(0,0,"");
            LeftLegConfiguration = new AlfaLegConfiguration(0,0,"");
            // Serialize writes these two keywords as the element's only content. These branches
            // assign the fields directly, so no notifications are raised.
            if (xElement.Value == "AllowAnyPosition")
            {
                _allowAnyPosition = true;
                _setPositionInRuntime = false;
                _configurationOption = ConfigurationOptions.AnyPosition;
                return;
            }
            else if (xElement.Value == "SetPositionInRuntime")
            {
                _setPositionInRuntime = true;
                _allowAnyPosition = false;
                _configurationOption = ConfigurationOptions.SetInRuntime;
                return;
            }

            // Any other content is read as custom. The element must then contain
            // RightLegConfiguration and LeftLegConfiguration children, each with Angle, AnkleNum
            // and AnkleLetter.
            _setPositionInRuntime = false;
            _allowAnyPosition = false;
            _configurationOption = ConfigurationOptions.Custom;


            // Angle and AnkleNum go through ParseNullableInt, while AnkleLetter is kept as raw
            // text, so an empty AnkleLetter element gives an empty string, not null.
            RightLegConfiguration.Angle = ParseNullableInt(xElement.Element("RightLegConfiguration").Element("Angle").Value);
            RightLegConfiguration.AnkleNum = ParseNullableInt(xElement.Element("RightLegConfiguration").Element("AnkleNum").Value);
            RightLegConfiguration.AnkleLetter = xElement.Element("RightLegConfiguration").Element("AnkleLetter").Value;
            LeftLegConfiguration.Angle = ParseNullableInt(xElement.Element("LeftLegConfiguration").Element("Angle").Value);
            LeftLegConfiguration.AnkleNum = ParseNullableInt(xElement.Element("LeftLegConfiguration").Element("AnkleNum").Value);
            LeftLegConfiguration.AnkleLetter = xElement.Element("LeftLegConfiguration").Element("AnkleLetter").Value;
        }

        /// <summary>
        /// Expects a ParamAlfaConfiguration. The flags must match first; because IsCustomSetting
        /// follows from the flags, matching flags mean both are custom or neither is. Example: two
        /// AnyPosition instances are equal whatever their legs hold, while two custom ones are
        /// equal only if CompareTo returns 0 for each leg.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            ParamAlfaConfiguration x = param as ParamAlfaConfiguration;

            if (_allowAnyPosition == x.AllowAnyPosition && _setPositionInRuntime == x.SetPositionInRuntime)
            {
                if (IsCustomSetting && x.IsCustomSetting)
                {
                    if (LeftLegConfiguration.CompareTo(x.LeftLegConfiguration) == 0 &&
                    RightLegConfiguration.CompareTo(x.RightLegConfiguration) == 0)
                        return true;
                }
                else
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Always true for this type, and Serialize writes IsShared=true on every element
        /// regardless.
        /// </summary>
        public override bool IsShared { get; } = true;

        /// <summary>
        /// Writes one of three forms: the text AllowAnyPosition; the text SetPositionInRuntime with
        /// Personal=true; or nested leg elements with Personal=true. AllowAnyPosition is checked
        /// first, so it takes precedence when both flags are true.
        /// </summary>
        public override XElement Serialize()
        {
            XElement xElement = new XElement(SerializationParamName, new XAttribute("IsShared", true));
            if (AllowAnyPosition)
            {
                xElement.Value = "AllowAnyPosition";
            }
            else if (SetPositionInRuntime)
            {
                xElement.Value = "SetPositionInRuntime";
                xElement.SetAttributeValue("Personal", true);
            }
            else
            {
                // A null Angle, AnkleNum or AnkleLetter produces an empty child element, which
                // Initialize then reads back as empty text.
                xElement.Add(
                new XElement("LeftLegConfiguration",
                new XElement("Angle", LeftLegConfiguration.Angle),
                new XElement("AnkleNum", LeftLegConfiguration.AnkleNum),
                new XElement("AnkleLetter", LeftLegConfiguration.AnkleLetter)));

                xElement.Add(
                new XElement("RightLegConfiguration",
                new XElement("Angle", RightLegConfiguration.Angle),
                new XElement("AnkleNum", RightLegConfiguration.AnkleNum),
                new XElement("AnkleLetter", RightLegConfiguration.AnkleLetter)));

                xElement.SetAttributeValue("Personal", true);
            }

            return xElement;
        }
    }


    /// <summary>
    /// Holds one leg's three values. It raises no change notifications, so the owning parameter
    /// notifies on its behalf.
    /// </summary>
    public class AlfaLegConfiguration : ILegConfiguration, IComparable<ILegConfiguration>
    {
        public AlfaLegConfiguration(int? angle, int? ankleNum, string ankleLetter)
        {
            Angle = angle;
            AnkleNum = ankleNum;
            AnkleLetter = ankleLetter;
        }
        /// <summary>
        /// Copies the three values field by field; the source must not be null.
        /// </summary>
        public AlfaLegConfiguration(AlfaLegConfiguration legConfiguration)
        {
            Angle = legConfiguration.Angle;
            AnkleLetter = legConfiguration.AnkleLetter;
            AnkleNum = legConfiguration.AnkleNum;
        }

        private int? _angle = null;
        public int? Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }
        private int? _ankleNum = null;
        public int? AnkleNum
        {
            get
            {
                return _ankleNum;
            }
            set
            {
                _ankleNum = value;

            }
        }
        private string _ankleLetter = null;
        public string AnkleLetter
        {
            get
            {
                return _ankleLetter;
            }
            set
            {
                _ankleLetter = value;
            }
        }

        /// <summary>
        /// Returns only 0 or -1, so it works as an equality test, not an ordering. It returns 0
        /// when other is an AlfaLegConfiguration with equal Angle, AnkleNum and AnkleLetter; the
        /// string comparison treats null and an empty letter as different.
        /// </summary>
        public int CompareTo(ILegConfiguration other)
        {
            if (other is AlfaLegConfiguration)
            {
                var alfaOther = other as AlfaLegConfiguration;
                if (alfaOther != null && (Angle == alfaOther.Angle && AnkleNum == alfaOther.AnkleNum && AnkleLetter == alfaOther.AnkleLetter))
                    return 0;
            }
            return -1;
        }

        /// <summary>
        /// True if any of the three values is non-null; an empty AnkleLetter counts as set.
        /// </summary>
        public bool IsAnyValueSet
        {
            get
            {
                if (this.Angle != null || this.AnkleLetter != null || this.AnkleNum != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Requires all three values; for example, Angle 10, AnkleNum 2 and a null AnkleLetter give
        /// false.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                if (this.Angle.HasValue && AnkleLetter != null && AnkleNum.HasValue)
                    return true;
                else
                    return false;
            }
        }
    }
}
