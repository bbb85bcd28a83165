// Stand-in for the Exceptionless client: the members that Infrastructure.Core calls. It sends
// nothing to any service; each event submitted on a registered client is written as one line
// through System.Diagnostics.Trace.
using System.Configuration;
using System.Diagnostics;

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        public string ApiKey { get; private set; }
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Reads the key from the exceptionless:apiKey setting.
        /// </summary>
        public void Register()
        {
            ApiKey = ConfigurationManager.AppSettings["exceptionless:apiKey"];
            IsRegistered = true;
        }

        /// <summary>
        /// Events on a client that was never registered are dropped.
        /// </summary>
        public void SubmitLog(string source, string message, string level)
        {
            if (!IsRegistered) return;

            Trace.WriteLine(string.Format("[exceptionless][{0}][{1}] {2}", level, source, message));
        }
    }
}
