/*
 * Serializes any object to an XML string with no XML declaration and no default namespaces,
 * optionally indented.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Infrastructure.Core.SharedDomain
{
    public static class XmlSerializerExtension
    {
        public static string Serialize<T>(this T value, bool indent = false)
        {
            // A null value returns an empty string instead of throwing.
            if (value == null) return String.Empty;

            try
            {
                // Remove namespace added by default
                var xmlns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

                // Setting for indent and removing the declaration
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = indent };

                // A new XmlSerializer is created on every call.
                var serializer = new XmlSerializer(typeof(T));

                var stringWriter = new StringWriter();

                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(writer, value, xmlns);
                    return stringWriter.ToString(); 
                }
            }
            catch (Exception ex)
            {
               // Any failure, including XmlSerializer construction for an unsupported type, is
               // rethrown wrapped, with the original kept as the inner exception.
               throw new Exception("An error occurred", ex);
            }
        }
    }
}
