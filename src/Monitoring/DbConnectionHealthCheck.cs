/*
 * Health check that passes when a connection built from the given database connector can be opened
 * and closed. Diagnose hands the check to HealthDiagnosticRegister, which times Execute and
 * records its status.
 */
using System;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Monitoring
{
    public class DbConnectionHealthCheck : HealthCheck
    {
        private readonly DatabaseConnector databaseConnector;
        public string Name { get; private set;}

        public DbConnectionHealthCheck(DatabaseConnector databaseConnector, string name = "")
        {
            this.databaseConnector = databaseConnector;
            Name = name;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        public void Execute()
        {
            try
            {
                var connection = new ConnectionProvider(databaseConnector);
                connection.EstablishConnection();
                connection.Close();
            }
            catch (Exception e)
            {
                // Any failure becomes DbConnectionFailed, keeping the inner exception as the cause
                // when there is one and adding the connector's type name to the report data.
                var exception = new HealthStatusException(HealthStatus.DbConnectionFailed, e.InnerException ?? e);
                exception.AddData("Db connector", databaseConnector.GetType().Name);
                throw exception;
            }
        }
    }
}
