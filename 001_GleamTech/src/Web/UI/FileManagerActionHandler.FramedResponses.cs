/*
 * Writes error output straight to the HTTP response and ends the request. The HTML pages come from
 * embedded resources. For a critical exception, a compatibility header is set first and the
 * exception message is serialized as a JSON string and substituted into the page template. Every
 * path then calls WriteFramedJson, which sets status 500 by default and pads short bodies.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace GleamTech.Web.UI
{
    public partial class FileManagerActionHandler : JsonMethodHandler, IReadOnlySessionState, IRequiresSessionState
    {
        internal static void WriteFramedJson(HttpContext context, string json, bool isError = true)
        {
            if (isError)
            {
                context.Response.StatusCode = 500;
                // Keeps IIS from replacing this body with its own error page for the 500 status.
                context.Response.TrySkipIisCustomErrors = true;
            }

            context.Response.Write(json);

            // Pads the body to at least 513 characters with spaces, e.g. a 100-character body gets
            // 413 spaces.
            if (json.Length < 513)
                context.Response.Write(new string(' ', 513 - json.Length));

            // Skips the remaining pipeline events so nothing else writes to this response.
            context.ApplicationInstance.CompleteRequest();
        }

        private void WriteOutOfMemoryExceptionHtml()
        {
            string html;
            using (var stream = ResourceHandler.GetAssemblyResourceStream(FileManager.ResourceStore, "Html.OutOfMemoryException.html"))
            using (var reader = new StreamReader(stream))
            {
                html = reader.ReadToEnd();
            }

            // isError is left at its default, so this page goes out with status 500.
            WriteFramedJson(Context, html);
        }

        private void WriteCriticalExceptionHtml(Exception ex)
        {
            try
            {
                { //Needed for old browsers
                    Response.AppendHeader("X-UA-Compatible", "IE=Edge");
                }
            }
            catch 
            {
                //Couldn't set headers, so just stop writing to HTTP response stream here
                Context.ApplicationInstance.CompleteRequest();
                return;
            }

            string html;
            using (var stream = ResourceHandler.GetAssemblyResourceStream(FileManager.ResourceStore, "Html.CriticalException.html"))
            using (var reader = new StreamReader(stream))
            {
                html = reader.ReadToEnd();
            }

            { //Escape
                var messageForJson = ex.Message;

                var jsonSerializer = new DataContractJsonSerializer(messageForJson.GetType());

                string serializerOutputWithJsonQuotes;
                using (var stream = new MemoryStream())
                {
                    // The output is a JSON string literal with escaping and its surrounding
                    // quotes.
                    jsonSerializer.WriteObject(stream, messageForJson);
                    serializerOutputWithJsonQuotes = Encoding.UTF8.GetString(stream.ToArray());
                }

                // The template fills {0}, so any other literal braces in it must be doubled or
                // Format throws.
                html = string.Format(html, serializerOutputWithJsonQuotes);
            }

            WriteFramedJson(Context, html);
        }
    }
}
