/*
 * A data reader that also exposes an inner reader and an IDbCommand.
 */
using System.Data;

namespace Infrastructure.Core.Database
{
    public interface IWrappedDataReader : IDataReader
    {
        IDataReader Reader { get; }
        IDbCommand Command { get; }
    }
}
