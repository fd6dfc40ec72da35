using System;
using System.Web;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// Keeps the states of rendered components in the session of the current request, by state id.
    /// </summary>
    public static class ComponentStateManager
    {
        private const string KeyPrefix = "GleamTech.ComponentState.";

        /// <summary>
        /// False when the session or the state is not there (e.g. the session has expired) or the
        /// state is of another type.
        /// </summary>
        public static bool TryGetState<T>(string stateId, out T state) where T : ComponentState
        {
            var session = HttpContext.Current?.Session;
            state = string.IsNullOrEmpty(stateId) || session == null ? null : session[KeyPrefix + stateId] as T;
            return state != null;
        }

        internal static void SetState(ComponentState state)
        {
            var session = HttpContext.Current?.Session
                          ?? throw new InvalidOperationException("The component state can not be kept: the page has no session state.");
            session[KeyPrefix + state.Id] = state;
        }

        /// <summary>
        /// Whether the current session has just begun, i.e. an earlier one has expired.
        /// </summary>
        internal static bool IsNewSession => HttpContext.Current?.Session?.IsNewSession ?? true;
    }
}
