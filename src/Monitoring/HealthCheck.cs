/*
 * Contract for a named health probe, with an execute step and a diagnostic result.
 */
namespace Infrastructure.Core.Monitoring
{
    public interface HealthCheck
    {
        void Execute();
        HealthDiagnostic Diagnose();
        string Name { get; }
    }
}
