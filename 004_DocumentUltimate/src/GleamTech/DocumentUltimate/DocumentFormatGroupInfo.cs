using GleamTech.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Provides extra information about <see cref="DocumentFormatGroup"/>.
	/// </summary>
	public class DocumentFormatGroupInfo
	{
		private readonly HashSet<DocumentFormatInfo> formats;

		private readonly DocumentFormatGroup value;

		private readonly string description;

		private static readonly Type formatGroupType;

		/// <summary>
		/// Filled once in the static constructor with one entry per defined enum value, and only
		/// read afterwards.
		/// </summary>
		private static readonly Dictionary<DocumentFormatGroup, DocumentFormatGroupInfo> groups;

		/// <summary>
		/// Value of the format group.
		/// </summary>
		public DocumentFormatGroup Value
		{
			get
			{
				return value;
			}
		}

		/// <summary>
		/// Formats in the group.
		/// </summary>
		public IEnumerable<DocumentFormatInfo> Formats
		{
			get
			{
				return formats;
			}
		}

		/// <summary>
		/// Description of the format group as specified in <see cref="DescriptionAttribute"/>on the <see cref="DocumentFormatGroup"/> member.
		/// </summary>
		public string Description
		{
			get
			{
				return description;
			}
		}

		private DocumentFormatGroupInfo(DocumentFormatGroup formatGroup)
		{
			// Looked up by member name. This is reliable because the constructor only receives
			// values from the enum's defined members.
			FieldInfo field = formatGroupType.GetField(formatGroup.ToString());

			value = formatGroup;
			formats = new HashSet<DocumentFormatInfo>();

			// A format joins this group only when its FormatGroup equals this value.
			foreach (DocumentFormatInfo formatInfo in DocumentFormatInfo.Enumerate())
			{
				if (formatInfo.FormatGroup == formatGroup)
				{
					formats.Add(formatInfo);
				}
			}

			// A member without a DescriptionAttribute leaves the description null, and ToString
			// then returns null.
			DescriptionAttribute descriptionAttribute = field.GetCustomAttribute<DescriptionAttribute>();
			if (descriptionAttribute != null)
			{
				description = descriptionAttribute.Description;
			}
		}

		/// <summary>
		/// Enumerates the supported formats in the group.
		/// </summary>
		/// <param name="formatSupport">Direction of the support. For example if <see cref="DocumentFormatSupport.Load"/> is specified, only the formats that can be loaded will be returned.</param>
		/// <param name="engine">Specifies the engine to be tested against supportedForEngines in <see cref="DocumentFormatAttribute"/>.</param>
		public IEnumerable<DocumentFormatInfo> EnumerateFormats(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			// Lazy: the support filter runs only when the result is enumerated.
			foreach (DocumentFormatInfo formatInfo in formats)
			{
				if (formatInfo.SupportedFor(formatSupport, engine))
				{
					yield return formatInfo;
				}
			}
			yield break;
		}

		/// <summary>
		/// Enumerates the supported formats in the group.
		/// </summary>
		/// <param name="formatSupport">Direction of the support. For example if <see cref="DocumentFormatSupport.Load"/> is specified, only the formats that can be loaded will be returned.</param>
		/// <param name="engineFilter">Specifies the engine filter to be tested against supportedForEngines in <see cref="DocumentFormatAttribute"/>.</param>
		public IEnumerable<DocumentFormatInfo> EnumerateFormats(DocumentFormatSupport formatSupport = DocumentFormatSupport.Either, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			foreach (DocumentFormatInfo formatInfo in formats)
			{
				if (formatInfo.SupportedFor(formatSupport, engineFilter))
				{
					yield return formatInfo;
				}
			}
			yield break;
		}

		/// <summary>
		/// Returns the <see cref="Description"/>.
		/// </summary>
		public override string ToString()
		{
			return Description;
		}

		/// <summary>
		/// Enumerates the supported format groups.
		/// </summary>
		/// <param name="formatSupport">Direction of the support. For example if <see cref="DocumentFormatSupport.Load"/> is specified, only the format groups that can be loaded will be returned.</param>
		/// <param name="engine">Specifies the engine to be tested against supportedForEngines in <see cref="DocumentFormatAttribute"/>.</param>
		public static IEnumerable<DocumentFormatGroupInfo> Enumerate(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			// A group is yielded at most once, on its first supported format. The break prevents
			// duplicates, and groups with no supported format are skipped.
			foreach (DocumentFormatGroupInfo groupInfo in groups.Values)
			{
				foreach (DocumentFormatInfo formatInfo in groupInfo.formats)
				{
					if (formatInfo.SupportedFor(formatSupport, engine))
					{
						yield return groupInfo;
						break;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Enumerates the supported format groups.
		/// </summary>
		/// <param name="formatSupport">Direction of the support. For example if <see cref="DocumentFormatSupport.Load"/> is specified, only the format groups that can be loaded will be returned.</param>
		/// <param name="engineFilter">Specifies the engine filter to be tested against supportedForEngines in <see cref="DocumentFormatAttribute"/>.</param>
		public static IEnumerable<DocumentFormatGroupInfo> Enumerate(DocumentFormatSupport formatSupport = DocumentFormatSupport.Either, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			foreach (DocumentFormatGroupInfo groupInfo in groups.Values)
			{
				foreach (DocumentFormatInfo formatInfo in groupInfo.formats)
				{
					if (formatInfo.SupportedFor(formatSupport, engineFilter))
					{
						yield return groupInfo;
						break;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Gets <see cref="DocumentFormatGroupInfo"/> for the specified group.
		/// </summary>
		/// <param name="formatGroup">Format group that its info is to be retrieved.</param>
		public static DocumentFormatGroupInfo Get(DocumentFormatGroup formatGroup)
		{
			// Returns null instead of throwing for a value that is not a defined enum member.
			if (groups.TryGetValue(formatGroup, out var value))
			{
				return value;
			}
			return null;
		}

		static DocumentFormatGroupInfo()
		{
			formatGroupType = typeof(DocumentFormatGroup);
			groups = new Dictionary<DocumentFormatGroup, DocumentFormatGroupInfo>();

			// Building the groups enumerates all formats, so DocumentFormatInfo must be usable
			// while this type is initializing.
			foreach (DocumentFormatGroup current in Enum<DocumentFormatGroup>.GetValues())
			{
				groups.Add(current, new DocumentFormatGroupInfo(current));
			}
		}
	}
}
