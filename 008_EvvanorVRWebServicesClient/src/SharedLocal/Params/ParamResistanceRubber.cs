/*
 * Holds an integer resistance-rubber level as a shared parameter. Initialize reads the level from
 * XML text and Serialize writes it back with an IsShared attribute. Setting Value raises a change
 * notification, and equality, copying and cloning all work through that single number.
 * GetPresetOptions offers the selectable levels, chosen by the hardware type of Parent.
 */
namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Evvanor.VR.WebServicesClient.Server;

    public class ParamResistanceRubber:BaseParam
    {
        private int _value;

        public override bool IsParamEqual(IParam param)
        {
            // Equality looks only at Value, so two instances with different Parent objects still
            // compare as equal.
            if ((param as ParamResistanceRubber).Value == Value)
                return true;
            return false;
        }

        public override void AssignParamValues(IParam param)
        {
            // Only Value is copied, so this instance keeps its own Parent, and the setter raises a
            // change notification here.
            var p = param as ParamResistanceRubber;
            Value = p.Value;
        }

        public override IParam Clone()
        {
            // The clone shares the same Parent reference. Its Value is set through the setter, so
            // the notification fires on the new instance.
            return new ParamResistanceRubber
            {
                Parent = Parent,
                Value = Value
            };
        }

        public override ParamTypes Type
        {
            get { return ParamTypes.ResistanceRubber; }
        }

        public override ParamTileSize TileSize
        {
            get { return ParamTileSize.Width2Height1; }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // The event is raised after the field is stored, so handlers read the new level.
                // It is raised even when the value has not changed.
                RaisePropertyChanged("Value");
            }
        }

        public override void Initialize(XElement xElement)
        {
            // Convert.ToInt16 parses the element text, so a stored level must fit the short range
            // even though Value is an int. For example, "3" gives 3, while text that is not a
            // number throws FormatException.
            Value = System.Convert.ToInt16(xElement.Value);
        }

        public override bool IsShared => true;

        public override XElement Serialize()
        {
            // The level is written as the element's text and the IsShared attribute is always
            // true. Initialize reads only the text, so the attribute is ignored on load.
            return new XElement(SerializationParamName, Value, new XAttribute("IsShared", true));
        }

        public override List<IParam> GetPresetOptions()
        {
            var listOfPresetConfigurations = new List<IParam>();

            // Without a Parent there is no hardware type to check, so the list comes back empty.
            if (Parent != null)
            {
                switch (Parent.HardwareType)
                {
                    // These hardware types get no presets. Any hardware type not listed in the
                    // switch also falls through with an empty list.
                    case HardwareType.VectisForce_Left:
                    case HardwareType.VectisForce_Right:
                    case HardwareType.JupiterAngle:
                    case HardwareType.JupiterForce:
                    case HardwareType.IStander:
                    case HardwareType.ActiveLife:
                    case HardwareType.VectisV2Force_Left:
                    case HardwareType.VectisV2Force_Right:
                    case HardwareType.VectisLegsForce_Left:
                    case HardwareType.VectisLegsForce_Right:
                    case HardwareType.VectisMiniV2Force_Left:
                    case HardwareType.VectisMiniV2Force_Right:
                        break;
                    case HardwareType.Cubito_SagittalPlaneLeft:
                    case HardwareType.Cubito_SagittalPlaneRight:
                    case HardwareType.Cubito_FrontalPlaneLeft:
                    case HardwareType.Cubito_FrontalPlaneRight:
                    case HardwareType.Cubito_RollLeft:
                    case HardwareType.Cubito_RollRight:
                        // Cubito planes offer levels 1 to 3. Preset instances are created without
                        // a Parent.
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 1 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 2 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 3 });
                        break;
                    case HardwareType.VectisLegsAngle_Left:
                    case HardwareType.VectisLegsAngle_Right:
                    case HardwareType.VectisAngle_Left:
                    case HardwareType.VectisAngle_Right:
                    case HardwareType.VectisV2Angle_Left:
                    case HardwareType.VectisV2Angle_Right:

                        // Vectis angle variants offer five levels, 1 to 5.
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 1 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 2 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 3 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 4 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 5 });
                        break;
                    case HardwareType.VectisMini_Left:
                    case HardwareType.VectisMini_Right:
                    case HardwareType.Telko:
                    case HardwareType.VentriAngle:
                    case HardwareType.VectisMiniV2Angle_Left:
                    case HardwareType.VectisMiniV2Angle_Right:
                    case HardwareType.TelkoV2:
                        // These types offer the widest range, with eight levels from 1 to 8.
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 1 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 2 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 3 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 4 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 5 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 6 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 7 });
                        listOfPresetConfigurations.Add(new ParamResistanceRubber { Value = 8 });
                        break;
                }
                
            }
             // The caller always gets a list, which may be empty, and never null.
             return listOfPresetConfigurations;
        }
    }
}
