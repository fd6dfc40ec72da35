using GleamTech.Configuration;
using GleamTech.Reflection;

namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents the configuration for Document Ultimate.
	/// </summary>
	[ProductConfiguration(
		KnownAssemblies = "GleamTech.FileUltimate",
		TrialDays = 30,
		TrialGuid = "{d20b7498-3426-4b6f-aa19-7cec0f7943e5}")]
	public sealed class DocumentUltimateConfiguration : ProductConfiguration<DocumentUltimateConfiguration>
	{
		int _maximumStackSize;
		
		public DocumentUltimateConfiguration()
		{
		}
		
		/// <summary>
		/// Maximum total size of all documents that can stored in the internal cache of the engine (in Mb).
		/// The engine removes the documents from its internal cache (resulting in them being disposed) once the total size of documents in cache
		/// exceeds this value. This removal happens in LRU manner. Defaults to 2048 Mb.
		/// </summary>
		public int MaximumStackSize
		{
			get { return _maximumStackSize; }
			set
			{
				_maximumStackSize = value;
			}
		}
		
		#region 1.8 LICENSE CODE

		/// <summary>
		/// The license is tied to this product's assembly info.
		/// </summary>
		protected override LicenseBase CreateLicense(string licenseKey)
		{
			return new ProductLicense(licenseKey, AssemblyInfo);
		}

		internal bool IsLicensed()
		{
			return base.CheckLicense();
		}

		internal int InstanceId
		{
			get { return base.InstanceId; }
		}

		#endregion

		/// <summary>
		/// Initializes the current instance of the configuration.
		/// </summary>
		protected sealed override void InitCurrent()
		{
			// Load fills this instance from the stored configuration before Current hands it out.
			base.Load();
		}

		/// <summary>
		/// Gets the current instance of the configuration.
		/// </summary>
		public static DocumentUltimateConfiguration Current
		{
			get { return CurrentInternal; }
		}
		
		/// <summary>
		/// Gets the assembly info for Document Ultimate.
		/// </summary>
		public static AssemblyInfo AssemblyInfo
		{
			get { return AssemblyInfoInternal; }
		}

		#region 1.8 LICENSE CODE

		/// <summary>
		/// No range check here; an index outside Instances throws from the indexer.
		/// </summary>
		internal static DocumentUltimateConfiguration GetInstance(int index)
		{
			return Instances[index];
		}

		public static void CheckPlatformSupport(string feature)
		{
			switch (feature)
			{
				case "DocumentViewer":
					break;
				case "PortableEngine":
					break;
				case "CadEngine":
					break;
				default:
					break;
			}
		}

		#endregion

	}
}
