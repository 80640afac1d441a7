/*
 * Static service locator over a Castle Windsor container built once, from the "castle"
 * configuration section, when the class is first used. It registers SimpleCache as the ICache
 * singleton, then scans the assemblies loaded at that moment for ServiceAttribute-marked types and
 * registers them; GetInstance and GetAllInstances resolve from that container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Extreme.SPFramework.Cache;
using Castle.Windsor.Configuration.Interpreters;
using Castle.Core.Resource;

namespace Extreme.SPFramework.DependencyInjection
{
    public sealed class ServiceProvider
    {
        internal const decimal FrameworkVersion = 2m;

        static readonly IWindsorContainer Container;

        static ServiceProvider()
        {
            Container = new WindsorContainer(new XmlInterpreter(new ConfigResource("castle")));

            AddComponent(typeof(SimpleCache), typeof(ICache), LifestyleType.Singleton);

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only assemblies carrying a ServiceContainer attribute whose FrameworkVersion
                // equals 2 are scanned; all others are skipped.
                if (assembly.GetCustomAttributes(false).OfType<ServiceContainer>().Count(item => item.FrameworkVersion == FrameworkVersion) == 0)
                {
                    continue;
                }
                foreach (Type type in assembly.GetTypes())
                {
                    var services = type.GetCustomAttributes(false).OfType<ServiceAttribute>().ToList();
                    // A single attribute without an interface registers the type under every
                    // interface it implements; otherwise each attribute naming an interface
                    // registers that pair, and types without attributes register nothing.
                    if (services.Count == 1 && services[0].Interface == null)
                    {
                        foreach (Type interfaceType in type.GetInterfaces())
                        {
                            AddComponent(type, interfaceType, services[0].Lifestyle);
                        }
                    }
                    else
                    {
                        foreach (var service in services)
                        {
                            if (service.Interface != null)
                                AddComponent(type, service.Interface, service.Lifestyle);
                        }
                    }
                }
            }
        }

        public static T GetInstance<T>()
        {
            return Container.Resolve<T>();
        }

        public static List<T> GetAllInstances<T>()
        {
            return Container.ResolveAll<T>().ToList();
        }

        private static void AddComponent(Type type, Type interfaceType, LifestyleType? lifestyle)
        {
            // The component name joins the two full type names, e.g. "A.SimpleCache" + "A.ICache",
            // giving distinct names for one type under several interfaces.
            var key = type.FullName + interfaceType.FullName;
            if (lifestyle == null)
            {
                Container.Register(Component.For(interfaceType).ImplementedBy(type).Named(key));
            }
            else
            {
                Container.Register(Component.For(interfaceType).ImplementedBy(type).Named(key).LifeStyle.Is((Castle.Core.LifestyleType)lifestyle.Value));
            }
        }
    }
}
