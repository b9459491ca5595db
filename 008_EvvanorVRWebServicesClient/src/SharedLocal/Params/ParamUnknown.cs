/*
 * Acts as a placeholder param with a fixed name and no data: reading ignores the XML content,
 * writing emits an empty element, and it offers no presets. Cloning yields a fresh instance
 * without a Parent, and IsParamEqual reports equality against any param.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    /// <summary>
    /// Used for example when the server have some parameters that the application don't have.
    /// This param is only used on client side
    /// </summary>
    public class ParamUnknown : BaseParam
    {
        public ParamUnknown() : base() { }

        #region Properties

        public override string Id => (Type.ToString() + NameId);

        public override ParamTypes Type => ParamTypes.Unknown;

        public override ParamTileSize TileSize => ParamTileSize.Width2Height1;

        public override string NameId => "unknownParam";

        #endregion Properties

        #region Methods

        /// <summary>
        /// Element content and attributes are discarded, so Serialize cannot write the server's
        /// values back.
        /// </summary>
        public override void Initialize(XElement xElement)
        {
        }

        public override XElement Serialize()
        {
            return new XElement(SerializationParamName);
        }

        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>();
        }

        public override void AssignParamValues(IParam param)
        {

        }

        public override IParam Clone()
        {
            return new ParamUnknown();
        }

        public override bool IsParamEqual(IParam param)
        {
            return true;
        }

        #endregion Methods
    }
}
