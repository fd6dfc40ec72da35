/*
 * Describes each DocumentFormatGroup value with its description text and the set of formats that
 * belong to it. The static constructor builds one instance for every value returned by
 * Enum<DocumentFormatGroup>.GetValues, and Get looks them up. Formats come from
 * DocumentFormatInfo.Enumerate with no support or engine restriction and are kept by group, so
 * each group holds all of its formats. The instance and static Enumerate methods then filter by
 * kind of support and by a specific engine or an engine filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using GleamTech.Reflection;

namespace GleamTech.DocumentUltimate
{
	public class DocumentFormatGroupInfo
	{
		/// <summary>
		/// The set drops a format that is enumerated twice, using DocumentFormatInfo's equality.
		/// </summary>
		private readonly HashSet<DocumentFormatInfo> _formats;
		private readonly DocumentFormatGroup _value;
		private readonly string _description;

		#region LifeCycle

		private static readonly Type FormatGroupType;
		private static readonly Dictionary<DocumentFormatGroup, DocumentFormatGroupInfo> FormatGroupInfos;

		private DocumentFormatGroupInfo(DocumentFormatGroup formatGroup)
		{
			// The enum field is read only for its Description attribute. FormatGroupType must
			// already be set here, which the static constructor does before it creates any
			// instance.
			var enumValueField = FormatGroupType.GetField(formatGroup.ToString());

			_value = formatGroup;
			_formats = new HashSet<DocumentFormatInfo>();

			foreach (var documentFormatInfo in DocumentFormatInfo.Enumerate(DocumentFormatSupport.Either, DocumentEngineFilter.Any))
			{
				if (documentFormatInfo.formatGroup == formatGroup)
					_formats.Add(documentFormatInfo);
			}

			// Without a Description attribute the description stays null, and ToString then
			// returns null too.
			var descriptionAttribute = enumValueField.GetCustomAttribute<DescriptionAttribute>();
			if (descriptionAttribute != null)
				_description = descriptionAttribute.Description;
		}
		#endregion

		#region Public API

		public DocumentFormatGroup Value
		{
			get { return _value; }
		}

		public IEnumerable<DocumentFormatInfo> Formats
		{
			get { return _formats; }
		}

		public string Description
		{
			get { return _description; }
		}

		public IEnumerable<DocumentFormatInfo> EnumerateFormats(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			// Filters lazily, so nothing is checked until the caller enumerates, and each pass
			// re-runs the checks.
			foreach (var documentFormat in _formats)
			{
				if (documentFormat.SupportedFor(formatSupport, engine))
					yield return documentFormat;
			}
		}

		public IEnumerable<DocumentFormatInfo> EnumerateFormats(DocumentFormatSupport formatSupport = DocumentFormatSupport.Either, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			foreach (var documentFormat in _formats)
			{
				if (documentFormat.SupportedFor(formatSupport, engineFilter))
					yield return documentFormat;
			}
		}

		public override string ToString()
		{
			return Description;
		}
		#endregion

		#region Static API

		static DocumentFormatGroupInfo()
		{
			// This is assigned before the loop because each instance constructor reads it.
			FormatGroupType = typeof(DocumentFormatGroup);

			FormatGroupInfos = new Dictionary<DocumentFormatGroup, DocumentFormatGroupInfo>();
			foreach (var documentFormatGroup in Enum<DocumentFormatGroup>.GetValues())
				FormatGroupInfos.Add(documentFormatGroup, new DocumentFormatGroupInfo(documentFormatGroup));
		}

		public static IEnumerable<DocumentFormatGroupInfo> Enumerate(DocumentFormatSupport formatSupport, DocumentEngine engine)
		{
			foreach (var formatGroupInfo in FormatGroupInfos.Values)
			{
				//yield only if group is supported
				foreach (var foundInfo in formatGroupInfo._formats)
				{
					// The break yields a group at most once, as soon as any of its formats
					// qualifies; a group with no qualifying format is left out.
					if (foundInfo.SupportedFor(formatSupport, engine))
					{
						yield return formatGroupInfo;
						break;
					}
				}
			}
		}

		public static IEnumerable<DocumentFormatGroupInfo> Enumerate(DocumentFormatSupport formatSupport = DocumentFormatSupport.Either, DocumentEngineFilter engineFilter = DocumentEngineFilter.Any)
		{
			foreach (var formatGroupInfo in FormatGroupInfos.Values)
			{
				//yield only if group is supported
				foreach (var foundInfo in formatGroupInfo._formats)
				{
					if (foundInfo.SupportedFor(formatSupport, engineFilter))
					{
						yield return formatGroupInfo;
						break;
					}
				}
			}
		}

		public static DocumentFormatGroupInfo Get(DocumentFormatGroup formatGroup)
		{
			DocumentFormatGroupInfo info;
			// Returns null instead of throwing for a value that has no entry, such as an undefined
			// number cast to the enum.
			return FormatGroupInfos.TryGetValue(formatGroup, out info) ? info : null;
		}
		#endregion
	}
}
