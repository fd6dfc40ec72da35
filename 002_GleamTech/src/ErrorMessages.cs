using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel;
using System.Resources;

using System.Globalization;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal class ErrorMessages
{
	private static ResourceManager resourceMan;
	
	private static CultureInfo resourceCulture;
	
	internal ErrorMessages()
	{
	}
	
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal static ResourceManager Resources
	{
		get
		{
			if (object.ReferenceEquals(resourceMan, null))
			{
				resourceMan = new ResourceManager("_MO", typeof(ErrorMessages).Assembly);
			}
			return resourceMan;
		}
	}
	
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal static CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}
	
	internal static string ArchiveInvalid
	{
		get
		{
			return Resources.GetString("ArchiveFileSystem_InvalidArchive", resourceCulture);
		}
	}
	
	internal static string ArchiveNotWritable
	{
		get
		{
			return Resources.GetString("ArchiveFileSystem_NotWritable", resourceCulture);
		}
	}
	
	internal static string ArchiveUnknownExtension
	{
		get
		{
			return Resources.GetString("ArchiveFileSystem_UnknownExtension", resourceCulture);
		}
	}
	
	internal static string AspNetStreamNotAccessible
	{
		get
		{
			return Resources.GetString("AspNetRequest_StreamNotAccessible", resourceCulture);
		}
	}

	internal static string AspNetSessionDisabled
	{
		get
		{
			return Resources.GetString("AspNetSession_SessionDisabled", resourceCulture);
		}
	}

	internal static string AspNetSessionReadOnly
	{
		get
		{
			return Resources.GetString("AspNetSession_SessionReadOnly", resourceCulture);
		}
	}

	internal static string AssemblyOverrideFileOpenError
	{
		get
		{
			return Resources.GetString("AssemblyResourceStore_OverrideFileOpenError", resourceCulture);
		}
	}

	internal static string AssemblyResourceNotFound
	{
		get
		{
			return Resources.GetString("AssemblyResourceStore_ResourceNotFound", resourceCulture);
		}
	}

	internal static string AssemblyResourceOpenError
	{
		get
		{
			return Resources.GetString("AssemblyResourceStore_ResourceOpenError", resourceCulture);
		}
	}
	
	internal static string ComponentInvalidId
	{
		get
		{
			return Resources.GetString("Component_InvalidId", resourceCulture);
		}
	}
	
	internal static string ComponentPageHeaderNotAvailable
	{
		get
		{
			return Resources.GetString("ComponentControl_PageHeaderNotAvailable", resourceCulture);
		}
	}
	
	internal static string ComponentNonStaticDelegates
	{
		get
		{
			return Resources.GetString("ComponentStateManager_NonStaticDelegates", resourceCulture);
		}
	}
	
	internal static string ConfigurationInvalidFileFormat
	{
		get
		{
			return Resources.GetString("ConfigurationFile_InvalidFileFormat", resourceCulture);
		}
	}

	internal static string ConfigurationInvalidVersionAttribute
	{
		get
		{
			return Resources.GetString("ConfigurationFile_InvalidVersionAttribute", resourceCulture);
		}
	}

	internal static string ConfigurationVersionNotSupported
	{
		get
		{
			return Resources.GetString("ConfigurationFile_VersionNotSupported", resourceCulture);
		}
	}

	internal static string ParameterEmptyArray
	{
		get
		{
			return Resources.GetString("ExceptionUtil_ParameterEmptyArray", resourceCulture);
		}
	}
	
	internal static string ParameterEmptyString
	{
		get
		{
			return Resources.GetString("ExceptionUtil_ParameterEmptyString", resourceCulture);
		}
	}
	
	internal static string ParameterNull
	{
		get
		{
			return Resources.GetString("ExceptionUtil_ParameterNull", resourceCulture);
		}
	}

	internal static string FileProviderInvalid
	{
		get
		{
			return Resources.GetString("FileProvider_Invalid", resourceCulture);
		}
	}

	internal static string FileResponseInvalidRange
	{
		get
		{
			return Resources.GetString("FileResponse_InvalidRange", resourceCulture);
		}
	}

	internal static string FileResponsePreconditionFailed
	{
		get
		{
			return Resources.GetString("FileResponse_PreconditionFailed", resourceCulture);
		}
	}

	internal static string FileSystemAccessDenied
	{
		get
		{
			return Resources.GetString("FileSystem_AccessDenied", resourceCulture);
		}
	}

	internal static string FileSystemDestinationIsSameFile
	{
		get
		{
			return Resources.GetString("FileSystem_DestinationIsSameFile", resourceCulture);
		}
	}

	internal static string FileSystemDestinationIsSameFolder
	{
		get
		{
			return Resources.GetString("FileSystem_DestinationIsSameFolder", resourceCulture);
		}
	}

	internal static string FileSystemDestinationIsSubfolder
	{
		get
		{
			return Resources.GetString("FileSystem_DestinationIsSubfolder", resourceCulture);
		}
	}

	internal static string FileSystemFileAlreadyExists
	{
		get
		{
			return Resources.GetString("FileSystem_FileAlreadyExists", resourceCulture);
		}
	}

	internal static string FileSystemFileNotFound
	{
		get
		{
			return Resources.GetString("FileSystem_FileNotFound", resourceCulture);
		}
	}

	internal static string FileSystemFolderAlreadyExists
	{
		get
		{
			return Resources.GetString("FileSystem_FolderAlreadyExists", resourceCulture);
		}
	}

	internal static string FileSystemFolderNotFound
	{
		get
		{
			return Resources.GetString("FileSystem_FolderNotFound", resourceCulture);
		}
	}

	internal static string FileSystemInsufficientTrustLevel
	{
		get
		{
			return Resources.GetString("FileSystem_InsufficientTrustLevel", resourceCulture);
		}
	}

	internal static string HostingInvalidInitialization
	{
		get
		{
			return Resources.GetString("Hosting_InvalidInitialization", resourceCulture);
		}
	}

	internal static string HostingNotFound
	{
		get
		{
			return Resources.GetString("Hosting_NotFound", resourceCulture);
		}
	}
	
	internal static string ImpersonationFailedToImpersonate
	{
		get
		{
			return Resources.GetString("ImpersonationContext_FailedToImpersonateUser", resourceCulture);
		}
	}
	
	internal static string ImpersonationFailedToRevert
	{
		get
		{
			return Resources.GetString("ImpersonationContext_FailedToRevertUser", resourceCulture);
		}
	}
	
	internal static string JsonInvalidHttpMethod
	{
		get
		{
			return Resources.GetString("JsonMethodHandler_InvalidHttpMethod", resourceCulture);
		}
	}
	
	internal static string JsonInvalidMethodRequest
	{
		get
		{
			return Resources.GetString("JsonMethodHandler_InvalidMethodRequest", resourceCulture);
		}
	}
	
	internal static string JsonInvalidParameter
	{
		get
		{
			return Resources.GetString("JsonMethodHandler_InvalidParameter", resourceCulture);
		}
	}
	
	internal static string JsonMethodNotFound
	{
		get
		{
			return Resources.GetString("JsonMethodHandler_MethodNotFound", resourceCulture);
		}
	}
	
	internal static string JsonMissingParameter
	{
		get
		{
			return Resources.GetString("JsonMethodHandler_MissingParameter", resourceCulture);
		}
	}
	
	internal static string LanguageEntryNotFound
	{
		get
		{
			return Resources.GetString("Language_EntryNotFound", resourceCulture);
		}
	}
	
	internal static string LanguageEntryValueMissing
	{
		get
		{
			return Resources.GetString("Language_EntryValueMissing", resourceCulture);
		}
	}
	
	internal static string LanguageFileInvalidFormat
	{
		get
		{
			return Resources.GetString("LanguageFile_InvalidFileFormat", resourceCulture);
		}
	}
	
	internal static string LanguageFileInvalidVersionAttribute
	{
		get
		{
			return Resources.GetString("LanguageFile_InvalidVersionAttribute", resourceCulture);
		}
	}
	
	internal static string LanguageFileVersionNotSupported
	{
		get
		{
			return Resources.GetString("LanguageFile_VersionNotSupported", resourceCulture);
		}
	}

	internal static string LicenseDesktopRestricted
	{
		get
		{
			return Resources.GetString("LicenseBase_DesktopRestricted", resourceCulture);
		}
	}

	internal static string LicenseDomainRestricted
	{
		get
		{
			return Resources.GetString("LicenseBase_DomainRestricted", resourceCulture);
		}
	}

	internal static string LicenseKeyDisabled
	{
		get
		{
			return Resources.GetString("LicenseBase_KeyDisabled", resourceCulture);
		}
	}

	internal static string LicenseKeyNotValid
	{
		get
		{
			return Resources.GetString("LicenseBase_KeyNotValid", resourceCulture);
		}
	}

	internal static string LicenseProductNotApplicable
	{
		get
		{
			return Resources.GetString("LicenseBase_ProductNotApplicable", resourceCulture);
		}
	}

	internal static string LicenseVersionNotApplicableNew
	{
		get
		{
			return Resources.GetString("LicenseBase_VersionNotApplicableNew", resourceCulture);
		}
	}

	internal static string LicenseVersionNotApplicableOld
	{
		get
		{
			return Resources.GetString("LicenseBase_VersionNotApplicableOld", resourceCulture);
		}
	}

	internal static string LogonUserFailed
	{
		get
		{
			return Resources.GetString("LogonCredential_LogonUserFailed", resourceCulture);
		}
	}

	internal static string PathIllegalCharacters
	{
		get
		{
			return Resources.GetString("PathSecurity_IllegalCharactersInPath", resourceCulture);
		}
	}
	
	internal static string ProviderAlreadyRegistered
	{
		get
		{
			return Resources.GetString("Provider_AlreadyRegistered", resourceCulture);
		}
	}
	
	internal static string ProviderInvalid
	{
		get
		{
			return Resources.GetString("Provider_Invalid", resourceCulture);
		}
	}
	
	internal static string ProviderNoCreateDefaultMethod
	{
		get
		{
			return Resources.GetString("Provider_NoCreateDefaultMethod", resourceCulture);
		}
	}
	
	internal static string ProviderTypeNotFound
	{
		get
		{
			return Resources.GetString("Provider_TypeNotFound", resourceCulture);
		}
	}
	
	internal static string ProviderInfoNeedsConstructor
	{
		get
		{
			return Resources.GetString("ProviderInfo_NeedsConstructor", resourceCulture);
		}
	}

	internal static string ResourceHandlerNotFound
	{
		get
		{
			return Resources.GetString("ResourceHandler_ResourceNotFound", resourceCulture);
		}
	}

	internal static string ResourceHandlerOpenError
	{
		get
		{
			return Resources.GetString("ResourceHandler_ResourceOpenError", resourceCulture);
		}
	}

	internal static string TimeTrialCannotExtend
	{
		get
		{
			return Resources.GetString("TimeTrial_CanNotExtend", resourceCulture);
		}
	}

	internal static string TimeTrialKeyNotValid
	{
		get
		{
			return Resources.GetString("TimeTrial_KeyNotValid", resourceCulture);
		}
	}

	internal static string TimeTrialProductNotApplicable
	{
		get
		{
			return Resources.GetString("TimeTrial_ProductNotApplicable", resourceCulture);
		}
	}
}
