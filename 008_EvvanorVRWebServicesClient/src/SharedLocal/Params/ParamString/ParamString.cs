/*
 * Free-text parameter whose name comes from the XML "type" attribute. Initialize reads the element
 * text into String and the attribute into the private name, Serialize writes both back, and
 * GetPresetOptions offers fixed choices picked by that name. Equality looks only at String.
 * Copying, cloning and presets carry the name along, so a copy serializes with the same attribute.
 * Setting String raises a change notification for bound views.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamString : BaseParam
    {
        private string? _string = null;
        private string? _nameId = null;

        /// <summary>
        /// Concatenates the enum name with NameId, e.g. a name of "hand" gives "Stringhand" and no
        /// name gives "StringString".
        /// </summary>
        public override string Id => Type + NameId;

        /// <summary>
        /// Falls back to the type name "String" when no name was read or assigned.
        /// </summary>
        public override string NameId => string.IsNullOrEmpty(_nameId) == false ? _nameId : Type.ToString();

        /// <summary>
        /// Only the text is compared, so two parameters with different names but equal text count
        /// as equal; param must be a ParamString.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            var p = param as ParamString;
            if (p.String == this.String) return true;
            return false;
        }

        /// <summary>
        /// Copies through NameId, not the field, so a source with no name leaves "String" here and
        /// Serialize then writes type="String".
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            var p = param as ParamString;
            this.String = p.String;
            this._nameId = p.NameId;
        }

        /// <summary>
        /// Copies NameId rather than the private field, with the same fallback as
        /// AssignParamValues; Parent is shared by reference.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamString
            {
                Parent = Parent,
                String = String,
                _nameId = this.NameId
            };
        }

        public override ParamTypes Type => ParamTypes.String;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height1;

        public string? String
        {
            get => _string;
            set { _string = value; RaisePropertyChanged(nameof(String)); }
        }

        public override void Initialize(XElement xElement)
        {
            // An empty element gives "" rather than null, and a missing "type" attribute leaves
            // the name null.
            this.String = xElement.Value;
            this._nameId = (string?)xElement.Attribute("type");

        }

        public override XElement Serialize()
        {
            // A null String adds no content, so the element is empty and reads back as ""; the
            // type attribute is added only for a non-empty name.
            var newXElem = new XElement(SerializationParamName,
                this.String,
                string.IsNullOrEmpty(_nameId) ? null : new XAttribute("type", this._nameId)
                );
            // IsShared is written only when true and is never written as false.
            if (IsShared) { newXElem.Add(new XAttribute("IsShared", true)); }
            return newXElem;
        }

        public override List<IParam> GetPresetOptions()
        {
            List<IParam> presets = new List<IParam>();
            // Without a Parent no presets are offered, even though the choices below depend only
            // on the name.
            if (Parent == null) return presets;

            // Matched on NameId, so an unnamed parameter ("String") and any unlisted name fall to
            // the default easy/medium/hard list.
            switch (this.NameId)
            {
                case "hitIf":
                    presets.Add(new ParamString { String = "colorIsGreen" });
                    presets.Add(new ParamString { String = "numberGt5" });
                    presets.Add(new ParamString { String = "thereIsSound" });
                    break;
                case "variations":
                    presets.Add(new ParamString { String = "colors" });
                    presets.Add(new ParamString { String = "shapes" });
                    presets.Add(new ParamString { String = "mixed" });
                    break;
                case "mode":
                    presets.Add(new ParamString { String = "oneStick" });
                    presets.Add(new ParamString { String = "twoSticks" });
                    break;
                case "pulmoResistance":
                    presets.Add(new ParamString { String = "normal" });
                    presets.Add(new ParamString { String = "max" });
                    break;
                case "hand":
                    presets.Add(new ParamString { String = "left" });
                    presets.Add(new ParamString { String = "right" });
                    break;
                case "positioning":
                    presets.Add(new ParamString { String = "near" });
                    presets.Add(new ParamString { String = "normal" });
                    presets.Add(new ParamString { String = "far" });
                    presets.Add(new ParamString { String = "any" });
                    break;
                case "showJigsawPreview":
                    presets.Add(new ParamString { String = "yes" });
                    presets.Add(new ParamString { String = "no" });
                    break;
                case "showHints":
                    presets.Add(new ParamString { String = "yes" });
                    presets.Add(new ParamString { String = "no" });
                    break;
                case "jarType":
                    presets.Add(new ParamString { String = "bigFlat" });
                    presets.Add(new ParamString { String = "smallFlat" });
                    presets.Add(new ParamString { String = "bigSphere" });
                    presets.Add(new ParamString { String = "smallSphere" });
                    break;
                case "spawnRateLevel":
                    presets.Add(new ParamString { String = "easy" });
                    presets.Add(new ParamString { String = "medium" });
                    presets.Add(new ParamString { String = "hard" });
                    break;
                default:
                    presets.Add(new ParamString { String = "easy" });
                    presets.Add(new ParamString { String = "medium" });
                    presets.Add(new ParamString { String = "hard" });
                    break;
            }

            // Copies the raw field, not NameId, so presets of an unnamed parameter also stay
            // unnamed and serialize without a type attribute.
            foreach (ParamString p in presets)//XmlNameID has to be assigned
            {
                p._nameId = _nameId;
            }

            return presets;
        }
    }
}
