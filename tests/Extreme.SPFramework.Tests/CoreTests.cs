/*
 * Checks the framework's core pieces in turn: property paths read from lambda expressions, the
 * cache obtained from the service provider, service registration by attribute and by App.config,
 * reading entity mappings and their error messages, and the read-only rule of the presentation
 * model. The test class is also the expression target, so its Home and Age properties give the
 * lambdas something to name. Configuration tests read named sections through
 * TestMappingConfiguration, which is bound to testMappings, and through SectionConfiguration,
 * which takes any section name.
 */
using System;
using Extreme.SPFramework.Cache;
using Extreme.SPFramework.Configuration;
using Extreme.SPFramework.DependencyInjection;
using Extreme.SPFramework.Presentation;
using Xunit;

namespace Extreme.SPFramework.Tests
{
    public class CoreTests
    {
        public class Address
        {
            public string City { get; set; }
        }

        /// <summary>
        /// Home is never assigned, so the closure form below expects For to read the path from the
        /// expression tree rather than evaluate Home.City on a null Home.
        /// </summary>
        public Address Home { get; set; }

        public int Age { get; set; }

        [Fact]
        public void PropertyNameForGivesThePropertyPathAndRejectsMethodCalls()
        {
            Assert.Equal("Home", PropertyName.For<CoreTests>(x => x.Home));
            Assert.Equal("Age", PropertyName.For<CoreTests>(x => x.Age));
            // A nested member access gives a dotted path, one segment per property, starting below
            // the lambda parameter.
            Assert.Equal("Home.City", PropertyName.For<CoreTests>(x => x.Home.City));
            // The parameterless overload works on a closure over this; the captured instance is
            // not part of the path, which still starts at Home.
            Assert.Equal("Home.City", PropertyName.For(() => Home.City));
            // A method call is not a property path. Assert.Throws matches the exact type, so For
            // must throw Exception itself, not a subclass.
            Assert.Throws<Exception>(() => PropertyName.For<CoreTests>(x => x.ToString()));
        }

        [Fact]
        public void CacheFromServiceProviderKeepsValuesUntilClearedOrExpired()
        {
            ICache cache = ServiceProvider.GetInstance<ICache>();
            // Two lookups return the same object, so every caller shares one cache.
            Assert.Same(cache, ServiceProvider.GetInstance<ICache>());

            cache.Save("value", 1);
            // A stored null is a real value and must stay distinct from the cache.Empty marker,
            // which means absent.
            cache.Save("null", null);
            // A negative lifetime puts the expiry in the past, so this entry reads as Empty at
            // once, just like a key that was never saved.
            cache.Save("expired", 2, TimeSpan.FromMilliseconds(-1));
            Assert.Equal(1, cache.Get("value"));
            Assert.Null(cache.Get("null"));
            Assert.Same(cache.Empty, cache.Get("expired"));
            Assert.Same(cache.Empty, cache.Get("missing"));

            // Clear with a key removes only that entry; Clear without arguments, further down,
            // removes the rest.
            cache.Clear("value");
            Assert.Same(cache.Empty, cache.Get("value"));
            Assert.Null(cache.Get("null"));
            cache.Clear();
            Assert.Same(cache.Empty, cache.Get("null"));
        }

        [Fact]
        public void ServiceProviderRegistersServiceClassesAndCastleComponents()
        {
            // [Service] without an interface registers the class under each interface it implements.
            Assert.IsType<TestMappingConfiguration>(ServiceProvider.GetInstance<IConfigurationBase>());
            // Assert.Single requires exactly one IMappingConfiguration to be registered.
            Assert.IsType<TestMappingConfiguration>(Assert.Single(ServiceProvider.GetAllInstances<IMappingConfiguration>()));
            // Registered in the castle section of App.config
            Assert.IsType<PresentationModelBase>(ServiceProvider.GetInstance<IPresentationModel>());
        }

        [Fact]
        public void AppConfigReadsTheMappingSection()
        {
            var configuration = new TestMappingConfiguration();
            EntityMapping mapping = configuration.GetEntityMapping<TestTask>();

            Assert.Equal("Test Tasks", mapping.SharepointListName);
            Assert.Equal("http://localhost/sites/tests", mapping.SiteUrl);
            Assert.Equal("Created By", mapping.PropertiesMapping["CreatedBy"].ColumnName);
            // CreatedBy is marked read-only in the mapping; RepositoryTests relies on that when it
            // expects SaveItem not to write it.
            Assert.True(mapping.PropertiesMapping["CreatedBy"].IsReadOnly);
            Assert.False(mapping.PropertiesMapping["Title"].IsReadOnly);
            Assert.Equal("sub", configuration.GetEntityMapping<SubWebNote>().WebName);
            // ContextNote's mapping has no site URL; RepositoryTests saves it inside a request on
            // the site instead.
            Assert.Null(configuration.GetEntityMapping<ContextNote>().SiteUrl);
            Assert.True(configuration.IsEntityMappingDefined<TestTask>());
            Assert.False(configuration.IsEntityMappingDefined<UnmappedEntity>());
            Assert.Equal(TimeSpan.FromMinutes(10), configuration.GetDefaultCacheTimespan());
        }

        /// <summary>
        /// Lets a test point AppConfigBase at any section name, so a missing section and a section
        /// of the wrong type can be tried.
        /// </summary>
        private class SectionConfiguration : AppConfigBase<AppConfigurationSection>
        {
            private readonly string sectionName;

            public SectionConfiguration(string sectionName)
            {
                this.sectionName = sectionName;
            }

            public override string ProviderSectionName
            {
                get { return sectionName; }
            }
        }

        [Fact]
        public void AppConfigErrorsNameWhatIsWrong()
        {
            var error = Assert.Throws<Exception>(() => new TestMappingConfiguration().GetEntityMapping<UnmappedEntity>());
            Assert.Contains(typeof(UnmappedEntity).FullName, error.Message);
            // The message is expected to carry the encoded text Context%20Notes, with the space
            // written as %20.
            Assert.Contains("Context%20Notes", error.Message);

            error = Assert.Throws<Exception>(() => new SectionConfiguration("noSuchMappings").GetConfiguration());
            Assert.Equal("Section noSuchMappings not found", error.Message);
            error = Assert.Throws<Exception>(() => new SectionConfiguration("wrongMappings").GetConfiguration());
            // A section that exists but is not an AppConfigurationSection gives a message that
            // starts with Unexpected type.
            Assert.StartsWith("Unexpected type", error.Message);
        }

        [Fact]
        public void PresentationModelIsReadOnlyInViewModeOnly()
        {
            var model = new PresentationModelBase();
            // A new model starts writable; only DisplayMode.View makes it read-only, and switching
            // to New makes it writable again.
            Assert.False(model.IsReadOnly);
            model.DisplayMode = DisplayMode.View;
            Assert.True(model.IsReadOnly);
            model.DisplayMode = DisplayMode.New;
            Assert.False(model.IsReadOnly);
        }
    }
}
