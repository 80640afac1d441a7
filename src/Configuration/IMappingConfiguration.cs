/*
 * Resolves configured list mappings per entity type; inherits the cache timespan getter.
 */
namespace Extreme.SPFramework.Configuration
{
    public interface IMappingConfiguration : IConfigurationBase
    {
        EntityMapping GetEntityMapping<T>();

        bool IsEntityMappingDefined<T>();
    }

}
