using System.Web.SessionState;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState
    {
    }
}
