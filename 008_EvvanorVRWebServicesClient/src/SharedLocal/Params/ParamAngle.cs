/*
 * Represents an integer angle parameter whose behaviour depends on a type string read from the XML
 * type attribute. That string forms part of Id and selects the NameId, the logo file and the
 * preset list. It is copied onto every preset so each option keeps the same Id. Initialize and
 * Serialize convert between the element text and Value. IsShared decides whether the IsShared
 * attribute is written by checking the grandparent's configuration task for a parameter with the
 * same Id. Equality and assignment treat Value and the type string as the whole state; Clone also
 * carries Parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamAngle : BaseParam
    {
        /// <summary>
        /// Null until Initialize or a copy sets it. While null, Id is just the type name and NameId
        /// and GetPresetOptions take their default branches.
        /// </summary>
        private string _typeAttribute;

        /// <summary>
        /// Plain concatenation: Type Angle with type string "3" gives "Angle3", so distinct type
        /// strings give distinct Ids.
        /// </summary>
        public override string Id
        {
            get
            {
                return Type.ToString() + _typeAttribute;
            }
        }

        /// <summary>
        /// Path.GetFullPath resolves the relative path against the process's current directory, so
        /// the result changes if that directory changes.
        /// </summary>
        public string LogoPath
        {
            get
            {
                return Path.GetFullPath("../../Img/Others/MaxAngleWhiteIcons/" + _typeAttribute + ".png");
            }
        }

        /// <summary>
        /// Expects a ParamAngle. Value and the type string must both match, so 30 with type "3"
        /// differs from 30 with type "4".
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            ParamAngle paramAngle = param as ParamAngle;

            if (paramAngle.Value == Value &&
                paramAngle._typeAttribute == this._typeAttribute)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Expects a ParamAngle. Value goes through its setter, so a notification is raised, while
        /// the type string is copied directly.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamAngle paramAngle = param as ParamAngle;

            this.Value = paramAngle.Value;
            this._typeAttribute = paramAngle._typeAttribute;
        }
        /// <summary>
        /// The initializer can set the private type string because it runs inside the class.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamAngle()
            {
                Parent = this.Parent,
                Value = this.Value,
                _typeAttribute = this._typeAttribute
            };
        }

        public override ParamTypes Type
        {
            get
            {
                return ParamTypes.Angle;
            }
        }
        public override ParamTileSize TileSize
        {
            get
            {
                return ParamTileSize.Width2Height1;
            }
        }

        public int Value
        {
            get
            {
                return _value;
            }
            // Raises the notification on every set, including when the value does not change.
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        private int _value;

        /// <summary>
        /// Only the two listed type strings get their own names; every other string, including
        /// null, maps to angle.
        /// </summary>
        public override string NameId
        {
            get
            {
                switch (_typeAttribute)
                {
                    case "vectisMiniV2ShoulderAngle":
                        {
                            return "shoulderAngle";
                        }
                    case "vectisMiniV2ForceStartAngle":
                        {
                            return "startAngle";
                        }
                    default:
                        {
                            return "angle";
                        }
                }
            }
        }

        /// <summary>
        /// Needs both Parent and Parent.Parent; if either is null, or the config task id is 0, the
        /// parameter is not shared. Otherwise a TherapeuticTask is built for that id on every read
        /// of this property.
        /// </summary>
        public override bool IsShared
        {
            get
            {
                if (this.Parent == null)
                    return false;
                if (this.Parent.Parent == null)
                    return false;

                int configTaskId = this.Parent.Parent.DeviceRequired.GetConfigTaskId();

                if (configTaskId == 0)
                    return false;

                var configTask = new WebServicesClient.Server.TherapeuticTask(this.Parent.Parent, configTaskId);
                // Matching is by Id, which includes the type string, so only an angle of the same
                // type counts.
                return configTask.Parameters.Any(e => e.Id == Id);
            }
        }
        /// <summary>
        /// Convert.ToInt16 limits Value to the short range, -32768 to 32767. Text outside that
        /// range throws OverflowException, and non-numeric text throws FormatException.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
            Value = Convert.ToInt16(xElement.Value);
            // The explicit string cast yields null when the type attribute is absent.
            _typeAttribute = (string)xElement.Attribute("type");

        }

        public override XElement Serialize()
        {
            // XElement ignores null content, so the type attribute is omitted when the type string
            // is null or empty; Initialize then reads it back as null.
            XElement returnElement = new XElement(SerializationParamName,
                Value, string.IsNullOrEmpty(_typeAttribute) ? null : new XAttribute("type", _typeAttribute));

            // IsShared runs its lookup here, so the serialized output depends on Parent and on the
            // grandparent's configuration task.
            if (IsShared)
            {
                returnElement.Add(new XAttribute("IsShared", true));
            }

            return returnElement;

        }

        /// <summary>
        /// Builds fresh instances without a Parent, with values in ascending order for each type.
        /// With no Parent, controlModeId stays 0, so types "3" and "4" take the six-value branch.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> options = new List<IParam>();
            int controlModeId = 0;
            if (Parent != null)
                controlModeId = Parent.ControlModeId;
            switch (this._typeAttribute)
            {
                // Types 1 and 2: 10 to 40 in steps of 10.
                case "1":
                case "2":
                    options.Add(new ParamAngle()
                    {
                        Value = 10
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 20
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 40
                    });
                    break;
                case "3":
                case "4":
                    // Control modes 11 and 66 drop the two lowest steps, giving 90 to 180 instead
                    // of 30 to 180, both in steps of 30.
                    if (controlModeId == 11 || controlModeId == 66)
                    {
                        options.Add(new ParamAngle()
                        {
                            Value = 90
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 120
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 150
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 180
                        });
                    }
                    else
                    {
                        options.Add(new ParamAngle()
                        {
                            Value = 30
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 60
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 90
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 120
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 150
                        });
                        options.Add(new ParamAngle()
                        {
                            Value = 180
                        });
                    }
                    break;
                // Types 5 and 6: 30 to 90 in steps of 15.
                case "5":
                case "6":
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 45
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 75
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    break;
                // -30 up to 180 in steps of 30, eight options; only this case and
                // manualexStartAngle include negative values.
                case "vectisStartAngle":
                    options.Add(new ParamAngle()
                    {
                        Value = -30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 0
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 120
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 150
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 180
                    });
                    break;
                // Three options: 0, 30 and 60.
                case "vectisLegsStartAngle":
                    options.Add(new ParamAngle()
                    {
                        Value = 0
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    break;
                // 0 to 90 in steps of 30.
                case "jupiterStartAngle":
                    options.Add(new ParamAngle()
                    {
                        Value = 0
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    break;
                // 70 to 180 in steps of 10, twelve options.
                case "ventriStartAngle":
                    options.Add(new ParamAngle()
                    {
                        Value = 70
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 80
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 100
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 110
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 120
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 130
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 140
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 150
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 160
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 170
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 180
                    });
                    break;
                // Both type strings share 0 to 90 in steps of 10, but they still differ in NameId
                // and Id.
                case "vectisMiniV2ShoulderAngle":
                case "vectisMiniV2ForceStartAngle":
                    options.Add(new ParamAngle()
                    {
                        Value = 0
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 10
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 20
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 40
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 50
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 70
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 80
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    break;
                // -90 to 90 in steps of 15, thirteen options.
                case "manualexStartAngle":
                    options.Add(new ParamAngle()
                    {
                        Value = -90
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = -75
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = -60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = -45
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = -30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = -15
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 0
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 15
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 45
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 75
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    break;
                // Any other type string, including null: 0 to 180 in steps of 30.
                default:
                    options.Add(new ParamAngle()
                    {
                        Value = 0
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 30
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 60
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 90
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 120
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 150
                    });
                    options.Add(new ParamAngle()
                    {
                        Value = 180
                    });
                    break;
            }

            // Copying the type string gives each option the same Id and NameId as this parameter,
            // so a chosen option passes the type check in IsParamEqual and keeps the type through
            // AssignParamValues.
            foreach (var item in options)
            {
                ((ParamAngle)item)._typeAttribute = this._typeAttribute;
            }

            return options;
        }
    }
}
