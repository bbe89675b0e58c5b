using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Finds the types of the add-in's own assemblies (by name prefix) and of the components put in a folder, for
    /// registration in the container.
    /// </summary>
    public static class Assemblies
    {
        /// <summary>
        /// The visible types of the assemblies whose name starts with the prefix: those in the application folder
        /// and those already loaded. With skipOnError, assemblies or types that cannot be loaded are left out.
        /// </summary>
        public static IEnumerable<Type> FromConvention(out List<Assembly> assemblies, string prefix, bool skipOnError)
        {
            assemblies = LoadAll(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, prefix + "*.dll"), skipOnError);
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!loaded.IsDynamic && loaded.GetName().Name.StartsWith(prefix, StringComparison.Ordinal) && !assemblies.Contains(loaded))
                {
                    assemblies.Add(loaded);
                }
            }

            return GetVisibleTypes(assemblies, skipOnError);
        }

        /// <summary>
        /// The visible types of the assemblies in the folder "components\&lt;folderName&gt;" of the application folder.
        /// </summary>
        public static IEnumerable<Type> FromFolder(string folderName, out List<Assembly> assemblies, bool skipOnError)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components", folderName);
            assemblies = Directory.Exists(folder)
                ? LoadAll(Directory.GetFiles(folder, "*.dll"), skipOnError)
                : new List<Assembly>();

            return GetVisibleTypes(assemblies, skipOnError);
        }

        private static List<Assembly> LoadAll(IEnumerable<string> files, bool skipOnError)
        {
            var assemblies = new List<Assembly>();
            foreach (string file in files)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    if (!assemblies.Contains(assembly))
                    {
                        assemblies.Add(assembly);
                    }
                }
                catch (System.Exception ex) when (skipOnError && (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException))
                {
                }
            }

            return assemblies;
        }

        private static List<Type> GetVisibleTypes(IEnumerable<Assembly> assemblies, bool skipOnError)
        {
            var types = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    types.AddRange(assembly.GetTypes().Where(t => t.IsVisible));
                }
                catch (ReflectionTypeLoadException ex) when (skipOnError)
                {
                    types.AddRange(ex.Types.Where(t => t != null && t.IsVisible));
                }
            }

            return types;
        }
    }
}
