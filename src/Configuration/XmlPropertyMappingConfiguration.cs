/*
 * One property element of a mapping, naming the entity property, its column and whether the column
 * is read-only.
 */
using System.Xml.Serialization;

namespace Extreme.SPFramework.Configuration
{
    public class XmlPropertyMappingConfiguration
    {
        [XmlAttribute("propertyName")]
        public string PropertyName { get; set; }

        [XmlAttribute("columnName")]
        public string ColumnName { get; set; }

        [XmlAttribute("readOnly")]
        public bool ReadOnly { get; set; }
    }
}
