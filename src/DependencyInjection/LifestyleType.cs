/*
 * Lifestyles cast by number to Castle Windsor's LifestyleType at registration.
 */
namespace Extreme.SPFramework.DependencyInjection
{
    public enum LifestyleType
    {
        Custom = 6,

        PerWebRequest = 5,

        Pooled = 4,

        Singleton = 1,

        PerThread = 2,

        OnDemand = 3,

        Undefined = 0
    }
}
