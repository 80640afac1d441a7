/*
 * Runs SharepointRepositoryBase through TestRepository against the in-memory site at SiteUrl. The
 * static constructor runs once, before any test, and builds the users, lists and fields that the
 * App.config mappings refer to. Tests save, read, query and delete items, check that a sub-web
 * mapping and a request context are honoured, and check the error messages. All tests share that
 * site state, so they assert on their own items or compare counts before and after, never on
 * absolute totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extreme.SPFramework.DomainModel;
using Microsoft.SharePoint;
using Xunit;

namespace Extreme.SPFramework.Tests
{
    public class RepositoryTests
    {
        private const string SiteUrl = "http://localhost/sites/tests";

        /// <summary>
        /// Provisions the lists, fields and users of the mappings in App.config, as an administrator would.
        /// </summary>
        static RepositoryTests()
        {
            using (var site = new SPSite(SiteUrl))
            {
                SPWeb web = site.OpenWeb();
                web.SiteUsers.Add("dom\\jan", "jan@example.com", "Jan Novák", string.Empty);
                web.SiteUsers.Add("dom\\petr", "petr@example.com", "Petr Svoboda", string.Empty);

                // Alpha and Beta are added in this order, so the tests expect them at IDs 1 and 2,
                // as LookUpItem(1) and LookUpItem(2).
                Guid projectsId = web.Lists.Add("Projects", string.Empty, SPListTemplateType.GenericList);
                foreach (string title in new[] { "Alpha", "Beta" })
                {
                    SPListItem project = web.Lists[projectsId].Items.Add();
                    project["Title"] = title;
                    project.Update();
                }

                SPList tasks = web.Lists[web.Lists.Add("Test Tasks", string.Empty, SPListTemplateType.GenericList)];
                tasks.Fields.Add("Hours", SPFieldType.Number, false);
                tasks.Fields.Add("Duration", SPFieldType.Text, false);
                tasks.Fields.AddLookup("Project", projectsId, false);
                // Tags points at the same Projects list as Project, but holds several values.
                tasks.Fields.AddLookup("Tags", projectsId, false);
                tasks.Fields.Add("Categories", SPFieldType.MultiChoice, false);
                tasks.Fields.Add("Owner", SPFieldType.User, false);
                tasks.Fields.Add("Members", SPFieldType.User, false);

                web.Lists.Add("Context Notes", string.Empty, SPListTemplateType.GenericList);
                // The Notes list lives in the sub web called sub, which SubWebNote's mapping
                // names.
                site.AllWebs.Add("sub").Lists.Add("Notes", string.Empty, SPListTemplateType.GenericList);
            }
        }

        [Fact]
        public void SaveItemWritesEveryMappedKindAndReadsItBack()
        {
            var repository = new TestRepository<TestTask>();
            var task = new TestTask
            {
                Title = "Write",
                Hours = 2.5,
                Duration = TimeSpan.FromMinutes(90),
                Project = new LookUpItem(2),
                Tags = new List<LookUpItem> { new LookUpItem(1), new LookUpItem(2) },
                Categories = new List<string> { "red", "blue" },
                Owner = new PersonInfo("dom\\jan"),
                Members = new List<PersonInfo> { new PersonInfo("dom\\jan"), new PersonInfo("dom\\petr") },
                CreatedBy = new PersonInfo("dom\\petr")
            };
            // SaveItem fills in ListId and UniqueId on the entity it is given; the reads below
            // depend on both.
            repository.SaveItem(task);

            TestTask saved = repository.GetItem(task.ListId.Value);
            Assert.Equal(task.UniqueId, saved.UniqueId);
            Assert.Equal("Write", saved.Title);
            Assert.Equal(2.5, saved.Hours);
            // The duration goes into a Text field and must still read back as 90 minutes.
            Assert.Equal(TimeSpan.FromMinutes(90), saved.Duration);
            Assert.Equal("Beta", saved.Project.LookupValue);
            Assert.Equal(new[] { "Alpha", "Beta" }, saved.Tags.Select(tag => tag.LookupValue));
            Assert.Equal(new[] { "red", "blue" }, saved.Categories);
            // Only the login was saved; the email is filled in from the matching site user on
            // read.
            Assert.Equal("jan@example.com", saved.Owner.Email);
            Assert.Equal(new[] { "Jan Novák", "Petr Svoboda" }, saved.Members.Select(member => member.FullName));
            // Read-only: not written
            Assert.Null(saved.CreatedBy);

            // The count is taken before the update so that saving an existing item can be shown to
            // replace it, not add one.
            int count = repository.GetAllItems().Count;
            saved.Title = "Rewrite";
            // Setting Tags to null clears the lookup values; it reads back as null, not as an
            // empty list.
            saved.Tags = null;
            repository.SaveItem(saved);

            TestTask updated = repository.GetItem(task.UniqueId.Value);
            Assert.Equal(task.ListId, updated.ListId);
            Assert.Equal("Rewrite", updated.Title);
            Assert.Null(updated.Tags);
            Assert.Equal(count, repository.GetAllItems().Count);
        }

        [Fact]
        public void RepositoryListsQueriesAndDeletesItems()
        {
            var repository = new TestRepository<TestTask>();
            var first = new TestTask { Title = "First" };
            var second = new TestTask { Title = "Second" };
            repository.SaveItem(first);
            repository.SaveItem(second);

            Assert.Equal("First", repository.GetAllItemsByIdDictionary()[first.ListId.Value].Title);
            Assert.Equal("Second", repository.GetAllItemsByUniqueIdDictionary()[second.UniqueId.Value].Title);
            // The CAML Where clause is passed through as given.
            List<TestTask> found = repository.Query("<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>Second</Value></Eq></Where>");
            Assert.Equal(second.UniqueId, Assert.Single(found).UniqueId);

            repository.DeleteItem(first.ListId.Value);
            // Deletes work by list ID and by unique ID alike.
            repository.DeleteItem(second.UniqueId.Value);
            Assert.DoesNotContain(repository.GetAllItems(), task => task.Title == "First" || task.Title == "Second");
        }

        [Fact]
        public void MappingWithWebNameUsesTheListOfThatSubWeb()
        {
            new TestRepository<SubWebNote>().SaveItem(new SubWebNote { Title = "Hello" });

            using (var site = new SPSite(SiteUrl))
                Assert.Equal("Hello", site.AllWebs["sub"].Lists["Notes"].Items[0]["Title"]);
        }

        [Fact]
        public void InternalColumnNamesDropTheLookupSuffixAsValidationDoes()
        {
            // The dictionary maps property names to the list's internal field names; the dotted
            // suffix on the mapped column is dropped, leaving Project.
            Assert.Equal("Project", new TestRepository<ProjectTitleTask>().InternalColumnNames()["Project"]);
        }

        [Fact]
        public void InsideARequestNewItemsAreAuthoredByTheUser()
        {
            var repository = new TestRepository<ContextNote>();
            var note = new ContextNote { Title = "Mine" };
            // While the request is active, SaveItem takes the author from the request's user name.
            TestWeb.BeginRequest(SiteUrl + "/default.aspx", "dom\\petr");
            try
            {
                repository.SaveItem(note);
            }
            finally
            {
                TestWeb.EndRequest();
            }

            Assert.Equal("dom\\petr", note.CreatedBy.LoginName);
            // Only a login name comes from the request; the full name is filled in from the
            // matching site user.
            Assert.Equal("Petr Svoboda", note.ModifiedBy.FullName);
        }

        [Fact]
        public void RepositoryErrorsNameWhatIsMissing()
        {
            var error = Assert.Throws<Exception>(() => new TestRepository<BrokenTask>().GetAllItems());
            // The error is raised on read, because BrokenTask maps a property to a column the list
            // lacks.
            Assert.Equal("List 'Test Tasks' doesn't contain field 'Missing'", error.Message);

            var lookupError = Assert.Throws<ArgumentException>(() => new TestRepository<TestTask>().SaveItem(new TestTask { Project = new LookUpItem(99) }));
            // No Projects item has ID 99; the expected message includes two spaces before the
            // number.
            Assert.StartsWith("Element with id  99 not found", lookupError.Message);

            // The constructor already fails for a type without a mapping, before any list is
            // touched.
            error = Assert.Throws<Exception>(() => new TestRepository<UnmappedEntity>());
            Assert.Equal("Entity mapping for type " + typeof(UnmappedEntity).FullName + " is not defined", error.Message);
        }
    }
}
