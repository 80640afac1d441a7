/*
 * Loads a typed configuration section named by the subclass and turns its entity entries into
 * EntityMapping objects. Every public method calls GetConfiguration afresh, which fetches the
 * section through ConfigurationManager and requires it to be an AppConfigurationProvider of
 * TConfig. Entity entries are matched to a CLR type by resolving their EntityType string with
 * Type.GetType.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Text;
using Extreme.SPFramework.DomainModel;

namespace Extreme.SPFramework.Configuration
{
    /// <summary>
    /// Base loader for overriding section configuration
    /// </summary>
    public abstract class AppConfigBase<TConfig> : IMappingConfiguration where TConfig : AppConfigurationSection
    {
        public abstract string ProviderSectionName { get; }

        public TConfig GetConfiguration()
        {
            object section = ConfigurationManager.GetSection(ProviderSectionName);
            if (section == null)
                throw new Exception(String.Format("Section {0} not found", ProviderSectionName));

            // Subclasses of AppConfigurationProvider<TConfig> are accepted too; any other section
            // type throws here instead of failing on the cast below.
            if (!typeof(AppConfigurationProvider<TConfig>).IsAssignableFrom(section.GetType()))
            {
                throw new Exception(String.Format("Unexpected type {0} of section {1}", section.GetType().FullName,
                                                  ProviderSectionName));
            }
            return ((AppConfigurationProvider<TConfig>)section).Configuration;
        }

        public EntityMapping GetEntityMapping<TEntity>()
        {

            var configuration = GetConfiguration();

            var entityMappings = configuration.Mappings;

            // Type.GetType yields null for names it cannot resolve, so such entries never match;
            // the first matching entry wins.
            var entityMapping =
                entityMappings.FirstOrDefault(item => Type.GetType(item.EntityType) == typeof(TEntity));

            if (entityMapping == null)
            {
                // The error message lists every configured ListName, one per line, to show what
                // was available.
                var listNames = new StringBuilder();
                foreach (var item in entityMappings)
                {
                    listNames.AppendLine(item.ListName);
                }

                throw new Exception(String.Format("Cannot find type '{0}' in mapping configuration + | {1}", typeof(TEntity).FullName, listNames.ToString()));
            }

            var propertyMappings = new System.Collections.Generic.Dictionary<string, PropertyMapping>();

            foreach (XmlPropertyMappingConfiguration propertyMapping in entityMapping.PropertyMappings)
            {
                // Column names are URL-decoded, so "Due%20Date" becomes "Due Date"; a repeated
                // PropertyName makes Dictionary.Add throw.
                propertyMappings.Add(propertyMapping.PropertyName, new PropertyMapping(System.Web.HttpUtility.UrlDecode(propertyMapping.ColumnName), propertyMapping.ReadOnly));
            }

            EntityMapping result;

            // Entries with a SiteUrl carry their site URL and web name into the mapping; otherwise
            // only the list name and property mappings are passed.
            if (!String.IsNullOrEmpty(entityMapping.SiteUrl))
            {
                result = new EntityMapping(typeof(TEntity), System.Web.HttpUtility.UrlDecode(entityMapping.ListName), propertyMappings, entityMapping.SiteUrl, entityMapping.WebName);
            }
            else
            {
                result = new EntityMapping(typeof(TEntity), System.Web.HttpUtility.UrlDecode(entityMapping.ListName), propertyMappings);
            }

            return result;

        }

        public bool IsEntityMappingDefined<T>()
        {
            var configuration = GetConfiguration();
            return configuration.Mappings.Exists(item => Type.GetType(item.EntityType) == typeof(T));
        }

        /// <summary>
        /// Get default cache timespan
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetDefaultCacheTimespan()
        {
            var configuration = GetConfiguration();
            return configuration.DefaultCacheTimeSpan;
        }
    }
}
