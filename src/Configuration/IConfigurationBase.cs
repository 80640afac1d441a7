using System;

namespace Extreme.SPFramework.Configuration
{
    /// <summary>
    /// Interface for configuration
    /// </summary>
    public interface IConfigurationBase
    {
        /// <summary>
        /// Get time span from configuration
        /// </summary>
        /// <returns></returns>
        TimeSpan GetDefaultCacheTimespan();
    }
}
