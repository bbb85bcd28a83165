/*
 * Maps enum members to and from the text of their StringValueAttribute, which is found by
 * reflection on the member's field. GetEnumValue scans every value in declaration order, returns
 * the first match, and throws ArgumentOutOfRangeException if none matches.
 */
using System;
using System.Reflection;

namespace Infrastructure.Core.SharedDomain.StringEnum
{
    public static class GetStringValueExtension
    {
        public static string GetStringValue(this Enum value)
        {
            return GetStringValueFrom(value);
        }

        public static Enum GetEnumValue(this Type enumType, string value)
        {
            var values = Enum.GetValues(enumType);

            foreach (var e in values)
            {
                if (value == GetStringValueFrom(e))
                {
                    return (Enum) e;
                }
            }

            throw new ArgumentOutOfRangeException(string.Format("Non defined enumValue for stringValue {0}", value));
        }

        private static string GetStringValueFrom(object enumValue)
        {
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());

            var attribs = fieldInfo.GetCustomAttributes(typeof (StringValueAttribute), false) as StringValueAttribute[];

            // A member without the attribute yields null, so calling GetEnumValue with a null
            // value matches the first such member.
            return attribs.Length > 0 ? attribs[0].StringValue : null;
        }
    }
}
