using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents a document format supported by Document Ultimate.
	/// </summary>
	public class DocumentFormatInfo
	{
		/// <summary>
		/// Extension matching ignores case, so "PDF" and "pdf" count as one entry. The set always
		/// holds DefaultExtension.
		/// </summary>
		private readonly HashSet<string> _extensions;
		internal DocumentFormatGroup FormatGroup;
		private readonly DocumentFormat _valueValue;
		private readonly string _defaultExtensionValue;
		private readonly string _descriptionValue;

		/// <summary>
		/// The enum type.
		/// </summary>
		static readonly Type _enumType = typeof(DocumentFormat);

		/// <summary>
		/// Only the static constructor calls this, once per DocumentFormat member. All data comes
		/// from attributes on that enum field.
		/// </summary>
		private DocumentFormatInfo(DocumentFormat format)
		{
			// format must be a named member. For any other value ToString gives a number, GetField
			// returns null and the next line throws.
			var fieldInfo = _enumType.GetField(format.ToString());

			_valueValue = format;
			// The default extension is the member name in lower case, e.g. a member named Xyz
			// gives "xyz".
			_defaultExtensionValue = fieldInfo.Name.ToLowerInvariant();

			// The default extension goes in first, so Extensions is never empty, even without
			// FileExtension attributes.
			_extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {DefaultExtension};

			var formatGroupAttr = fieldInfo.GetCustomAttribute<FormatGroupAttribute>();

			// Without FormatGroupAttribute, FormatGroup keeps its enum default.
			if (formatGroupAttr != null)
				FormatGroup = formatGroupAttr.Group;

			// Extra extensions are lowercased. One that repeats the default extension is absorbed
			// by the set.
			foreach (var fileExtensionAttr in fieldInfo.GetCustomAttributes<FileExtensionAttribute>())
				_extensions.Add(fileExtensionAttr.Extension.ToLowerInvariant());

			var descriptionAttr = fieldInfo.GetCustomAttribute<DescriptionAttribute>();
			// Without DescriptionAttribute, Description and ToString return null.
			if (descriptionAttr != null)
				_descriptionValue = descriptionAttr.Description;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public DocumentFormat Value
		{
			get { return _valueValue; }
		}

		/// <summary>
		/// Gets the group.
		/// </summary>
		public DocumentFormatGroupInfo Group
		{
			// The group info is looked up again on every read.
			get { return DocumentFormatGroupInfo.Get(FormatGroup); }
		}

		/// <summary>
		/// Gets the default extension.
		/// </summary>
		public string DefaultExtension
		{
			get { return _defaultExtensionValue; }
		}

		/// <summary>
		/// Gets the extensions.
		/// </summary>
		public IEnumerable<string> Extensions
		{
			get { return _extensions; }
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public string Description
		{
			get { return _descriptionValue; }
		}

		/// <summary>
		/// Determines whether the format is supported for loading or saving for <paramref name="engine"/>.
		/// </summary>
		/// <returns><c>true</c> if the format is supported; otherwise, <c>false</c>.</returns>
		public bool SupportedFor(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			// The engine is found by its enum name, which must match a name EngineProviderBase
			// knows.
			var engineName = engine.ToString();

			switch (formatSupport)
			{
				case DocumentFormatSupport.Load:
					return IsLoadableBy(engineName);
				case DocumentFormatSupport.Save:
					return IsSaveableBy(engineName);
				case DocumentFormatSupport.Both:
					return IsLoadableBy(engineName) && IsSaveableBy(engineName);
				case DocumentFormatSupport.Either:
					return IsLoadableBy(engineName) || IsSaveableBy(engineName);
				case DocumentFormatSupport.None:
					return !IsLoadableBy(engineName) && !IsSaveableBy(engineName);
				default:
					return false;
			}
		}

		/// <summary>
		/// Determines whether the format is supported for loading or saving for <paramref name="engineFilter"/>.
		/// </summary>
		/// <returns><c>true</c> if the format is supported; otherwise, <c>false</c>.</returns>
		public bool SupportedFor(DocumentFormatSupport formatSupport, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			switch (formatSupport)
			{
				case DocumentFormatSupport.Load:
					return IsLoadableBy(engineFilter);
				case DocumentFormatSupport.Save:
					return IsSaveableBy(engineFilter);
				case DocumentFormatSupport.Both:
					return IsLoadableBy(engineFilter) && IsSaveableBy(engineFilter);
				case DocumentFormatSupport.Either:
					return IsLoadableBy(engineFilter) || IsSaveableBy(engineFilter);
				case DocumentFormatSupport.None:
					return !IsLoadableBy(engineFilter) && !IsSaveableBy(engineFilter);
				default:
					return false;
			}
		}
		
		private bool IsLoadableBy(string engineName)
		{
			// Any failure to get or query the engine counts as "not loadable" and is not
			// propagated.
			try
			{
				return EngineProviderBase.GetEngine(engineName).SupportsLoad(Value);
			}
			catch
			{
				return false;
			}
		}
		
		private bool IsLoadableBy(DocumentEngineFilter engineFilter)
		{
			switch (engineFilter)
			{
				// With no registered engines, All gives true and Any gives false.
				case DocumentEngineFilter.All:
					return EngineProviderBase.GetEngineNames().All(IsLoadableBy);
				case DocumentEngineFilter.Any:
					return EngineProviderBase.GetEngineNames().Any(IsLoadableBy);
				case DocumentEngineFilter.None:
					return !EngineProviderBase.GetEngineNames().Any(IsLoadableBy);
				default:
					return false;
			}
		}

		private bool IsSaveableBy(string engineName)
		{
			// Any failure to get or query the engine counts as "not saveable" and is not
			// propagated.
			try
			{
				return EngineProviderBase.GetEngine(engineName).SupportsSave(Value);

			}
			catch
			{
				return false;
			}
		}
		
		private bool IsSaveableBy(DocumentEngineFilter engineFilter)
		{
			switch (engineFilter)
			{
				case DocumentEngineFilter.All:
					return EngineProviderBase.GetEngineNames().All(IsSaveableBy);
				case DocumentEngineFilter.Any:
					return EngineProviderBase.GetEngineNames().Any(IsSaveableBy);
				case DocumentEngineFilter.None:
					return !EngineProviderBase.GetEngineNames().Any(IsSaveableBy);
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return Description;
		}
		
		/// <summary>
		/// Both maps are written only by the static constructor and are read-only after that.
		/// </summary>
		static readonly Dictionary<DocumentFormat, DocumentFormatInfo> _byValue;
		static readonly Dictionary<string, DocumentFormatInfo> _byExtension;
		
		/// <summary>
		/// Dictionary.Add throws on duplicates. If two members share an extension (case ignored),
		/// type initialization fails and every later use of this class throws
		/// TypeInitializationException.
		/// </summary>
		static DocumentFormatInfo()
		{
			_byValue = new Dictionary<DocumentFormat, DocumentFormatInfo>();
			_byExtension = new Dictionary<string, DocumentFormatInfo>(StringComparer.OrdinalIgnoreCase);
			
			foreach (var format in Enum<DocumentFormat>.GetValues())
			{
				if (format == DocumentFormat.Unknown)
					continue;

				var info = new DocumentFormatInfo(format);
				
				_byValue.Add(format, info);
				
				foreach (var extension in info.Extensions)
					_byExtension.Add(extension, info);
			}
		}
		
		/// <summary>
		/// Enumerate all format infos.
		/// </summary>
		public static IEnumerable<DocumentFormatInfo> Enumerate(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			foreach (var formatInfo in _byValue.Values)
				if (formatInfo.SupportedFor(formatSupport, engine))
					yield return formatInfo;
		}
		
		/// <summary>
		/// Enumerate all format infos.
		/// </summary>
		public static IEnumerable<DocumentFormatInfo> Enumerate(DocumentFormatSupport formatSupport = DocumentFormatSupport.Either, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			foreach (var formatInfo in _byValue.Values)
				if (formatInfo.SupportedFor(formatSupport, engineFilter))
					yield return formatInfo;
		}
		
		/// <summary>
		/// Enumerate all format extensions.
		/// </summary>
		public static IEnumerable<string> EnumerateExtensions(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			// Yields one result per extension, so a format with three extensions can appear three
			// times.
			foreach (var formatInfo in _byExtension)
				if (formatInfo.Value.SupportedFor(formatSupport, engine))
					yield return formatInfo.Key;
		}		
		
		/// <summary>
		/// Enumerate all format extensions.
		/// </summary>
		public static IEnumerable<string> EnumerateExtensions(DocumentFormatSupport formatSupport = DocumentFormatSupport.Either, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			foreach (var formatInfo in _byExtension)
				if (formatInfo.Value.SupportedFor(formatSupport, engineFilter))
					yield return formatInfo.Key;
		}
		
		/// <summary>
		/// Returns format info for specified <paramref name="file"/> or <c>null</c> if format is not supported.
		/// </summary>
		public static DocumentFormatInfo Get(string file)
		{
			// Null, empty or whitespace-only input gives null instead of throwing.
			if (string.IsNullOrWhiteSpace(file))
				return null;

			var path = new BackSlashPath(file);

			var extension = path.ExtensionWithoutDot;

			// With no extension, the file name itself minus leading dots is looked up, so a name
			// of just the extension still resolves.
			if (extension.Length == 0)
				extension = path.FileName.TrimStart('.'); //.extension

			DocumentFormatInfo documentFormatInfo;
			if (_byExtension.TryGetValue(extension, out documentFormatInfo))
				return documentFormatInfo;

			return null;
		}
		
		/// <summary>
		/// Returns format info for format or <c>null</c> if format is not supported.
		/// </summary>
		public static DocumentFormatInfo Get(DocumentFormat format)
		{
			DocumentFormatInfo documentFormatInfo;
			if (_byValue.TryGetValue(format, out documentFormatInfo))
				return documentFormatInfo;

			return null;
		}
	}
}
