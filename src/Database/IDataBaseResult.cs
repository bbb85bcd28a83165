/*
 * Result of a database call: the outcome kind, any exception, and the returned DataSet.
 */
using System;
using System.Data;

namespace Infrastructure.Core.Database
{
      public interface IDataBaseResult
      {
            eDatabaseResultType DatabaseResultType{ get;  }
            Exception Exception{  get; }
            DataSet ResultSet{    get; }
      }
}
