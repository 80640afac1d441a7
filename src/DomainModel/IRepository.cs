using System;
using System.Collections.Generic;

namespace Extreme.SPFramework.DomainModel
{
    /// <summary>
    /// DEFINES BASE REPOSITORY OPERATIONS
    /// </summary>
    public interface IRepository<T> where T : EntityBase, new()
    {
        /// <summary>
        /// NACTE VECHEN DOSTUPNYCH ZAZNAMU
        /// </summary>
        List<T> GetAllItems();

        /// <summary>
        /// NACTE ZAZNAM DLE UNIQUEIDENTIFIER
        /// </summary>
        T GetItem(Guid id);

        /// <summary>
        /// NACTE ZAZNAM DLE ID
        /// </summary>
        T GetItem(int id);

        /// <summary>
        /// ULOZI ZAZNAM
        /// </summary>
        void SaveItem(T entity);

        /// <summary>
        /// SMAZE ZAZNAM DLE ID
        /// </summary>
        void DeleteItem(int id);

        /// <summary>
        /// SMAZE ZAZNAM DLE UNIQUEIDENTIFIER
        /// </summary>
        void DeleteItem(Guid id);

        /// <summary>
        /// NACTE VSECHNY ZAZNAMY DLE ID
        /// </summary>
        Dictionary<int, T> GetAllItemsByIdDictionary();

        /// <summary>
        /// NACTE VSECHNY ZAZNAMY DLE UNIQUEIDENTIFIER
        /// </summary>
        Dictionary<Guid, T> GetAllItemsByUniqueIdDictionary();
    }
}
