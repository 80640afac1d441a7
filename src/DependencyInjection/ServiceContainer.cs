using System;

namespace Extreme.SPFramework.DependencyInjection
{
    /// <summary>
    /// Marks an assembly whose [Service] classes ServiceProvider registers, e.g.
    /// [assembly: ServiceContainer(2)]
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ServiceContainer : Attribute
    {
        public ServiceContainer(double frameworkVersion)
        {
            FrameworkVersion = (decimal)frameworkVersion;
        }

        public decimal FrameworkVersion { get; private set; }
    }
}
