// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Holds its own changes until Update, keyed by the fields' internal names.
    /// </summary>
    public class SPListItem
    {
        private readonly Dictionary<string, object> values;

        internal SPListItem(SPList list)
        {
            ParentList = list;
            values = new Dictionary<string, object>();
        }

        internal SPListItem(SPListItem source)
        {
            ParentList = source.ParentList;
            ID = source.ID;
            UniqueId = source.UniqueId;
            values = new Dictionary<string, object>(source.values);
        }

        public int ID { get; private set; }

        public Guid UniqueId { get; private set; }

        public SPList ParentList { get; private set; }

        public SPWeb Web
        {
            get { return ParentList.ParentWeb; }
        }

        public SPFieldCollection Fields
        {
            get { return ParentList.Fields; }
        }

        /// <summary>
        /// By the field's title or internal name; a user is stored as a user value.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                values.TryGetValue(Fields.GetByTitleOrInternalName(fieldName).InternalName, out value);
                return value;
            }
            set
            {
                var user = value as SPUser;
                values[Fields.GetByTitleOrInternalName(fieldName).InternalName] = user == null ? value : new SPFieldUserValue(Web, user.ID, user.LoginName);
            }
        }

        /// <summary>
        /// The first Update gives the item its ID and UniqueId.
        /// </summary>
        public void Update()
        {
            if (ID == 0)
            {
                ID = ParentList.NextId();
                UniqueId = Guid.NewGuid();
            }
            ParentList.Save(new SPListItem(this));
        }

        public void Delete()
        {
            ParentList.Remove(ID);
        }
    }
}
