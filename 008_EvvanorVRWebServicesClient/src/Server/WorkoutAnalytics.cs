using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System;

namespace Evvanor.VR.WebServicesClient.Server {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkoutAnalytics", Namespace="http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class WorkoutAnalytics : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AdminIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long TimePlannedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] xResultsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string xResultsSummaryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] xWorkoutTemplateField;

        public int SizeInBytes
        {
            get
            {
                int GetTimePlannedSize()
                {
                    int size = 8;
                    return size;
                }
                int GetWorkoutTemplateSize()
                {
                    int size = xWorkoutTemplate?.Length ?? 0;
                    return size;
                }
                int GetTotalStringLength()
                {
                    int size = (xResults?.Length ?? 0) + (xResultsSummary?.Length ?? 0) + (AdminID?.Length ?? 0);
                    return size;
                }
                int size = 2*GetTotalStringLength() + GetTimePlannedSize() + GetWorkoutTemplateSize();
                return size;
            }
        }
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AdminID {
            get {
                return this.AdminIDField;
            }
            set {
                if ((object.ReferenceEquals(this.AdminIDField, value) != true)) {
                    this.AdminIDField = value;
                    this.RaisePropertyChanged("AdminID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long TimePlanned {
            get {
                return this.TimePlannedField;
            }
            set {
                if ((this.TimePlannedField.Equals(value) != true)) {
                    this.TimePlannedField = value;
                    this.RaisePropertyChanged("TimePlanned");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] xResults {
            get {
                return this.xResultsField;
            }
            set {
                if ((object.ReferenceEquals(this.xResultsField, value) != true)) {
                    this.xResultsField = value;
                    this.RaisePropertyChanged("xResults");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string xResultsSummary {
            get {
                return this.xResultsSummaryField;
            }
            set {
                if ((object.ReferenceEquals(this.xResultsSummaryField, value) != true)) {
                    this.xResultsSummaryField = value;
                    this.RaisePropertyChanged("xResultsSummary");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] xWorkoutTemplate {
            get {
                return this.xWorkoutTemplateField;
            }
            set {
                if ((object.ReferenceEquals(this.xWorkoutTemplateField, value) != true)) {
                    this.xWorkoutTemplateField = value;
                    this.RaisePropertyChanged("xWorkoutTemplate");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
