/*
 * Copies, reads and writes properties by reflection, following dotted paths for reads and throwing
 * PropertyNotFoundException when a name does not match.
 */
using System;
using System.Linq;

namespace Infrastructure.Core.Helpers
{
    public class PropertyNotFoundException : Exception
    {
        public string PropertyName { get; set; }
    }

    public class PropertiesHelper
    {
        public static void ClonePropertiesFrom<T>(T source, T target)
        {

            // Only properties both readable and writable on the static type T are copied, as a
            // shallow copy of their values.
            var sourceProperties = typeof (T).GetProperties().Where(x => x.CanRead && x.CanWrite).ToList();

            foreach (var property in sourceProperties)
            {
                property.SetValue(target, property.GetValue(source, null), null);
            }

        }

        /// <summary>
        /// Find a property, even with inheritance, ex: obj.Value.property.property
        /// </summary>
        public static object FindPropertyValue(string propertyName, object instance)
        {
            var splitedProperties = propertyName.Split('.');
            var currentObject = instance;
            foreach (var property in splitedProperties)
            {
                // Each segment is looked up on the runtime type of the current value, so a
                // property declared only on a subclass is still found: "Order.Customer.Name" reads
                // Order, then Customer, then Name.
                var propInfo = currentObject.GetType().GetProperty(property);
                if (propInfo == null)
                    throw new PropertyNotFoundException {PropertyName = propertyName};
                currentObject = propInfo.GetValue(currentObject);
                // A null anywhere along the path ends the walk with null instead of throwing.
                if (currentObject == null)
                    return null;
            }

            return currentObject;
        }

        public static void SetPropertyValue(string propertyName, object instance, object value)
        {
            // Takes a single property name; dots are not followed here.
            var propInfo = instance.GetType().GetProperty(propertyName);
            if (propInfo == null)
                throw new PropertyNotFoundException {PropertyName = propertyName};

            propInfo.SetValue(instance, value);
        }
    }
}
