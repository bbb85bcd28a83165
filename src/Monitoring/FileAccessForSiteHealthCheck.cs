/*
 * Health check that passes when a site-relative file exists on disk and otherwise fails with
 * FileUnreachable, naming the configured path in the exception data; Diagnose records the result
 * through HealthDiagnosticRegister.
 */
using System.IO;
using System.Web;

namespace Infrastructure.Core.Monitoring
{
    /// <summary>
    /// Service that:
    ///     
    /// Checks site file access.
    /// </summary>
    public class FileAccessForSiteHealthCheck : HealthCheck
    {
        private readonly string filePath;
        public string Name { get; private set;}

        public FileAccessForSiteHealthCheck(string filePath, string name = "")
        {
            this.filePath = filePath;
            Name = name;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        public void Execute()
        {
            // MapPath needs HttpContext.Current, so this works only during a web request; it turns
            // a path such as "~/App_Data/settings.xml" into the physical file path.
            if(File.Exists(HttpContext.Current.Server.MapPath(filePath)))
                return;

            var exception = new HealthStatusException(HealthStatus.FileUnreachable);
            exception.AddData("File", filePath);
            throw exception;
        }
    }
}
