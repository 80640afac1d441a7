using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Extreme.SPFramework.Configuration
{
    /// <summary>
    /// Mapping section; applications may use it as it is or add settings in a subclass
    /// </summary>
    public class AppConfigurationSection
    {
        [XmlArray("mappings")]
        [XmlArrayItem("mapping")]
        public List<XmlEntityMappingConfiguration> Mappings { get; set; }

        [XmlIgnore]
        public TimeSpan DefaultCacheTimeSpan { get; set; }

        /// <summary>
        /// XmlSerializer cannot read a TimeSpan, so it is read from text such as "00:10:00".
        /// </summary>
        [XmlAttribute("defaultCacheTimeSpan")]
        public string DefaultCacheTimeSpanText
        {
            get { return DefaultCacheTimeSpan.ToString(); }
            set { DefaultCacheTimeSpan = TimeSpan.Parse(value); }
        }
    }
}
