using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Baml2006;
using System.Xaml;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// An Outlook add-in has no WPF application whose resources its windows share: this merges the styles and
    /// templates compiled into the add-in's assemblies into the resources of a window or a task pane.
    /// </summary>
    public static class ResourcesMerger
    {
        private const string AssemblyPrefix = "TelroVo.Kleos.Outlook";

        private static readonly string[] DictionaryWords = { "template", "style", "generic" };

        /// <summary>
        /// Adds to the target the resource dictionaries (templates, styles, themes) of the loaded assemblies of the
        /// add-in.
        /// </summary>
        public static void MergeDictionaries(ResourceDictionary target)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetName().Name.StartsWith(AssemblyPrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                foreach (Stream baml in GetBamlStreams(assembly.GetName()))
                {
                    var reader = new Baml2006Reader(baml, new XamlReaderSettings { LocalAssembly = assembly });
                    if (System.Windows.Markup.XamlReader.Load(reader) is ResourceDictionary dictionary)
                    {
                        target.MergedDictionaries.Add(dictionary);
                    }
                }
            }
        }

        /// <summary>
        /// Whether a resource of the compiled resources is a dictionary: its name speaks of templates, styles or the
        /// generic theme.
        /// </summary>
        private static bool IsRelevantResource(DictionaryEntry entry)
        {
            string name = ((string)entry.Key).ToLowerInvariant();
            foreach (string word in DictionaryWords)
            {
                if (name.Contains(word))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The compiled dictionaries (BAML) in the WPF resources ("&lt;name&gt;.g.resources") of an assembly.
        /// </summary>
        private static List<Stream> GetBamlStreams(AssemblyName assemblyName)
        {
            var streams = new List<Stream>();
            Assembly assembly = Assembly.Load(assemblyName);
            using (Stream resources = assembly.GetManifestResourceStream(assemblyName.Name + ".g.resources"))
            {
                if (resources == null)
                {
                    return streams;
                }

                using (var reader = new ResourceReader(resources))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        if (((string)entry.Key).EndsWith(".baml", StringComparison.OrdinalIgnoreCase) && IsRelevantResource(entry))
                        {
                            var copy = new MemoryStream();
                            ((Stream)entry.Value).CopyTo(copy);
                            copy.Position = 0;
                            streams.Add(copy);
                        }
                    }
                }
            }

            return streams;
        }
    }
}
