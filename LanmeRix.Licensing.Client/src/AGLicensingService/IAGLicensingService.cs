namespace LanmeRix.Licensing.Client.AGLicensingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AGLicensingService.IAGLicensingService")]
    public interface IAGLicensingService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/Authenticate", ReplyAction="http://tempuri.org/IAGLicensingService/AuthenticateResponse")]
        bool Authenticate(System.Guid AppID, System.Guid Secret);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/Authenticate", ReplyAction="http://tempuri.org/IAGLicensingService/AuthenticateResponse")]
        System.Threading.Tasks.Task<bool> AuthenticateAsync(System.Guid AppID, System.Guid Secret);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/ActivateLicense", ReplyAction="http://tempuri.org/IAGLicensingService/ActivateLicenseResponse")]
        ServiceLicenseActivationResponse ActivateLicense(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid supplied_LicenseKey, string DeviceID, string firstname, string lastname, string company, string email, string phone);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/ActivateLicense", ReplyAction="http://tempuri.org/IAGLicensingService/ActivateLicenseResponse")]
        System.Threading.Tasks.Task<ServiceLicenseActivationResponse> ActivateLicenseAsync(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid supplied_LicenseKey, string DeviceID, string firstname, string lastname, string company, string email, string phone);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/ValidateLicense", ReplyAction="http://tempuri.org/IAGLicensingService/ValidateLicenseResponse")]
        ServiceValidateLicenseResponse ValidateLicense(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid ActivationID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/ValidateLicense", ReplyAction="http://tempuri.org/IAGLicensingService/ValidateLicenseResponse")]
        System.Threading.Tasks.Task<ServiceValidateLicenseResponse> ValidateLicenseAsync(System.Guid AppID, System.Guid Secret, System.Guid Token, System.Guid ActivationID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/Generate", ReplyAction = "http://tempuri.org/IAGLicensingService/GenerateResponse")]
        System.Guid Generate(System.Guid AppID, System.Guid Secret, int LicenseType,
            int ActivationByType, string DeviceID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAGLicensingService/Generate", ReplyAction="http://tempuri.org/IAGLicensingService/GenerateResponse")]
        System.Threading.Tasks.Task<System.Guid> GenerateAsync(System.Guid AppID, System.Guid Secret, int LicenseType, int ActivationByType, string DeviceID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/CreateExpirdTrialLicense", ReplyAction = "http://tempuri.org/IAGLicensingService/CreateExpirdTrialLicenseResponse")]
        System.Guid CreateExpirdTrialLicense(System.Guid AppID, System.Guid Secret, int LicenseType, 
            string DeviceID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/CreateExpirdTrialLicense", ReplyAction = "http://tempuri.org/IAGLicensingService/CreateExpirdTrialLicenseResponse")]
        System.Threading.Tasks.Task<System.Guid> CreateExpirdTrialLicenseAsync(System.Guid AppID, System.Guid Secret, int LicenseType, 
            string DeviceID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bydeviceid", ReplyAction = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bydeviceidResponse")]
        System.Guid Test_CreateOverActivationKeyTest_bydeviceid(System.Guid AppID, System.Guid Secret, 
            string DeviceID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bydeviceid", ReplyAction = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bydeviceidResponse")]
        System.Threading.Tasks.Task<System.Guid> Test_CreateOverActivationKeyTest_bydeviceidAsync(System.Guid AppID, System.Guid Secret, 
            string DeviceID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bykey", ReplyAction = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bykeyResponse")]
        System.Guid Test_CreateOverActivationKeyTest_bykey(System.Guid AppID, System.Guid Secret, 
            string DeviceID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bykey", ReplyAction = "http://tempuri.org/IAGLicensingService/Test_CreateOverActivationKeyTest_bykeyResponse")]
        System.Threading.Tasks.Task<System.Guid> Test_CreateOverActivationKeyTest_bykeyAsync(System.Guid AppID, System.Guid Secret, 
            string DeviceID);
    }
}
