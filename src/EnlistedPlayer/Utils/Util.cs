/*
 * Reflection lookups by name that include public, non-public, instance and static members. The
 * instance argument is not used: the search runs on typeof(T), the compile-time type, so members
 * declared only on a derived runtime type are not found, and a missing name returns null.
 */
using System.Reflection;

namespace EnlistedPlayer
{
    class Util
    {
        internal static PropertyInfo GetInstanceProperty<T>(T instance, string propertyName)
        {
            BindingFlags bindFlags
                = BindingFlags.Instance
                | BindingFlags.Static
                | BindingFlags.Public
                | BindingFlags.NonPublic;
            PropertyInfo propertyInfo
                = typeof(T).GetProperty(propertyName, bindFlags);
            return propertyInfo;

        }

        internal static FieldInfo GetInstanceField<T>(T instance, string fieldName)
        {
            BindingFlags bindFlags
               = BindingFlags.Instance
               | BindingFlags.Static
               | BindingFlags.Public
               | BindingFlags.NonPublic;

            FieldInfo fieldInfo
                = typeof(T).GetField(fieldName, bindFlags);
            return fieldInfo;
        }
    }
}
