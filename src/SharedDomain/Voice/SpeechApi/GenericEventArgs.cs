/*
 * Event arguments carrying one value of any type; ToString gives an empty string for a null value
 * instead of throwing.
 */
using System;

namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    public class GenericEventArgs<T> : EventArgs
    {
        public T EventData { get; private set; }

        public GenericEventArgs(T eventData)
        {
            EventData = eventData;
        }

        public override string ToString()
        {
            return EventData == null ? string.Empty : EventData.ToString();
        }
    }
}
