/*
 * Collects health checks and runs them: Check executes each in order and lets the first failure
 * propagate, while Diagnose gathers a diagnostic for each check.
 */
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Core.Monitoring
{
    public class HealthChecksLauncher
    {
        private readonly List<HealthCheck> checkers = new List<HealthCheck>();

        public HealthChecksLauncher Adding(HealthCheck healthCheck)
        {
            checkers.Add(healthCheck);

            return this;
        }

        public HealthStatus Check()
        {
            if(!checkers.Any())
                return HealthStatus.TestsNotSet;
            
            // A failing check throws out of Check, so later checks do not run and Ok is returned
            // only when every check passed.
            checkers.ToList().ForEach(check => check.Execute());

            return HealthStatus.Ok;
        }

        public HealthDiagnosis Diagnose()
        {
            var diagnosis = new HealthDiagnosis();
            if (!checkers.Any())
            {
                diagnosis.Add(new TestNotSetsDiagnostic());
            }

            checkers.ToList().ForEach(check => diagnosis.Add(check.Diagnose()));
           
            return diagnosis;
        }
    }
}
