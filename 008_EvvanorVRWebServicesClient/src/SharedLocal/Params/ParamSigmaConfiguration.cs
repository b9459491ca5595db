/*
 * Holds a left and a right leg configuration plus a three-way mode: positions set at runtime, any
 * position allowed, or custom legs. Setting ConfigurationOption keeps the two flag fields
 * consistent and raises change notifications for the mode and for both legs. The flag setters
 * route into it only when set true. Serialize writes the two non-custom modes as marker text and
 * the custom mode as nested leg elements, and Initialize reads that shape back. Equality checks
 * the legs only when both sides are custom. SigmaLegConfiguration holds the four nullable slots of
 * one leg and compares them field by field.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class ParamSigmaConfiguration : BaseParam
    {
        private SigmaLegConfiguration _rightLegConfiguration;

        private SigmaLegConfiguration _leftLegConfiguration;

        private bool _allowAnyPosition;

        private bool _setPositionInRuntime;

        private ConfigurationOptions _configurationOption;

        /// <summary>
        /// Both legs start with every slot null. The mode field keeps the enum default SetInRuntime
        /// while both flags stay false, until a setter or Initialize assigns them.
        /// </summary>
        public ParamSigmaConfiguration()
        {
            LeftLegConfiguration = new SigmaLegConfiguration(null, null, null, null);

            RightLegConfiguration = new SigmaLegConfiguration(null, null, null, null);
        }

        public override ParamTileSize TileSize
        {
            get { return ParamTileSize.Width2Height2; }
        }

        public override ParamTypes Type
        {
            get { return ParamTypes.SigmaConfiguration; }
        }

        public SigmaLegConfiguration RightLegConfiguration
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

        public SigmaLegConfiguration LeftLegConfiguration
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

        public bool AllowAnyPosition
        {
            get
            {
                return _allowAnyPosition;
            }
            set
            {
                _allowAnyPosition = value;

                // Setting true switches the mode, which also clears the other flag; setting false
                // only clears this flag and leaves ConfigurationOption as it was.
                if (value)
                {
                    ConfigurationOption = ConfigurationOptions.AnyPosition;
                }
            }
        }

        public bool SetPositionInRuntime
        {
            get
            {
                return _setPositionInRuntime;
            }
            set
            {
                _setPositionInRuntime = value;

                if (value)
                {
                    ConfigurationOption = ConfigurationOptions.SetInRuntime;
                }
            }
        }

        /// <summary>
        /// True when neither flag is set, which is the state the Custom mode produces.
        /// </summary>
        public bool IsCustomSetting => (!AllowAnyPosition) && (!SetPositionInRuntime);

        public ConfigurationOptions ConfigurationOption
        {
            get
            {
                return _configurationOption;
            }
            set
            {
                _configurationOption = value;

                // Each mode fixes both flags at once; these writes go to the fields, so the flag
                // setters do not call back into this setter.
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
                
                // The leg notifications let bound views refresh after AssignParamValues clears leg
                // slots in place, because those slot setters raise nothing themselves.
                RaisePropertyChanged("ConfigurationOption");
                RaisePropertyChanged("IsCustomSetting");
                RaisePropertyChanged("LeftLegConfiguration");
                RaisePropertyChanged("RightLegConfiguration");
            }
        }

        /// <summary>
        /// The first member is the default value of an unassigned field of this type.
        /// </summary>
        public enum ConfigurationOptions
        {
            SetInRuntime,
            AnyPosition,
            Custom
        }

        public override void AssignParamValues(IParam param)
        {
            var sigmaParam = param as ParamSigmaConfiguration;

            // For a non-custom source, the existing leg objects are blanked in place rather than
            // replaced, so any holder of those instances sees the nulls.
            if (sigmaParam.AllowAnyPosition || sigmaParam.SetPositionInRuntime)
            {
                LeftLegConfiguration.NumberFront = null;
                LeftLegConfiguration.LetterFront = null;
                LeftLegConfiguration.NumberBack = null;
                LeftLegConfiguration.LetterBack = null;

                RightLegConfiguration.NumberFront = null;
                RightLegConfiguration.LetterFront = null;
                RightLegConfiguration.NumberBack = null;
                RightLegConfiguration.LetterBack = null;
            }
            else
            {
                // For a custom source, the copy constructor gives this param independent leg
                // objects, so later edits do not reach the source.
                LeftLegConfiguration = new SigmaLegConfiguration(sigmaParam.LeftLegConfiguration);
                RightLegConfiguration = new SigmaLegConfiguration(sigmaParam.RightLegConfiguration);
            }
            
            // Runs last, so the flags follow the source's mode and the notifications fire after
            // the legs are settled.
            ConfigurationOption = sigmaParam.ConfigurationOption;
        }

        public override IParam Clone()
        {
            // The initializer writes the flag and mode fields directly, skipping the setters'
            // cross-updates and notifications; the legs are copied rather than shared.
            var param = new ParamSigmaConfiguration
                               {
                                   Parent = Parent,
                                   LeftLegConfiguration = new SigmaLegConfiguration(LeftLegConfiguration),
                                   RightLegConfiguration = new SigmaLegConfiguration(RightLegConfiguration),
                                   _allowAnyPosition = AllowAnyPosition,
                                   _setPositionInRuntime = SetPositionInRuntime,
                                   _configurationOption = ConfigurationOption
                               };

            return param;
        }

        public override List<IParam> GetPresetOptions()
        {
            // Offers only the two non-custom modes, each with empty legs and no Parent; the
            // ConfigurationOption setter fixes both flags for each preset.
            var listOfPresetConfigurations = new List<IParam>
                                             {
                                                 new ParamSigmaConfiguration
                                                 {
                                                     _allowAnyPosition = true,
                                                     ConfigurationOption =
                                                         ConfigurationOptions.AnyPosition
                                                 },
                                                 new ParamSigmaConfiguration
                                                 {
                                                     _setPositionInRuntime = true,
                                                     ConfigurationOption =
                                                         ConfigurationOptions.SetInRuntime
                                                 }
                                             };

            return listOfPresetConfigurations;
        }

        public override void Initialize(XElement xElement)
        {
            RightLegConfiguration = new SigmaLegConfiguration(null, null, null, null);

            LeftLegConfiguration = new SigmaLegConfiguration(null, null, null, null);

            // XElement.Value concatenates all descendant text, so a custom element's value is its
            // leg text run together and normally matches neither marker.
            if (xElement.Value == "AllowAnyPosition")
            {
                _allowAnyPosition = true;
                _setPositionInRuntime = false;
                _configurationOption = ConfigurationOptions.AnyPosition;
            }
            else if (xElement.Value == "SetPositionInRuntime")
            {
                _setPositionInRuntime = true;
                _allowAnyPosition = false;
                _configurationOption = ConfigurationOptions.SetInRuntime;
            }
            else
            {
                // Any other content is read as custom, and both leg elements must exist with all
                // four children each. A letter written from null comes back as an empty string,
                // not null.
                _setPositionInRuntime = false;
                _allowAnyPosition = false;
                _configurationOption = ConfigurationOptions.Custom;
                RightLegConfiguration.NumberFront = ParseNullableInt(xElement.Element("RightLegConfiguration").Element("NumberFront").Value);
                RightLegConfiguration.LetterFront = xElement.Element("RightLegConfiguration").Element("LetterFront").Value;
                RightLegConfiguration.NumberBack = ParseNullableInt(xElement.Element("RightLegConfiguration").Element("NumberBack").Value);
                RightLegConfiguration.LetterBack = xElement.Element("RightLegConfiguration").Element("LetterBack").Value;
                LeftLegConfiguration.NumberFront = ParseNullableInt(xElement.Element("LeftLegConfiguration").Element("NumberFront").Value);
                LeftLegConfiguration.LetterFront = xElement.Element("LeftLegConfiguration").Element("LetterFront").Value;
                LeftLegConfiguration.NumberBack = ParseNullableInt(xElement.Element("LeftLegConfiguration").Element("NumberBack").Value);
                LeftLegConfiguration.LetterBack = xElement.Element("LeftLegConfiguration").Element("LetterBack").Value;
            }
        }

        public override bool IsParamEqual(IParam param)
        {
            var sigmaParam = param as ParamSigmaConfiguration;

            // Flags are compared first. Two params in the same non-custom mode are equal even if
            // their leg values differ, because the legs only matter when both are custom.
            if (_allowAnyPosition == sigmaParam.AllowAnyPosition
                && _setPositionInRuntime == sigmaParam.SetPositionInRuntime)
            {
                if (IsCustomSetting && sigmaParam.IsCustomSetting)
                {
                    if (LeftLegConfiguration.CompareTo(sigmaParam.LeftLegConfiguration) == 0 &&
                        RightLegConfiguration.CompareTo(sigmaParam.RightLegConfiguration) == 0)
                        return true;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always reported as shared; Serialize also writes this as an attribute.
        /// </summary>
        public override bool IsShared => true;

        public override XElement Serialize()
        {
            var element = new XElement(SerializationParamName, new XAttribute("IsShared", true));
            // AllowAnyPosition is checked first, so it wins if both flags are somehow set.
            if (AllowAnyPosition)
            {
                element.Value = "AllowAnyPosition";
            }
            else if (SetPositionInRuntime)
            {
                element.Value = "SetPositionInRuntime";
                // Runtime and custom modes are marked Personal, and any-position is not.
                element.SetAttributeValue("Personal", true);
            }
            else
            {
                // Null numbers and letters become empty elements.
                element.Add(new XElement("RightLegConfiguration", new XElement("NumberFront", RightLegConfiguration.NumberFront)
                                                                               , new XElement("LetterFront", RightLegConfiguration.LetterFront)
                                                                               , new XElement("NumberBack", RightLegConfiguration.NumberBack)
                                                                               , new XElement("LetterBack", RightLegConfiguration.LetterBack))
                                                                    );

                element.Add(new XElement("LeftLegConfiguration", new XElement("NumberFront", LeftLegConfiguration.NumberFront)
                                                                               , new XElement("LetterFront", LeftLegConfiguration.LetterFront)
                                                                               , new XElement("NumberBack", LeftLegConfiguration.NumberBack)
                                                                               , new XElement("LetterBack", LeftLegConfiguration.LetterBack))
                                                                    );

                // Same Personal marking as the runtime branch.
                element.SetAttributeValue("Personal", true);
            }
            
            return element;
        }
    }

    /// <summary>
    /// Stores the four values for one leg: a number and letter for the front and for the back, each
    /// of which may be null.
    /// </summary>
    public class SigmaLegConfiguration : ILegConfiguration, IComparable<ILegConfiguration>
    {
        private int? _numberFront;

        private string _letterFront;

        private int? _numberBack;

        private string _letterBack;

        public SigmaLegConfiguration(int? numberFront, string letterFront, int? numberBack, string letterBack)
        {
            NumberFront = numberFront;
            LetterFront = letterFront;
            LetterBack = letterBack;
            NumberBack = numberBack;
        }

        /// <summary>
        /// Copies all four values; ints and strings are values or immutable, so the copy is fully
        /// independent of the source.
        /// </summary>
        public SigmaLegConfiguration(SigmaLegConfiguration legConfiguration)
        {
            NumberFront = legConfiguration.NumberFront;
            LetterFront = legConfiguration.LetterFront;
            LetterBack = legConfiguration.LetterBack;
            NumberBack = legConfiguration.NumberBack;
        }

        public int? NumberFront
        {
            get
            {
                return _numberFront;
            }
            set
            {
                _numberFront = value;
            }
        }

        public string LetterFront
        {
            get
            {
                return _letterFront;
            }
            set
            {
                _letterFront = value;
            }
        }

        public int? NumberBack
        {
            get
            {
                return _numberBack;
            }
            set
            {
                _numberBack = value;
            }
        }

        public string LetterBack
        {
            get
            {
                return _letterBack;
            }
            set
            {
                _letterBack = value;
            }
        }

        public int CompareTo(ILegConfiguration other)
        {
            // Any other ILegConfiguration type falls through to -1.
            var sigmaLegConfig = other as SigmaLegConfiguration;
            if (sigmaLegConfig != null)
            {
                // Returns 0 only when all four values match, where null equals null and strings
                // compare by content. Every other case gives -1, so only equality is meaningful
                // and no ordering is defined.
                if ((other != null) && NumberBack == sigmaLegConfig.NumberBack && NumberFront == sigmaLegConfig.NumberFront
                    && LetterFront == sigmaLegConfig.LetterFront && LetterBack == sigmaLegConfig.LetterBack)
                {
                    return 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// True when at least one of the four slots is non-null; an empty string counts as set.
        /// </summary>
        public bool IsAnyValueSet => LetterBack != null || LetterFront != null || NumberFront != null
                                              || NumberBack != null;

        /// <summary>
        /// True only when all four slots are non-null.
        /// </summary>
        public bool IsCompleted => LetterBack != null && LetterFront != null && NumberFront != null
                                         && NumberBack != null;
    }
}
