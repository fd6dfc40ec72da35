// Stand-in (stubs/VistaDB) for VistaDB's database open modes. SQLite locks the file itself, so the
// mode is accepted and not acted on.
namespace VistaDB
{
    public enum VistaDBDatabaseOpenMode
    {
        ExclusiveReadWrite
    }
}
