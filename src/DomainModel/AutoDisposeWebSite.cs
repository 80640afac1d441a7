using System;
using Microsoft.SharePoint;

namespace Extreme.SPFramework.DomainModel
{
    // This is a double dispose wrapper (disposes parent site as well)
    public class AutoDisposeWebSite : IDisposable
    {
        private readonly SPSite site;
        private readonly SPWeb web;
        private bool disposed = false;

        /// <summary>
        /// The wrapper takes ownership of both objects; neither may be null.
        /// </summary>
        public AutoDisposeWebSite(SPSite site, SPWeb web)
        {
            if (site == null) throw new ArgumentNullException("site");
            if (web == null) throw new ArgumentException("web");

            this.site = site;
            this.web = web;
        }

        ~AutoDisposeWebSite()
        {
            Dispose(false);
        }

        public SPWeb Web
        {
            get { return web; }
        }

        public SPSite Site
        {
            get { return site; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Set before disposing so a second call, or the finalizer after Dispose, does
                // nothing.
                disposed = true;

                // The web is released before the site it belongs to; the finalizer leaves both
                // to their own finalizers.
                if (disposing)
                {
                    web.Dispose();
                    site.Dispose();
                }
            }
        }
    }
}
