/*
 * Holds an instruction text with a numeric id as a parameter, stored in XML as the Value and Id
 * attributes of a single element. Copying goes through that XML form, and the presets come from a
 * separately assigned list of user-defined instructions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamInstructions : BaseParam
    {
        private int _instructionsId;
        private List<ParamInstructions> _userDefinedInstructions;
        private string _instructions;

        public ParamInstructions() { }
        public ParamInstructions(string instructions = "", int id = 0)
        {
            _instructions = instructions;
            _instructionsId = id;
        }

        /// <summary>
        /// True for any nonzero id below 1000, negative ids included; e.g. 12 gives true, while 0
        /// and 1000 give false.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return _instructionsId < 1000 && _instructionsId != 0;
            }
        }

        public int InstructionsId
        {
            get { return _instructionsId; }
        }

        public override ParamTileSize TileSize
        { get { return ParamTileSize.Width4Height2; } }
        public override ParamTypes Type { get { return ParamTypes.Instructions; } }

        /// <summary>
        /// Copies by serializing the source and reading the result back, so text and id arrive
        /// exactly as Initialize parses them; the cast throws if param is not a ParamInstructions.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            var instructions = (ParamInstructions)param;
            Initialize(param.Serialize());
        }

        public override IParam Clone()
        {
            return new ParamInstructions(_instructions, _instructionsId);
        }

        /// <summary>
        /// When unset, each read returns a new empty list, so items added to it are not kept, and
        /// the field stays null until the setter runs.
        /// </summary>
        public List<ParamInstructions> UserDefinedInstructions
        {
            get { return _userDefinedInstructions == null ? new List<ParamInstructions>() : _userDefinedInstructions; }
            set { _userDefinedInstructions = value; }
        }

        public string Instructions
        {
            get { return _instructions; }
            set { _instructions = value; }
        }

        /// <summary>
        /// Adds the stored instruction objects themselves, not clones, so changing a preset changes
        /// the list entry.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            List<IParam> options = new List<IParam> { };
            foreach (var instruction in UserDefinedInstructions)
            {
                options.Add(instruction);
            }

            return options;
        }

        /// <summary>
        /// A missing Value attribute gives an empty text, and a missing Id gives 0; a non-numeric
        /// Id makes Convert.ToInt32 throw.
        /// </summary>
        public override void Initialize(System.Xml.Linq.XElement xElement)
        {
            if (xElement.Attribute("Value") != null)
            {
                _instructions = xElement.Attribute("Value").Value;
            }
            else
            {
                _instructions = string.Empty;
            }
            if(xElement.Attribute("Id") != null)
            {
                _instructionsId = Convert.ToInt32(xElement.Attribute("Id").Value);
            }
            else
            {
                _instructionsId = 0;
            }
        }

        /// <summary>
        /// Equal only when both the id and the text match, with ordinal string comparison.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            var paramInstructions = (ParamInstructions)param;
            return paramInstructions.InstructionsId == _instructionsId && paramInstructions.Instructions == _instructions;
        }

        #region Serialization        
        public override XElement Serialize()
        {
            return new XElement(SerializationParamName, new XAttribute("Value", _instructions), new XAttribute("Id", _instructionsId));
        }
        #endregion
    }
}
