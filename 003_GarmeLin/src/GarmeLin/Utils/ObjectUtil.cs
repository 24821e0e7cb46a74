using Newtonsoft.Json;
using System;
using System.Collections;
using System.Reflection;

namespace GarmeLin.Utils
{
    /// <summary>
    ///   Static class holding object manipulation methods
    /// </summary>
    public static class ObjectUtil
    {
        /// <summary>
        ///   Clones the given data.  The returned instance should be new but with equal contents as the original.
        /// </summary>
        /// <typeparam name="T">The generic type</typeparam>
        /// <param name="source">The source instance to clone.</param>
        /// <returns>The cloned instance with duplicate contents as the source object but with a different memory location.</returns>
        public static T CloneObject<T>(this T source)
        {
            //Null value
            if(source == null)
            {
                // A null source comes back as null, or as the default for value types, without
                // serializing.
                return default;
            }

            // Replace makes JSON values overwrite collections set up by constructors. With reuse,
            // a list pre-filled with one default item would hold that item plus the copied ones.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            // The copy is a round trip through JSON, so only serialized members are copied. The
            // result is built as T, not as the runtime type of source.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source), jsonSerializerSettings);
        }

        /// <summary>
        ///   Gets the JSON serialized name of the property.
        /// </summary>
        /// <param name="dtoType">The type of the object to search with its property.</param>
        /// <param name="propertyName">The object property name.</param>
        /// <returns>
        ///   The JSON serialized name of the property or null if it has no JSON property attribute.
        /// </returns>
        public static string GetJsonName(Type dtoType, string propertyName)
        {
            // The property must exist on dtoType; GetProperty returns null for an unknown name,
            // and the chained call then throws.
            if(dtoType.GetProperty(propertyName).GetCustomAttribute(typeof(JsonPropertyAttribute)) is JsonPropertyAttribute propertyAttribute)
                return propertyAttribute.PropertyName;

            return null;
        }

        /// <summary>
        ///   Gets the generic type of the given type.
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="idx">Index of the generic.</param>
        /// <returns>
        ///   The generic type.
        /// </returns>
        public static Type GetGenericArgument(Type type, int idx = 0)
        {
            //Handle type being a generic type and defining the type on the base class
            while(type != null && !type.IsGenericType)
            {
                // Walks up to the first generic ancestor. For a class deriving from Base<int>,
                // this finds Base<int> and returns int.
                type = type.BaseType;
            }

            //No type found so exit
            if(type == null)
            {
                // Neither the type nor any base class is generic.
                return null;
            }

            //Get the generic type
            return type.GetGenericArguments()[idx];
        }

        /// <summary>
        ///   Gets the list generic type given the type.
        /// </summary>
        /// <returns>
        ///   The Type of the List generic type if the method parameter is a generic list otherwise null.
        /// </returns>
        public static Type GetListGenericType(Type type)
        {
            if(type != null)
            {
                if(type.IsGenericType
                   && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)
                       || type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>)))
                {
                    // Only List<T> and IList<T> themselves match. Derived list classes and other
                    // collections give null.
                    Type listType = type.GetGenericArguments()[0];
                    if(listType.IsGenericType && listType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        // Unwraps nullable elements, so List<int?> gives int.
                        listType = listType.GetGenericArguments()[0];
                    }
                    return listType;
                }
            }
            return null;
        }

        /// <summary>
        ///   Given a container DTO, returns the property value, searching recursively in case the property name is dotted.
        /// </summary>
        /// <param name="dto">The DTO container.</param>
        /// <param name="propertyName">Name of the property. If it as dotted, recursion happens, using the first dot in from on query until no new outer dots exist.</param>
        /// <returns>
        ///   The value corresponding to the property path.
        /// </returns>
        public static object GetPropertyValue(this object dto, string propertyName)
        {
            if(dto != null && !string.IsNullOrWhiteSpace(propertyName))
            {
                object value = dto;
                Type inputType = dto.GetType();

                // Each dot-separated segment is resolved in turn. For example, "Address.City"
                // reads Address from dto, then City from that value.
                string[] split = propertyName.Split(StringUtil.CH_DOT);
                foreach(string prop in split)
                {
                    value = inputType.GetProperty(prop)?.GetValue(value, null);
                    // Stops on a null intermediate value or an unknown segment name, returning
                    // null in both cases.
                    if(value == null)
                    {
                        break;
                    }
                    // The next segment is looked up on the declared property type. A property that
                    // exists only on a derived runtime type is not found.
                    inputType = inputType.GetProperty(prop).PropertyType;
                }
                return value;
            }
            return null;
        }

        /// <summary>
        ///   Returns true if the type is either a non-generic array is derived from IList or is an IList or List or IEnumerable or an Enumerable. In this case you can cast the value to an IList
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   True if it has IList support.
        /// </returns>
        public static bool IsIListType(Type type)
        {
            // Arrays and List<T> pass through the non-generic IList check. The second check covers
            // the generic IList<T> interface type itself.
            return typeof(IList).IsAssignableFrom(type) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>));
        }

        /// <summary>
        ///   Returns true if the type is either a non-generic array is derived from Dictionary or is an IDictionary or Dictionary or IEnumerable or an Enumerable. In this case you can cast the value to an IDictionary
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   True if it has IDictionary support.
        /// </returns>
        public static bool IsIDictionaryType(Type type)
        {
            return typeof(IDictionary).IsAssignableFrom(type) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IDictionary<,>));
        }

        /// <summary>
        ///   Returns true if the type is either a non-generic array is derived from ICollection or is an ICollection or Collection or IEnumerable or an Enumerable. In this case you can cast the value to an ICollection
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>
        ///   True if it has ICollection support.
        /// </returns>
        public static bool IsCollectionType(Type type)
        {
            // GetInterface catches generic types such as HashSet<T> that implement ICollection<T>
            // but not the non-generic ICollection. A non-generic class implementing only
            // ICollection<T> still returns false.
            return typeof(ICollection).IsAssignableFrom(type) || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.ICollection<>) || type.GetInterface("ICollection`1") != null));
        }

    }
}
