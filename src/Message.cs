/*
 * Message with an id, a severity and text that cannot change after construction. It is serialized
 * through its private fields under the names Text, Id and Severity, so the properties need no
 * setters.
 */
using System.Runtime.Serialization;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core
{
    [DataContract]
    public class Message
    {
        [DataMember(Name = "Text")]
        private string text;

        [DataMember(Name = "Id")]
        private int id;

        [DataMember(Name = "Severity")]
        private SeverityLevel severity;

        public int Id { get { return id; } }
        public SeverityLevel Severity { get { return severity; } }
        public string Text { get { return text; } }

        public Message(int id, SeverityLevel severity, string text)
        {
            // Text must not be null; an empty string is kept as it is.
            ExceptionHelper.ThrowArgumentNullException(text, "Text");

            this.id = id;
            this.severity = severity;

            // Only one trailing period is removed: "Saved." becomes "Saved", while "Wait.."
            // becomes "Wait.".
            if (text.Length > 0 && text[text.Length - 1] == '.')
            {
                text = text.Remove(text.Length - 1);
            }

            this.text = text;
        }
    }
}
