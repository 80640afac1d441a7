// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// There are no rights in memory, so the code simply runs.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated code)
        {
            code();
        }
    }
}
