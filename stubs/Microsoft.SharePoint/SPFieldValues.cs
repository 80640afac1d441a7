// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Written as "id;#value"
    /// </summary>
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, 2, StringSplitOptions.None);
            LookupId = int.Parse(parts[0]);
            LookupValue = parts.Length > 1 ? parts[1] : null;
        }

        public int LookupId { get; private set; }

        public string LookupValue { get; private set; }

        public override string ToString()
        {
            return LookupId + ";#" + LookupValue;
        }
    }

    /// <summary>
    /// Written as "id;#value;#id;#value"
    /// </summary>
    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection()
        {
        }

        public SPFieldLookupValueCollection(string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldLookupValue(int.Parse(parts[i]), parts[i + 1]));
        }

        public override string ToString()
        {
            return string.Join(";#", this);
        }
    }

    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb web;

        public SPFieldUserValue(SPWeb web, int id, string loginName) : base(id, loginName)
        {
            this.web = web;
        }

        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue)
        {
            this.web = web;
        }

        public SPUser User
        {
            get { return web.SiteUsers.Find(user => user.ID == LookupId); }
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public override string ToString()
        {
            return string.Join(";#", this);
        }
    }

    /// <summary>
    /// Written as ";#a;#b;#"
    /// </summary>
    public class SPFieldMultiChoiceValue
    {
        private readonly List<string> choices = new List<string>();

        public SPFieldMultiChoiceValue()
        {
        }

        public SPFieldMultiChoiceValue(string fieldValue)
        {
            choices.AddRange(fieldValue.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries));
        }

        public int Count
        {
            get { return choices.Count; }
        }

        public string this[int index]
        {
            get { return choices[index]; }
        }

        public void Add(string choice)
        {
            choices.Add(choice);
        }

        public override string ToString()
        {
            return choices.Count == 0 ? string.Empty : ";#" + string.Join(";#", choices) + ";#";
        }
    }
}
