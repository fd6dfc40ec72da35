// Stand-in (stubs/VistaDB) for VistaDB's engine entry point to its direct data access (DDA) API, as
// FileVista calls it: VistaDBEngine.Connections.OpenDDA().
namespace VistaDB.DDA
{
    public sealed class VistaDBEngine
    {
        private VistaDBEngine()
        {
        }

        public static VistaDBEngine Connections { get; } = new VistaDBEngine();

        public VistaDBDDA OpenDDA()
        {
            return new VistaDBDDA();
        }
    }
}
