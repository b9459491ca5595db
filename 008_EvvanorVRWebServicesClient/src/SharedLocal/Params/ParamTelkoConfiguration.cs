/*
 * Holds the foot and seat setup of a Telko device in one of three modes: any position allowed,
 * position set at runtime, or custom values for each leg and the seat. The ConfigurationOption
 * setter keeps the enum and the two booleans in step and raises notifications for every dependent
 * property. Initialize and Serialize map the first two modes to keyword text and the custom mode
 * to nested leg and seat elements. TelkoLegConfiguration holds one leg's nullable position and
 * angle and offers an equality test through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evvanor.Common;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamTelkoConfiguration : BaseParam
    {
        #region Attributes


        TelkoLegConfiguration _leftLegConfiguration;


        TelkoLegConfiguration _rightLegConfiguration;


        bool _allowAnyPosition;


        bool _setPositionInRuntime;

        int? _seatPosition;

        ConfigurationOptions _configurationOption;

        #endregion Attributes

        #region Constructors

        public ParamTelkoConfiguration() : base()
        {
            // Makes sure both legs exist before any caller mutates them in place; the fields start
            // out null, so each leg gets an empty configuration with no position or angle.
            LeftLegConfiguration = LeftLegConfiguration ?? new TelkoLegConfiguration(null, null);
            RightLegConfiguration = RightLegConfiguration ?? new TelkoLegConfiguration(null, null);
        }

        #endregion Constructors

        #region Properties

        public override ParamTileSize TileSize
        {
            get
            {
                return ParamTileSize.Width4Height2;
            }
        }

        public override ParamTypes Type => ParamTypes.TelkoConfiguration;

        /// <summary>
        /// GetFullPath resolves the relative path against the process's current working directory,
        /// so the result depends on where the application was started.
        /// </summary>
        public string LogoPath => System.IO.Path.GetFullPath("../../Img/Others/ParamsIcons/ConfTelko.png");


        public TelkoLegConfiguration RightLegConfiguration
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


        public TelkoLegConfiguration LeftLegConfiguration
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

        public int? SeatPosition
        {
            get { return _seatPosition; }
            set
            {
                _seatPosition = value;
                RaisePropertyChanged("SeatPosition");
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
                // Only true is passed on: it goes through ConfigurationOption, which clears the
                // other flag and raises notifications. Setting false changes just this field,
                // leaves ConfigurationOption as it was and raises nothing.
                if (value)
                    ConfigurationOption = ConfigurationOptions.AnyPosition;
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
                // Works like AllowAnyPosition: true switches the mode and clears AllowAnyPosition,
                // while false only clears this field.
                if (value)
                    ConfigurationOption = ConfigurationOptions.SetInRuntime;
            }
        }


        /// <summary>
        /// True only in Custom mode, where both flags are cleared; its notification comes from the
        /// ConfigurationOption setter, since it has no setter of its own.
        /// </summary>
        public bool IsCustomSetting => !AllowAnyPosition && !SetPositionInRuntime;

        public ConfigurationOptions ConfigurationOption
        {
            get { return _configurationOption; }
            set
            {
                _configurationOption = value;

                // Writes the fields directly rather than the boolean properties, so setting the
                // mode does not call back into this setter.
                switch (value)
                {
                    case ConfigurationOptions.SetInRuntime: _setPositionInRuntime = true; _allowAnyPosition = false; break;
                    case ConfigurationOptions.AnyPosition: _setPositionInRuntime = false; _allowAnyPosition = true; break;
                    case ConfigurationOptions.Custom: _setPositionInRuntime = false; _allowAnyPosition = false; break;
                }

                    // Leg and seat notifications are raised even when those values did not change,
                    // so bindings refresh after a mode switch or after AssignParamValues clears
                    // the legs in place.
                    RaisePropertyChanged("ConfigurationOption");
                    RaisePropertyChanged("IsCustomSetting");
                    RaisePropertyChanged("LeftLegConfiguration");
                    RaisePropertyChanged("RightLegConfiguration");
                    RaisePropertyChanged("SeatPosition");
            }

        }

        public enum ConfigurationOptions
        {
            SetInRuntime, AnyPosition, Custom
        }

        #endregion Properties

        #region Methods

        public override void AssignParamValues(IParam param)
        {
            ParamTelkoConfiguration paramT = param as ParamTelkoConfiguration;

            // For a non-custom source, the current leg objects are cleared in place and the seat
            // set to null instead of being copied.
            if (paramT.AllowAnyPosition || paramT.SetPositionInRuntime)
            {             
                LeftLegConfiguration.FootAngle = null;
                LeftLegConfiguration.FootPosition = null;
                RightLegConfiguration.FootAngle = null;
                RightLegConfiguration.FootPosition = null;
                SeatPosition = null;
            }
            else
            {
                // For a custom source, new leg objects are built so later edits to this param do
                // not reach the source's legs.
                LeftLegConfiguration = new TelkoLegConfiguration(paramT.LeftLegConfiguration);
                RightLegConfiguration = new TelkoLegConfiguration(paramT.RightLegConfiguration);
                SeatPosition = paramT.SeatPosition;
            }
            // Set last so that the flags, IsCustomSetting and the leg and seat notifications all
            // reflect the final state.
            ConfigurationOption = paramT.ConfigurationOption;
        }

        public override IParam Clone()
        {
            // Legs are deep-copied, and the mode fields are set directly so no ConfigurationOption
            // side effects run. Parent is shared.
            return new ParamTelkoConfiguration
            {
                Parent = this.Parent,
                LeftLegConfiguration = new TelkoLegConfiguration(this.LeftLegConfiguration),
                RightLegConfiguration = new TelkoLegConfiguration(this.RightLegConfiguration),
                SeatPosition = this.SeatPosition,
                _allowAnyPosition = this.AllowAnyPosition,
                _setPositionInRuntime = this.SetPositionInRuntime,
                _configurationOption = this.ConfigurationOption
                
            };
        }

        public override List<IParam> GetPresetOptions()
        {
            List<IParam> options = new List<IParam>();

            // Only the two non-custom modes are offered, and their legs keep the null values from
            // the constructor; custom values come from Initialize, AssignParamValues or direct
            // editing.
            options.Add(new ParamTelkoConfiguration() { _allowAnyPosition = true, ConfigurationOption = ConfigurationOptions.AnyPosition });
            options.Add(new ParamTelkoConfiguration() { _setPositionInRuntime = true, ConfigurationOption = ConfigurationOptions.SetInRuntime });

            return options;
        }

        public override void Initialize(XElement xElement)
        {
            // Legs are reset to zero before the mode check, so the keyword modes end up with zero
            // values rather than the nulls that GetPresetOptions and AssignParamValues leave.
            RightLegConfiguration = new TelkoLegConfiguration(0, 0);
            LeftLegConfiguration = new TelkoLegConfiguration(0, 0);

            // Value concatenates all descendant text, so a custom element is recognised by
            // matching neither keyword.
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
            else
            {
                _setPositionInRuntime = false;
                _allowAnyPosition = false;
                _configurationOption = ConfigurationOptions.Custom;
            }
            // Custom mode needs RightLegConfiguration and LeftLegConfiguration elements with
            // FootAngle and FootPosition children, plus a SeatPosition element. If one is missing,
            // Element returns null and the chained access throws NullReferenceException. Empty
            // elements, which Serialize writes for null values, pass their empty text to
            // ParseNullableInt.
            RightLegConfiguration.FootAngle = ParseNullableInt(xElement.Element("RightLegConfiguration").Element("FootAngle").Value);
            RightLegConfiguration.FootPosition = ParseNullableInt(xElement.Element("RightLegConfiguration").Element("FootPosition").Value);
            LeftLegConfiguration.FootAngle = ParseNullableInt(xElement.Element("LeftLegConfiguration").Element("FootAngle").Value);
            LeftLegConfiguration.FootPosition = ParseNullableInt(xElement.Element("LeftLegConfiguration").Element("FootPosition").Value);
            SeatPosition = ParseNullableInt(xElement.Element("SeatPosition").Value);
        }

        public override bool IsParamEqual(IParam param)
        {
            ParamTelkoConfiguration paramT = param as ParamTelkoConfiguration;

            // The mode must match first; this compares the raw flags of this instance with the
            // other param's properties.
            if (this._allowAnyPosition == paramT.AllowAnyPosition && this._setPositionInRuntime == paramT.SetPositionInRuntime)
            {
                // Leg and seat values matter only when both params are custom. Example: two
                // AnyPosition params with different stored leg values are equal, while two custom
                // params that differ only in SeatPosition are not.
                if (IsCustomSetting && paramT.IsCustomSetting)
                {
                    if (this.LeftLegConfiguration.CompareTo(paramT.LeftLegConfiguration) == 0 && this.RightLegConfiguration.CompareTo(paramT.RightLegConfiguration) == 0 && this.SeatPosition == paramT.SeatPosition)
                        return true;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public override bool IsShared => true;

        public override XElement Serialize()
        {
            // IsShared is written on every form, and Personal is added for the runtime and custom
            // modes but not for AllowAnyPosition.
            XElement paramResult = new XElement(SerializationParamName, new XAttribute("IsShared", true));
            if (AllowAnyPosition)
            {
                // This is checked before SetPositionInRuntime, so AllowAnyPosition wins if both
                // flags are set.
                paramResult.Value = "AllowAnyPosition";
            }
            else if (SetPositionInRuntime)
            {
                paramResult.Value = "SetPositionInRuntime";
                paramResult.SetAttributeValue("Personal", true);
            }
            else
            {
                // Null values become empty elements because XElement ignores null content; the
                // element names match those Initialize reads.
                paramResult.Add(new XElement("RightLegConfiguration",
                    new XElement("FootAngle", RightLegConfiguration.FootAngle),
                    new XElement("FootPosition", RightLegConfiguration.FootPosition)
                ));
                paramResult.Add(new XElement("LeftLegConfiguration",
                    new XElement("FootAngle", LeftLegConfiguration.FootAngle),
                    new XElement("FootPosition", LeftLegConfiguration.FootPosition)
                ));
                paramResult.Add(new XElement("SeatPosition", SeatPosition));
                paramResult.SetAttributeValue("Personal", true);
            }

            return paramResult;
        }

        #endregion Methods
    }


    /// <summary>
    /// Mutable nullable values for one leg whose setters raise no change notification, which is why
    /// the owning param re-raises its leg properties itself.
    /// </summary>
    public class TelkoLegConfiguration : ILegConfiguration, IComparable<ILegConfiguration>
    {


        int? _footPosition;


        int? _footAngle;

        /// <summary>
        /// The parameter order is position then angle, the reverse of the assignment order below.
        /// </summary>
        public TelkoLegConfiguration(int? footPosition, int? footAngle)
        {
            FootAngle = footAngle;
            FootPosition = footPosition;
        }

        /// <summary>
        /// Copy constructor that gives each param its own leg objects; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public TelkoLegConfiguration(TelkoLegConfiguration legConfiguration)
        {
            FootAngle = legConfiguration.FootAngle;
            FootPosition = legConfiguration.FootPosition;
        }

        /// <summary>
        /// Works only as an equality test: it returns 0 when both fields match, with null equal to
        /// null, and -1 otherwise. A null argument or a different ILegConfiguration type also gives
        /// -1, so the result gives no ordering.
        /// </summary>
        public int CompareTo(ILegConfiguration other)
        {
            if (other is TelkoLegConfiguration)
            {
                TelkoLegConfiguration legConfiguration = other as TelkoLegConfiguration;
                if (this.FootAngle == legConfiguration.FootAngle && this.FootPosition == legConfiguration.FootPosition)
                    return 0;
            }

            return -1;
        }

        public bool IsAnyValueSet
        {
            get
            {
                // True when at least one of the two values is set.
                if ( FootAngle != null || FootPosition != null)
                    return true;

                return false;
            }
        }

        public bool IsCompleted
        {
            get
            {
                // True only when both angle and position are set; for example, an angle of 10 with
                // no position gives false.
                if (FootAngle != null)
                    if (FootPosition != null)
                        return true;
                return false;
            }
        }


        public int? FootPosition
        {
            get
            {
                return _footPosition;
            }
            set
            {
                _footPosition = value;
            }
        }


        public int? FootAngle
        {
            get
            {
                return _footAngle;
            }
            set
            {
                _footAngle = value;
            }
        }
    }
}
