/*
 * Generic repository that reads, saves and deletes entities of type T in a SharePoint list by
 * mapping entity properties to list columns. The constructor picks the entity mapping from the
 * registered mapping configurations. The public read, save and delete methods run with elevated
 * privileges, open the target web through OpenMemoryLeakSafeWebSite inside a using block, and find
 * the list by the mapping's list name. Most data methods first call ValidateSharepointListNew,
 * which checks once per closed type T that every mapped column exists and records the result in
 * static fields. MapToListItem and the Format helpers turn entity values into SharePoint field
 * values, and the Get helpers read lookup, choice and user values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Reflection;
using System.Web;
using Extreme.SPFramework.DependencyInjection;
using Extreme.SPFramework.Configuration;

namespace Extreme.SPFramework.DomainModel
{
    public abstract partial class SharepointRepositoryBase<T>
        : IRepository<T> where T : EntityBase, new()
    {
        /// <summary>
        /// Column and list mapping for T, resolved once in the constructor and read by every list
        /// lookup and property mapping below.
        /// </summary>
        protected readonly EntityMapping mapping;
        /// <summary>
        /// Static inside a generic class, so there is one flag per closed type T, shared by all
        /// repository instances for that T. Once it is set, no later call checks the columns again.
        /// </summary>
        private static bool isListValidated = false;
        /// <summary>
        /// Guards the second check of isListValidated, so concurrent first calls for the same T run
        /// the column check at most once.
        /// </summary>
        private static object validationLocker = new object();

        /// <summary>
        /// Resolving the mapping here means a repository for a type with no mapping configuration
        /// cannot be constructed: GetMapippingConfiguration throws.
        /// </summary>
        public SharepointRepositoryBase ()
        {
            this.mapping = GetMapippingConfiguration().GetEntityMapping<T>();
        }

        public virtual T GetItem (Guid id)
        {
            // Created outside the delegate so the elevated code can fill the instance through the
            // closure before it is returned.
            T returnValue = new T ();

            SPSecurity.RunWithElevatedPrivileges (delegate ()
            {
                using (var web = OpenMemoryLeakSafeWebSite())
                {
                    // Runs the one-time column check before the list is touched, so a missing
                    // mapped column is reported instead of a later mapping error.
                    ValidateSharepointListNew();

                    SPWeb currentWeb = web.Web;
                    // The list is looked up by the mapping's list name through the Lists indexer.
                    SPList list = currentWeb.Lists[mapping.SharepointListName];

                    SPListItem item = list.GetItemByUniqueId (id);
                    MapToEntity (item, returnValue);
                }
            }
            );

            return returnValue;
        }


        /// <summary>
        /// Same flow as the Guid overload, but the item is found by its integer list ID rather than
        /// its unique ID.
        /// </summary>
        public virtual T GetItem(int id)
        {
            T returnValue = new T();

            SPSecurity.RunWithElevatedPrivileges(delegate()
           
                {
                    using (var web = OpenMemoryLeakSafeWebSite())
                    {
                    ValidateSharepointListNew();

                    SPWeb currentWeb = web.Web;
                    SPList list = currentWeb.Lists[mapping.SharepointListName];

                    SPListItem item = list.GetItemById(id);
                    MapToEntity(item, returnValue);
                }
                }
            );

            return returnValue;
        }

        /// <summary>
        /// Maps every item in the list, with no filter, into a new T and returns them in list
        /// order. An empty list gives an empty result.
        /// </summary>
        public virtual List<T> GetAllItems ()
        {
            List<T> returnValue = new List<T>();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var web = OpenMemoryLeakSafeWebSite())
                {
                    ValidateSharepointListNew();

                    SPWeb currentWeb = web.Web;
                    SPList list = currentWeb.Lists[mapping.SharepointListName];

                    // The Items collection is read once into a local, and the loop indexes into
                    // that same collection.
                    SPListItemCollection items = list.Items;
                    for (int i = 0; i < items.Count; i++)
                    {
                        T result = new T();
                        MapToEntity(items[i], result);
                        returnValue.Add(result);
                    }
                }
            }
            );

            return returnValue;
        }

        /// <summary>
        /// Inserts when entity.UniqueId has no value and updates the matching item otherwise. In
        /// both cases the item is read back after saving and passed to MapToEntity with the same
        /// entity instance, so the caller's object receives what the list holds after the write.
        /// </summary>
        public virtual void SaveItem (T entity)
        {
            // Checked before elevation, so a null entity fails at once without opening the site.
            if (entity == null)
                throw new ArgumentNullException ("entity");

            SPSecurity.RunWithElevatedPrivileges (delegate ()
            {
                using (var web = OpenMemoryLeakSafeWebSite())
                {
                    ValidateSharepointListNew();

                    SPWeb currentWeb = web.Web;
                    SPList list = currentWeb.Lists[mapping.SharepointListName];

                    if (!entity.UniqueId.HasValue)
                    {
                        //new item
                        SPListItem newItem = list.Items.Add ();
                        // MapToListItem needs the new item's ParentList and Web, so it runs on the
                        // added item before Update writes it.
                        MapToListItem (entity, newItem);
                        newItem.Update ();
                        // Calculated column definitions are updated after the item write and
                        // before the item is read back.
                        UpdateCalculatedFields (list);
                        // Reloaded by the UniqueId that the saved item now has, rather than
                        // reusing newItem.
                        SPListItem item = list.GetItemByUniqueId (newItem.UniqueId);

                        MapToEntity (item, entity);
                    }
                    else
                    {
                        //existing item
                        SPListItem existedItem = list.GetItemByUniqueId (entity.UniqueId.Value);

                        MapToListItem (entity, existedItem);
                        existedItem.Update ();
                        UpdateCalculatedFields (list);
                        SPListItem item = list.GetItemByUniqueId (entity.UniqueId.Value);

                        MapToEntity (item, entity);
                    }
                }
            }
            );
        }    //End of function SaveItem

        /// <summary>
        /// Deletes by integer list ID. The item is deleted only when GetItemById returns an
        /// instance.
        /// </summary>
        public virtual void DeleteItem (int id)
        {
            SPSecurity.RunWithElevatedPrivileges (
                delegate ()
                {
                    using (var web = OpenMemoryLeakSafeWebSite())
                    {
                        ValidateSharepointListNew();

                        SPWeb currentWeb = web.Web;
                        SPList list = currentWeb.Lists[mapping.SharepointListName];

                        SPListItem sPItem = list.GetItemById (id);

                        if (sPItem != null)
                        {
                            sPItem.Delete ();
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Deletes by unique ID inside an elevated, disposed web. Unlike the integer overload, this
        /// path does not run the column check first.
        /// </summary>
        public virtual void DeleteItem (Guid id)
        {
            SPSecurity.RunWithElevatedPrivileges (
                delegate ()
                {
                    using (var web = OpenMemoryLeakSafeWebSite())
                    {
                        SPWeb currentWeb = web.Web;
                        SPList list = currentWeb.Lists[mapping.SharepointListName];

                        SPListItem sPItem = list.GetItemByUniqueId (id);

                        if (sPItem != null)
                        {
                            sPItem.Delete ();
                        }
                    }
                }
            );
        }

        #region IRepository Members

        /// <summary>
        /// Keys every item by UniqueId.Value. An item whose UniqueId is null makes .Value throw,
        /// and two items with the same key make ToDictionary throw ArgumentException.
        /// </summary>
        public virtual Dictionary<Guid, T> GetAllItemsByUniqueIdDictionary ()
        {
            return this.GetAllItems ().ToDictionary (item => item.UniqueId.Value);
        }

        /// <summary>
        /// Same as the unique-ID version but keyed by ListId.Value, with the same null and
        /// duplicate-key behaviour.
        /// </summary>
        public virtual Dictionary<Int32, T> GetAllItemsByIdDictionary ()
        {
            return this.GetAllItems ().ToDictionary (item => item.ListId.Value);
        }

        #endregion

        /// <summary>
        /// Asks the service provider for every registered IMappingConfiguration and returns the
        /// first one that defines a mapping for T, in the order they are returned. If none does, it
        /// throws with T's full type name.
        /// </summary>
        protected IMappingConfiguration GetMapippingConfiguration ()
        {
            List<IMappingConfiguration> mappings = ServiceProvider.GetAllInstances<IMappingConfiguration> ();
            foreach (var mappingConfiguration in mappings)
            {
                if (mappingConfiguration.IsEntityMappingDefined<T> ())
                {
                    return mappingConfiguration;
                }
            }
            throw new Exception (string.Format ("Entity mapping for type {0} is not defined", typeof (T).FullName));
        }

        /// <summary>
        ///     Executes cam'l query
        /// </summary>
        /// <example>
        ///		Sample query:
        ///		<where>
        ///			<and>
        ///				<eq>
        ///					<fieldref name="some property"/>
        ///					<fieldref name="some property"/>
        ///				</eq>
        ///				<eq>
        ///					<fieldref name="some property"/>
        ///					<fieldref name="some property"/>
        ///				</eq>
        ///			</and>
        ///		</where>
        /// </example>
        /// <param name="queryString">CAMl query along with 'where' statement</param>
        protected List<T> GetItemsByQuery (string queryString)
        {
            // The result list and the SPQuery are built before elevation; only the list access
            // runs elevated.
            List<T> returnValue = new List<T> ();
            SPQuery query = new SPQuery ();
            // queryString becomes the whole query body, so it should contain only the where clause
            // shown in the example above and no outer query element.
            query.Query = queryString;

            SPSecurity.RunWithElevatedPrivileges (delegate ()
           {
               using (var web = OpenMemoryLeakSafeWebSite())
               {
                   ValidateSharepointListNew();

                   SPWeb currentWeb = web.Web;
                   SPList list = currentWeb.Lists [mapping.SharepointListName];

                   SPListItemCollection items = list.GetItems (query);

                   // Each returned item becomes a fresh T, in the order the query returns them. No
                   // matches gives an empty list.
                   foreach (SPListItem item in items)
                   {
                       T entity = new T ();
                       MapToEntity (item, entity);
                       returnValue.Add (entity);
                   }
               }
           }
            );
            return returnValue;
        }

        /// <summary>
        /// Walks all fields of the list and calls Update on each calculated field that is not
        /// read-only. Other field types are left alone.
        /// </summary>
        protected static void UpdateCalculatedFields (SPList list)
        {
            for (int i = 0; i < list.Fields.Count; i++)
            {
                SPField field = list.Fields [i];
                if (field is SPFieldCalculated && !field.ReadOnlyField)
                {
                    field.Update ();
                }
            }
        }

        /// <summary>
        /// Checks every mapped column on the given web each time it is called. It has no static
        /// flag, unlike ValidateSharepointListNew.
        /// </summary>
        protected void ValidateSharepointList (SPWeb web)
        {
            SPSecurity.RunWithElevatedPrivileges (

                delegate ()
                {
                    SPList list;
                    try
                    {
                        list = web.Lists [mapping.SharepointListName];
                    }
                    catch (Exception ex)
                    {
                        // Any failure while looking up the list is wrapped in an exception that
                        // names the mapped list.
                        throw new Exception (string.Format ("Error getting list {0}", mapping.SharepointListName), ex);
                    }

                    foreach (string propertyName in mapping.PropertiesMapping.Keys)
                    {
                        // A column name such as "Customer.Title" is cut to "Customer", so only the
                        // part before the first dot has to exist in the list.
                        string columnName = mapping.PropertiesMapping [propertyName].ColumnName.Split ('.') [0]; // If we have got lookup column then rotate

                        if (!list.Fields.ContainsField (columnName))
                        {
                            throw new Exception (string.Format ("List '{0}' doesn't contain field '{1}'", list.Title, columnName));
                        }
                    }
                }
             );
        }

        /// <summary>
        /// Double-checked locking. The unlocked read returns at once after the first successful
        /// check, and the second read inside the lock stops a thread that waited for the lock from
        /// checking again.
        /// </summary>
        protected void ValidateSharepointListNew ()
        {
            if (isListValidated)
                return;

            lock (validationLocker)
            {
                if (isListValidated)
                    return;

                // Opens its own web for the check, separate from any web the caller already holds.
                SPSecurity.CodeToRunElevated elevator = () =>
                           {
                               using (var web = OpenMemoryLeakSafeWebSite())
                               {
                                   SPWeb currentWeb = web.Web;
                                   SPList list;
                                   try
                                   {
                                       // List lookup failures are rewrapped with the list name,
                                       // the same way as in ValidateSharepointList.
                                       list = currentWeb.Lists [this.mapping.SharepointListName];
                                   }
                                   catch (Exception ex)
                                   {
                                       throw new Exception (string.Format ("Error getting list {0}", this.mapping.SharepointListName), ex);
                                   }

                                   foreach (string propertyName in this.mapping.PropertiesMapping.Keys)
                                   {
                                       // Only the part before the first dot must exist, so
                                       // "Owner.Email" is checked as the column "Owner".
                                       string columnName = this.mapping.PropertiesMapping [propertyName].ColumnName.Split ('.') [0];
                                       // If we have got lookup column then rotate

                                       if (!list.Fields.ContainsField (columnName))
                                       {
                                           throw new Exception (
                                               string.Format ("List '{0}' doesn't contain field '{1}'", list.Title, columnName));
                                       }
                                   }
                                   // Set as soon as all mapped columns are found, inside the
                                   // elevated code.
                                   isListValidated = true;
                               }
                           };

                SPSecurity.RunWithElevatedPrivileges (elevator);
                // Set again after the elevated call returns.
                isListValidated = true;
            }
        }

        /// <summary>
        /// Checks that the list has each named field and throws on the first missing name. An empty
        /// fields list passes, and a null list or fields argument throws ArgumentNullException.
        /// </summary>
        protected void ValidateRequiredFields (SPList list, List<string> fields)
        {
            if (list == null)
                throw new ArgumentNullException ("list");

            if (fields == null)
                throw new ArgumentNullException ("fields");

            foreach (string field in fields)
            {
                if (!list.Fields.ContainsField (field))
                    throw new Exception (string.Format ("List '{0}' doesn't contain field '{1}'", list.Title, field));
            }
        }

        /// <summary>
        /// Copies entity properties into an SPListItem without saving it; callers run Update
        /// afterwards.
        /// </summary>
        protected virtual void MapToListItem (T entity, SPListItem item)
        {
            SPFieldCollection fields = item.ParentList.Fields;
            // Author and Editor are found by internal name, but the item is written through their
            // display titles.
            SPField editor = fields.GetFieldByInternalName ("Editor");
            SPField author = fields.GetFieldByInternalName ("Author");

            // Outside a SharePoint request context, the author and editor columns are not set
            // here.
            if (SPContext.Current != null)
            {
                // An entity that already has a UniqueId only gets its editor changed, while a new
                // one gets both author and editor set to the current user.
                if (entity.UniqueId.HasValue)
                {
                    item [editor.Title] = SPContext.Current.Web.CurrentUser;
                }
                else
                {
                    item [author.Title] = SPContext.Current.Web.CurrentUser;
                    item [editor.Title] = SPContext.Current.Web.CurrentUser;
                }
            }

            foreach (string property in mapping.PropertiesMapping.Keys)
            {
                // Read-only mapped properties are never written back to the list.
                if (mapping.PropertiesMapping [property].IsReadOnly)
                    continue;

                string sharepointColumnName = mapping.PropertiesMapping [property].ColumnName;
                // Reads the property by name through reflection. The mapping key must be a
                // readable public property of T.
                object value = typeof (T).InvokeMember (property, BindingFlags.GetProperty, null, entity, new object [0]);

                // A null property value clears the column.
                if (value == null)
                {
                    item [sharepointColumnName] = null;
                    continue;
                }

                Type propertyType = typeof (T).GetProperty (property).PropertyType;

                // All floating and decimal types are written as decimal. For example, a float of
                // 1.5f is stored as 1.5m.
                if (propertyType == typeof (double) || propertyType == typeof (double?) || propertyType == typeof (decimal) || propertyType == typeof (decimal?) ||  propertyType == typeof (float) || propertyType == typeof (float?))
                    item [sharepointColumnName] = Convert.ToDecimal (value);
                else if (propertyType == typeof (TimeSpan) || propertyType == typeof (TimeSpan?))
                {
                    // TimeSpan values are stored as their string form. For example, 1 hour 30
                    // minutes becomes "01:30:00".
                    item [sharepointColumnName] = value.ToString ();
                }
                else if (propertyType == typeof (List<LookUpItem>))
                {
                    // A list of lookup items is written as a lookup value collection, built from
                    // the current items of the source list.
                    item [sharepointColumnName] = FormatValuesForMultipleLookup ((List<LookUpItem>) value, item, sharepointColumnName);
                }
                else if (propertyType == typeof (List<string>))
                {
                    item [sharepointColumnName] = FormatValuesForMultiChoice ((List<string>) value);
                }
                else if (propertyType == typeof (List<PersonInfo>))
                {
                    // A list of people is written as a user value collection. Each login is
                    // resolved with EnsureUser.
                    item [sharepointColumnName] = FormatUserCollection ((List<PersonInfo>) value, item, sharepointColumnName);
                }
                else if (propertyType == typeof (PersonInfo))
                {
                    var personInfo = (PersonInfo) value;
                    {
                        // EnsureUser resolves the person's login name on the item's web. The
                        // stored value uses the user's ID and login name from that result.
                        SPUser user = item.Web.EnsureUser (personInfo.LoginName);
                        item [sharepointColumnName] = new SPFieldUserValue (item.Web, user.ID, user.LoginName);
                    }
                }
                else if (propertyType == typeof (LookUpItem))
                {
                    var lookupValue = (LookUpItem)value;
                    {
                        item[sharepointColumnName] = FormatValuesForLookup(lookupValue, item, sharepointColumnName);
                    }
                }
                else
                {
                    // Any other type is assigned as is, so the column must accept the CLR value
                    // directly.
                    item [sharepointColumnName] = value;
                }
            }
        }

        /// <summary>
        /// Parses the field's string form into LookUpItem objects. For example, "1;#Alpha;#2;#Beta"
        /// gives (1, "Alpha") and (2, "Beta"). The field must hold a value, because ToString is
        /// called on it.
        /// </summary>
        protected List<LookUpItem> GetLookupValues (SPListItem item, string key)
        {
            List<LookUpItem> lookupItems = new List<LookUpItem> ();
            SPFieldLookupValueCollection lookupValues = new SPFieldLookupValueCollection (item [key].ToString ());
            for (int i = 0; i < lookupValues.Count; i++)
            {
                SPFieldLookupValue sPLookupValue = lookupValues [i];
                lookupItems.Add (new LookUpItem (sPLookupValue.LookupId, sPLookupValue.LookupValue));
            }
            return lookupItems;
        }

        protected List<string> GetValuesFromMultiChoice (SPListItem item, string key)
        {
            List<string> multichoiceValues = new List<string> ();
            // The multi-choice value is parsed from the field's string form, so the field must not
            // be null.
            SPFieldMultiChoiceValue multiChoiceValue = new SPFieldMultiChoiceValue (item [key].ToString ());
            for (int i = 0; i < multiChoiceValue.Count; i++)
            {
                multichoiceValues.Add (multiChoiceValue [i]);
            }
            return multichoiceValues;
        }

        protected List<PersonInfo> GetPersonCollection (SPListItem item, string spUserFieldName)
        {
            List<PersonInfo> result = new List<PersonInfo> ();
            // The as-cast yields null when the field holds no user collection, and the method then
            // returns an empty list.
            SPFieldUserValueCollection users = item [spUserFieldName] as SPFieldUserValueCollection;
            // null if item doesn't contain users

            if (users != null)
            {
                // Each user's ID, login name, name and email are copied into a PersonInfo, with
                // string.Empty as the second argument.
                foreach (SPFieldUserValue userValue in users)
                    result.Add (new PersonInfo (userValue.User.ID, string.Empty, userValue.User.LoginName, userValue.User.Name,
                                                userValue.User.Email));
            }
            return result;
        }

        protected PersonInfo GetPerson (SPListItem item, string spUserFieldName)
        {
            // The named field must be a user field, otherwise the cast throws
            // InvalidCastException.
            SPFieldUser fieldUser = (SPFieldUser) item.Fields [spUserFieldName];
            // The field's string form is parsed by the user field itself. A null parse result
            // returns null instead of a PersonInfo.
            SPFieldUserValue user = (SPFieldUserValue) fieldUser.GetFieldValue (item [spUserFieldName].ToString ());
            return user == null
                       ? null
                       : new PersonInfo (user.User.ID, string.Empty, user.User.LoginName, user.User.Name, user.User.Email);
        }

        /// <summary>
        /// Builds a lookup collection by fetching each referenced item from the lookup's source
        /// list. Stored text is taken from the source item's LookupField column, not from the
        /// LookUpItem passed in.
        /// </summary>
        protected SPFieldLookupValueCollection FormatValuesForMultipleLookup (List<LookUpItem> input, SPListItem item, string key)
        {
            SPFieldLookup lookupField = (SPFieldLookup) item.Fields [key];
            // LookupList holds the source list's ID as a string, so it is parsed into a Guid to
            // index the web's lists.
            SPList sourceList = item.Web.Lists [new Guid(lookupField.LookupList)];

            SPFieldLookupValueCollection lookupValues = new SPFieldLookupValueCollection ();

            foreach (LookUpItem elem in input)
            {
                try
                {
                    SPListItem lookup = sourceList.GetItemById (elem.LookupId);
                    lookupValues.Add (new SPFieldLookupValue (lookup.ID, lookup [lookupField.LookupField].ToString ()));
                }
                catch (ArgumentException ex)
                {
                    // The first id that cannot be found stops the whole conversion. The rethrown
                    // ArgumentException names that id and the source list and uses the list title
                    // as its parameter name.
                    throw new ArgumentException (string.Format ("Element with id  {0} not found in the {1} list", elem.LookupId, sourceList.Title), sourceList.Title, ex);
                }
            }

            return lookupValues;
        }

        /// <summary>
        /// Single-value version of FormatValuesForMultipleLookup, with the same source-list
        /// resolution and the same error when the id is missing.
        /// </summary>
        protected SPFieldLookupValue FormatValuesForLookup(LookUpItem input, SPListItem item, string key)
        {
            SPFieldLookup lookupField = (SPFieldLookup)item.Fields[key];
            SPList sourceList = item.Web.Lists[new Guid(lookupField.LookupList)];

            try
            {
                SPListItem lookup = sourceList.GetItemById(input.LookupId);
                return new SPFieldLookupValue(lookup.ID, lookup[lookupField.LookupField].ToString());
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException(string.Format("Element with id  {0} not found in the {1} list", input.LookupId, sourceList.Title), sourceList.Title, ex);
            }
        }

        /// <summary>
        /// Adds each string as a choice in input order. An empty list gives an empty value.
        /// </summary>
        protected SPFieldMultiChoiceValue FormatValuesForMultiChoice (List<string> input)
        {
            SPFieldMultiChoiceValue multiChoice = new SPFieldMultiChoiceValue ();
            foreach (string elem in input)
            {
                multiChoice.Add (elem);
            }
            return multiChoice;
        }

        /// <summary>
        /// Resolves each person by login name with EnsureUser and builds a user value collection.
        /// If EnsureUser returns null, the method throws for that login and returns nothing.
        /// </summary>
        protected SPFieldUserValueCollection FormatUserCollection (List<PersonInfo> usersList, SPListItem item, string key)
        {
            SPFieldUserValueCollection userValueCollection = new SPFieldUserValueCollection ();

            foreach (PersonInfo userSource in usersList)
            {
                SPUser user = item.Web.EnsureUser (userSource.LoginName);

                if (user != null)
                {
                    // The stored value uses the resolved user's ID together with the login name as
                    // given in the PersonInfo.
                    userValueCollection.Add (new SPFieldUserValue (item.Web, user.ID, userSource.LoginName));
                }
                else
                {
                    throw new ArgumentException (String.Format ("User {0} not found in the {1} webapplication", userSource.LoginName, item.Web.Title), "usersList");
                }
            }

            return userValueCollection;
        }

        /// <summary>
        /// Opens sharepoint site based on mapping attributes SiteUrl and WebName
        /// </summary>
        [Obsolete("Use 'OpenMemoryLeakSafeWebSite' instead")]
        protected virtual SPWeb OpenWeb ()
        {
            // Opens the same web as OpenMemoryLeakSafeWebSite but returns only the SPWeb, so the
            // caller must dispose it.
            SPWeb web;
            // If target web url specified, use it. Otherwise user web in current site
            if (!string.IsNullOrEmpty (mapping.SiteUrl))
            {
                if (string.IsNullOrEmpty (mapping.WebName)) // If web name is not specified use default web site
                    web = new SPSite (mapping.SiteUrl).OpenWeb ();
                else
                {
                    web = new SPSite (mapping.SiteUrl).AllWebs [mapping.WebName]; // Open second level site
                }
            }
            else
            {
                if (SPContext.Current == null)
                    throw new Exception ("SPContext.Current is null. Specify sttribute 'SiteUrl' in entity mapping or run code in sharepoint context");

                // Without a mapped SiteUrl, the web of the current request is reopened by site URL
                // and web ID instead of using SPContext's own objects.
                web = new SPSite (SPContext.Current.Site.Url).AllWebs [SPContext.Current.Web.ID];
            }

            // Lets updates through this web proceed without the usual form-digest check, which the
            // save and delete paths rely on.
            web.AllowUnsafeUpdates = true;
            return web;
        }

        /// <summary>
        /// Opens sharepoint site based on mapping attributes SiteUrl and WebName
        /// </summary>
        protected virtual AutoDisposeWebSite OpenMemoryLeakSafeWebSite()
        {
            // Memory leak safe
            SPSite site;
            // Web selection runs in this order: mapped SiteUrl with no WebName opens the site's
            // default web; SiteUrl with WebName opens that named sub-web; no SiteUrl needs a
            // current SharePoint context and reopens the request's web by ID.
            SPWeb web;
            // If target web url specified, use it. Otherwise user web in current site
            if (!string.IsNullOrEmpty(mapping.SiteUrl))
            {
                // If web name is not specified use default web site
                if (string.IsNullOrEmpty(mapping.WebName))
                {
                    // The SPSite is kept in a local so it can be handed to AutoDisposeWebSite
                    // together with the web.
                    site = new SPSite(mapping.SiteUrl);
                    web = site.OpenWeb();
                }
                else
                {
                    site = new SPSite(mapping.SiteUrl);
                    web = site.AllWebs[mapping.WebName]; // Open second level site
                }
            }
            else
            {
                // Without a mapped SiteUrl, the current SharePoint context is the only source of
                // the target web, so its absence is an error.
                if (SPContext.Current == null)
                    throw new Exception("SPContext.Current is null. Specify sttribute 'SiteUrl' in entity mapping or run code in sharepoint context");

                site = new SPSite(SPContext.Current.Site.Url);
                web = site.AllWebs[SPContext.Current.Web.ID];
            }

            web.AllowUnsafeUpdates = true;
            // Returns the site and web in one wrapper; every caller in this class wraps it in a
            // using block and reads its Web property.
            return new AutoDisposeWebSite(site, web);
        }

        #region InternalColumnNames optimization
        /// <summary>
        /// Per-instance cache, built on first use and never refreshed for the life of the
        /// repository.
        /// </summary>
        private Dictionary<string, string> internalColumnNamesByPropertyNames;
        /// <summary>
        /// Maps each mapped property name to the internal name of its list column, using the part
        /// before the first dot. For example, "Customer.Title" looks up the field "Customer".
        /// Unlike the data methods, this does not run elevated.
        /// </summary>
        protected Dictionary<string, string> GetInternalColumnNamesByPropertyNames()
        {
            if (internalColumnNamesByPropertyNames == null)
            {
                using (var web = OpenMemoryLeakSafeWebSite())
                {
                    ValidateSharepointListNew();

                    SPWeb currentWeb = web.Web;
                    SPList list = currentWeb.Lists[mapping.SharepointListName];
                    SPFieldCollection fields = list.Fields;

                    Dictionary<string, string> result = new Dictionary<string, string>();

                    foreach (string propertyName in mapping.PropertiesMapping.Keys)
                    {
                        string columnName = mapping.PropertiesMapping[propertyName].ColumnName.Split('.')[0];
                        // The fields indexer must find the column name, otherwise building the
                        // cache fails.
                        result.Add(propertyName, fields[columnName].InternalName);
                    }

                    internalColumnNamesByPropertyNames = result;
                }
            }
            return internalColumnNamesByPropertyNames;
        }
        #endregion

        /// <summary>
        /// Converts a raw field value to the given property type. Null stays null, and types not
        /// listed are returned unchanged.
        /// </summary>
        private object TryConvertSimpleValue (object value, Type propertyType)
        {
            if (value == null)
                return null;
            if (propertyType == typeof (double) || propertyType == typeof (double?))
                value = Convert.ToDouble (value);
            else if (propertyType == typeof (int) || propertyType == typeof (int?))
                value = Convert.ToInt32 (value);
            else if (propertyType == typeof (decimal) || propertyType == typeof (decimal?))
                value = Convert.ToDecimal (value);
            else if (propertyType == typeof (float) || propertyType == typeof (float?))
                value = float.Parse (value.ToString ());
            else if (propertyType == typeof (string))
                value = value.ToString ();
            else if (propertyType == typeof (TimeSpan) || propertyType == typeof (TimeSpan?))
                value = TimeSpan.Parse (value.ToString ());
            return value;
        }
    }
}
