using System;

namespace Extreme.SPFramework.DependencyInjection
{
    /// <summary>
    /// Registers the class in ServiceProvider. Without an interface the class is registered under
    /// every interface it implements; without a lifestyle the container's default applies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute()
        {
        }

        public ServiceAttribute(Type interfaceType)
        {
            Interface = interfaceType;
        }

        public ServiceAttribute(LifestyleType lifestyle)
        {
            Lifestyle = lifestyle;
        }

        public ServiceAttribute(Type interfaceType, LifestyleType lifestyle)
        {
            Interface = interfaceType;
            Lifestyle = lifestyle;
        }

        public Type Interface { get; private set; }

        public LifestyleType? Lifestyle { get; private set; }
    }
}
