/*
 * Health check that passes when a folder exists and otherwise fails with FolderUnreachable, naming
 * the folder in the exception data; Diagnose records the result through HealthDiagnosticRegister.
 */
using System.IO;

namespace Infrastructure.Core.Monitoring
{
    /// <summary>
    /// Service that:
    ///     
    /// Checks folder access.
    /// </summary>
    public class FolderAccessHealthCheck : HealthCheck
    {
        private readonly string folder;
        public string Name { get; private set;}

        public FolderAccessHealthCheck(string folder, string name = "")
        {
            this.folder = folder;
            Name = name;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        public void Execute()
        {
            // Directory.Exists also returns false when the path is invalid or cannot be accessed,
            // so those cases fail the check as well.
            if(Directory.Exists(folder))
                return;

            var exception = new HealthStatusException(HealthStatus.FolderUnreachable);
            exception.AddData("Folder", folder);
            throw exception;
        }
    }
}
