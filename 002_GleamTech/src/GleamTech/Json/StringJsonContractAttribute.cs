/*
 * Marks classes, including subclasses, to be serialized through a string converter.
 */
using System;
using Newtonsoft.Json.Serialization;

namespace GleamTech.Json
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StringJsonContractAttribute : Attribute
    {
    }
}
