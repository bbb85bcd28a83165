using System;
using System.Configuration;
using System.Linq;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Extension to load event submitters from app.config.
    /// </summary>
    public static class EventSubmittersConfigExtensionMethods
    {
        /// <summary>
        /// Looks for event submitters in app.config and loads them at
        /// the object construction.
        /// 
        /// For example:
        /// 
        /// <code>
        ///     <add key="logTo:console"/>
        ///     <add key="logTo:exceptionless"/>
        /// </code>
        /// </summary>
        /// <param name="eventBuilder"></param>
        public static void LoadSubmittersFromConfig(this EventBuilder eventBuilder)
        {
            if (eventBuilder == null)
                return;

            // Key matching is case-insensitive, so "LogTo:Console" and "logto:console" both count;
            // the setting's value is ignored, only the key matters.
            var loggers = ConfigurationManager.AppSettings.AllKeys.Where(key => key.ToLower().StartsWith("logto:"));
            // The name is the text after the first colon, so "logTo:console:extra" yields
            // "console" and "logTo:" yields an empty name.
            var loggersName = loggers.Select(key => key.ToLower().Split(':')[1]);

            foreach (var loggerName in loggersName)
            {
                var submitter = SubmitterFactory.Create(loggerName);
                // Unknown names give null and are skipped quietly, so a misspelt key adds no
                // submitter and raises no error.
                if (submitter != null)
                {
                    eventBuilder.AddSubmitter(submitter);
                }
            }
        }
    }
}
