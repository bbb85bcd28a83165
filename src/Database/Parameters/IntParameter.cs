/*
 * Binds a nullable int as a 4-byte SqlDbType.Int parameter.
 */
using System.Data;

namespace Infrastructure.Core.Database.Parameters
{
    public class IntParameter : DatabaseParameter<int?>
    {
        /// <summary>
        /// This form keeps IsNullable false and leaves the value unset until Value is assigned.
        /// </summary>
        public IntParameter(string name) : base(name, SqlDbType.Int, false, ParameterDirection.Input)
        {
        }

        public IntParameter(string name, int? value, bool isNullable = false, ParameterDirection direction = ParameterDirection.Input)
            : base(name, value, SqlDbType.Int, isNullable, direction)
        {
        }

        protected override int GetByteSize()
        {
            return 4;
        }
    }
}
