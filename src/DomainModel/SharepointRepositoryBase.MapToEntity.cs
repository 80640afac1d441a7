/*
 * Fills an entity from a SharePoint list item: both IDs are copied, then each property named in
 * the mapping is read from its column, converted by the property's type and set by reflection.
 * Lookup lists, multi-choice, people and single persons go through helper methods, a single lookup
 * is parsed in place, and any other type goes to TryConvertSimpleValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.SharePoint;

namespace Extreme.SPFramework.DomainModel
{
    public abstract partial class SharepointRepositoryBase<T>
    {
        /// <summary>
        /// The reverse of MapToListItem; an empty column sets the property's default.
        /// </summary>
        protected virtual void MapToEntity (SPListItem item, T entity)
        {
            entity.UniqueId = item.UniqueId;
            entity.ListId = item.ID;

            foreach (string property in mapping.PropertiesMapping.Keys)
            {
                string sharepointColumnName = mapping.PropertiesMapping [property].ColumnName;
                // A mapping key that is not a property of T makes GetProperty return null, so this
                // line throws.
                Type propertyType = typeof (T).GetProperty (property).PropertyType;
                object columnValue = item [sharepointColumnName];
                object value = null;

                // Empty text counts as empty too, so a column holding "" sets null, not an empty
                // string.
                if (columnValue == null || columnValue.ToString () == string.Empty)
                    value = null;
                else if (propertyType == typeof (List<LookUpItem>))
                    value = GetLookupValues (item, sharepointColumnName);
                else if (propertyType == typeof (List<string>))
                    value = GetValuesFromMultiChoice (item, sharepointColumnName);
                else if (propertyType == typeof (List<PersonInfo>))
                    value = GetPersonCollection (item, sharepointColumnName);
                else if (propertyType == typeof (PersonInfo))
                    value = GetPerson (item, sharepointColumnName);
                else if (propertyType == typeof (LookUpItem))
                {
                    // The value is text such as "3;#Design", which gives a LookUpItem with 3 and
                    // "Design".
                    var lookupValue = new SPFieldLookupValue (columnValue.ToString ());
                    value = new LookUpItem (lookupValue.LookupId, lookupValue.LookupValue);
                }
                else
                    value = TryConvertSimpleValue (columnValue, propertyType);

                typeof (T).InvokeMember (property, BindingFlags.SetProperty, null, entity, new object [] { value });
            }
        }
    }
}
