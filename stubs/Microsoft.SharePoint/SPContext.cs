// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System.Web;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The site and web of the current request's URL, kept for that request
    /// </summary>
    public class SPContext
    {
        public static SPContext Current
        {
            get
            {
                HttpContext request = HttpContext.Current;
                if (request == null)
                    return null;

                var context = request.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    var site = new SPSite(request.Request.Url.ToString());
                    context = new SPContext { Site = site, Web = site.OpenWeb() };
                    request.Items[typeof(SPContext)] = context;
                }
                return context;
            }
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }
    }
}
