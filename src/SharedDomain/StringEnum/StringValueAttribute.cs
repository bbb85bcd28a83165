/*
 * Attribute that attaches a text value to a member, read back by GetStringValueExtension.
 */
using System;

namespace Infrastructure.Core.SharedDomain.StringEnum
{
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            this.StringValue = value;
        }
    }
}
