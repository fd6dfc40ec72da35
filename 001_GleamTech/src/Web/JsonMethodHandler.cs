/*
 * Serves POST requests by calling a public instance method of a derived handler, chosen from the
 * path info after the handler URL, and writes its return value as JSON. ProcessRequest resolves
 * and checks the method. ParseRequestParameters collects raw values from a JSON-typed body or an
 * HTML form, GetObjectFromJson converts each value to its parameter's type, and SerializeToJson
 * writes the result. Failures are either written as a JSON error with status 500 or rethrown, as
 * GetIsAjaxRequest decides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

namespace GleamTech.Web
{
    public class JsonMethodHandler : IHttpHandler
    {
        #region Private Constants
        private const string JsonContentType = "application/json";
        private const string HtmlFormContentType = "application/x-www-form-urlencoded";
        #endregion

        #region Public Properties
        public HttpContext Context { get; private set; }
        public HttpRequest Request { get; private set; }
        public HttpResponse Response { get; private set; }
        #endregion

        #region Public Properties (IHttpHandler Members)
        /// <summary>
        /// Each request needs its own instance because Context, Request and Response are stored on
        /// it.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
        #endregion

        #region Public Methods (IHttpHandler Members)
        public void ProcessRequest(HttpContext context)
        {
            Context = context;
            Request = context.Request;
            Response = context.Response;

            MethodInfo methodInfo = null;

            try
            {
                if (Request.HttpMethod != "POST")
                    throw new ApplicationException(Exceptions.JsonMethodHandler_InvalidHttpMethod);               

                // For a path info of /GetItems the name is GetItems; lookup ignores case, so
                // getitems finds the same method. If the name is overloaded, GetMethod throws
                // AmbiguousMatchException, which lands in the general catch below.
                string methodName = Request.PathInfo.TrimStart('/');
                if ((methodInfo = GetType().GetMethod(methodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public)) == null
                    || !IsHandlerMethod(methodInfo))
                {
                    // Cleared so the error path decides Ajax handling from the Accept header
                    // instead of from a method that was found but is not allowed.
                    methodInfo = null;
                    throw new ApplicationException(Exceptions.JsonMethodHandler_MethodNotFound);
                }

                var parameterInfos = methodInfo.GetParameters();
                object[] invokeParameters = null;
                
                if (parameterInfos.Length > 0)
                {
                    invokeParameters = new object[parameterInfos.Length];

                    var parametersDictionary = ParseRequestParameters();

                    int i = 0;
                    foreach (var parameterInfo in parameterInfos)
                    {
                        string parameterValue;
                        // Parameters are matched by exact, case-sensitive name, and one missing
                        // value rejects the whole call.
                        if (!parametersDictionary.TryGetValue(parameterInfo.Name, out parameterValue))
                            throw new ApplicationException(string.Format(Exceptions.JsonMethodHandler_MissingParameter, parameterInfo.Name));

                        // Every raw value is parsed as JSON, so a string argument must arrive
                        // quoted while an int one can be sent as 5.
                        invokeParameters[i] = GetObjectFromJson(parameterValue, parameterInfo.ParameterType);
                        i++;
                    }
                }

                var invokeReturn = methodInfo.Invoke(this, invokeParameters);

                // Void methods write nothing here, leaving the response to the method itself.
                if (methodInfo.ReturnType != typeof(void))
                    SerializeToJson(invokeReturn);
            }
            catch (TargetInvocationException ex)
            {
                //When an exception is thrown inside a method which is being invoked from Reflection, the exception
                //is converted to a TargetInvocationException. So always use InnerException to avoid this.

                if (GetIsAjaxRequest(methodInfo))
                    HandleJsonMethodException(ex.InnerException);
                else
                    throw ex.InnerException;
            }
            catch (ApplicationException ex)
            {
                //When an internal exception is thrown (before invoking the method), wrap it within another
                //ApplicationException with a detailed message and rethrow it to the caller.

                var newEx = new ApplicationException(string.Format(Exceptions.JsonMethodHandler_InvalidMethodRequest, ex.Message));
                if (GetIsAjaxRequest(methodInfo))
                    HandleJsonMethodException(newEx);
                else
                    throw newEx;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a deserialization or reflection error, is reported as
                // a parsing error with the original kept as inner exception.
                var newEx = new ApplicationException(Exceptions.JsonMethodHandler_RequestParsingError, ex);
                if (GetIsAjaxRequest(methodInfo))
                    HandleJsonMethodException(newEx);
                else
                    throw newEx;
            }
        }
        #endregion

        #region Private Methods
        private bool IsRequestingJson
        {
            get
            {
                return Request.AcceptTypes != null &&
                    Array.Exists(Request.AcceptTypes, e => e.Equals(JsonContentType, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static bool IsHandlerMethod(MethodInfo methodInfo)
        {
            // Rejects property accessors and other special-name methods such as get_Context.
            if (methodInfo.IsSpecialName)
                return false;

            // The base definition makes an override count where it was first declared, so members
            // first declared on object or on JsonMethodHandler itself, like ToString or
            // ProcessRequest, are excluded; only methods introduced by a subclass qualify.
            var baseDeclaringType = methodInfo.GetBaseDefinition().DeclaringType;
            return baseDeclaringType != null && baseDeclaringType.IsSubclassOf(typeof(JsonMethodHandler));
        }

        private bool GetIsAjaxRequest(MethodInfo methodInfo)
        {
            // Before a method is resolved, the client's Accept header decides; afterwards a method
            // with a return value is treated as Ajax, and a void one as a normal request whose
            // errors propagate.
            return methodInfo == null ? IsRequestingJson : methodInfo.ReturnType != typeof(void);
        }

        private void SerializeToJson(object obj)
        {
            // A null result uses the object type, so the body is the JSON literal null.
            var objectType = obj == null ? typeof(object) : obj.GetType();

            var ser = new DataContractJsonSerializer(objectType);

            Response.ContentType = JsonContentType;
            Response.Charset = Encoding.UTF8.WebName;
            ser.WriteObject(Response.OutputStream, obj);

            // Skips the remaining pipeline events so nothing else writes to the response.
            Context.ApplicationInstance.CompleteRequest();
        }

        private void HandleJsonMethodException(Exception ex)
        {
            Response.StatusCode = 500;
            // Stops IIS from replacing the body with its custom error page, so the client can read
            // the message.
            Response.TrySkipIisCustomErrors = true;

            var exMessage = ex.Message;

            SerializeToJson(exMessage);
        }

        private Dictionary<string, string> ParseRequestParameters()
        {
            var parameters = new Dictionary<string, string>();

            // In the JSON branch the body is read as key=value lines, one per parameter, with both
            // sides trimmed; the part after the first equals sign is still JSON text.
            if (Request.ContentType.StartsWith(JsonContentType, StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(Request.InputStream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int indexOfEqualsChar = line.IndexOf('=');

                        string paramKey = line.Substring(0, indexOfEqualsChar).Trim();
                        string paramValue = line.Substring(indexOfEqualsChar + 1).Trim();

                        // A repeated key makes Add throw, which surfaces as a parsing error.
                        parameters.Add(paramKey, paramValue);
                    }
                }
            }
            else if (Request.ContentType.StartsWith(HtmlFormContentType, StringComparison.OrdinalIgnoreCase))
            {
                // Form fields keep their names; values are URL-decoded by ASP.NET but are still
                // parsed as JSON afterwards.
                for (int i = 0; i < Request.Form.Count; i++)
                    parameters.Add(Request.Form.GetKey(i), Request.Form.Get(i));
            }
            else
                throw new ApplicationException(string.Format(Exceptions.JsonMethodHandler_InvalidContentType, JsonContentType, HtmlFormContentType));

            return parameters;
        }

        private static object GetObjectFromJson(string jsonText, Type objectType)
        {
            var ser = new DataContractJsonSerializer(objectType);
            // The text is encoded as UTF-8 for the serializer.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonText));
            return ser.ReadObject(stream);
        }
        #endregion
    }
}
