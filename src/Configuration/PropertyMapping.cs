namespace Extreme.SPFramework.Configuration
{
    /// <summary>
    /// Maps an entity property to a SharePoint column
    /// </summary>
    public class PropertyMapping
    {
        public PropertyMapping(string columnName, bool isReadOnly)
        {
            ColumnName = columnName;
            IsReadOnly = isReadOnly;
        }

        public string ColumnName { get; private set; }

        /// <summary>
        /// A read-only column is read into the entity but never written.
        /// </summary>
        public bool IsReadOnly { get; private set; }
    }
}
