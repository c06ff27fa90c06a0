namespace LanmeRix.Licensing.Client.AGLicensingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAGLicensingServiceChannel : LanmeRix.Licensing.Client.AGLicensingService.IAGLicensingService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AGLicensingServiceClient : System.ServiceModel.ClientBase<LanmeRix.Licensing.Client.AGLicensingService.IAGLicensingService>, LanmeRix.Licensing.Client.AGLicensingService.IAGLicensingService {
        
        public AGLicensingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool Authenticate(System.Guid AppID, System.Guid Secret) {
            return base.Channel.Authenticate(AppID, Secret);
        }
        
        public System.Threading.Tasks.Task<bool> AuthenticateAsync(System.Guid AppID, System.Guid Secret) {
            return base.Channel.AuthenticateAsync(AppID, Secret);
        }
        
        public LanmeRix.Licensing.Client.AGLicensingService.ServiceLicenseActivationResponse ActivateLicense(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid supplied_LicenseKey, string DeviceID, string firstname, string lastname, string company, string email, string phone) {
            return base.Channel.ActivateLicense(AppID, Secret, Token, supplied_LicenseKey, DeviceID, firstname, lastname, company, email, phone);
        }
        
        public System.Threading.Tasks.Task<LanmeRix.Licensing.Client.AGLicensingService.ServiceLicenseActivationResponse> ActivateLicenseAsync(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid supplied_LicenseKey, string DeviceID, string firstname, string lastname, string company, string email, string phone) {
            return base.Channel.ActivateLicenseAsync(AppID, Secret, Token, supplied_LicenseKey, DeviceID, firstname, lastname, company, email, phone);
        }
        
        public LanmeRix.Licensing.Client.AGLicensingService.ServiceValidateLicenseResponse ValidateLicense(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid ActivationID) {
            return base.Channel.ValidateLicense(AppID, Secret, Token, ActivationID);
        }
        
        public System.Threading.Tasks.Task<LanmeRix.Licensing.Client.AGLicensingService.ServiceValidateLicenseResponse> ValidateLicenseAsync(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid ActivationID) {
            return base.Channel.ValidateLicenseAsync(AppID, Secret, Token, ActivationID);
        }
        
        public System.Guid Generate(System.Guid AppID, System.Guid Secret, int LicenseType, int ActivationByType, string DeviceID) {
            return base.Channel.Generate(AppID, Secret, LicenseType, ActivationByType, DeviceID);
        }
        
        public System.Threading.Tasks.Task<System.Guid> GenerateAsync(System.Guid AppID, System.Guid Secret, int LicenseType, int ActivationByType, string DeviceID) {
            return base.Channel.GenerateAsync(AppID, Secret, LicenseType, ActivationByType, DeviceID);
        }
        
        public System.Guid CreateExpirdTrialLicense(System.Guid AppID, System.Guid Secret, int LicenseType, string DeviceID) {
            return base.Channel.CreateExpirdTrialLicense(AppID, Secret, LicenseType, DeviceID);
        }
        
        public System.Threading.Tasks.Task<System.Guid> CreateExpirdTrialLicenseAsync(System.Guid AppID, System.Guid Secret, int LicenseType, string DeviceID) {
            return base.Channel.CreateExpirdTrialLicenseAsync(AppID, Secret, LicenseType, DeviceID);
        }
        
        public System.Guid Test_CreateOverActivationKeyTest_bydeviceid(System.Guid AppID, System.Guid Secret, string DeviceID) {
            return base.Channel.Test_CreateOverActivationKeyTest_bydeviceid(AppID, Secret, DeviceID);
        }
        
        public System.Threading.Tasks.Task<System.Guid> Test_CreateOverActivationKeyTest_bydeviceidAsync(System.Guid AppID, System.Guid Secret, string DeviceID) {
            return base.Channel.Test_CreateOverActivationKeyTest_bydeviceidAsync(AppID, Secret, DeviceID);
        }
        
        public System.Guid Test_CreateOverActivationKeyTest_bykey(System.Guid AppID, System.Guid Secret, string DeviceID) {
            return base.Channel.Test_CreateOverActivationKeyTest_bykey(AppID, Secret, DeviceID);
        }
        
        public System.Threading.Tasks.Task<System.Guid> Test_CreateOverActivationKeyTest_bykeyAsync(System.Guid AppID, System.Guid Secret, string DeviceID) {
            return base.Channel.Test_CreateOverActivationKeyTest_bykeyAsync(AppID, Secret, DeviceID);
        }
    }
}
