/*
 * Holds one free-text base type whose XML form is the bare element text. Every set is announced
 * through RaisePropertyChanged, and the presets "round" and "monoaxial" are offered.
 */
using Evvanor.VR.WebServicesClient.Server;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamBaseType : BaseParam
    {
        private string _baseType;

        /// <summary>
        /// Equal only when both strings match exactly under ordinal comparison. The argument must
        /// be a ParamBaseType for the cast to give a usable object.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            if ((param as ParamBaseType).BaseType == BaseType)
                return true;
            return false;
        }

        /// <summary>
        /// Only the string is copied, and the setter raises the change notification for it.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamBaseType paramToUpdate = param as ParamBaseType;
            BaseType = paramToUpdate.BaseType;
        }

        public override IParam Clone()
        {
            return new ParamBaseType()
            {
                Parent = Parent,
                BaseType = BaseType
            };
        }

        public override ParamTypes Type => ParamTypes.BaseType;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;
        public string BaseType
        {
            get
            {
                return _baseType;
            }
            set
            {
                _baseType = value;
                RaisePropertyChanged("BaseType");
            }
        }

        public override void Initialize(XElement xElement)
        {
            // Takes the element's text, so the output of Serialize, whose only content is
            // BaseType, reads back unchanged.
            BaseType = xElement.Value;
        }

        public override XElement Serialize()
        {
            return new XElement(SerializationParamName, BaseType);
        }

        /// <summary>
        /// The preset instances are created without a Parent, unlike Clone, which keeps it.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>() {
                    new ParamBaseType() { BaseType = "round"},
                    new ParamBaseType() { BaseType = "monoaxial"}
                };
        }
    }
}
