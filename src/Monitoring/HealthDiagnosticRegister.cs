/*
 * Runs one health check, times it and turns the outcome into a HealthDiagnostic. The status is Ok
 * on success. On a HealthStatusException it is the exception's own status, and the exception is
 * also submitted to Insights.Tracker with its data and inner exception.
 */
using System.Diagnostics;
using Infrastructure.Core.Logging;
using Insights = Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.Monitoring
{
    public static class HealthDiagnosticRegister
    {
        public static HealthDiagnostic Register(HealthCheck healthCheck)
        {
            var diagnostic = new HealthDiagnostic(healthCheck.GetType().Name, healthCheck.Name);

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                healthCheck.Execute();

                diagnostic.SetStatus(HealthStatus.Ok);
                return diagnostic;
            }
            catch (HealthStatusException e)
            {
                diagnostic.SetStatus(e.HealthStatus);

                var fluentEventBuilder = Insights.Tracker.PrepareException(e);
                foreach (var key in e.Data.Keys)
                {
                    fluentEventBuilder.AddObject(key.ToString(), e.Data[key]);
                }
                fluentEventBuilder.AddObject("InnerException", e.InnerException);

                fluentEventBuilder.Submit();

                return diagnostic;
            }
            finally
            {
                stopwatch.Stop();
                diagnostic.AddDiagnostic("Elapsed time (ms)", stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
