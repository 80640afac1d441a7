/*
 * Checks CustomPeopleEditor in two ways. Disabled with RenderAsStringIfDisabled set, it renders
 * only the HTML-encoded display texts joined by its separator. RecognizedPeople, read inside a
 * request on the site, keeps the entities that are resolved, have a key and match a site user, and
 * fills each person from that user and from the entity's HrId data.
 */
using System.Collections;
using System.Linq;
using Extreme.SPFramework.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace Extreme.SPFramework.Tests
{
    public class PeopleEditorTests
    {
        private static PickerEntity Entity(string key, string displayText, bool isResolved)
        {
            return new PickerEntity { Key = key, DisplayText = displayText, IsResolved = isResolved };
        }

        [Fact]
        public void DisabledEditorRendersTheResolvedNamesAsText()
        {
            var editor = new CustomPeopleEditor { RenderAsStringIfDisabled = true };
            editor.UpdateEntities(new ArrayList { Entity("dom\\jan", "Jan Novák", true), Entity("dom\\petr", "Petr <P>", true) });
            Assert.StartsWith("<span", TestWeb.Render(editor));

            editor.Enabled = false;
            // The texts are joined by the separator followed by a space, and both á and the angle
            // brackets are HTML-encoded.
            Assert.Equal("Jan Nov&#225;k; Petr &lt;P&gt;", TestWeb.Render(editor));
        }

        [Fact]
        public void RecognizedPeopleAreTheResolvedSiteUsers()
        {
            const string siteUrl = "http://localhost/sites/people";
            using (var site = new SPSite(siteUrl))
            {
                // The users are added through an SPSite that is then disposed, and are read later
                // during the request; the test relies on the site data outliving this block.
                site.OpenWeb().SiteUsers.Add("dom\\jan", "jan@example.com", "Jan Novák", string.Empty);
                site.OpenWeb().SiteUsers.Add("dom\\petr", string.Empty, "Petr Svoboda", string.Empty);
            }
            // The key is in upper case, yet it matches dom\jan, and LoginName comes back in the
            // site user's form, so keys are matched case-insensitively.
            PickerEntity jan = Entity("DOM\\jan", "Jan", true);
            jan.EntityData["HrId"] = "42";
            var editor = new CustomPeopleEditor();
            editor.UpdateEntities(new ArrayList
            {
                jan, Entity("dom\\petr", "Petr", true), Entity("dom\\jan", "Unresolved", false),
                Entity(string.Empty, "No key", true), Entity("dom\\nobody", "Nobody", true)
            });

            TestWeb.BeginRequest(siteUrl + "/default.aspx", "dom\\jan");
            try
            {
                var people = editor.RecognizedPeople;
                Assert.Equal(new[] { "dom\\jan", "dom\\petr" }, people.Select(person => person.LoginName));
                // Petr's entity has no HrId, which gives an empty string rather than null.
                Assert.Equal(new[] { "42", string.Empty }, people.Select(person => person.HrID));
                Assert.Equal("jan@example.com", people[0].Email);
                Assert.Equal("Petr Svoboda", people[1].FullName);
                // ID 2 matches Petr being the second user added to the site.
                Assert.Equal(2, people[1].ID);
            }
            finally
            {
                TestWeb.EndRequest();
            }
        }
    }
}
