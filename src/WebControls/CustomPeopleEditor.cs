/*
 * SharePoint people picker that can show resolved names as plain text when disabled and turns
 * resolved entries into PersonInfo objects. Each read of RecognizedPeople walks ResolvedEntities,
 * looks every login up with elevated privileges in the current web's site, ensures the matching
 * user exists there and copies an HrId value from the entity data. Lookup failures are swallowed,
 * so people who cannot be found simply drop out of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.ComponentModel;
using System.Web.UI;
using Extreme.SPFramework.DomainModel;
using Microsoft.SharePoint.WebControls;

namespace Extreme.SPFramework.WebControls
{
    /// <summary>
    /// rozšířená verze people editoru
    /// přidává možnost renderovat prvek jako čistý text, pokud je kontrol disablován pomocí RenderAsStringIfDisabled = true;
    /// umožňuje přístup k funkci pro získání entit PersonInfo rozpoznaných uživatelů
    /// </summary>
    public class CustomPeopleEditor : PeopleEditor
    {
        private bool _renderAsStringIfDisabled;

        [Category("Appearance")]
        [Browsable(true)]
        [Description("Renders control as string if disabled")]
        public bool RenderAsStringIfDisabled
        {
            get { return _renderAsStringIfDisabled; }
            set { _renderAsStringIfDisabled = value; }
        }

        /// <summary>
        /// CustomPeopleEditor
        /// </summary>
        public List<PersonInfo> RecognizedPeople
        {
            // Nothing is cached: every read repeats the principal search for every resolved
            // entity.
            get
            {
                return GetListOfPersonInfo();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (Enabled || !RenderAsStringIfDisabled)
            {
                base.Render(writer);
            }
            else
            {
                // With separator ';' the builder holds "Ann; Bob; " and TrimEnd leaves "Ann; Bob";
                // a name ending in the separator or a space also loses those characters.
                StringBuilder sbResultText = new StringBuilder();

                foreach (PickerEntity entity in ResolvedEntities)
                {
                    sbResultText.Append(entity.DisplayText);
                    sbResultText.Append(EntitySeparator.ToString());
                    sbResultText.Append(" ");
                }
                writer.WriteEncodedText(sbResultText.ToString().TrimEnd(new char[] { EntitySeparator, ' ' }));
            }
        }

        private PersonInfo GetCurrentAccountByLogin(SPWeb web, string loginName)
        {
            string domainName = string.Empty;
            SPUser user = null;

            // A new SPSite opened inside the elevated delegate runs as the system account; user is
            // captured by the closure and read afterwards.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    using (SPSite site = new SPSite(web.Url))
                    {
                        using (SPWeb oWeb = site.OpenWeb())
                        {
                            bool arePartialResults;
                            // Searches all principal types and sources for up to 100 matches on
                            // the login.
                            var principals = SPUtility.SearchPrincipals(oWeb,
                                            loginName, SPPrincipalType.All,
                                            SPPrincipalSource.All,
                                            null, 100, out arePartialResults);

                            foreach (var pi in principals)
                            {
                                if (pi == null) continue;

                                //nejdřiv se pokusíme najít sami sebe podle obou hodnot
                                if (!string.IsNullOrEmpty(pi.Email) && pi.LoginName.ToLower() == loginName.ToLower())
                                {
                                    // EnsureUser adds the login to the web if it is not yet a
                                    // member; this first pass wants a principal with an email
                                    // whose login matches case-insensitively.
                                    user = oWeb.EnsureUser(loginName);
                                    break;
                                }
                            }
                            //v případě neúspěchu, hledáme alespoň podle loginname
                            if (user == null && principals.Count > 0)
                            {
                                // The fallback pass accepts a matching login even without an
                                // email, ensuring the principal's own login spelling.
                                foreach (var pi in principals)
                                {
                                    if (pi == null) continue;

                                    if (pi.LoginName.ToLower() == loginName.ToLower())
                                    {
                                        user = oWeb.EnsureUser(pi.LoginName);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

            });
            // Any exception in the search leaves user null, so callers receive null; the second
            // PersonInfo argument is always empty here.
            if (user != null)
            {
                return new PersonInfo(user.ID, string.Empty, user.LoginName, user.Name, user.Email);
            }
            else return null;
        }

        private List<PersonInfo> GetListOfPersonInfo()
        {
            List<PersonInfo> foundPeople = new List<PersonInfo>();

            string loginName = string.Empty;
            foreach (PickerEntity entity in ResolvedEntities)
            {
                // Unresolved entities and empty keys are skipped.
                if (entity.IsResolved)
                {
                    loginName = entity.Key.ToString();
                    if (String.IsNullOrEmpty(loginName))
                    {

                        continue;
                    }

                    // Requires a SharePoint request context, since the current web comes from
                    // SPContext.
                    var account = GetCurrentAccountByLogin(SPContext.Current.Web, loginName);

                    if (account != null)
                    {
                        string accountId = String.Empty;
                        try
                        {
                            // A missing HrId entry yields null and throws on ToString; the catch
                            // leaves accountId empty.
                            accountId = entity.EntityData["HrId"].ToString();
                        }
                        catch
                        {
                        }
                        account.HrID = accountId;
                        foundPeople.Add(account);
                    }
                }
            }
            return foundPeople;
        }
    }
}
