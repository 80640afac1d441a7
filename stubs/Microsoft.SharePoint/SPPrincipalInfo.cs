// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
namespace Microsoft.SharePoint
{
    public enum SPPrincipalType
    {
        All
    }

    public enum SPPrincipalSource
    {
        All
    }

    public class SPPrincipalInfo
    {
        internal SPPrincipalInfo(string loginName, string email, string displayName)
        {
            LoginName = loginName;
            Email = email;
            DisplayName = displayName;
        }

        public string LoginName { get; private set; }

        public string Email { get; private set; }

        public string DisplayName { get; private set; }
    }
}
