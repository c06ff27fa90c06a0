namespace LanmeRix.Licensing.Client.AGLicensingService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceLicenseActivationResponse", Namespace="http://schemas.datacontract.org/2004/07/AGLicensing")]
    [System.SerializableAttribute()]
    public partial class ServiceLicenseActivationResponse : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] Errors { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ExpiryDate { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID { get; set; }
    }
}
