/*
 * Bit flags for viewer features, one bit each from 0x1 to 0x20000. Combine them with | and test
 * them with & or HasFlag; None (0) grants nothing.
 */
using System;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
	[Flags]
	public enum DocumentViewerPermissions
	{
		None					= 0,
		Download				= 0x1,
		DownloadAsPdf			= 0x2,
		Print					= 0x4,
		SelectText				= 0x8,
		NavigatePages			= 0x10,
		NavigateHistory			= 0x20,
		Zoom					= 0x40,
		Pan						= 0x80,
		ChangeFitMode			= 0x100,
		ChangeLayoutMode		= 0x200,
		Rotate					= 0x400,
		Find					= 0x800,
		GoFullScreen			= 0x1000,
		ViewThumbnails			= 0x2000,
		ViewBookmarks			= 0x4000,
		Search					= 0x8000,
		ViewAnnotations			= 0x10000,
		FillForms				= 0x20000,
		/// <summary>
		/// All ORs the eighteen flags together, giving 0x3FFFF. A new flag must be added here too,
		/// or All will not include it.
		/// </summary>
		All						= Download | DownloadAsPdf | Print | SelectText | NavigatePages | NavigateHistory | Zoom |
								  Pan | ChangeFitMode | ChangeLayoutMode | Rotate | Find | GoFullScreen | ViewThumbnails |
								  ViewBookmarks | Search | ViewAnnotations | FillForms
	}
}
