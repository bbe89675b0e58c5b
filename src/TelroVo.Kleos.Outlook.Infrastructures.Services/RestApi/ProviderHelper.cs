using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public static class ProviderHelper
    {
        /// <summary>
        /// The public properties of an object as name/text pairs (null values left out), e.g. for a form body.
        /// </summary>
        public static IDictionary<string, string> ToKeyValue(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return obj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new { p.Name, Value = p.GetValue(obj) })
                .Where(p => p.Value != null)
                .ToDictionary(p => p.Name, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }
    }
}
