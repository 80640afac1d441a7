/*
 * Serializable lookup reference holding an id and, when given, a display value; both are fixed
 * after construction.
 */
using System;

namespace Extreme.SPFramework.DomainModel
{
    [Serializable()]
    public class LookUpItem
    {
        public LookUpItem(int id)
        {
            LookupId = id;
        }

        public LookUpItem(int id, string value)
        {
            LookupId = id;
            LookupValue = value;
        }

        public String LookupValue { get; private set; }

        public int LookupId { get; private set; }
    }
}
