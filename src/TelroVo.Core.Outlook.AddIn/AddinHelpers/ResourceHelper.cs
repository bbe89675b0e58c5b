using System;
using System.IO;
using System.Linq;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    /// <summary>
    /// Reads the text of a resource embedded in the add-in, found by its full name in any casing.
    /// </summary>
    internal static class ResourceHelper
    {
        internal static string GetResourceText(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var assembly = typeof(ResourceHelper).Assembly;
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
            {
                return null;
            }

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
