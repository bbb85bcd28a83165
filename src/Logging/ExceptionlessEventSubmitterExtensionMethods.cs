using Exceptionless;

namespace Infrastructure.Core.Logging
{
    /// <summary>
    /// Extension to load exceptionless submitter from app.config.
    /// </summary>
    public static class ExceptionlessEventSubmitterExtensionMethods
    {
        /// <summary>
        /// Looks for exceptionless client parameters in app.config and
        /// loads them.
        /// 
        /// For example:
        /// 
        /// <code>
        ///     <add key="exceptionless:apiKey" value="API_KEY_HERE"/>
        /// </code>
        /// </summary>
        /// <param name="submitter"></param>
        public static void ReadFromConfig(this ExceptionLessEventSubmitter submitter)
        {
            // Registration is done on the submitter's own client, so each submitter built by the
            // factory registers its client separately.
            submitter.Client.Register();
        }
    }
}
