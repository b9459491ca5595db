/*
 * Represents an accessory setting as a subtype, a numeric subtype id and free text. In XML these
 * are the element text plus SubtypeId and AdditionalInfo attributes. Initialize reads that layout
 * through the Extract helpers and Serialize writes it back, so a missing value becomes the
 * helper's fallback: none, 0 or empty text. The class also provides the hash-string rule that
 * BaseParam's dispatcher uses for Accessory elements, and it picks preset lists from the parent
 * task's control mode id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamAccessory : BaseParam
    {
        /// <summary>
        /// Starts as an empty string rather than null, so Serialize can always build its
        /// AdditionalInfo attribute and equality sees "" on a fresh instance.
        /// </summary>
        private string _additionalInfo = string.Empty;

        public ParamAccessory()
        {
        }

        public override ParamTypes Type => ParamTypes.Accessory;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;

        /// <summary>
        /// An enum value's ToString is never empty, so HasNameIdSuffix is true for every accessory.
        /// </summary>
        public override string NameIdSuffix => Subtype.ToString();

        /// <summary>
        /// Subtype and SubtypeId raise no notification themselves; AssignParamValues raises it for
        /// both and for LogoPath, which depends on them.
        /// </summary>
        public AccessorySubtypes Subtype { get; set; }
        public int SubtypeId { get; set; }
        public string AdditionalInfo
        {
            get => _additionalInfo;
            set
            {
                _additionalInfo = value;
                RaisePropertyChanged(nameof(AdditionalInfo));
            }
        }

        public string LogoPath
        {
            get
            {
                // none and any have no icon and give an empty string. Otherwise the relative path
                // is resolved against the process's current directory; for example, felt with id 1
                // becomes ../../Img/Others/ParamsIcons/felt_1.png.
                if (Subtype != AccessorySubtypes.none && Subtype != AccessorySubtypes.any)
                {
                    return Path.GetFullPath(string.Format("../../Img/Others/ParamsIcons/{0}_{1}.png", Subtype, SubtypeId));
                }

                return "";
            }
        }

        /// <summary>
        /// Hides the base static of the same name, so inside this class the recursive call for
        /// children and the RepresentParamForHashEvaluation call both resolve to this class's
        /// versions.
        /// </summary>
        public static string GetStringForHashEvaluationForSingleParam(XElement paramNode)
        {
            string result = string.Empty;
            if (paramNode.Elements().Any())
            {
                foreach (var xParameter in OrderParamsForHashEvaluation(paramNode))
                {
                    result += GetStringForHashEvaluationForSingleParam(xParameter);
                }

                return result;
            }

            // An accessory whose text does not parse, or parses as none, adds nothing to the hash
            // string.
            if (ExtractSubtype(paramNode) == AccessorySubtypes.none)
            {
                // if no accessory skip other params
                return string.Empty;
            }

            // Example: <Accessory SubtypeId="1" AdditionalInfo="">felt</Accessory> gives
            // "Accessory=felt;SubtypeId=1;AdditionalInfo=;".
            return RepresentParamForHashEvaluation(paramNode);
        }

        #region IParam implementation

        /// <summary>
        /// A null argument or another class fails the pattern match and gives false.
        /// </summary>
        public override bool IsParamEqual(IParam param) =>
            param is ParamAccessory p && Subtype == p.Subtype && SubtypeId == p.SubtypeId && AdditionalInfo == p.AdditionalInfo;

        public override XElement Serialize()
        {
            return new XElement(SerializationParamName,
                new XAttribute(SubtypeIdName, SubtypeId),
                new XAttribute(AdditionalInfoName, AdditionalInfo),
                Subtype.ToString());
        }

        public override void Initialize(XElement xElement)
        {
            Subtype = ExtractSubtype(xElement);
            SubtypeId = ExtractSubtypeId(xElement);
            AdditionalInfo = ExtractAdditionalInfo(xElement);
        }

        private static string SubtypeIdName = "SubtypeId";
        private static string AdditionalInfoName = "AdditionalInfo";

        /// <summary>
        /// Expects a ParamAccessory argument.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            var accessoryParam = param as ParamAccessory;
            Subtype = accessoryParam.Subtype;
            SubtypeId = accessoryParam.SubtypeId;
            AdditionalInfo = accessoryParam.AdditionalInfo;

            RaisePropertyChanged(nameof(Subtype));
            RaisePropertyChanged(nameof(SubtypeId));
            RaisePropertyChanged(nameof(AdditionalInfo));
            RaisePropertyChanged(nameof(LogoPath));
        }

        /// <summary>
        /// The copy shares the same Parent task reference.
        /// </summary>
        public override IParam Clone()
        {
            return new ParamAccessory
            {
                Parent = Parent,
                Subtype = Subtype,
                SubtypeId = SubtypeId,
                AdditionalInfo = AdditionalInfo
            };
        }

        public override List<IParam> GetPresetOptions()
        {
            // Without a parent task there is no control mode to choose from, so the list is empty.
            if (Parent == null)
            {
                return new List<IParam>();
            }

            var presets = new List<IParam>();

            // Only the listed control mode ids are supported and any other id throws; only the
            // first group offers a none entry ahead of its presets.
            switch (Parent.ControlMode.Id)
            {
                case 218: // Arm
                case 219:
                case 220:
                case 221:
                case 161: // Hand
                case 162:
                    presets.Add(new ParamAccessory { Subtype = AccessorySubtypes.none });
                    presets.AddRange(GetFeltPresets());
                    break;
                case 231: // Press
                case 232:
                    presets.AddRange(GetTripodPresets());
                    break;
                case 224: // Wrist supination
                case 225:
                    presets.AddRange(GetSuckerPresets());
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Not supported");
            }

            return presets;
        }

        /// <summary>
        /// Unlike the base rule, all three fields always appear, with fallback values standing in
        /// for missing attributes.
        /// </summary>
        protected static new string RepresentParamForHashEvaluation(XElement xParameter)
        {
            string result = xParameter.Name.LocalName;

            result += "=" + ExtractSubtype(xParameter).ToString() + ";";
            result += SubtypeIdName + "=" + ExtractSubtypeId(xParameter).ToString() + ";";
            result += AdditionalInfoName + "=" + ExtractAdditionalInfo(xParameter) + ";";

            return result;
        }

        protected static AccessorySubtypes ExtractSubtype(XElement xElement)
        {
            // Text that does not parse as an AccessorySubtypes value falls back to none.
            if (!Enum.TryParse(xElement.Value, out AccessorySubtypes subtype))
            {
                subtype = AccessorySubtypes.none;
            }

            return subtype;
        }

        protected static int ExtractSubtypeId(XElement xElement)
        {
            if (xElement.Attribute(SubtypeIdName) == null)
            {
                return 0;
            }

            // The explicit conversion throws FormatException when the attribute text is not an
            // integer.
            return (int)xElement.Attribute(SubtypeIdName);
        }

        protected static string ExtractAdditionalInfo(XElement xElement)
        {
            if (xElement.Attribute(AdditionalInfoName) == null)
            {
                return "";
            }

            return (string)xElement.Attribute(AdditionalInfoName);
        }

        #endregion

        #region Presets

        /// <summary>
        /// Each preset builder returns two new instances with ids 0 and 1 and no Parent.
        /// </summary>
        protected static List<IParam> GetFeltPresets()
        {
            return new List<IParam>
            {
                new ParamAccessory { Subtype = AccessorySubtypes.felt, SubtypeId = 0 },
                new ParamAccessory { Subtype = AccessorySubtypes.felt, SubtypeId = 1 }
            };
        }

        protected static List<IParam> GetTripodPresets()
        {
            return new List<IParam>
            {
                new ParamAccessory { Subtype = AccessorySubtypes.tripod, SubtypeId = 0 },
                new ParamAccessory { Subtype = AccessorySubtypes.tripod, SubtypeId = 1 }
            };
        }

        protected static List<IParam> GetSuckerPresets()
        {
            return new List<IParam>
            {
                new ParamAccessory { Subtype = AccessorySubtypes.sucker, SubtypeId = 0 },
                new ParamAccessory { Subtype = AccessorySubtypes.sucker, SubtypeId = 1 }
            };
        }
        #endregion
    };
}
