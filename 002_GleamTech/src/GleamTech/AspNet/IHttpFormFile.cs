/*
 * Describes an uploaded form file: its names, content type and byte length, read as a stream or
 * saved by path.
 */
using System;
using System.IO;

namespace GleamTech.AspNet
{
    public interface IHttpFormFile
    {
        Object Original { get; }

        String Name { get; }

        String FileName { get; }

        String ContentType { get; }

        Int64 ContentLength { get; }

        System.IO.Stream OpenReadStream();

        void SaveAs(String fileName);
    }
}
