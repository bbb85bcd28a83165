using System.Collections.Generic;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// One log event: its level, where it comes from, its text and the objects attached to it.
    /// </summary>
    public class VelvotraLogEvent
    {
        public VelvotraLogEventLevel Level { get; private set; }
        public string ScopeName { get; private set; }
        public string Message { get; private set; }
        public IDictionary<string, object> Objects { get; private set; }

        public VelvotraLogEvent(VelvotraLogEventLevel level, string scopeName, string message)
        {
            Level = level;
            ScopeName = scopeName;
            Message = message;
            Objects = new Dictionary<string, object>();
        }
    }
}
