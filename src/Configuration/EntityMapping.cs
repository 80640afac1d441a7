using System;
using System.Collections.Generic;

namespace Extreme.SPFramework.Configuration
{
    /// <summary>
    /// Maps an entity type to a SharePoint list, keyed by property name
    /// </summary>
    public class EntityMapping
    {
        public EntityMapping(Type entityType, string sharepointListName, Dictionary<string, PropertyMapping> propertiesMapping)
        {
            SharepointListName = sharepointListName;
            PropertiesMapping = propertiesMapping;
        }

        /// <summary>
        /// With a site URL the list is opened there instead of in the current SharePoint context.
        /// </summary>
        public EntityMapping(Type entityType, string sharepointListName, Dictionary<string, PropertyMapping> propertiesMapping, string siteUrl, string webName)
            : this(entityType, sharepointListName, propertiesMapping)
        {
            SiteUrl = siteUrl;
            WebName = webName;
        }

        public string SharepointListName { get; private set; }

        public Dictionary<string, PropertyMapping> PropertiesMapping { get; private set; }

        public string SiteUrl { get; private set; }

        public string WebName { get; private set; }
    }
}
