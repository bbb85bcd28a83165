/*
 * Runs a delegate inside one connection's transaction: it establishes the connection, runs the
 * work and commits. On any exception it rolls back and rethrows, and it closes the connection in
 * every case.
 */
using System;

namespace Infrastructure.Core.Database
{
    public class TransactionScopeSql : TransactionScope
    {
        private readonly ConnectionProvider connection;

        public TransactionScopeSql(ConnectionProvider connection)
        {
            this.connection = connection;
        }

        public virtual void Execute(Action action)
        {
            try
            {
                connection.EstablishConnection();
                action.Invoke();
                // Commit sits inside the try, so a failing commit is rolled back too.
                connection.Commit();
            }
            catch (Exception)
            {
                connection.Rollback();
                // A bare throw keeps the original stack trace after the rollback.
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Follows the same sequence as Execute(Action), and the result is returned only after a
        /// successful commit.
        /// </summary>
        public virtual T Execute<T>(Func<T> action)
        {
            try
            {
                connection.EstablishConnection();
                var result = action.Invoke();
                connection.Commit();
                return result;
            }
            catch (Exception)
            {
                connection.Rollback();
                throw;
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
