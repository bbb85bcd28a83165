/*
 * Names a table by schema and table name and prints it as "schema.table", so "dbo" and "Users"
 * give "dbo.Users". It compares by both names, so instances can serve as dictionary keys or set
 * members.
 */
namespace Infrastructure.Core.Database
{
    public class TableDefinition
    {
        public string SchemaName { get; private set; }
        public string TableName { get; private set; }

        public TableDefinition(string schemaName, string tableName)
        {
            SchemaName = schemaName;
            TableName = tableName;
        }

        public string GetFullQualifiedName()
        {
            return SchemaName + "." + TableName;
        }

        public override string ToString()
        {
            return GetFullQualifiedName();
        }

        protected bool Equals(TableDefinition other)
        {
            // string.Equals compares ordinally and with case, so "dbo" and "DBO" differ.
            return string.Equals(SchemaName, other.SchemaName) && string.Equals(TableName, other.TableName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so a subclass instance is never equal to a plain
            // TableDefinition.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TableDefinition) obj);
        }

        public override int GetHashCode()
        {
            // Null names are accepted by Equals but make this throw NullReferenceException.
            return (SchemaName.GetHashCode()*397) ^ TableName.GetHashCode();
        }
    }
}
