/*
 * Viewer permission bits, each a distinct power of two, combined with bitwise OR. None is 0.
 */
using System;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    [Flags]
    public enum DocumentViewerPermissions
    {
        None = 0,
        Download = 1,
        DownloadAsPdf = 2,
        Print = 4,
        SelectText = 8,
        NavigatePages = 16,
        NavigateHistory = 32,
        Zoom = 64,
        Pan = 128,
        ChangeFitMode = 256,
        ChangeLayoutMode = 512,
        Rotate = 1024,
        Find = 2048,
        GoFullScreen = 4096,
        ViewThumbnails = 8192,
        ViewBookmarks = 16384,
        Search = 32768,
        ViewAnnotations = 65536,
        FillForms = 131072,
        ViewAttachments = 262144,
        /// <summary>
        /// This is 2^19 − 1, with every bit from Download (1) through ViewAttachments (262144) set.
        /// </summary>
        All = 524287
    }
}
