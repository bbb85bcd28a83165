using System.Runtime.Serialization;

namespace Infrastructure.Core
{
    /// <summary>
    ///   Defines the severity levels for messages sent to the collector.
    /// </summary>
    [DataContract]
    public enum SeverityLevel : byte
    {
        /// <summary>
        /// Members carry no explicit values, so reordering changes the stored byte values.
        /// </summary>
        [EnumMember]
        Error,
        [EnumMember]
        Exception,
        [EnumMember]
        Warning,
        [EnumMember]
        Information,
    }
}
