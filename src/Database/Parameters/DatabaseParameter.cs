/*
 * Describes one SQL parameter by name, SqlDbType, nullability, direction and value, and turns it
 * into an ADO.NET SqlParameter on demand. Subclasses hold the typed value and supply the byte
 * size.
 */
using System.Data;
using System.Data.SqlClient;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core.Database.Parameters
{
    public class DatabaseParameter
    {
        private readonly string myName;
        protected SqlDbType myDbType;
        protected object myValue;
        public bool IsNullable { get; set; }
        public ParameterDirection Direction { get; set; }

        public string Name
        {
            get { return myName; }
        }

        public DatabaseParameter(string name, SqlDbType dbType, bool isNullable, ParameterDirection direction)
        {
            ExceptionHelper.ThrowArgumentNullException(name, "name");

            if (string.IsNullOrWhiteSpace(name)) throw new System.ArgumentException("Parameter name cannot be empty or only spaces.", "name");
            // Every name must start with '@', except RETURN_VALUE, which is compared ignoring case
            // and is the name the shared ReturnValue parameter uses.
            if (string.Compare("return_value", name, ignoreCase: true) != 0 && !name.StartsWith("@")) throw new System.ArgumentException("Parameter name requires to start with '@'.");

            this.myName = name;
            this.Direction = direction;
            this.myDbType = dbType;
            this.IsNullable = isNullable;
        }

        /// <summary>
        /// A single static instance shared by all callers; Direction and Value are settable, so a
        /// change made through it is seen everywhere.
        /// </summary>
        public static IntParameter ReturnValue = new IntParameter("RETURN_VALUE")
        {
            Direction = ParameterDirection.ReturnValue,
            IsNullable = false,
            Value = 0
        };

        /// <summary>
        /// Zero here; IntParameter returns 4, and the result becomes the SqlParameter size.
        /// </summary>
        protected virtual int GetByteSize()
        {
            return 0;
        }

        public virtual SqlParameter ToSqlParameter()
        {
            var parameter = new SqlParameter(myName, myDbType, GetByteSize());
            parameter.Value = myValue;
            parameter.Direction = Direction;
            parameter.IsNullable = IsNullable;

            return parameter;
        }
    }
}
