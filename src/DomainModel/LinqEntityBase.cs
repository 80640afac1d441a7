/*
 * Base for LINQ to SQL entities that tracks whether an instance was attached to a DataContext and
 * can cut it loose again. Attach inserts new rows or attaches existing ones as modified, while
 * Detach clears change-notification handlers; the static Detach helpers rebuild reference, set and
 * link wrappers around detached entities so they can be reattached to another context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Linq;

namespace Extreme.SPFramework.DomainModel
{
    /// <summary>
    /// LINQ ENTITY BASE
    /// </summary>
    public abstract class LinqEntityBase : EntityBase
    {
        private bool? _attached =null;

        /// <summary>
        /// Detach this instance from a data context
        /// </summary>
        public virtual void Detach()
        {
            string[] eventNames = new[] { "PropertyChanging", "PropertyChanged" };
            foreach (string eventName in eventNames)
            {
                // The runtime type itself must declare non-public instance fields with these event
                // names; otherwise fi is null and SetValue throws.
                FieldInfo fi = GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic);
                fi.SetValue(this, null);
            }
            this._attached = false;
        }

        /// <summary>
        /// Attach to a data context
        /// </summary>
        public virtual void Attach(DataContext context)
        {
            // A repeated Attach is ignored; a never-attached (null) or detached instance proceeds.
            if (_attached.HasValue && _attached.Value == true)
                return;

            // A null or empty UniqueId marks a new row to insert; any other value is attached as
            // modified, so its current values are written on SubmitChanges.
            if (UniqueId.GetValueOrDefault() == Guid.Empty)
                context.GetTable(GetType()).InsertOnSubmit(this);
            else
                context.GetTable(GetType()).Attach(this, true);
            this._attached = true;
        }

        /// <summary>
        /// Detach EntityRef assignment
        /// </summary>
        protected static EntityRef<TEntity> Detach<TEntity>(EntityRef<TEntity> entity) where TEntity : LinqEntityBase
        {
            // An unloaded or empty reference becomes a default EntityRef, checked before Entity so
            // no load is triggered.
            if (!entity.HasLoadedOrAssignedValue || entity.Entity == null)
                return default(EntityRef<TEntity>);
            
            TEntity detachedEntity = entity.Entity;
            detachedEntity.Detach();

            return new EntityRef<TEntity>(entity.Entity);
        }

        /// <summary>
        /// Detach EntitySet assignment
        /// </summary>
        protected static EntitySet<TEntity> Detach<TEntity>(EntitySet<TEntity> set, Action<TEntity> onAdd, Action<TEntity> onRemove) where TEntity : LinqEntityBase
        {
            // A null or unloaded set yields an empty set wired to the same add and remove
            // handlers.
            if (set == null || !set.HasLoadedOrAssignedValues)
                return new EntitySet<TEntity>(onAdd, onRemove);

            List<TEntity> list = set.ToList();
            list.ForEach(t => t.Detach());

            EntitySet<TEntity> result = new EntitySet<TEntity>(onAdd, onRemove);
            result.Assign(list);
            return result;
        }

        /// <summary>
        /// Detach Link assignment
        /// </summary>
        protected static Link<T> Detach<T>(Link<T> value)
        {
            if (!value.HasLoadedOrAssignedValue)
                return default(Link<T>);
            return new Link<T>(value.Value);
        }

        /// <summary>
        /// List id can not be set for linq entity
        /// </summary>
        /// <remarks>
        /// Exception is thrown if used
        /// </remarks>
        public override int? ListId
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        protected bool? Attached
        {
            get { return _attached; }
            private set { _attached = value; }
        }
    }
}
