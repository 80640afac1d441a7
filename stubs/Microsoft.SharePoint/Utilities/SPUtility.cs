// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// The site users whose login, name or email contains the input, case-insensitively
        /// </summary>
        public static IList<SPPrincipalInfo> SearchPrincipals(SPWeb web, string input, SPPrincipalType scopes, SPPrincipalSource sources,
                                                             SPUserCollection usersContainer, int maxCount, out bool reachedMaxCount)
        {
            List<SPPrincipalInfo> found = web.SiteUsers
                .Where(user => Contains(user.LoginName, input) || Contains(user.Name, input) || Contains(user.Email, input))
                .Select(user => new SPPrincipalInfo(user.LoginName, user.Email, user.Name))
                .ToList();
            reachedMaxCount = found.Count > maxCount;
            return found.Take(maxCount).ToList();
        }

        private static bool Contains(string text, string input)
        {
            return text != null && text.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
