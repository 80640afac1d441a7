// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Text,
        Number,
        MultiChoice,
        User
    }

    public class SPFieldCollection : List<SPField>
    {
        private readonly SPList list;

        internal SPFieldCollection(SPList list)
        {
            this.list = list;
        }

        public SPField this[string title]
        {
            get { return Find(field => field.Title == title) ?? throw new ArgumentException("Field does not exist: " + title); }
        }

        public bool ContainsField(string name)
        {
            return Exists(field => field.Title == name || field.InternalName == name);
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            return Find(field => field.InternalName == internalName) ?? throw new ArgumentException("Field does not exist: " + internalName);
        }

        /// <summary>
        /// Returns the internal name, which is the title.
        /// </summary>
        public string Add(string title, SPFieldType type, bool required)
        {
            // Only the User type gets its own field class; other types and the required flag are
            // dropped, and the internal name equals the title, whereas SharePoint keeps the type
            // and derives the internal name, encoding characters such as spaces.
            Add(type == SPFieldType.User ? new SPFieldUser(list, title, title) : new SPField(list, title, title));
            return title;
        }

        public string AddLookup(string title, Guid lookupListId, bool required)
        {
            Add(new SPFieldLookup(list, title, title) { LookupList = lookupListId.ToString() });
            return title;
        }

        internal SPField GetByTitleOrInternalName(string name)
        {
            return Find(field => field.Title == name || field.InternalName == name) ?? throw new ArgumentException("Field does not exist: " + name);
        }
    }

    public class SPField
    {
        internal SPField(SPList list, string title, string internalName)
        {
            ParentList = list;
            Title = title;
            InternalName = internalName;
        }

        public string Title { get; private set; }

        public string InternalName { get; private set; }

        public bool ReadOnlyField { get; set; }

        internal SPList ParentList { get; private set; }

        /// <summary>
        /// The field's settings are changed in place, so there is nothing to save.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPFieldCalculated : SPField
    {
        internal SPFieldCalculated(SPList list, string title) : base(list, title, title)
        {
        }
    }

    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(SPList list, string title, string internalName) : base(list, title, internalName)
        {
            LookupField = "Title";
        }

        /// <summary>
        /// The lookup list's ID as text
        /// </summary>
        public string LookupList { get; set; }

        public string LookupField { get; set; }
    }

    public class SPFieldUser : SPFieldLookup
    {
        internal SPFieldUser(SPList list, string title, string internalName) : base(list, title, internalName)
        {
        }

        public object GetFieldValue(string value)
        {
            return new SPFieldUserValue(ParentList.ParentWeb, value);
        }
    }
}
