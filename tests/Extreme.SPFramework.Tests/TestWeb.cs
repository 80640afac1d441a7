using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Web;
using System.Web.UI;

namespace Extreme.SPFramework.Tests
{
    /// <summary>
    /// Runs controls and requests as a page would. Mono's System.Web, on first use, swaps the
    /// configuration for a web.config one; the test assembly's own configuration is put back.
    /// </summary>
    internal static class TestWeb
    {
        static TestWeb()
        {
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object appConfiguration = configSystem.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            configSystem.SetValue(null, appConfiguration);
        }

        internal static string Render(Control control)
        {
            var text = new StringWriter();
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        /// <summary>
        /// Makes HttpContext.Current a request for the URL by the user; end it with EndRequest.
        /// </summary>
        internal static void BeginRequest(string url, string userName)
        {
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, url, string.Empty), new HttpResponse(TextWriter.Null))
            {
                User = new GenericPrincipal(new GenericIdentity(userName), new string[0])
            };
        }

        internal static void EndRequest()
        {
            HttpContext.Current = null;
        }
    }
}
