using System;

namespace Infrastructure.Core.Monitoring
{
    /// <summary>
    /// Exception thrown for health diagnostic reasons
    /// </summary>
    /// <remarks>
    /// Usually thrown before the application starts, 
    /// and prevents starting if required configuration is incorrect
    /// </remarks>
    public class HealthStatusException : Exception
    {
        public HealthStatus HealthStatus { get; private set; }

        /// <summary>
        /// The message is always empty; the status value carries the reason.
        /// </summary>
        public HealthStatusException(HealthStatus status, Exception innerException = null) : base(string.Empty, innerException)
        {
            HealthStatus = status;
        }

        public void AddData(string key, object value)
        {
            // Adding a key already present throws.
            Data.Add(key, value);
        }
    }
}
