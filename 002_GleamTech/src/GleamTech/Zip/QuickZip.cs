/*
 * Packs files and folders, given by path, into a Deflate-compressed zip written either to a file
 * path or to a caller's stream. Both overloads walk the paths the same way: a folder adds every
 * file beneath it, a file adds one entry under its own name, and a path that is neither is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpCompress.Archives;

namespace GleamTech.Zip
{
  public static class QuickZip
  {
    /// <summary>
    /// Zip files and folders to file
    /// </summary>
    /// <param name="zipFile"></param>
    /// <param name="itemPaths"></param>
    public static void Zip(string zipFile, IEnumerable<string> itemPaths)
    {
      // Entries are only collected here; nothing is written until SaveTo runs after the loop.
      using (var zip = SharpCompress.Archives.Zip.ZipArchive.Create())
      {
        foreach (var itemPath in itemPaths)
        {
          if (Directory.Exists(itemPath))
          {
            var directoryInfo = new DirectoryInfo(itemPath);
            // Trimming trailing separators makes this length stop just before the separator, so
            // the +1 below skips exactly one character. Example: C:\data\ gives 7, and
            // C:\data\sub\a.txt becomes entry data/sub\a.txt.
            var baseLength = directoryInfo.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).Length;

            foreach (var fileInfo in directoryInfo.EnumerateFiles("*.*", SearchOption.AllDirectories))
              zip.AddEntry(directoryInfo.Name + "/" + fileInfo.FullName.Substring(baseLength + 1), fileInfo);
          }
          else if (File.Exists(itemPath))
          {
            var fileInfo = new FileInfo(itemPath);
            zip.AddEntry(fileInfo.Name, fileInfo);
          }
        }

        zip.SaveTo(zipFile, SharpCompress.Common.CompressionType.Deflate);
      }
    }

    /// <summary>
    /// Zip files and folders to stream
    /// </summary>
    /// <param name="zipStream"></param>
    /// <param name="itemPaths"></param>
    public static void Zip(Stream zipStream, IEnumerable<string> itemPaths)
    {
      // Unlike the file overload, each file is compressed into the stream as soon as it is
      // reached, and its last write time is stored as the entry time.
      using (var zip = new SharpCompress.Writers.Zip.ZipWriter(
        zipStream, new SharpCompress.Writers.Zip.ZipWriterOptions(SharpCompress.Common.CompressionType.Deflate)))
      {
        foreach (var itemPath in itemPaths)
        {
          if (Directory.Exists(itemPath))
          {
            var directoryInfo = new DirectoryInfo(itemPath);
            var baseLength = directoryInfo.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).Length;

            foreach (var fileInfo in directoryInfo.EnumerateFiles("*.*", 
              SearchOption.AllDirectories))
            {
              // Each source file is closed right after its entry is written, so only one is open
              // at a time.
              using (var fileStream = fileInfo.OpenRead())
              {
                zip.Write(
                  directoryInfo.Name + "/" + fileInfo.FullName.Substring(
                    baseLength + 1), 
                  fileStream, fileInfo.LastWriteTime);
              }
            }
          }
          else if (File.Exists(itemPath))
          {
            var fileInfo = new FileInfo(itemPath);

            using (var fileStream = fileInfo.OpenRead())
            {
              zip.Write(fileInfo.Name, fileStream, fileInfo.LastWriteTime);
            }
          }
        }
      }
    }
  }
}
