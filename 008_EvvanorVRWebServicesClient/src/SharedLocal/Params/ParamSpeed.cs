/*
 * ParamSpeed holds one speed setting in three alternative forms: an automatic value limited by the
 * task, a speed driven by movement within a range, and a speed driven by position. Subtype picks
 * the live form. Initialize reads the "type" attribute and then fills only the matching member.
 * Serialize writes that attribute plus only the matching content. AssignParamValues and
 * IsParamEqual also touch only the active member, while Clone copies all three. The automatic
 * subtype stands in for a Percent element of type playerSpeed, so hashing and
 * RepresentMeAsMyPredecessor rewrite it into that form. GetPresetOptions builds candidate presets
 * for each subtype from the parent task's id, hardware type and control mode.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Evvanor.VR.WebServicesClient.Server;
using GalaSoft.MvvmLight;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamSpeed : BaseParam
    {
        /// <summary>
        /// XML attribute that carries the subtype name. ExtractSubtype reads it and Serialize
        /// writes it, so reading and writing stay matched.
        /// </summary>
        private static string SubtypeXAttributeName = "type";

        private SpeedValueLimitedByTask _speedAutomaticValue;
        /// <summary>
        /// Defaults to automatic. GetAutomatic relies on this: it never sets Subtype, yet its
        /// presets come out automatic.
        /// </summary>
        private SpeedControlSubtypes _subtype = SpeedControlSubtypes.automatic;

        /// <summary>
        /// All three members are created up front, so code for any subtype can dereference them
        /// whatever the current Subtype is. Initialize and AssignParamValues change the movement
        /// and position objects in place rather than replacing them.
        /// </summary>
        public ParamSpeed()
        {
            SpeedAutomaticValue = new SpeedValueLimitedByTask();
            SpeedControlledByMovement = new SpeedControlledByMovement();
            SpeedControlledByPosition = new SpeedControlledByPosition();
        }

        public override string NameId
        {
            get
            {
                // A task on TreadmillWebcam hardware gets its own name id. With no Parent, the
                // base id is used.
                if (Parent?.HardwareType == HardwareType.TreadmillWebcam)
                {
                    return "paramSpeedForTreadmill";
                }
                else
                {
                    return base.NameId;
                }
            }
        }

        /// <summary>
        /// True only for the automatic subtype, via CheckIsReplacingSomeParameter.
        /// </summary>
        public override bool IsReplacingSomeParameter => CheckIsReplacingSomeParameter(Subtype);

        public override ParamTypes Type => ParamTypes.Speed;

        public override ParamTileSize TileSize => ParamTileSize.Width4Height2;

        /// <summary>
        /// Text id that describes the current subtype. Automatic has a separate treadmill-webcam
        /// variant. An enum value outside the three named cases throws.
        /// </summary>
        public string SubtypeDescTextId
        {
            get
            {
                switch (Subtype)
                {
                    case SpeedControlSubtypes.automatic:
                        if (Parent?.HardwareType == HardwareType.TreadmillWebcam)
                        {
                            return "relativelyToTreadmillSpeedParamSpeedDescId";
                        }
                        else
                        {
                            return "automaticParamSpeedSubtypeDescTextId";
                        }
                    case SpeedControlSubtypes.movement:
                        return "movementParamSpeedSubtypeDescTextId";
                    case SpeedControlSubtypes.position:
                        return "positionParamSpeedSubtypeDescTextId";
                    default:
                        throw new ArgumentException("Subtype is not supported!");
                }
            }
        }

        public SpeedControlSubtypes Subtype
        {
            get
            {
                return _subtype;
            }
            set
            {
                _subtype = value;
                RaisePropertyChanged("Subtype");
                // SubtypeDescTextId is derived from Subtype, so bound views are told it changed
                // too.
                RaisePropertyChanged("SubtypeDescTextId");
            }
        }

        public SpeedValueLimitedByTask SpeedAutomaticValue
        {
            get
            {
                return _speedAutomaticValue;
            }
            set
            {
                _speedAutomaticValue = value;
                RaisePropertyChanged("SpeedAutomaticValue");
            }
        }

        public SpeedControlledByMovement SpeedControlledByMovement { get; protected set; }

        public SpeedControlledByPosition SpeedControlledByPosition { get; protected set; }

        /// <summary>
        /// Works straight from XML, without building an instance. For automatic it returns only the
        /// Percent form: an element whose text is 75 gives "Percent=75;". For other subtypes it
        /// appends the subtype name to the standard string, for example "...Subtype=movement;".
        /// </summary>
        public static string GetStringForHashEvaluationForSingleParam(XElement xelem)
        {
            var subtype = ExtractSubtype(xelem);
            if (CheckIsReplacingSomeParameter(subtype)) return GetStringForHashEvaluationAsMyPredecessor(xelem);

            var stringForSubtype = $"Subtype={subtype};";
            return StandardGetStringForHashEvaluation(xelem) + stringForSubtype;
        }
        /// <summary>
        /// For automatic, builds a Percent element with type playerSpeed that carries the same text
        /// as xelem. Movement and position elements are returned as the same instance, unchanged.
        /// </summary>
        public static XElement RepresentMeAsMyPredecessor(XElement xelem)
        {
            var subtype = ExtractSubtype(xelem);
            if (CheckIsReplacingSomeParameter(subtype)) return new XElement("Percent", new XAttribute("type", "playerSpeed"), xelem.Value);

            return xelem;
        }

        /// <summary>
        /// param must be a ParamSpeed. For any other type the as-cast gives null, and reading
        /// pspd.Subtype then throws.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamSpeed pspd = param as ParamSpeed;
            // Subtype is copied first so that the switch below picks the source's form. Members of
            // the other subtypes keep their previous contents.
            Subtype = pspd.Subtype;

            switch (Subtype)
            {
                case SpeedControlSubtypes.automatic:
                    SpeedAutomaticValue.AssignValues(pspd.SpeedAutomaticValue);
                    break;
                case SpeedControlSubtypes.movement:
                    SpeedControlledByMovement.AssignValues(pspd.SpeedControlledByMovement);
                    break;
                case SpeedControlSubtypes.position:
                    SpeedControlledByPosition.AssignValues(pspd.SpeedControlledByPosition);
                    break;
                default:
                    throw new ArgumentException("Subtype is not supported!");
            }
        }

        /// <summary>
        /// Parent is shared by reference, not copied. The three subtype members are deep-copied
        /// through their own Clone methods, including the inactive ones.
        /// </summary>
        public override IParam Clone()
        {
            var newParamSpeed = new ParamSpeed()
            {
                Parent = Parent,
                Subtype = Subtype,
                SpeedAutomaticValue = SpeedAutomaticValue.Clone() as SpeedValueLimitedByTask,
                SpeedControlledByMovement = SpeedControlledByMovement.Clone(),
                SpeedControlledByPosition = SpeedControlledByPosition.Clone()
            };
            return newParamSpeed;
        }

        /// <summary>
        /// Two instances are equal when both are ParamSpeed, have the same Subtype and have equal
        /// active members. Data in inactive members is ignored, so instances that differ only there
        /// compare equal.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            bool CompareContent(SpeedControlSubtypes subtype, ParamSpeed other)
            {
                switch (subtype)
                {
                    case SpeedControlSubtypes.automatic:
                        return SpeedAutomaticValue.IsEqual(other.SpeedAutomaticValue);
                    case SpeedControlSubtypes.movement:
                        return SpeedControlledByMovement.IsEqual(other.SpeedControlledByMovement);
                    case SpeedControlSubtypes.position:
                        return SpeedControlledByPosition.IsEqual(other.SpeedControlledByPosition);
                    default:
                        throw new ArgumentException("Subtype is not supported!");
                }
            }

            var pspd = param as ParamSpeed;
            if (pspd == null) return false;

            if (Subtype != pspd.Subtype) return false;

            return CompareContent(Subtype, pspd);
        }

        public override void Initialize(XElement xElement)
        {
            void SetContent(SpeedControlSubtypes subtype)
            {
                switch (subtype)
                {
                    case SpeedControlSubtypes.automatic:
                        // Automatic content is the element's own text, cast to double. Parent must
                        // be set, because its Id bounds the value. Unlike the other two forms,
                        // this replaces SpeedAutomaticValue with a new object.
                        SpeedAutomaticValue = new SpeedValueLimitedByTask(Parent.Id, (double)xElement);
                        break;
                    case SpeedControlSubtypes.movement:
                        SpeedControlledByMovement.Initialize(xElement, Parent);
                        break;
                    case SpeedControlSubtypes.position:
                        SpeedControlledByPosition.Initialize(xElement, Parent);
                        break;
                    default:
                        throw new ArgumentException("Subtype is not supported!");
                }
            }

            // The subtype must be known before the content is read, because each subtype stores a
            // different XML shape.
            Subtype = ExtractSubtype(xElement);
            SetContent(Subtype);
        }

        /// <summary>
        /// Output is an element named SerializationParamName with a type attribute set to the enum
        /// name. Automatic writes only its number: a value of 100 gives type="automatic" with text
        /// 100. Movement and position write child elements.
        /// </summary>
        public override XElement Serialize()
        {
            object SerializeContent(SpeedControlSubtypes subtype)
            {
                switch (subtype)
                {
                    case SpeedControlSubtypes.automatic:
                        return SpeedAutomaticValue.Value;
                    case SpeedControlSubtypes.movement:
                        return SpeedControlledByMovement.SerializeAsContent();
                    case SpeedControlSubtypes.position:
                        return SpeedControlledByPosition.SerializeAsContent();
                    default:
                        throw new ArgumentException("Subtype is not supported!");
                }
            }

            return new XElement(SerializationParamName,
                new XAttribute(SubtypeXAttributeName, Subtype.ToString()), SerializeContent(Subtype));
        }

        public override List<IParam> GetPresetOptions()
        {
            // Without a parent task there is no id, hardware or control mode to pick presets from.
            if (Parent == null) return new List<IParam>();

            List<ParamSpeed> presetsLeft = GetPresetForAutomaticSpeedControl();
            List<ParamSpeed> presetsMiddle = GetPresetForSpeedControlledByMovement();
            List<ParamSpeed> presetsRight = GetPresetForSpeedControlledByPosition();

            // Presets are listed automatic first, then movement, then position.
            List<IParam> presets = new List<IParam>();
            presets.AddRange(presetsLeft);
            presets.AddRange(presetsMiddle);
            presets.AddRange(presetsRight);

            return presets;
        }

        /// <summary>
        /// Presets built here get no Parent. Only the task id is passed on, so the value can be
        /// limited by that task.
        /// </summary>
        private static ParamSpeed GetAutomatic(int parentId, double value)
        {
            var paramSpeed = new ParamSpeed()
            {
                SpeedAutomaticValue = new SpeedValueLimitedByTask(parentId, value)
            };
            return paramSpeed;
        }

        private static ParamSpeed GetMovement(int controlModeId, TherapeuticTask parent, double min, double max, double maxSpeed)
        {
            var paramSpeed = new ParamSpeed()
            {
                Subtype = SpeedControlSubtypes.movement,
                SpeedControlledByMovement = new SpeedControlledByMovement(controlModeId, parent, min, max, maxSpeed)
            };
            return paramSpeed;
        }

        private static ParamSpeed GetPosition(int controlModeId, TherapeuticTask parent, double positionValue, double maxSpeed)
        {
            var paramSpeed = new ParamSpeed()
            {
                Subtype = SpeedControlSubtypes.position,
                SpeedControlledByPosition = new SpeedControlledByPosition(controlModeId, parent, positionValue, maxSpeed)
            };
            return paramSpeed;
        }

        /// <summary>
        /// Automatic is the only subtype that maps onto the Percent form.
        /// </summary>
        private static bool CheckIsReplacingSomeParameter(SpeedControlSubtypes subtype)
        {
            return subtype == SpeedControlSubtypes.automatic;
        }

        private static string GetStringForHashEvaluationAsMyPredecessor(XElement xelem)
        {
            return "Percent=" + xelem.Value + ";";
        }

        private static SpeedControlSubtypes ExtractSubtype(XElement xElement)
        {
            SpeedControlSubtypes subtype;
            // The attribute must be present; if it is missing, Attribute returns null and .Value
            // throws. The parse is case-sensitive. A numeric string parses even when it matches no
            // member, and the switches elsewhere then reach their default and throw.
            var result = Enum.TryParse(xElement.Attribute(SubtypeXAttributeName).Value, out subtype);
            if (!result) throw new ArgumentException("Subtype is not supported!");

            return subtype;
        }

        private List<ParamSpeed> GetPresetForAutomaticSpeedControl()
        {
            List<ParamSpeed> presets = new List<ParamSpeed>();

            // Id is read as an int here, so this is null only when Parent is null.
            if (Parent?.Id == null) return presets;

            switch (Parent.Id)
            {
                case 152:
                    switch (Parent.HardwareType)
                    {
                        // Task 152 on Telko or TelkoV2 gets no automatic presets. That combination
                        // receives three position presets in GetPresetForSpeedControlledByPosition
                        // instead.
                        case HardwareType.Telko:
                        case HardwareType.TelkoV2:
                            break;
                        default:
                            presets.Add(GetAutomatic(Parent.Id, 50));
                            presets.Add(GetAutomatic(Parent.Id, 75));
                            presets.Add(GetAutomatic(Parent.Id, 100));
                            presets.Add(GetAutomatic(Parent.Id, 125));
                            presets.Add(GetAutomatic(Parent.Id, 150));
                            presets.Add(GetAutomatic(Parent.Id, 175));
                            presets.Add(GetAutomatic(Parent.Id, 200));
                            break;
                    }
                    break;
                case 165:
                    presets.Add(GetAutomatic(Parent.Id, 30));
                    presets.Add(GetAutomatic(Parent.Id, 50));
                    presets.Add(GetAutomatic(Parent.Id, 75));
                    presets.Add(GetAutomatic(Parent.Id, 100));
                    presets.Add(GetAutomatic(Parent.Id, 125));
                    presets.Add(GetAutomatic(Parent.Id, 150));
                    presets.Add(GetAutomatic(Parent.Id, 200));
                    break;
                case 136:
                case 171:
                    presets.Add(GetAutomatic(Parent.Id, 100));
                    presets.Add(GetAutomatic(Parent.Id, 150));
                    presets.Add(GetAutomatic(Parent.Id, 200));
                    break;
                default:
                    presets.Add(GetAutomatic(Parent.Id, 20));
                    presets.Add(GetAutomatic(Parent.Id, 30));
                    presets.Add(GetAutomatic(Parent.Id, 40));
                    presets.Add(GetAutomatic(Parent.Id, 50));
                    presets.Add(GetAutomatic(Parent.Id, 75));
                    presets.Add(GetAutomatic(Parent.Id, 90));
                    presets.Add(GetAutomatic(Parent.Id, 100));
                    presets.Add(GetAutomatic(Parent.Id, 110));
                    presets.Add(GetAutomatic(Parent.Id, 125));
                    presets.Add(GetAutomatic(Parent.Id, 150));
                    presets.Add(GetAutomatic(Parent.Id, 175));
                    presets.Add(GetAutomatic(Parent.Id, 200));
                    break;
            }

            // Drops any preset whose value its SpeedValueLimitedByTask marks as out of range for
            // the task id it was built with. The surviving list can be shorter than the case above
            // it, or empty.
            presets.RemoveAll(preset => preset.SpeedAutomaticValue.IsOutOfRange);

            return presets;
        }

        private List<ParamSpeed> GetPresetForSpeedControlledByMovement()
        {
            if (Parent == null) return new List<ParamSpeed>();

            List<ParamSpeed> presets = new List<ParamSpeed>();
            // Only the camera-style hardware types listed here and XCogni get movement presets.
            // Any other hardware leaves the list empty.
            switch (Parent.HardwareType)
            {
                case HardwareType.KinectOne:
                case HardwareType.WebCam:
                case HardwareType.Kinect4A:
                case HardwareType.Zed:
                case HardwareType.WebcamPose:
                    presets.Add(GetMovement(5, Parent, 20.0, 80.0, 100.0));
                    presets.Add(GetMovement(7, Parent, 5.0, 30.0, 100.0));
                    presets.Add(GetMovement(11, Parent, 20.0, 80.0, 100.0));
                    presets.Add(GetMovement(66, Parent, 20.0, 80.0, 100.0));
                    presets.Add(GetMovement(128, Parent, 0.0, 20.0, 100.0));
                    presets.Add(GetMovement(154, Parent, 20.0, 80.0, 100.0));
                    presets.Add(GetMovement(178, Parent, 20.0, 80.0, 100.0));
                    presets.Add(GetMovement(179, Parent, 20.0, 80.0, 100.0));
                    break;
                case HardwareType.XCogni:
                    // On XCogni the preset depends on the parent's control mode: 161 leads to 208
                    // and 162 leads to 209. Any other mode adds nothing.
                    switch (Parent.ControlModeId)
                    {
                        case 161:
                            presets.Add(GetMovement(208, Parent, 0.0, 40.0, 100.0));
                            break;
                        case 162:
                            presets.Add(GetMovement(209, Parent, 0.0, 40.0, 100.0));
                            break;
                    }
                    break;
            }

            // A preset that repeats the parent's own control mode is dropped.
            presets.RemoveAll(preset => preset.SpeedControlledByMovement.ControlModeId == Parent.ControlModeId);

            // Parent.ControlMode must be non-null. When the parent's mode is upper, every upper
            // preset is removed, and likewise for lower, so only presets on the other side remain.
            if (Parent.ControlMode.IsUpper)
            {
                presets.RemoveAll(preset => preset.SpeedControlledByMovement.ControlModeInfo.IsUpper);
            }
            if (Parent.ControlMode.IsLower)
            {
                presets.RemoveAll(preset => preset.SpeedControlledByMovement.ControlModeInfo.IsLower);
            }
            return presets;
        }

        private List<ParamSpeed> GetPresetForSpeedControlledByPosition()
        {
            if (Parent == null) return new List<ParamSpeed>();

            List<ParamSpeed> presets = new List<ParamSpeed>();
            // Set only in the Telko/TelkoV2 branch for task 152. It makes the filtering below be
            // skipped.
            bool exceptionCase = false;
            switch (Parent.HardwareType)
            {
                case HardwareType.KinectOne:
                case HardwareType.WebCam:
                case HardwareType.Kinect4A:
                case HardwareType.Zed:
                case HardwareType.WebcamPose:
                    presets.Add(GetPosition(5, Parent, 80.0, 100.0));
                    presets.Add(GetPosition(7, Parent, 30.0, 100.0));
                    presets.Add(GetPosition(11, Parent, 80.0, 100.0));
                    presets.Add(GetPosition(66, Parent, 80.0, 100.0));
                    presets.Add(GetPosition(128, Parent, 20.0, 100.0));
                    presets.Add(GetPosition(154, Parent, 80.0, 100.0));
                    presets.Add(GetPosition(178, Parent, 80.0, 100.0));
                    presets.Add(GetPosition(179, Parent, 80.0, 100.0));
                    break;
                case HardwareType.XCogni:
                    switch (Parent.ControlModeId)
                    {
                        case 161:
                            presets.Add(GetPosition(208, Parent, 40.0, 100.0));
                            break;
                        case 162:
                            presets.Add(GetPosition(209, Parent, 40.0, 100.0));
                            break;
                    }
                    break;
                case HardwareType.Telko:
                case HardwareType.TelkoV2:
                    // The three presets share control mode 125 and differ only in position value:
                    // 25, 50 and 75.
                    if (Parent.Id == 152)
                    {
                        presets.Add(GetPosition(125, Parent, 25.0, 100.0));
                        presets.Add(GetPosition(125, Parent, 50.0, 100.0));
                        presets.Add(GetPosition(125, Parent, 75.0, 100.0));
                        exceptionCase = true;
                    }
                    break;
            }

            // In case of telko with ControlMode = 125, each preset left/right should be avialable
            if (!exceptionCase)
            {
                // Same filtering rules as for movement presets: drop the parent's own control
                // mode, then any preset on the parent's upper or lower side.
                presets.RemoveAll(preset => preset.SpeedControlledByPosition.ControlModeId == Parent.ControlModeId);

                if (Parent.ControlMode.IsUpper)
                {
                    presets.RemoveAll(preset => preset.SpeedControlledByPosition.ControlModeInfo.IsUpper);
                }
                if (Parent.ControlMode.IsLower)
                {
                    presets.RemoveAll(preset => preset.SpeedControlledByPosition.ControlModeInfo.IsLower);
                }
            }
            return presets;
        }
    }
}
