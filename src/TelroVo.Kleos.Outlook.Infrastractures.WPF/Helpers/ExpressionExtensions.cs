using System;
using System.Reflection;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF.Helpers
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The public instance property of the type whose name matches, ignoring case; for an interface its base
        /// interfaces are searched too. Null when there is none.
        /// </summary>
        public static PropertyInfo GetPropertyCaseInsensitive(this Type type, string propertyName)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

            PropertyInfo property = type.GetProperty(propertyName, flags);
            if (property != null || !type.IsInterface)
            {
                return property;
            }

            foreach (Type baseInterface in type.GetInterfaces())
            {
                property = baseInterface.GetProperty(propertyName, flags);
                if (property != null)
                {
                    return property;
                }
            }

            return null;
        }
    }
}
