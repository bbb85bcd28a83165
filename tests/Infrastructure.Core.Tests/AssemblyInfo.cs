using Xunit;

// Console output, Trace listeners and the static HealthChecker are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
