using System;
using Infrastructure.Core.Database;
using Infrastructure.Core.Monitoring;

namespace HealthReport
{
    /// <summary>
    /// Diagnoses a folder and a database as a program that uses the library does at start-up,
    /// prints each check's result and exits with 1 when one fails.
    ///
    ///     HealthReport.exe CONNECTION-STRING FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            HealthChecker.Initialize()
                .Adding(new FolderAccessHealthCheck(args[1], "work folder"))
                .Adding(new DbConnectionHealthCheck(new DatabaseConnectorFromConnectionString(args[0]), "database"));

            foreach (var diagnostic in HealthChecker.Diagnose())
            {
                Console.WriteLine("{0,-26} {1,-12} {2,-20} {3} ms", diagnostic.HealthCheckType, diagnostic.Name, diagnostic.Status,
                    diagnostic.Reports["Elapsed time (ms)"]);
            }

            try
            {
                Console.WriteLine("Overall: " + HealthChecker.Execute());
                return 0;
            }
            catch (HealthStatusException e)
            {
                Console.WriteLine("Overall: " + e.HealthStatus);
                return 1;
            }
        }
    }
}
