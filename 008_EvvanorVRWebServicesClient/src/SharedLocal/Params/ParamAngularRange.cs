/*
 * Holds an angular min/max pair as a parameter that can be loaded from XML, saved back, cloned,
 * compared and offered as a preset. Initialize reads only Min and Max, then sets fixed bounds of
 * -180 to 180 and the degree unit on the Range. Serialize therefore writes only the two limits.
 * Changes to Range are announced through RaisePropertyChanged.
 */
using Evvanor.VR.WebServicesClient.SharedLocal.Params.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamAngularRange : BaseParam
    {
        #region Constructor
        private const string Unit = "°";

        public Range Range { get; private set; } = new Range();
        #endregion Constructor

        /// <summary>
        /// False when there is no parent; otherwise it follows the parent control mode's horizontal
        /// reversal flag.
        /// </summary>
        public bool IsReversed => Parent?.ControlMode.IsHorizontalReversed ?? false;

        public override ParamTypes Type => ParamTypes.AngularRange;

        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        public string ImgPath
        {
            get
            {
                if (Parent == null)
                    return string.Empty;

                // Builds a separate server ControlMode from the parent's id only to read its logo
                // path; without a parent the getter returns before building it.
                return new Server.ControlMode(Parent.ControlModeId, null, Evvanor.Common.Utility.Variants.ENG, "").LogoPath;
            }
        }

        #region Methods (private)

        /// <summary>
        /// Lower bound copied into Range.MinRange by Initialize and by the preset; it returns -180
        /// but reads Parent first, so it needs a parent.
        /// </summary>
        private double MinRange
        {
            get 
            {
                var controlMode = Parent.ControlModeId;
                return -180;
            }
        }

        private double MaxRange
        {
            get 
            {
                var controlMode = Parent.ControlModeId;
                return 180;
            }
        }

        #endregion Methods (private)

        #region Methods (public)

        public override void AssignParamValues(IParam param)
        {
            var angle = param as ParamAngularRange;
            // The source must be a ParamAngularRange, because the cast result is dereferenced; the
            // stored Range is whatever the source Range's Clone returns.
            Range = (Range)angle.Range.Clone();
            RaisePropertyChanged(nameof(Range));
        }

        public override IParam Clone()
        {
            return new ParamAngularRange
            {
                Range = (Range)this.Range.Clone(),
                Parent = Parent
            };
        }

        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>()
            {
                new ParamAngularRange
                {
                    Range = new Range{Min= -180,Max=180,MinRange=MinRange,MaxRange = MaxRange,Unit=Unit},
                    Parent=Parent
                },
            };
        }
        public override void Initialize(XElement xElement)
        {
            // The explicit XElement-to-double conversion throws if either element is absent; the
            // bounds and the unit are then set from the fixed values, not read from XML.
            Range.Min = (double)xElement.Element("Min");
            Range.Max = (double)xElement.Element("Max");
            Range.MinRange = MinRange;
            Range.MaxRange = MaxRange;
            Range.Unit = Unit;
            RaisePropertyChanged(nameof(Range));
        }

        public override bool IsParamEqual(IParam param)
        {
            return (param as ParamAngularRange).Range.Equals(Range);
        }
        /// <summary>
        /// Writes only the limits, since Initialize restores MinRange, MaxRange and Unit itself.
        /// </summary>
        public override XElement Serialize()
        {
            return new XElement(SerializationParamName,
                new XElement("Min", Range.Min),
                new XElement("Max", Range.Max));
        }
        #endregion Methods (public)
    }
}
