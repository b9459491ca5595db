/*
 * Parameter holding one sub control mode id, stored in XML as the element's integer text and shown
 * through a logo path derived from that id. GetPresetOptions offers a fixed set of sub mode ids
 * that depends on the parent task's control mode id. Equality, assignment and cloning all work on
 * that single id, and Clone shares Parent by reference.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamSubControlMode : BaseParam
    {
        /// <summary>
        /// Backing field for ControlModeID; written through the property so the logo path
        /// notification fires.
        /// </summary>
        private int _controlModeID;

        /// <summary>
        /// Equal when both ids match; param must be a ParamSubControlMode.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            var p = param as ParamSubControlMode;
            return p.ControlModeID == this.ControlModeID;
        }

        public override void AssignParamValues(IParam param)
        {
            var p = param as ParamSubControlMode;
            this.ControlModeID = p.ControlModeID;
        }

        public override IParam Clone()
        {
            return new ParamSubControlMode
            {
                ControlModeID = ControlModeID,
                Parent = Parent
            };
        }

        public override ParamTypes Type => ParamTypes.SubControlMode;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        /// <summary>
        /// Recomputed on every read from ControlModeID.
        /// </summary>
        public string ControlModePath => PathProvider.GetControlModeLogoPath(ControlModeID, Variants.v2);

        public int ControlModeID
        {
            get => _controlModeID;
            // Only ControlModePath is announced, so a view bound to ControlModeID itself gets no
            // notification from this setter.
            set { _controlModeID = value; RaisePropertyChanged(nameof(ControlModePath)); }
        }

        public override void Initialize(XElement xElement)
        {
            // Convert.ToInt32 throws FormatException when the text is empty or not an integer.
            this.ControlModeID = System.Convert.ToInt32(xElement.Value);
        }

        public override XElement Serialize()
        {
            // Writes the id as the element text, which is the form Initialize parses.
            return new XElement(SerializationParamName, this.ControlModeID);
        }

        public override List<IParam> GetPresetOptions()
        {
            List<IParam> presets = new List<IParam>();
            // Without a Parent there is no control mode to key on, so the list is empty.
            if (Parent == null) return presets;
            // Each parent control mode id maps to its own list; any id not listed, such as 0,
            // yields an empty list. Presets are created without a Parent.
            switch (Parent.ControlModeId)
            {
                case 55:
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 56 });
                        break;
                    }
                case 52:
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 53 });
                        break;
                    }
                case 5:
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 6 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 8 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 9 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 10 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 16 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 83 });
                        break;
                    }
                case 154:
                    // Pulmotrainer
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 153 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 10 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 87 });
                        break;
                    }
                case 1:
                case 2:
                case 178:
                case 179:
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 6 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 10 });
                        break;
                    }
                case 3:
                case 4:
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 153 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 10 });
                        break;
                    }
                case 7:
                case 128:
                    {
                        presets.Add(new ParamSubControlMode { ControlModeID = 6 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 8 });
                        presets.Add(new ParamSubControlMode { ControlModeID = 10 });
                        break;
                    }
            }


            return presets;
        }
    }
}
