using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GleamTech.AspNet
{
    /// <summary>
    /// A handler whose public methods (declared in derived classes) are called by name: the route
    /// path info names the method ("handler.ashx/GetUsers"). Arguments are taken by parameter name
    /// from a JSON object body (Content-Type application/json), the form and the query string;
    /// a missing argument gets the parameter's default. Methods need POST unless they have
    /// JsonMethodAllowGet. The return value is sent as JSON; an error is sent with status 500 as a
    /// JsonMethodExceptionResult ({"message": ...}), except from JsonMethodCustomResponse methods,
    /// which write their own response and whose errors go to the host.
    /// </summary>
    public abstract class JsonMethodHandler : Handler
    {
        private const string JsonContentType = "application/json";

        private JObject _jsonBody;

        protected virtual bool DebugMode => false;

        public override void Execute()
        {
            var method = FindMethod(GetType(), RoutePathInfo);
            var customResponse = method != null && method.IsDefined(typeof(JsonMethodCustomResponseAttribute), true);

            try
            {
                if (method == null)
                    throw Response.GetException(404, "The method \"" + RoutePathInfo + "\" is not found.");

                if (Request.HttpMethod != "POST" && !method.IsDefined(typeof(JsonMethodAllowGetAttribute), true))
                    throw Response.GetException(405, "The method \"" + method.Name + "\" can only be called with POST.");

                var arguments = method.GetParameters().Select(GetArgument).ToArray();

                OnMethodInvoking(method);

                object result;
                try
                {
                    result = method.Invoke(this, arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }

                if (!customResponse && method.ReturnType != typeof(void))
                {
                    Response.ContentType = JsonContentType;
                    Response.Charset = "utf-8";
                    Response.Output.Write(JsonConvert.SerializeObject(result));
                }
            }
            catch (Exception ex) when (!customResponse && !(ex is System.Threading.ThreadAbortException))
            {
                Response.ClearContent();
                Response.StatusCode = ex is HttpException httpException ? httpException.GetHttpCode() : 500;
                Response.ContentType = JsonContentType;
                Response.Charset = "utf-8";
                if (Context.OriginalContext is HttpContext httpContext)
                    httpContext.Response.TrySkipIisCustomErrors = true;
                Response.Output.Write(new JsonMethodExceptionResult(ex, DebugMode).ToJsonString());
            }
        }

        /// <summary>
        /// Called after the arguments are read, before the method runs.
        /// </summary>
        protected virtual void OnMethodInvoking(MethodInfo method)
        {
        }

        /// <summary>
        /// The public instance method of a derived class named by the first part of the path info
        /// (case ignored); not the accessors nor the overrides of the handler base classes.
        /// </summary>
        internal static MethodInfo FindMethod(Type handlerType, string routePathInfo)
        {
            var name = (routePathInfo ?? string.Empty).Split('/')[0];
            if (name.Length == 0)
                return null;

            return handlerType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                                     && !m.IsSpecialName
                                     && typeof(JsonMethodHandler).IsAssignableFrom(m.GetBaseDefinition().DeclaringType)
                                     && m.GetBaseDefinition().DeclaringType != typeof(JsonMethodHandler));
        }

        private object GetArgument(ParameterInfo parameter)
        {
            var type = parameter.ParameterType;

            if (Request.ContentType != null && Request.ContentType.StartsWith(JsonContentType, StringComparison.OrdinalIgnoreCase))
            {
                if (_jsonBody == null)
                {
                    using (var reader = new StreamReader(Request.InputStream))
                    {
                        var text = reader.ReadToEnd();
                        _jsonBody = text.Trim().Length == 0 ? new JObject() : JObject.Parse(text);
                    }
                }

                var token = _jsonBody.GetValue(parameter.Name, StringComparison.OrdinalIgnoreCase);
                if (token != null)
                    return token.ToObject(type);
            }

            var value = Request.Form[parameter.Name] ?? Request.QueryString[parameter.Name];
            if (value != null)
            {
                if (type == typeof(string))
                    return value;
                try
                {
                    return JsonConvert.DeserializeObject(value, type);
                }
                catch (JsonException)
                {
                    return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), type);
                }
            }

            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
