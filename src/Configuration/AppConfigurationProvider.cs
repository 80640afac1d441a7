using System.Configuration;
using System.Xml;
using System.Xml.Serialization;

namespace Extreme.SPFramework.Configuration
{
    /// <summary>
    /// Section handler that reads the section's XML into TConfig; the root element is the section's
    /// name.
    /// </summary>
    public class AppConfigurationProvider<TConfig> : IConfigurationSectionHandler
    {
        public TConfig Configuration { get; private set; }

        public object Create(object parent, object configContext, XmlNode section)
        {
            var serializer = new XmlSerializer(typeof(TConfig), new XmlRootAttribute(section.Name));
            Configuration = (TConfig)serializer.Deserialize(new XmlNodeReader(section));
            return this;
        }
    }
}
