using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common.Utility;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    [Serializable]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "Supplier", Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Supplier : Facility
    {
        #region Fields

        [OptionalField]
        private string xAllowedModulesField;

        #endregion

        #region Constructors

        public Supplier()
        {
        }

        #endregion

        #region Properties

        bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        [DataMember]
        public string xAllowedModules
        {
            get
            {
                return xAllowedModulesField;
            }
            set
            {
                if ((object)xAllowedModulesField != (object)value)
                {
                    xAllowedModulesField = value;
                    RaisePropertyChanged("xAllowedModules");
                }
            }
        }

        public List<int> AllowedModulesIDs
        {
            get
            {
                return xAllowedModules == null ? new List<int>() : XElement.Parse(xAllowedModules).Elements("int").Select(moduleID => int.Parse(moduleID.Value)).ToList();
            }
        }

        public List<int> AllowedToGrantExclusivityModulesIDs
        {
            get
            {
                return xAllowedModules == null ? new List<int>() : XElement.Parse(xAllowedModules).
                    Elements("int").Where(moduleID => moduleID.Attribute("CanGrantExclusivity") != null &&
                    moduleID.Attribute("CanGrantExclusivity").Value == "true").Select(moduleID => int.Parse(moduleID.Value)).ToList();
            }
        }
        #endregion

        #region Overriden

        public override object Clone()
        {
            var clone = new Supplier();
            StaticHelpers.CopyProperties(this, clone);

            return clone;
        }

        public override string ToString()
        {
            return string.Format("SUPPLIER_{0}", ID);
        }

        #endregion
    }
}
