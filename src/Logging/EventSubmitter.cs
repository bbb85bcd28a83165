namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Sends a log event to one destination.
    /// </summary>
    public interface EventSubmitter
    {
        void Submit(VelvotraLogEvent logEvent);
    }
}
