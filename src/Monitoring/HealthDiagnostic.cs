/*
 * Result of one health check: its type name, display name, status and named report values.
 * TestNotSetsDiagnostic is used when no checks are registered.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.Monitoring
{
    public class HealthDiagnostic
    {
        public string Name { get; private set; }
        public string HealthCheckType { get; private set; }
        public HealthStatus Status { get; private set; }
        public Dictionary<string, object> Reports { get; private set; }

        public HealthDiagnostic(
            string checkType,
            string name)
        {
            HealthCheckType = checkType;
            Name = name;
            Reports = new Dictionary<string, object>();
        }

        public void AddDiagnostic(string key, object value)
        {
            // Dictionary.Add throws on a duplicate key, so each report key can be added only once
            // per diagnostic.
            Reports.Add(key, value);
        }

        public void SetStatus(HealthStatus status)
        {
            // Status holds the enum's default value until this is called.
            Status = status;
        }
    }

    public class TestNotSetsDiagnostic : HealthDiagnostic
    {
        public TestNotSetsDiagnostic() : base(typeof(TestNotSetsDiagnostic).Name, string.Empty)
        {
            SetStatus(HealthStatus.TestsNotSet);
        }
    }
}
