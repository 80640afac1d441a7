/*
 * Deserialized form of one mapping element: attributes name the entity type, the list and,
 * optionally, a site URL and web name, and a nested properties element gives the column for each
 * property.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Extreme.SPFramework.Configuration
{
    public class XmlEntityMappingConfiguration
    {
        /// <summary>
        /// Assembly-qualified name of the entity type
        /// </summary>
        [XmlAttribute("entityType")]
        public string EntityType { get; set; }

        [XmlAttribute("listName")]
        public string ListName { get; set; }

        [XmlAttribute("siteUrl")]
        public string SiteUrl { get; set; }

        [XmlAttribute("webName")]
        public string WebName { get; set; }

        [XmlArray("properties")]
        [XmlArrayItem("property")]
        public List<XmlPropertyMappingConfiguration> PropertyMappings { get; set; }
    }
}
