/*
 * Reflection-based conversions between object lists and ADO.NET DataTables, plus small collection
 * utilities. ConvertIListToDataTable turns the chosen properties of each item into columns and
 * rows. ConvertTo and CreateItem go the other way by writing each column into a private field
 * named "my" plus the column name. GetCollections gathers the non-null enumerable values of an
 * object's public properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Infrastructure.Core.Helpers
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Keeps properties whose names are in the list, ignoring case, and leaves out those typed
        /// as interfaces; an empty list keeps none.
        /// </summary>
        private static IEnumerable<PropertyDescriptor> FilterByName(this PropertyDescriptorCollection properties,
                                                                    string[] selectedProperties)
        {
            foreach (PropertyDescriptor property in properties)
                if (selectedProperties.Contains(property.Name, StringComparer.InvariantCultureIgnoreCase))
                    if (!property.PropertyType.IsInterface)
                        yield return property;
        }

        public static DataTable ConvertIListToDataTable<T>(this IList<T> data, params string[] propertiesToConvert)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof (T));
            DataTable table = new DataTable();
            // Column order follows the type's property order, not the order of the requested
            // names.
            PropertyDescriptor[] selectedProperties = FilterByName(properties, propertiesToConvert).ToArray();

            foreach (PropertyDescriptor prop in selectedProperties)
                table.Columns.Add(prop.Name, prop.PropertyType);

            // A null list still gives a table with its columns but no rows.
            if (data == null) return table;

            // Rows.Add copies the values into the new row, which is what lets one buffer serve
            // every item.
            object[] values = new object[selectedProperties.Length];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = selectedProperties[i].GetValue(item);

                table.Rows.Add(values);
            }
            return table;
        }

        public static ObservableCollection<T> ConvertTo<T>(IList<DataRow> rows)
        {
            if (rows == null) return null;
            var list = new ObservableCollection<T>();

            foreach (DataRow row in rows)
                list.Add(CreateItem<T>(row));

            return list;
        }

        public static ObservableCollection<T> ConvertTo<T>(DataTable table)
        {
            if (table == null) return null;

            List<DataRow> rows = new List<DataRow>();

            foreach (DataRow row in table.Rows) rows.Add(row);

            return ConvertTo<T>(rows);
        }

        public static T CreateItem<T>(DataRow row)
        {
            T obj = default(T);
            if (row == null) return obj;
            // T needs a public parameterless constructor.
            obj = Activator.CreateInstance<T>();

            foreach (DataColumn column in row.Table.Columns)
            {
                // Example: a column named Price is written to the private instance field myPrice,
                // so every column needs a field of that exact name to be found.
                var fieldName = string.Format("{0}{1}", "my", column.ColumnName);
                
                System.Reflection.FieldInfo field = obj.GetType().GetField(fieldName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                field.SetValue(obj, row[column.ColumnName]);
            }

            return obj;
        }

        public static List<IEnumerable> GetCollections(object obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            Type type = obj.GetType();
            List<IEnumerable> collections = new List<IEnumerable>();

            foreach (System.Reflection.PropertyInfo prop in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                if (typeof (IEnumerable).IsAssignableFrom(prop.PropertyType))
                {
                    System.Reflection.MethodInfo getMethod = prop.GetGetMethod();
                    // Static getters and indexers are skipped; string properties pass the
                    // IEnumerable test too and are included.
                    if ((getMethod.IsStatic) || (getMethod.GetParameters().Length > 0)) continue;
                    IEnumerable value = (IEnumerable) getMethod.Invoke(obj, null);
                    if (value != null) collections.Add(value);
                }

            return collections;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            var col = new ObservableCollection<T>();
            // A null source gives an empty collection rather than null, unlike ConvertTo.
            if (enumerable == null) return col;
            foreach (var cur in enumerable)
            {
                col.Add(cur);
            }
            return col;
        }
    }
}
