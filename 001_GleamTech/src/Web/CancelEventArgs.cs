/*
 * Event arguments that a handler can mark as canceled with one Cancel call, which also records an
 * optional message giving the reason.
 */
using System;

namespace GleamTech.Web
{
    public class CancelEventArgs : EventArgs
    {
        public CancelEventArgs()
        {
        }

        public bool IsCanceled { get; private set; }
        public string Message { get; private set; }

        public void Cancel(string message)
        {
            IsCanceled = true;
            Message = message;
        }
    }
}
