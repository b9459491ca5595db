/*
 * Heart-rate zone parameter: either one of five named zones or a custom range given by MinHR and
 * MaxHR. In XML a Target element names the zone, and its absence means custom. Min and Max are
 * always written and may be empty. Equality ignores the range for named zones. The setters raise
 * change notifications for the derived IsCustomSettingSelected and IsMinMaxAvailable.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamZoneHR : BaseParam
    {
        private Zones _selectedZone;
        private int? _minHR;
        private int? _maxHR;

        public ParamZoneHR()
        {
        }

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        public override ParamTypes Type => ParamTypes.ZoneHR;

        public bool IsCustomSettingSelected => SelectedZone == Zones.custom;

        /// <summary>
        /// True only when both bounds are set; a single null bound makes it false.
        /// </summary>
        public bool IsMinMaxAvailable => MinHR != null && MaxHR != null;

        public Zones SelectedZone
        {
            get => _selectedZone;
            set
            {
                _selectedZone = value;
                // MinHR and MaxHR are also announced, though their values do not change here, so
                // views showing the bounds refresh when switching to or from custom.
                RaisePropertyChanged(nameof(SelectedZone));
                RaisePropertyChanged(nameof(IsCustomSettingSelected));
                RaisePropertyChanged(nameof(MinHR));
                RaisePropertyChanged(nameof(MaxHR));
            }
        }

        public int? MinHR
        {
            get => _minHR;
            set
            {
                _minHR = value;
                RaisePropertyChanged(nameof(MinHR));
                RaisePropertyChanged(nameof(IsMinMaxAvailable));
            }
        }
        public int? MaxHR
        {
            get => _maxHR;
            set
            {
                _maxHR = value;
                RaisePropertyChanged(nameof(MaxHR));
                RaisePropertyChanged(nameof(IsMinMaxAvailable));
            }
        }

        /// <summary>
        /// param must be a ParamZoneHR; the range is copied even for named zones, where it is
        /// otherwise ignored.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamZoneHR p = param as ParamZoneHR;
            this.SelectedZone = p.SelectedZone;
            this.MinHR = p.MinHR;
            this.MaxHR = p.MaxHR;
        }

        public override IParam Clone()
        {
            return new ParamZoneHR
            {
                Parent = Parent,
                SelectedZone = SelectedZone,
                MinHR = MinHR,
                MaxHR = MaxHR
            };
        }

        /// <summary>
        /// Offers the five named zones with no range and no Parent; custom is not offered, and the
        /// list does not depend on the parent task.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>()
            {
                new ParamZoneHR(){ SelectedZone = Zones.blue, MinHR = null, MaxHR = null },
                new ParamZoneHR(){ SelectedZone = Zones.green, MinHR = null, MaxHR = null, },
                new ParamZoneHR(){ SelectedZone = Zones.yellow, MinHR = null, MaxHR = null},
                new ParamZoneHR(){ SelectedZone = Zones.orange, MinHR = null, MaxHR = null},
                new ParamZoneHR(){ SelectedZone = Zones.red, MinHR = null, MaxHR = null}
            };
        }

        public override void Initialize(XElement xElement)
        {
            if (xElement.Element("Target") != null)
            {
                // StaticHelpers.ParseEnum turns the Target text into a zone.
                SelectedZone = StaticHelpers.ParseEnum<Zones>(xElement.Element("Target").Value);
            }
            else
            {
                SelectedZone = Zones.custom;
            }
            // Min and Max elements must both exist; empty text gives null, and anything else goes
            // through int.Parse, which throws on non-integer text.
            this.MinHR = string.IsNullOrEmpty(xElement.Element("Min").Value) ? (int?)null : int.Parse(xElement.Element("Min").Value);
            this.MaxHR = string.IsNullOrEmpty(xElement.Element("Max").Value) ? (int?)null : int.Parse(xElement.Element("Max").Value);
        }

        public override bool IsParamEqual(IParam param)
        {
            var p = param as ParamZoneHR;
            // For named zones the range is ignored, e.g. two green params with different bounds
            // are equal; for custom both bounds must match, with null equal to null.
            if (p.SelectedZone == SelectedZone)
            {
                if (p.SelectedZone == Zones.custom)
                {
                    return (p.MinHR == MinHR && p.MaxHR == MaxHR);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public override XElement Serialize()
        {
            var xParam = new XElement(SerializationParamName);

            // Target is left out for custom, which is how Initialize recognises a custom zone.
            if (_selectedZone != Zones.custom)
            {
                xParam.Add(new XElement("Target", SelectedZone.ToString()));
            }

            // A null bound makes an empty element, which Initialize reads back as null, e.g.
            // custom 60..null round-trips with MaxHR null.
            xParam.Add(new XElement("Min", MinHR));
            xParam.Add(new XElement("Max", MaxHR));

            return xParam;
        }

        public enum Zones
        {
            blue,
            green,
            yellow,
            orange,
            red,
            custom,

            /// <summary>
            /// Alias with the same numeric value as yellow, so Moderate and yellow compare equal.
            /// </summary>
            Moderate = yellow,
        }
    }
}
