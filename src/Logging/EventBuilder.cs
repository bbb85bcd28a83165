using System.Collections.Generic;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Builds one log event and submits it to every submitter added.
    /// </summary>
    public class EventBuilder
    {
        private readonly VelvotraLogEvent logEvent;
        private readonly List<EventSubmitter> submitters = new List<EventSubmitter>();

        public EventBuilder(VelvotraLogEventLevel level, string scopeName, string message)
        {
            logEvent = new VelvotraLogEvent(level, scopeName, message);
        }

        public EventBuilder AddSubmitter(EventSubmitter submitter)
        {
            submitters.Add(submitter);
            return this;
        }

        /// <summary>
        /// A key added again keeps the last value.
        /// </summary>
        public EventBuilder AddObject(string key, object value)
        {
            logEvent.Objects[key] = value;
            return this;
        }

        public void Submit()
        {
            submitters.ForEach(submitter => submitter.Submit(logEvent));
        }
    }
}
