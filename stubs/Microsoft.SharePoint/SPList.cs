// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        GenericList = 100
    }

    public class SPListCollection : List<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[string title]
        {
            get { return Find(list => list.Title.Equals(title, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("List does not exist: " + title); }
        }

        public SPList this[Guid id]
        {
            get { return Find(list => list.ID == id) ?? throw new ArgumentException("List does not exist: " + id); }
        }

        /// <summary>
        /// Description and template type are ignored, so every list gets only the fields the SPList
        /// constructor adds; SharePoint builds the list from the template.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            var list = new SPList(web, title);
            Add(list);
            return list.ID;
        }
    }

    /// <summary>
    /// Keeps the saved state of its items; every read hands out fresh item objects.
    /// </summary>
    public class SPList
    {
        private readonly List<SPListItem> savedItems = new List<SPListItem>();
        private int lastId;

        internal SPList(SPWeb web, string title)
        {
            ID = Guid.NewGuid();
            Title = title;
            ParentWeb = web;
            Fields = new SPFieldCollection(this);
            Fields.Add("Title", SPFieldType.Text, false);
            Fields.Add(new SPFieldUser(this, "Created By", "Author"));
            Fields.Add(new SPFieldUser(this, "Modified By", "Editor"));
        }

        public Guid ID { get; private set; }

        public string Title { get; private set; }

        public SPWeb ParentWeb { get; private set; }

        public SPFieldCollection Fields { get; private set; }

        public SPListItemCollection Items
        {
            get { return GetItems(new SPQuery()); }
        }

        public SPListItem GetItemById(int id)
        {
            return Items.Find(item => item.ID == id) ?? throw new ArgumentException("Item does not exist: " + id);
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            return Items.Find(item => item.UniqueId == uniqueId) ?? throw new ArgumentException("Item does not exist: " + uniqueId);
        }

        /// <summary>
        /// Evaluates the CAML Where clause with Eq, Neq, And and Or on the fields' text; without one
        /// every item is returned.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement where = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where");
            var items = new SPListItemCollection(this);
            foreach (SPListItem saved in savedItems)
            {
                var item = new SPListItem(saved);
                if (where == null || Matches(where.Elements().Single(), item))
                    items.Add(item);
            }
            return items;
        }

        internal int NextId()
        {
            return ++lastId;
        }

        internal void Save(SPListItem item)
        {
            int index = savedItems.FindIndex(saved => saved.ID == item.ID);
            if (index < 0)
                savedItems.Add(item);
            else
                savedItems[index] = item;
        }

        internal void Remove(int id)
        {
            savedItems.RemoveAll(saved => saved.ID == id);
        }

        private static bool Matches(XElement condition, SPListItem item)
        {
            switch (condition.Name.LocalName)
            {
                case "And":
                    return condition.Elements().All(operand => Matches(operand, item));
                case "Or":
                    return condition.Elements().Any(operand => Matches(operand, item));
                case "Eq":
                case "Neq":
                    object value = item[(string)condition.Element("FieldRef").Attribute("Name")];
                    // Values are compared as invariant-culture text whatever the field type,
                    // whereas SharePoint compares by the type given on the Value element.
                    bool equal = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) == (string)condition.Element("Value");
                    return equal == (condition.Name.LocalName == "Eq");
                default:
                    // Any other CAML operator, such as Contains or Gt, throws here, although
                    // SharePoint supports it.
                    throw new NotSupportedException("CAML element " + condition.Name.LocalName);
            }
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        private readonly SPList list;

        internal SPListItemCollection(SPList list)
        {
            this.list = list;
        }

        /// <summary>
        /// A new item, stored by its first Update.
        /// </summary>
        public SPListItem Add()
        {
            return new SPListItem(list);
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }
}
