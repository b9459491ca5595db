/*
 * Holds a direction value, "Up" or "Down" in the presets, plus an optional name read from the XML
 * "type" attribute that becomes part of Id. The name, or the Type name when none is stored, drives
 * Id, equality and the shared check. The shared check looks for a parameter with the same Id in
 * the configuration task of the grandparent's required device. DirectionName turns the raw value
 * into a lower-case movement label chosen by the parent's ControlModeId.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamDirection : BaseParam
    {
        private string _value;
        private string _nameId;

        #region Base Param
        /// <summary>
        /// With no stored name, NameId falls back to the Type name, so Id is "DirectionDirection".
        /// With type="Second" it is "DirectionSecond".
        /// </summary>
        public override string Id => Type.ToString() + NameId;
        /// <summary>
        /// Compares NameId rather than the raw field, so a null name and an empty one count as the
        /// same. The argument must be a ParamDirection.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            var p = param as ParamDirection;
            
            if ((p.Value == Value) 
                && (p.NameId == NameId))
                return true;           
            return false;
        }

        public override void AssignParamValues(IParam param)
        {
            ParamDirection paramDirection = param as ParamDirection;
            Value = paramDirection.Value;
            // Reads NameId, not the source's field. A source with no name therefore gives this
            // instance the Type name in _nameId, which Serialize then writes as a type attribute;
            // Clone behaves the same way.
            _nameId = paramDirection.NameId;
        }

        public override IParam Clone()
        {
            return new ParamDirection()
            {
                Parent = Parent,
                Value = Value,
                _nameId = NameId
            };
        }

        public override ParamTypes Type => ParamTypes.Direction;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
        public override string NameId
        {
            get
            {
                if (!string.IsNullOrEmpty(_nameId))
                    return _nameId;

                return Type.ToString();
            }
        }

        public override bool IsShared
        {
            get
            {
                // Needs both Parent and its Parent. A config task id of 0 is treated as having no
                // configuration task, so the parameter is not shared.
                if (Parent == null) return false;
                if (Parent.Parent == null) return false;
                int configTaskId = Parent.Parent.DeviceRequired.GetConfigTaskId();
                if(configTaskId == 0)
                {
                    return false;
                }

                // A new TherapeuticTask is constructed on every read. The parameter counts as
                // shared when that task lists a parameter with the same Id, so NameId has to match
                // there as well.
                var taskConfigTask = new TherapeuticTask(Parent.Parent, configTaskId);
                return taskConfigTask.Parameters.Any((e) => e.Id == Id);
            }
        }

        public override void Initialize(XElement xElement)
        {
            Value = xElement.Value;
            // The explicit string conversion gives null when the attribute is absent, leaving
            // NameId on its Type-name fallback.
            _nameId = (string)xElement.Attribute("type");
        }

        public override XElement Serialize()
        {
            var serializedValue = new XElement(SerializationParamName, Value);
            // The type attribute is written only for a stored name, so a nameless parameter
            // round-trips without one. The IsShared check below runs the config-task lookup during
            // every serialization.
            if (!string.IsNullOrEmpty(_nameId))
            {
                serializedValue.Add(new XAttribute("type", _nameId));
            }
            if(IsShared)
            {
                serializedValue.Add(new XAttribute("IsShared", true));
            }
            return serializedValue;
        }
        public override List<IParam> GetPresetOptions()
        {
            var presetParams = new List<IParam>();
            presetParams.Add(new ParamDirection()
            {
                Value = Directions.Up.ToString(),
                Parent = Parent
            });
            presetParams.Add(new ParamDirection()
            {
                Value = Directions.Down.ToString(),
                Parent = Parent
            });
            // Presets take this instance's name, so their Id matches the parameter being edited.
            foreach (var param in presetParams)
                ((ParamDirection)param)._nameId = _nameId;
            return presetParams;
        }

        public string LogoPath { get { return ""; } }
        public string DirectionName
        {
            get
            {
                // Without a Parent the label is empty, consistent with IsShowingDirection being
                // false.
                if (Parent != null)
                {
                    // Only the exact "Up" string takes this first switch; "Down", null or any
                    // other value goes to the second. For example, ControlModeId 99 gives
                    // "supination" for Up and "pronation" otherwise. An unlisted id gives "up" or
                    // "down".
                    if (Value == Directions.Up.ToString())
                    {
                        switch (Parent.ControlModeId)
                        {
                            case 73:
                            case 74: return Directions.Abduction.ToString().ToLower();
                            case 75:
                            case 76: return Directions.Flexion.ToString().ToLower();
                            case 111:
                            case 112: return Directions.OutwardRotation.ToString().ToLower();
                            case 79:
                            case 80: return Directions.Abduction.ToString().ToLower();
                            case 52:
                            case 55:
                            case 81:
                            case 82:
                            case 233:
                            case 234: return Directions.Extension.ToString().ToLower();
                            case 117:
                            case 118:
                            case 119: return Directions.Extension.ToString().ToLower();
                            case 113:
                            case 114: return Directions.OutwardRotation.ToString().ToLower();
                            case 99:
                            case 102: return Directions.Supination.ToString().ToLower();
                            case 53:
                            case 56: return Directions.RadialDeviation.ToString().ToLower();
                            default: return Directions.Up.ToString().ToLower();
                        }
                    }

                    // Each case gives the opposite movement of the same id in the switch above,
                    // such as adduction for abduction, flexion for extension and inward for
                    // outward rotation.
                    switch (Parent.ControlModeId)
                    {
                        case 73:
                        case 74: return Directions.Adduction.ToString().ToLower();
                        case 75:
                        case 76: return Directions.Extension.ToString().ToLower();
                        case 111:
                        case 112: return Directions.InwardRotation.ToString().ToLower();
                        case 79:
                        case 80: return Directions.Adduction.ToString().ToLower();
                        case 52:
                        case 55:
                        case 81:
                        case 82:
                        case 233:
                        case 234: return Directions.Flexion.ToString().ToLower();
                        case 117:
                        case 118:
                        case 119: return Directions.Flexion.ToString().ToLower();
                        case 113:
                        case 114: return Directions.InwardRotation.ToString().ToLower();
                        case 99:
                        case 102: return Directions.Pronation.ToString().ToLower();
                        case 53:
                        case 56: return Directions.UlnarDeviation.ToString().ToLower();
                        default: return Directions.Down.ToString().ToLower();
                    }
                }
                return string.Empty;
            }
        }

        public bool IsShowingDirection { get { return Parent != null; } }

        #endregion
    }
}
