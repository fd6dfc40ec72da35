// Stand-in (stubs/VistaDB) for a column value of the DDA API.
namespace VistaDB.DDA
{
    public sealed class VistaDBValue
    {
        internal VistaDBValue(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
