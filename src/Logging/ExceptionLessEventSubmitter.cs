using System.Linq;
using Exceptionless;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Submits each event as a log entry of its own client, with the attached objects after the
    /// message.
    /// </summary>
    public class ExceptionLessEventSubmitter : EventSubmitter
    {
        public ExceptionlessClient Client { get; private set; }

        public ExceptionLessEventSubmitter()
        {
            Client = new ExceptionlessClient();
        }

        public void Submit(VelvotraLogEvent logEvent)
        {
            var objects = logEvent.Objects.Select(entry => string.Format(" {0}={1}", entry.Key, entry.Value));
            Client.SubmitLog(logEvent.ScopeName, logEvent.Message + string.Concat(objects), logEvent.Level.ToString());
        }
    }
}
