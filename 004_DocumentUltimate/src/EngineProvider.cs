/*
 * Keeps a process-wide registry of concrete conversion engine types, found by reflection over an
 * assembly, and creates them by name either fresh or as one shared instance per name. The static
 * constructor registers the engines of the defining assembly before any lookup can run, and
 * RegisterAssembly or RegisterEngine can add more later. Subclasses implement the format checks,
 * Load and Save2. They use the protected helpers to send input and output either to a file path or
 * to a stream from a handler on the conversion context, and SavePages writes one numbered output
 * per page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GleamTech;
using GleamTech.DocumentUltimate;
using GleamTech.IO;
using GleamTech.Reflection;
using GleamTech.Reflection.FastReflectionFactories;

abstract class ConversionEngine : IDisposable
{

	#region LifeCycle

	/// <summary>
	/// Maps an engine name to its primary format group and an invoker for its parameterless
	/// constructor; keys compare ignoring case, so "Pdf" and "PDF" are one entry.
	/// </summary>
	private static readonly ConcurrentDictionary<string, EngineInfo> MappedEngines;
	/// <summary>
	/// Holds the one shared instance per name that GetEngineByName hands out; engines returned by
	/// CreateEngineByName are never stored here.
	/// </summary>
	private static readonly ConcurrentDictionary<string, ConversionEngine> MemoizedEngineInstances;

	static ConversionEngine()
	{
		MappedEngines = new ConcurrentDictionary<string, EngineInfo>(StringComparer.OrdinalIgnoreCase);
		MemoizedEngineInstances = new ConcurrentDictionary<string, ConversionEngine>(StringComparer.OrdinalIgnoreCase);

		// Registers this assembly's engines here so that names resolve on the first use of the
		// class.
		RegisterAssembly(typeof(ConversionEngine).Assembly);
	}

	internal static void RegisterAssembly(Assembly assembly)
	{
		// Only concrete subclasses qualify; abstract intermediate types are skipped because they
		// cannot be constructed.
		var engineProviderTypes = assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(ConversionEngine)));
		foreach (var engineProviderType in engineProviderTypes)
			RegisterEngine(engineProviderType);
	}

	internal static void RegisterEngine(Type engineType)
	{
		string mappedName;
		var primaryFormatGroup = default(DocumentFormatGroup);
		var engineNameAttribute = engineType.GetCustomAttribute<EngineNameAttribute>();

		// A name from the attribute takes precedence. If that name parses, ignoring case, as a
		// DocumentFormatGroup value, it also becomes the primary group; otherwise the group stays
		// at its default.
		if (engineNameAttribute != null)
		{
			mappedName = engineNameAttribute.EngineName;
			Enum<DocumentFormatGroup>.TryParse(mappedName, true, out primaryFormatGroup);
		}
		else
		{
			// Without the attribute, a type named PdfEngineProvider maps to "Pdf"; a name without
			// that suffix is used whole.
			var engineName = engineType.Name;
			mappedName = engineName.EndsWith("EngineProvider")
				? engineName.Substring(0, engineName.Length - "EngineProvider".Length)
				: engineName;
		}

		// TryAdd keeps the first registration for a name, so a later type that maps to the same
		// name in any letter case is ignored without error.
		MappedEngines.TryAdd(mappedName, new EngineInfo
		{
			formatGroup = primaryFormatGroup,
			constructorInvoker = ConstructorInvokerFactory.Create(engineType.GetConstructor(Type.EmptyTypes))
		});
	}

	internal static ConversionEngine CreateEngine(DocumentEngine engine)
	{
		// The enum member's name is the lookup key, so it must match a registered name ignoring
		// case.
		return CreateEngineByName(engine.ToString());
	}

	internal static ConversionEngine CreateEngineByName(string engineName)
	{
		EngineInfo engineInfo;
		if (!MappedEngines.TryGetValue(engineName, out engineInfo))
			throw ExceptionUtil.ParameterInvalid(nameof(engineName), "The specified engine is not found.");

		// Each call builds a new engine, which the caller owns and must dispose.
		return (ConversionEngine)engineInfo.constructorInvoker.Invoke(new object[0]);
	}

	internal static ConversionEngine GetEngine(DocumentEngine engine)
	{
		return GetEngineByName(engine.ToString());
	}

	internal static ConversionEngine GetEngineByName(string engineName)
	{
		// If several callers ask for the same name at once, the factory can run more than once,
		// but only one result is stored and returned from then on.
		return MemoizedEngineInstances.GetOrAdd(engineName, (engineName2) => CreateEngineByName(engineName2));
	}

	internal static IEnumerable<string> GetEngineNames()
	{
		return MappedEngines.Keys;
	}

	internal static IEnumerable<string> GetEngineNamesForGroup(DocumentFormatGroup primaryFormatGroup)
	{
		// OrderByDescending is stable, so engines whose primary group matches come first and the
		// rest keep the dictionary's enumeration order.
		return MappedEngines.OrderByDescending(kvp => kvp.Value.formatGroup == primaryFormatGroup ? 1 : 0).Select(kvp => kvp.Key);
	}

	#endregion

	#region Helpers

	protected static void LoadInput(ConversionContext conversionContext, Action<string> diskLoadCallback, Action<Stream> streamLoadCallback)
	{
		// A null handler means the input file is a disk path, which goes straight to the callback.
		// Otherwise the handler opens it with the input options, and the stream is disposed once
		// the callback returns.
		if (conversionContext.InputContext.Handler == null)
			diskLoadCallback(conversionContext.InputContext.File);
		else
		{
			var streamResult = conversionContext.InputContext.Handler.OpenRead(conversionContext.InputContext.File, conversionContext.InputContext.Options);
			if (streamResult == null)
				throw ExceptionUtil.ParameterNull(nameof(streamResult));

			using (streamResult.Stream)
				streamLoadCallback(streamResult.Stream);
		}
	}

	protected static string[] SaveOutput(ConversionContext conversionContext, Action<string> diskSaveCallback, Action<Stream> streamSaveCallback)
	{
		if (conversionContext.OutputContext.Handler == null)
			diskSaveCallback(conversionContext.OutputContext.File);
		else
		{
			var streamResult = conversionContext.OutputContext.Handler.OpenWrite(conversionContext.OutputContext.File, conversionContext);
			if (streamResult == null)
				throw ExceptionUtil.ParameterNull(nameof(streamResult));

			using (streamResult.Stream)
				streamSaveCallback(streamResult.Stream);
		}

		// The returned name is the context's output file in both the disk case and the stream
		// case.
		return new[] { conversionContext.OutputContext.File };
	}

	protected static string[] SavePages(ConversionContext conversionContext, NumberRange range, int finalPageNumber, Action<int, string> diskSaveCallback, Action<int, Stream> streamSaveCallback)
	{
		var resultFiles = new List<string>();
		// Page files go beside the output file; when the path has no parent, the folder is empty
		// and page names stay relative.
		var outputFolder = new BackSlashPath(conversionContext.OutputContext.File).Parent() ?? (BackSlashPath)string.Empty;
		var pageDigits = CountDigits(finalPageNumber);
		// The page numbers are set on the context during the loop so the handler's OpenWrite can
		// read them, and both are reset to 0 afterwards.
		conversionContext.FinalPageNumber = finalPageNumber;

		// A handler that accepts a single output receives only the first page of the range.
		var pageNumbers = conversionContext.OutputContext.Handler is ISingleOutputHandler
			? range.Enumerate(finalPageNumber).Take(1)
			: range.Enumerate(finalPageNumber);

		foreach (var pageNumber in pageNumbers)
		{
			conversionContext.CurrentPageNumber = pageNumber;
			// For output file "report.pdf" with final page 120, page 7 is written as
			// "report-007.pdf" inside the output folder.
			var outputFile = outputFolder.Append(BuildPageFileName(conversionContext.OutputContext.File, pageNumber, pageDigits));

			if (conversionContext.OutputContext.Handler == null)
				diskSaveCallback(pageNumber, (string)outputFile);
			else
			{
				var streamResult = conversionContext.OutputContext.Handler.OpenWrite((string)outputFile, conversionContext);
				if (streamResult == null)
					throw ExceptionUtil.ParameterNull(nameof(streamResult));

				using (streamResult.Stream)
					streamSaveCallback(pageNumber, streamResult.Stream);
			}
     
			resultFiles.Add((string)outputFile);
		}

		conversionContext.CurrentPageNumber = 0;
		conversionContext.FinalPageNumber = 0;

		return resultFiles.ToArray();
	}

	protected static int CountDigits(int finalPageNumber)
	{
		// For 120, Log10 gives about 2.08, its floor is 2, and adding 1 gives 3 digits; for 10,
		// Log10 is exactly 1, which gives 2 digits.
		return (int)(Math.Floor(Math.Log10(finalPageNumber))+1);
	}

	protected static string BuildPageFileName(string outputFile, int pageNumber, int pageDigits)
	{
		var pathMembers = new BackSlashPath(outputFile);
		// Here "D3" pads 7 to "007". The result holds no folder, which SavePages adds.
		return pathMembers.FileNameWithoutExtension + "-" + pageNumber.ToString("D" + pageDigits) + pathMembers.Extension;
	}

	#endregion

	#region Inheritable API

	public abstract bool CanLoad(DocumentFormat format);

	public abstract bool CanSave(DocumentFormat format);

	/// <summary>
	/// By default, any loadable format is taken to convert to any savable format; an override can
	/// narrow this.
	/// </summary>
	public virtual bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
	{
		return CanLoad(loadFormat) && CanSave(saveFormat);
	}

	public abstract void Load(InputContext inputContext);
	
	public abstract string[] Save2(OutputContext outputContext);

	public abstract void Dispose();
	#endregion

	private class EngineInfo
	{
		public DocumentFormatGroup formatGroup;
		public IConstructorInvoker constructorInvoker;
	}
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
class FileExtensionAttribute : Attribute
{
	public FileExtensionAttribute(string extension)
	{
		Extension = extension;
	}

	public string Extension { get; private set; }
}

[AttributeUsage(AttributeTargets.Field)]
class FormatGroupAttribute : Attribute
{
	private readonly DocumentFormatGroup group;

	public FormatGroupAttribute(DocumentFormatGroup group)
	{
		this.group = group;
	}

	public DocumentFormatGroup Group { get { return group; } }
}
