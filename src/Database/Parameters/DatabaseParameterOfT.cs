/*
 * Adds a typed Value to DatabaseParameter and stores null as DBNull, so ToSqlParameter sends SQL
 * NULL.
 */
using System.Data;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database.Parameters
{
    public class DatabaseParameter<T> : DatabaseParameter
    {
        public virtual T Value
        {
            get
            {
                // DBNull reads back as default(T), which is null for the int? used by
                // IntParameter.
                if (System.DBNull.Value.Equals(myValue)) return default(T);
                return (T) myValue;
            }
            set { SetValue(value); }
        }

        public DatabaseParameter(string name, T value, SqlDbType dbType, bool isNullable, ParameterDirection direction)
            : base(name, dbType, isNullable, direction)
        {
            SetValue(value);
        }

        public DatabaseParameter(string name, SqlDbType dbType, bool isNullable = false, ParameterDirection direction = ParameterDirection.Input)
            : base(name, dbType, isNullable, direction)
        {
        }

        protected void SetValue(T value)
        {
            // Null is rejected unless IsNullable is already true, so in an object initializer
            // IsNullable must be assigned before Value.
            if (!IsNullable && value == null) throw new NoNullAllowedException("Parameter value 'null' is not accepted if IsNullable is false.");

            if (value == null)
            {
                myValue = System.DBNull.Value;
            }
            else
            {
                myValue = value;
            }
        }
    }
}
