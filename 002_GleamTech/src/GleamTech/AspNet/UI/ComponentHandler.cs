using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using GleamTech.Reflection;

namespace GleamTech.AspNet.UI
{
    /// <summary>
    /// The JSON method handler of a stateful component. Before each method it restores the
    /// component's state from the request parameter "stateId", unless the method has
    /// JsonMethodCustomState (it then calls SetState or TrySetState itself).
    /// </summary>
    [HandlerSession(HandlerSessionMode.ReadOnly)]
    public abstract class ComponentHandler<TState> : JsonMethodHandler where TState : ComponentState
    {
        private const string StateIdParameter = "stateId";

        public TState State { get; private set; }

        protected override bool DebugMode => State != null && State.DebugMode;

        protected override void OnMethodInvoking(MethodInfo method)
        {
            if (!method.IsDefined(typeof(JsonMethodCustomStateAttribute), true))
                SetState(Request[StateIdParameter]);
        }

        /// <summary>
        /// Throws when the state is not found (e.g. the session has expired).
        /// </summary>
        protected void SetState(string stateId)
        {
            if (!TrySetState(stateId))
                throw new Exception(ComponentStateManager.IsNewSession
                    ? "The session has expired, please reload the page."
                    : "The state of the component is not found, please reload the page.");
        }

        protected bool TrySetState(string stateId)
        {
            if (!ComponentStateManager.TryGetState(stateId, out TState state))
                return false;

            State = state;
            return true;
        }

        /// <summary>
        /// Sends an HTML page from a store as the response, with each placeholder of the dictionary
        /// replaced (placeholders match regardless of case).
        /// </summary>
        protected void SendErrorPage(AssemblyResourceStore assemblyResourceStore, string relativeFilePath, IDictionary<string, string> replacements = null)
        {
            string html;
            using (var reader = new StreamReader(assemblyResourceStore.Get(relativeFilePath).GetStream()))
                html = reader.ReadToEnd();

            if (replacements != null)
                foreach (var replacement in replacements)
                    html = Regex.Replace(html, Regex.Escape(replacement.Key), replacement.Value.Replace("$", "$$"), RegexOptions.IgnoreCase);

            Response.ClearContent();
            Response.ContentType = "text/html";
            Response.Charset = "utf-8";
            Response.Output.Write(html);
        }
    }
}
