/*
 * Receives a parsed multipart body as callbacks: BeginParse gets the boundary lengths, file data
 * arrives as byte ranges, and parameter data arrives as strings, with begin and end calls around
 * each part.
 */
using System;

namespace GleamTech.AspNet.Multipart
{
    public interface IMultipartHandler
    {
        void BeginParse(Int32 boundaryLength, Int32 finalBoundaryLength);

        Boolean BeginFilePart(String name, String fileName, String fileContentType, Int32 headerLength);

        Boolean WriteFilePartData(byte[] data, Int32 offset, Int32 count);

        Boolean EndFilePart();

        Boolean BeginParameterPart(String name, Int32 headerLength);

        Boolean WriteParameterPartData(String data);

        Boolean EndParameterPart();
    }
}
