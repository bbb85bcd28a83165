/*
 * Static entry point that holds one shared HealthChecksLauncher. Initialize must run before
 * Execute or Diagnose, because the field stays null until then, and calling it again replaces
 * every check registered so far.
 */
namespace Infrastructure.Core.Monitoring
{
    public static class HealthChecker
    {
        private static HealthChecksLauncher healthChecksLauncher;

        public static HealthChecksLauncher Initialize()
        {
            healthChecksLauncher = new HealthChecksLauncher();

            return healthChecksLauncher;
        }

        public static HealthStatus Execute()
        {
            return healthChecksLauncher.Check();
        }

        public static HealthDiagnosis Diagnose()
        {
            return healthChecksLauncher.Diagnose();
        }
    }
}
