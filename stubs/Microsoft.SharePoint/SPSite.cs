// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A handle on a site collection kept in memory for the process; the first URL that nothing
    /// holds makes a new site with a root web.
    /// </summary>
    public class SPSite : IDisposable
    {
        private static readonly List<SPWebCollection> sites = new List<SPWebCollection>();
        private readonly string requestedUrl;

        public SPSite(string requestedUrl)
        {
            this.requestedUrl = requestedUrl.TrimEnd('/');
            lock (sites)
            {
                AllWebs = sites.FirstOrDefault(webs => IsWithin(this.requestedUrl, webs[0].Url));
                if (AllWebs == null)
                {
                    AllWebs = new SPWebCollection();
                    AllWebs.Add(new SPWeb(this.requestedUrl, new SPUserCollection()));
                    sites.Add(AllWebs);
                }
            }
        }

        public string Url { get { return AllWebs[0].Url; } }

        /// <summary>
        /// The root web first, then the sub-webs.
        /// </summary>
        public SPWebCollection AllWebs { get; private set; }

        public SPWeb OpenWeb()
        {
            return AllWebs.Last(web => IsWithin(requestedUrl, web.Url));
        }

        public void Dispose()
        {
        }

        private static bool IsWithin(string url, string baseUrl)
        {
            return url.Equals(baseUrl, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith(baseUrl + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SPWebCollection : List<SPWeb>
    {
        public SPWeb this[string name]
        {
            get { return Find(web => web.Url == this[0].Url + "/" + name) ?? throw new ArgumentException("No web " + name); }
        }

        public SPWeb this[Guid id]
        {
            get { return Find(web => web.ID == id) ?? throw new ArgumentException("No web " + id); }
        }

        public SPWeb Add(string name)
        {
            var web = new SPWeb(this[0].Url + "/" + name, this[0].SiteUsers);
            Add(web);
            return web;
        }
    }
}
