/*
 * Keeps a process-wide registry of engine subclasses, keyed by engine name without regard to
 * letter case, and gives those engines shared helpers for reading input and writing output. The
 * static constructor registers the subclasses found in this assembly, and each registration stores
 * an invoker for the type's parameterless constructor. CreateEngine builds a fresh engine on every
 * call, while GetEngine caches one instance per name. The load and save helpers prefer a physical
 * file path and fall back to a provider stream. SavePages writes one numbered file per page and
 * exposes the current and final page numbers on the conversion context while it runs.
 */
using GleamTech.Collections;
using GleamTech.DocumentUltimate;
using GleamTech.FileProviders;
using GleamTech.IO;
using GleamTech.Reflection;
using GleamTech.Reflection.FastReflectionFactories;
using GleamTech.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

internal abstract class EngineProviderBase : IDisposable
{
	/// <summary>
	/// A registry value holding the format group parsed from the engine name and a cached invoker
	/// for the type's parameterless constructor.
	/// </summary>
	private class EngineEntry
	{
		public DocumentFormatGroup FormatGroup;

		public IConstructorInvoker Invoker;
	}

	/// <summary>
	/// Holds the types that can be created, keyed by engine name; CreateEngine reads it and makes a
	/// new instance from it on each call.
	/// </summary>
	private static readonly ConcurrentDictionary<string, EngineEntry> Engines;

	/// <summary>
	/// Holds the shared instances, created the first time GetEngine asks for a name.
	/// </summary>
	private static readonly ConcurrentDictionary<string, EngineProviderBase> EngineInstances;

	static EngineProviderBase()
	{
		Engines = new ConcurrentDictionary<string, EngineEntry>(StringComparer.OrdinalIgnoreCase);
		EngineInstances = new ConcurrentDictionary<string, EngineProviderBase>(StringComparer.OrdinalIgnoreCase);
		RegisterAssembly(typeof(EngineProviderBase).Assembly);
	}

	internal static void RegisterAssembly(Assembly assembly)
	{
		Type baseType = typeof(EngineProviderBase);
		foreach (Type engineType in TypeCache.Get(assembly).FindInheritedClasses(baseType, true))
		{
			RegisterType(engineType);
		}
	}

	/// <summary>
	/// The engine name comes from EngineAttribute when present; otherwise it is the type name with
	/// a trailing "EngineProvider" removed, so "PdfEngineProvider" registers as "Pdf". Without the
	/// attribute, the format group stays 0.
	/// </summary>
	internal static void RegisterType(Type engineType)
	{
		string engine;
		DocumentFormatGroup documentFormatGroups = (DocumentFormatGroup)0;
		var customAttribute = engineType.GetCustomAttribute<EngineAttribute>();
		if (customAttribute != null)
		{
			engine = customAttribute.EngineName;
			Enum<DocumentFormatGroup>.TryParse(engine, ignoreCase: true, out documentFormatGroups);
		}
		else
		{
			string name = engineType.Name;
			engine = (name.EndsWith("EngineProvider") ? name.Substring(0, name.Length - "EngineProvider".Length) : name);
		}
		// TryAdd keeps the first registration for a name, so a later type with the same name in
		// any letter case is ignored.
		Engines.TryAdd(engine, new EngineEntry
		{
			FormatGroup = documentFormatGroups,
			Invoker = ConstructorInvokerFactory.Create(engineType.GetConstructor(Type.EmptyTypes))
		});
	}

	internal static EngineProviderBase CreateEngine(DocumentEngine engine)
	{
		return CreateEngine(engine.ToString());
	}

	internal static EngineProviderBase CreateEngine(string engineName)
	{
		if (!Engines.TryGetValue(engineName, out var value))
		{
			throw ExceptionUtil.ParameterInvalid("engineName", "The specified engine is not found.");
		}
		// Each call returns a new instance, which the caller owns.
		return (EngineProviderBase)value.Invoker.Invoke();
	}

	internal static EngineProviderBase GetEngine(DocumentEngine engine)
	{
		return GetEngine(engine.ToString());
	}

	internal static EngineProviderBase GetEngine(string engineName)
	{
		// Keeps one shared instance per name. Concurrent first calls may each run CreateEngine,
		// but only one result is stored and returned to all of them.
		return EngineInstances.GetOrAdd(engineName, CreateEngine);
	}

	internal static IEnumerable<string> GetEngineNames()
	{
		return Engines.Keys;
	}

	internal static IEnumerable<string> GetEngineNamesByGroup(DocumentFormatGroup primaryFormatGroup)
	{
		// Sorting on a bool puts false first, so engines of the primary group come first and the
		// rest follow; LINQ ordering is stable.
		return from kvp in Engines
			orderby kvp.Value.FormatGroup != primaryFormatGroup
			select kvp.Key;
	}

	protected static void LoadFromContext(ConversionContext conversionContext, Action<string> diskLoadCallback, Action<Stream> streamLoadCallback)
	{
		// A physical path lets the engine read the file directly; otherwise the provider stream is
		// opened and then disposed after the callback returns.
		if (PhysicalFileHelper.TryGetPhysicalPath(conversionContext.InputContext.File, out var physicalPath))
		{
			diskLoadCallback(physicalPath);
			return;
		}
		using Stream stream = conversionContext.InputContext.File.OpenRead();
		streamLoadCallback(stream);
	}

	protected static string[] SaveToContext(ConversionContext conversionContext, Action<string> diskSaveCallback, Action<Stream> streamSaveCallback)
	{
		if (PhysicalFileHelper.TryGetPhysicalPath(conversionContext.OutputContext.File, out var physicalPath))
		{
			// Parent folders are created first so the disk callback can write to a directory that
			// does not exist yet.
			PhysicalFileHelper.CreateParentIfNotExists(physicalPath);
			diskSaveCallback(physicalPath);
		}
		else
		{
			using Stream stream = conversionContext.OutputContext.File.OpenWrite();
			streamSaveCallback(stream);
		}
		// The result is the provider's file name, not the physical path.
		return new string[1] { conversionContext.OutputContext.File.File };
	}

	protected static string[] SavePages(ConversionContext conversionContext, NumberRange range, int finalPageNumber, Action<int, string> diskSaveCallback, Action<int, Stream> streamSaveCallback)
	{
		List<string> list = new List<string>();
		// Page numbers are padded to the width of the last page: a finalPageNumber of 120 gives 3
		// digits, so page 7 of out/doc.png becomes out/doc-007.png.
		int digitCount = CountDigits(finalPageNumber);
		conversionContext.FinalPageNumber = finalPageNumber;
		// When the output provider cannot serialize, only the first page of the range is written.
		foreach (int item in (!conversionContext.OutputContext.File.CanSerialize) ? range.Enumerate(finalPageNumber).Take(1) : range.Enumerate(finalPageNumber))
		{
			// Each page is written through a clone of the output provider, renamed to that page's
			// numbered file.
			FileProvider fileProvider = conversionContext.OutputContext.File.Clone();
			fileProvider.File = BuildPageFileName(conversionContext.OutputContext.File.File, item, digitCount);
			conversionContext.CurrentPageNumber = item;
			if (PhysicalFileHelper.TryGetPhysicalPath(fileProvider, out var physicalPath))
			{
				PhysicalFileHelper.CreateParentIfNotExists(physicalPath);
				diskSaveCallback(item, physicalPath);
			}
			else
			{
				using Stream stream = fileProvider.OpenWrite();
				streamSaveCallback(item, stream);
			}
			list.Add(fileProvider.File);
		}
		// Both page numbers are reset to 0 once every page is written.
		conversionContext.CurrentPageNumber = 0;
		conversionContext.FinalPageNumber = 0;
		return list.ToArray();
	}

	/// <summary>
	/// Opens a writable stream for a differently named file through the same provider as the main
	/// output. File.Create truncates any existing file, and the caller owns the returned stream.
	/// </summary>
	protected static Stream CreateOutputStream(OutputContext outputContext, string relatedFile)
	{
		FileProvider fileProvider = outputContext.File.Clone();
		fileProvider.File = relatedFile;
		if (PhysicalFileHelper.TryGetPhysicalPath(fileProvider, out var physicalPath))
		{
			PhysicalFileHelper.CreateParentIfNotExists(physicalPath);
			return File.Create(physicalPath);
		}
		return fileProvider.OpenWrite();
	}

	protected static int CountDigits(int finalPageNumber)
	{
		// Takes the floor of log10 and adds one: 9 gives 1, 10 gives 2, and 999 gives 3. The page
		// count must be positive.
		return (int)Math.Floor(Math.Log10(finalPageNumber)) + 1;
	}

	protected static string BuildPageFileName(string outputFile, int pageNumber, int pageDigits)
	{
		PhysicalPath physicalPath = new PhysicalPath(outputFile);
		PhysicalPath arg = physicalPath.Parent();
		// Inserts "-" and the zero-padded number before the extension, so "doc.pdf" at page 3 with
		// 2 digits gives "doc-03.pdf"; with no parent folder, the bare name is returned.
		string argument = physicalPath.FileNameWithoutExtension + "-" + pageNumber.ToString("D" + pageDigits) + physicalPath.Extension;
		if (arg.ToString().Length > 0)
		{
			return arg.Append(argument).ToString();
		}
		return argument;
	}

	protected EngineProviderBase()
	{
	}

	public virtual bool CanConvert(DocumentFormat loadFormat, DocumentFormat saveFormat)
	{
		// Load support is checked first, and save support is checked only when loading is
		// possible.
		if (SupportsLoad(loadFormat))
		{
			return SupportsSave(saveFormat);
		}
		return false;
	}

	public abstract bool SupportsLoad(DocumentFormat format);

	public abstract bool SupportsSave(DocumentFormat format);

	public abstract void Load(InputContext inputContext);

	public abstract string[] Save(OutputContext outputContext);

	public abstract void Dispose();
}
