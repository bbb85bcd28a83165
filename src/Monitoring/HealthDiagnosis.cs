/*
 * List of the diagnostics that HealthChecksLauncher.Diagnose returns.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.Monitoring
{
    public class HealthDiagnosis : List<HealthDiagnostic>
    {
        public HealthDiagnosis()
        {
        }
    }
}
