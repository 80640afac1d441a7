/*
 * Declares the test-side types the mappings refer to: a configuration class bound to the
 * testMappings section, a repository subclass that exposes two query helpers, and entity classes,
 * each matched by type to an entry in that section. The assembly attributes configure the service
 * container and run the tests one at a time.
 */
using System;
using System.Collections.Generic;
using Extreme.SPFramework.Configuration;
using Extreme.SPFramework.DependencyInjection;
using Extreme.SPFramework.DomainModel;
using Xunit;

[assembly: ServiceContainer(2)]
// The SharePoint stand-in, HttpContext.Current and the repository's validation flag are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Extreme.SPFramework.Tests
{
    /// <summary>
    /// ServiceProvider finds this class through the attribute, so it is what
    /// GetInstance&lt;IConfigurationBase&gt; returns in CoreTests.
    /// </summary>
    [Service]
    public class TestMappingConfiguration : AppConfigBase<AppConfigurationSection>
    {
        public override string ProviderSectionName
        {
            get { return "testMappings"; }
        }
    }

    /// <summary>
    /// Wraps GetItemsByQuery and GetInternalColumnNamesByPropertyNames under public names for the
    /// tests.
    /// </summary>
    public class TestRepository<T> : SharepointRepositoryBase<T> where T : EntityBase, new()
    {
        public List<T> Query(string queryString)
        {
            return GetItemsByQuery(queryString);
        }

        public Dictionary<string, string> InternalColumnNames()
        {
            return GetInternalColumnNamesByPropertyNames();
        }
    }

    /// <summary>
    /// Its properties cover each field kind the Test Tasks list is given: number, duration kept as
    /// text, single and multiple lookups, multi-choice, and single and multiple users.
    /// </summary>
    public class TestTask : EntityBase
    {
        public string Title { get; set; }
        public double Hours { get; set; }
        public TimeSpan Duration { get; set; }
        public LookUpItem Project { get; set; }
        public List<LookUpItem> Tags { get; set; }
        public List<string> Categories { get; set; }
        public PersonInfo Owner { get; set; }
        public List<PersonInfo> Members { get; set; }
        /// <summary>
        /// Mapped read-only, so SaveItem leaves it unwritten and it reads back null.
        /// </summary>
        public PersonInfo CreatedBy { get; set; }
    }

    public class SubWebNote : EntityBase
    {
        public string Title { get; set; }
    }

    public class ContextNote : EntityBase
    {
        public string Title { get; set; }
        /// <summary>
        /// Both authorship properties are set by SaveItem from the request's user.
        /// </summary>
        public PersonInfo CreatedBy { get; set; }
        public PersonInfo ModifiedBy { get; set; }
    }

    /// <summary>
    /// Mapped to a column that the list lacks
    /// </summary>
    public class BrokenTask : EntityBase
    {
        public string Title { get; set; }
        public string Missing { get; set; }
    }

    /// <summary>
    /// Mapped to a lookup column with a dotted suffix
    /// </summary>
    public class ProjectTitleTask : EntityBase
    {
        public string Project { get; set; }
    }

    /// <summary>
    /// Deliberately absent from testMappings; the error tests use it.
    /// </summary>
    public class UnmappedEntity : EntityBase
    {
    }
}
