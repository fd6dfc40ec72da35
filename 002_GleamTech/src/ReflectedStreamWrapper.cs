/*
 * Lets the stream behind a StreamFileEntry be swapped after construction. It writes the first
 * non-public instance Stream field of StreamFileEntry through reflection, and InnerStream mirrors
 * that value.
 */
using System.IO;
using System.Linq;
using System.Reflection;

internal class ReflectedStreamWrapper : StreamFileEntry
{
    private static readonly FieldInfo streamField =
        typeof(StreamFileEntry)
            .GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .First(field => field.FieldType == typeof(Stream));

    public ReflectedStreamWrapper(Stream stream) : base(stream)
    {
        InnerStream = stream;
    }

    public Stream InnerStream { get; private set; }

    public void SetStream(Stream stream)
    {
        InnerStream = stream;
        streamField.SetValue(this, stream);
    }
}
