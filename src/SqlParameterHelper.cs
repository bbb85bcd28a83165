/*
 * Builds a Dapper parameter for a VIN, sent as a fixed-length ANSI string of length 17.
 */
using Dapper;
using Infrastructure.Core.Database;

namespace Infrastructure.Core
{
    public static class SqlParameterHelper
    {
        public static DbString ForVin(string vin)
        {
            return new DbString() { Value = vin, IsFixedLength = true, IsAnsi = true, Length = 17 };
        }
    }
}
