[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
class ErrorMessages {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal ErrorMessages() {
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if ((resourceMan == null)) {
                resourceMan = new global::System.Resources.ResourceManager("_Aj", typeof(ErrorMessages).Assembly);
            }
            return resourceMan;
        }
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    internal static string ArchiveFileSystemInvalidArchive {
        get {
            return ResourceManager.GetString("ArchiveFileSystem_InvalidArchive", resourceCulture);
        }
    }
    
    internal static string ArchiveFileSystemNotWritable {
        get {
            return ResourceManager.GetString("ArchiveFileSystem_NotWritable", resourceCulture);
        }
    }
    
    internal static string ArchiveFileSystemUnknownExtension {
        get {
            return ResourceManager.GetString("ArchiveFileSystem_UnknownExtension", resourceCulture);
        }
    }
    
    internal static string AspNetRequestStreamNotAccessible {
        get {
            return ResourceManager.GetString("AspNetRequest_StreamNotAccessible", resourceCulture);
        }
    }
    
    internal static string AspNetSessionSessionDisabled {
        get {
            return ResourceManager.GetString("AspNetSession_SessionDisabled", resourceCulture);
        }
    }
    
    internal static string AspNetSessionSessionReadOnly {
        get {
            return ResourceManager.GetString("AspNetSession_SessionReadOnly", resourceCulture);
        }
    }
    
    internal static string AssemblyResourceStoreOverrideFileOpenError {
        get {
            return ResourceManager.GetString("AssemblyResourceStore_OverrideFileOpenError", resourceCulture);
        }
    }
    
    internal static string AssemblyResourceStoreResourceNotFound {
        get {
            return ResourceManager.GetString("AssemblyResourceStore_ResourceNotFound", resourceCulture);
        }
    }
    
    internal static string AssemblyResourceStoreResourceOpenError {
        get {
            return ResourceManager.GetString("AssemblyResourceStore_ResourceOpenError", resourceCulture);
        }
    }
    
    internal static string ComponentInvalidId {
        get {
            return ResourceManager.GetString("Component_InvalidId", resourceCulture);
        }
    }
    
    internal static string ComponentControlPageHeaderNotAvailable {
        get {
            return ResourceManager.GetString("ComponentControl_PageHeaderNotAvailable", resourceCulture);
        }
    }
    
    internal static string ComponentStateManagerNonStaticDelegates {
        get {
            return ResourceManager.GetString("ComponentStateManager_NonStaticDelegates", resourceCulture);
        }
    }
    
    internal static string ConfigurationFileInvalidFileFormat {
        get {
            return ResourceManager.GetString("ConfigurationFile_InvalidFileFormat", resourceCulture);
        }
    }
    
    internal static string ConfigurationFileInvalidVersionAttribute {
        get {
            return ResourceManager.GetString("ConfigurationFile_InvalidVersionAttribute", resourceCulture);
        }
    }
    
    internal static string ConfigurationFileVersionNotSupported {
        get {
            return ResourceManager.GetString("ConfigurationFile_VersionNotSupported", resourceCulture);
        }
    }
    
    internal static string ExceptionUtilParameterEmptyArray {
        get {
            return ResourceManager.GetString("ExceptionUtil_ParameterEmptyArray", resourceCulture);
        }
    }
    
    internal static string ExceptionUtilParameterEmptyString {
        get {
            return ResourceManager.GetString("ExceptionUtil_ParameterEmptyString", resourceCulture);
        }
    }
    
    internal static string ExceptionUtilParameterNull {
        get {
            return ResourceManager.GetString("ExceptionUtil_ParameterNull", resourceCulture);
        }
    }
    
    internal static string FileResponseInvalidRange {
        get {
            return ResourceManager.GetString("FileResponse_InvalidRange", resourceCulture);
        }
    }
    
    internal static string FileResponsePreconditionFailed {
        get {
            return ResourceManager.GetString("FileResponse_PreconditionFailed", resourceCulture);
        }
    }
    
    internal static string FileSystemAccessDenied {
        get {
            return ResourceManager.GetString("FileSystem_AccessDenied", resourceCulture);
        }
    }
    
    internal static string FileSystemDestinationIsSameFile {
        get {
            return ResourceManager.GetString("FileSystem_DestinationIsSameFile", resourceCulture);
        }
    }
    
    internal static string FileSystemDestinationIsSameFolder {
        get {
            return ResourceManager.GetString("FileSystem_DestinationIsSameFolder", resourceCulture);
        }
    }
    
    internal static string FileSystemDestinationIsSubfolder {
        get {
            return ResourceManager.GetString("FileSystem_DestinationIsSubfolder", resourceCulture);
        }
    }
    
    internal static string FileSystemFileAlreadyExists {
        get {
            return ResourceManager.GetString("FileSystem_FileAlreadyExists", resourceCulture);
        }
    }
    
    internal static string FileSystemFileNotFound {
        get {
            return ResourceManager.GetString("FileSystem_FileNotFound", resourceCulture);
        }
    }
    
    internal static string FileSystemFolderAlreadyExists {
        get {
            return ResourceManager.GetString("FileSystem_FolderAlreadyExists", resourceCulture);
        }
    }
    
    internal static string FileSystemFolderNotFound {
        get {
            return ResourceManager.GetString("FileSystem_FolderNotFound", resourceCulture);
        }
    }
    
    internal static string FileSystemInsufficientTrustLevel {
        get {
            return ResourceManager.GetString("FileSystem_InsufficientTrustLevel", resourceCulture);
        }
    }
    
    internal static string HostingInvalidInitialization {
        get {
            return ResourceManager.GetString("Hosting_InvalidInitialization", resourceCulture);
        }
    }
    
    internal static string HostingNotFound {
        get {
            return ResourceManager.GetString("Hosting_NotFound", resourceCulture);
        }
    }
    
    internal static string ImpersonationContextFailedToImpersonateUser {
        get {
            return ResourceManager.GetString("ImpersonationContext_FailedToImpersonateUser", resourceCulture);
        }
    }
    
    internal static string ImpersonationContextFailedToRevertUser {
        get {
            return ResourceManager.GetString("ImpersonationContext_FailedToRevertUser", resourceCulture);
        }
    }
    
    internal static string JsonMethodHandlerInvalidHttpMethod {
        get {
            return ResourceManager.GetString("JsonMethodHandler_InvalidHttpMethod", resourceCulture);
        }
    }
    
    internal static string JsonMethodHandlerInvalidMethodRequest {
        get {
            return ResourceManager.GetString("JsonMethodHandler_InvalidMethodRequest", resourceCulture);
        }
    }
    
    internal static string JsonMethodHandlerInvalidParameter {
        get {
            return ResourceManager.GetString("JsonMethodHandler_InvalidParameter", resourceCulture);
        }
    }
    
    internal static string JsonMethodHandlerMethodNotFound {
        get {
            return ResourceManager.GetString("JsonMethodHandler_MethodNotFound", resourceCulture);
        }
    }
    
    internal static string JsonMethodHandlerMissingParameter {
        get {
            return ResourceManager.GetString("JsonMethodHandler_MissingParameter", resourceCulture);
        }
    }
    
    internal static string LanguageEntryNotFound {
        get {
            return ResourceManager.GetString("Language_EntryNotFound", resourceCulture);
        }
    }
    
    internal static string LanguageEntryValueMissing {
        get {
            return ResourceManager.GetString("Language_EntryValueMissing", resourceCulture);
        }
    }
    
    internal static string LanguageFileInvalidFileFormat {
        get {
            return ResourceManager.GetString("LanguageFile_InvalidFileFormat", resourceCulture);
        }
    }
    
    internal static string LanguageFileInvalidVersionAttribute {
        get {
            return ResourceManager.GetString("LanguageFile_InvalidVersionAttribute", resourceCulture);
        }
    }
    
    internal static string LanguageFileVersionNotSupported {
        get {
            return ResourceManager.GetString("LanguageFile_VersionNotSupported", resourceCulture);
        }
    }
    
    internal static string LicenseBaseDesktopRestricted {
        get {
            return ResourceManager.GetString("LicenseBase_DesktopRestricted", resourceCulture);
        }
    }
    
    internal static string LicenseBaseDomainRestricted {
        get {
            return ResourceManager.GetString("LicenseBase_DomainRestricted", resourceCulture);
        }
    }
    
    internal static string LicenseBaseKeyDisabled {
        get {
            return ResourceManager.GetString("LicenseBase_KeyDisabled", resourceCulture);
        }
    }
    
    internal static string LicenseBaseKeyNotValid {
        get {
            return ResourceManager.GetString("LicenseBase_KeyNotValid", resourceCulture);
        }
    }
    
    internal static string LicenseBaseProductNotApplicable {
        get {
            return ResourceManager.GetString("LicenseBase_ProductNotApplicable", resourceCulture);
        }
    }
    
    internal static string LicenseBaseVersionNotApplicableNew {
        get {
            return ResourceManager.GetString("LicenseBase_VersionNotApplicableNew", resourceCulture);
        }
    }
    
    internal static string LicenseBaseVersionNotApplicableOld {
        get {
            return ResourceManager.GetString("LicenseBase_VersionNotApplicableOld", resourceCulture);
        }
    }
    
    internal static string LocationAlreadyRegistered {
        get {
            return ResourceManager.GetString("Location_AlreadyRegistered", resourceCulture);
        }
    }
    
    internal static string LocationInvalid {
        get {
            return ResourceManager.GetString("Location_Invalid", resourceCulture);
        }
    }
    
    internal static string LocationNoDefaultRegistered {
        get {
            return ResourceManager.GetString("Location_NoDefaultRegistered", resourceCulture);
        }
    }
    
    internal static string LocationTypeNotFound {
        get {
            return ResourceManager.GetString("Location_TypeNotFound", resourceCulture);
        }
    }
    
    internal static string LogonCredentialLogonUserFailed {
        get {
            return ResourceManager.GetString("LogonCredential_LogonUserFailed", resourceCulture);
        }
    }
    
    internal static string PathSecurityIllegalCharactersInPath {
        get {
            return ResourceManager.GetString("PathSecurity_IllegalCharactersInPath", resourceCulture);
        }
    }
    
    internal static string ResourceHandlerResourceNotFound {
        get {
            return ResourceManager.GetString("ResourceHandler_ResourceNotFound", resourceCulture);
        }
    }
    
    internal static string ResourceHandlerResourceOpenError {
        get {
            return ResourceManager.GetString("ResourceHandler_ResourceOpenError", resourceCulture);
        }
    }
    
    internal static string TimeTrialCanNotExtend {
        get {
            return ResourceManager.GetString("TimeTrial_CanNotExtend", resourceCulture);
        }
    }
    
    internal static string TimeTrialKeyNotValid {
        get {
            return ResourceManager.GetString("TimeTrial_KeyNotValid", resourceCulture);
        }
    }
    
    internal static string TimeTrialProductNotApplicable {
        get {
            return ResourceManager.GetString("TimeTrial_ProductNotApplicable", resourceCulture);
        }
    }
}
