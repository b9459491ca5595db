/*
 * Models a protocol parameter made of ordered, numbered phases, where the numeric protocol id
 * decides which name fields are used. Ids 1 to 99 mark producer-defined protocols, whose protocol
 * and phase names live in the NameId fields; any other id keeps them in the plain name fields.
 * Each Phase reads its parent's id when it is constructed to choose its field. Serialize writes
 * the name, id and phases as attributes and child elements. Initialize reads that form back, or,
 * for a bare element, looks the id up among the producer presets. AssignParamValues copies by
 * serializing the source and initializing this instance from the result.
 */
using Evvanor.VR.WebServicesClient.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
    public class ParamProtocol : BaseParam
    {
        private string _protocolNameId;
        private string _protocolName;
        private int _protocolId;
       

        private List<Phase> _phases = new List<Phase>();
        private List<ParamProtocol> _userDefinedProtocols = new List<ParamProtocol>();

        /// <summary>
        /// Leaves _protocolId at 0, which is not producer-defined, so the three phase names go into
        /// PhaseName.
        /// </summary>
        public ParamProtocol()
        {
            _phases = new List<Phase>();
            _phases.Add(new Phase("Phase nr 1", 1, this));
            _phases.Add(new Phase("Phase nr 2", 2, this));
            _phases.Add(new Phase("Phase nr 3", 3, this));
            _protocolNameId = "Sample protocol";
                
        }

        public ParamProtocol( string protocolName , int protocolId, params string[] phases)
        {
            // Set before the phases are built, because each Phase constructor reads
            // IsProducerDefinedProtocol from this instance to choose its name field.
            _protocolId = protocolId;
            _phases = new List<Phase>();
            // Phase ids count from 1 in argument order.
            int id = 0;
            foreach (var item in phases)
            {
                _phases.Add(new Phase(item, ++id, this));
            }

            if (IsProducerDefinedProtocol)
                _protocolNameId = protocolName;
            else
                _protocolName = protocolName;
        }

        /// <summary>
        /// Covers 1 to 99; ids 0 and 100 fall in neither this range nor IsLocal.
        /// </summary>
        public bool IsProducerDefinedProtocol
        {
            get
            {
                return _protocolId > 0 && _protocolId < 100;
            }
        }

        /// <summary>
        /// Covers 101 to 1000 inclusive.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return _protocolId > 100 && _protocolId <= 1000;
            }
        }
        public override ParamTileSize TileSize
        {
            get
            {
                return ParamTileSize.Width4Height2;
            }
        }

        public override ParamTypes Type
        {
            get
            {
                return ParamTypes.Protocol;
            }
        }

        public string ProtocolNameId
        {
            get
            {
                return _protocolNameId;
            }
        }

        public string ProtocolName
        {
            get
            {
                return _protocolName;
            }

            set
            {
                _protocolName = value;
            }
        }

        /// <summary>
        /// Returns the live list, so callers' changes alter this protocol, and the Clear in
        /// Initialize empties the list callers hold.
        /// </summary>
        public List<Phase> Phases
        {
            get
            {
                return _phases;
            }
        }

        public int PhasesCount
        {
            get
            {
                if (_phases == null)
                    return 0;
                else
                    return _phases.Count;
            }
        }

        /// <summary>
        /// Producer protocols get an icon named after their id, so id 2 gives ProtocolIcons/2.png
        /// resolved against the current directory; all others share customProtocol.png.
        /// </summary>
        public string ProtocolImage
        {
            get
            {
                if (IsProducerDefinedProtocol)
                    return Path.GetFullPath("../../Img/Others/ProtocolIcons/" + this.ProtocolId.ToString() + ".png");
                else
                    return Path.GetFullPath("../../Img/Others/ProtocolIcons/customProtocol.png");
            }
        }

        public int ProtocolId
        {
            get
            {
                return _protocolId;
            }
        }

        public List<ParamProtocol> UserDefinedProtocols
        {
            get
            {
                return _userDefinedProtocols;
            }
            set
            {
                _userDefinedProtocols = value;
            }
        }

        /// <summary>
        /// The source's Serialize always writes attributes, so Initialize takes the full-parse
        /// path. Parent and UserDefinedProtocols are left as they are, and the cast throws if param
        /// is not a ParamProtocol.
        /// </summary>
        public override void AssignParamValues(IParam param)
        {
            ParamProtocol paramProtocol = (ParamProtocol)param;
            this.Initialize(param.Serialize());
        }
        /// <summary>
        /// Names are taken from whichever field the id uses, and the constructor puts them back in
        /// that same field because it receives the same id. UserDefinedProtocols is not carried
        /// over.
        /// </summary>
        public override IParam Clone()
        {
            List<string> strings = new List<string>();
            foreach (var item in this._phases)
            {
                strings.Add(IsProducerDefinedProtocol ? item.PhaseNameId : item.PhaseName);
            }

            return new ParamProtocol(IsProducerDefinedProtocol ? this.ProtocolNameId : this.ProtocolName, this._protocolId, strings.ToArray())
            {
                Parent = this.Parent,
            };
        }

        /// <summary>
        /// Producer presets come first, followed by the user-defined protocol instances themselves,
        /// not copies.
        /// </summary>
        public override List<IParam> GetPresetOptions()
        {
            var options = getProducerPresets();
            foreach (var item in _userDefinedProtocols)
            {
                options.Add(item);
            }

            return options;
        }

        public override void Initialize(XElement xElement)
        {

            // An element with no attributes holds only a producer protocol id as text. An id that
            // matches no preset leaves this instance unchanged.
            if (xElement.Attributes().Count() == 0)
            {
                assignProducerPresetParamValues(Convert.ToInt32(xElement.Value));
                return;
            }

            // Assigned before the phases are rebuilt, for the same reason as in the constructor.
            _protocolId = Convert.ToInt32(xElement.Attribute("Id").Value);
            _phases.Clear();
            int phaseId = 0;

            foreach (var xPhase in xElement.Elements("Phase"))
            {
                _phases.Add(new Phase(xPhase.Attribute("Name").Value, ++phaseId, this));
            }

            if (IsProducerDefinedProtocol)
                _protocolNameId = xElement.Attribute("Name").Value;
            else
                _protocolName = xElement.Attribute("Name").Value;
        }

        /// <summary>
        /// Only ids are compared, so two protocols with the same id but different names or phases
        /// count as equal.
        /// </summary>
        public override bool IsParamEqual(IParam param)
        {
            ParamProtocol paramProtocol = param as ParamProtocol;
            if (paramProtocol.ProtocolId == _protocolId)
                return true;
            else
                return false;
        }

        public override XElement Serialize()
        {
            XElement customProtocol;

            if (IsProducerDefinedProtocol)
            {
                customProtocol = new XElement(SerializationParamName,
                    new XAttribute("Name", _protocolNameId),
                    new XAttribute("Id", _protocolId));
            }
            else
            {
                customProtocol = new XElement(SerializationParamName,
                    new XAttribute("Name", _protocolName),
                    new XAttribute("Id", _protocolId));
            }

            foreach (var item in _phases)
            {
                if (IsProducerDefinedProtocol)
                {
                    customProtocol.Add(new XElement("Phase", new XAttribute("Name", item.PhaseNameId)));
                }
                else
                {
                    customProtocol.Add(new XElement("Phase", new XAttribute("Name", item.PhaseName)));
                }
            }
            return customProtocol;
        }

        /// <summary>
        /// Builds new instances on each call with ids 1 and 2. Both ids are below 100, so their
        /// names go into the NameId fields.
        /// </summary>
        private List<IParam> getProducerPresets()
        {
            List<IParam> producerDefinedProtocols = new List<IParam>();
            producerDefinedProtocols.Add(new ParamProtocol("standingUpAndSittingDown", 1, "standingUp", "stabilization", "sittingDown"));
            producerDefinedProtocols.Add(new ParamProtocol("jumps", 2, "takeoff", "flight", "landing", "stabilization"));

            return producerDefinedProtocols;
        }
        /// <summary>
        /// The recursion is bounded: AssignParamValues serializes the preset with attributes, so
        /// Initialize does not come back here.
        /// </summary>
        private void assignProducerPresetParamValues(int protocolID)
        {
            foreach (var item in getProducerPresets())
            {
                if (((ParamProtocol)item).ProtocolId == protocolID)
                {
                    AssignParamValues(item);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// One named, numbered step of a protocol, holding a reference to the protocol that owns it.
    /// </summary>
    public class Phase : GalaSoft.MvvmLight.ObservableObject, IEquatable<Phase>
    {
        private string _phaseNameId;
        private string _phaseName;
        private int _id;
        private ParamProtocol _parent;

        /// <summary>
        /// A null parent, like a non-producer parent, sends the name to PhaseName.
        /// </summary>
        public Phase(string phaseName, int id, ParamProtocol parent)
        {
            _id = id;
            _parent = parent;
            if (this._parent != null && _parent.IsProducerDefinedProtocol)
                _phaseNameId = phaseName;
            else
                _phaseName = phaseName;
        }

        public ParamProtocol Parent
        {
            get
            {
                return _parent;
            }
        }
        public string PhaseNameId
        {
            get
            {
                return _phaseNameId;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public string PhaseName
        {
            get
            {
                return _phaseName;
            }
            set
            {
                _phaseName = value;
            }
        }

        /// <summary>
        /// Compares both name fields and the id, but not the parent.
        /// </summary>
        public bool Equals(Phase other)
        {
            return other._phaseNameId == this._phaseNameId && other._phaseName == this._phaseName && other._id == this._id;
        }
    }

 
}
