/*
 * Holds one difficulty string whose XML form is the element text. Every set raises a change
 * notification, and the presets are easy, medium and hard.
 */
using System.Collections.Generic;
using Evvanor.VR.WebServicesClient.Server;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamDifficulty : BaseParam
    {
        private string _difficulty;

        /// <summary>
        /// Equal only on an exact ordinal string match. The argument must be a ParamDifficulty,
        /// since the cast result is dereferenced directly.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            if ((param as ParamDifficulty).Difficulty == Difficulty)
                return true;
            return false;
        }

        public override void AssignParamValues(IParam param)
        {
            ParamDifficulty paramToUpdate = param as ParamDifficulty;
            // Copies only the string, raising the change notification through the setter.
            Difficulty = paramToUpdate.Difficulty;
        }

        public override IParam Clone()
        {
            return new ParamDifficulty()
            {
                Parent = Parent,
                Difficulty = Difficulty
            };
        }

        public override ParamTypes Type => ParamTypes.Difficulty;
        public override ParamTileSize TileSize => ParamTileSize.Width2Height2;
        public string Difficulty
        {
            get
            {
                return _difficulty;
            }
            set
            {
                _difficulty = value;
                RaisePropertyChanged("Difficulty");
            }
        }

        public override void Initialize(XElement xElement)
        {
            // Any text is accepted, so a value other than the three presets loads unchanged and
            // Serialize writes it back the same way.
            Difficulty = xElement.Value;
        }

        public override XElement Serialize()
        {
            return new XElement(SerializationParamName, Difficulty);
        }

        /// <summary>
        /// The presets carry no Parent, whereas Clone keeps the current one.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            return new List<IParam>()
            {
                new ParamDifficulty() { Difficulty="easy" },
                new ParamDifficulty() { Difficulty="medium" },
                new ParamDifficulty() { Difficulty="hard" }
            };
        }

    }
}
