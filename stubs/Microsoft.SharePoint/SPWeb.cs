// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPWeb : IDisposable
    {
        internal SPWeb(string url, SPUserCollection siteUsers)
        {
            ID = Guid.NewGuid();
            Url = url;
            Title = url.Substring(url.LastIndexOf('/') + 1);
            SiteUsers = siteUsers;
            Lists = new SPListCollection(this);
        }

        public Guid ID { get; private set; }

        public string Url { get; private set; }

        public string Title { get; private set; }

        public SPListCollection Lists { get; private set; }

        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>
        /// Shared by every web of the site.
        /// </summary>
        public SPUserCollection SiteUsers { get; private set; }

        /// <summary>
        /// The user named by the current request's principal; null outside a request.
        /// </summary>
        public SPUser CurrentUser
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null || context.User == null ? null : EnsureUser(context.User.Identity.Name);
            }
        }

        public SPUser EnsureUser(string loginName)
        {
            if (SiteUsers.ByLogin(loginName) == null)
                SiteUsers.Add(loginName, string.Empty, loginName, string.Empty);
            return SiteUsers.ByLogin(loginName);
        }

        public void Dispose()
        {
        }
    }

    public class SPUser
    {
        internal SPUser(int id, string loginName, string name, string email)
        {
            ID = id;
            LoginName = loginName;
            Name = name;
            Email = email;
        }

        public int ID { get; private set; }

        public string LoginName { get; private set; }

        public string Name { get; private set; }

        public string Email { get; private set; }
    }

    public class SPUserCollection : List<SPUser>
    {
        public void Add(string loginName, string email, string name, string notes)
        {
            Add(new SPUser(Count + 1, loginName, name, email));
        }

        internal SPUser ByLogin(string loginName)
        {
            return Find(user => user.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
