using System;

namespace Extreme.SPFramework.DomainModel
{
    /// <summary>
    /// BASE OF ENTITIES STORED IN A SHAREPOINT LIST OR A DATABASE
    /// </summary>
    [Serializable]
    public abstract class EntityBase
    {
        /// <summary>
        /// Null until the entity is saved.
        /// </summary>
        public Guid? UniqueId { get; set; }

        public virtual int? ListId { get; set; }
    }
}
