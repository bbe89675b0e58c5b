/*
 * Turns the configuration section named by SectionName into a list of environments. Create walks
 * the section's direct children, skips anything that is not an "environment" element, and builds
 * one Environment per element from its name, uri and isDefault attributes. The result is a
 * List<IKleosEnvironment>, which is empty when the section has no such elements. Nothing here
 * checks how many environments are marked as default.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Reads the configuration section listing the environments:
    /// <c>&lt;environment name="..." uri="..." isDefault="true" /&gt;</c>, one element each.
    /// </summary>
    public class EnvironmentSSection : IConfigurationSectionHandler
    {
        public const string SectionName = "environments";

        public object Create(object parent, object configContext, XmlNode section)
        {
            List<IKleosEnvironment> environments = new List<IKleosEnvironment>();
            // Only direct children are read; nested elements are not visited.
            foreach (XmlNode node in section.ChildNodes)
            {
                // Comments, whitespace and elements with other names are skipped silently.
                if (node.NodeType != XmlNodeType.Element || node.Name != "environment")
                {
                    continue;
                }
                bool isDefault;
                // A missing or unreadable isDefault leaves the value false; TryParse ignores case,
                // so "True" and "true" both count.
                bool.TryParse(node.Attributes["isDefault"]?.Value, out isDefault);
                // A missing name or uri attribute becomes null rather than raising an error.
                environments.Add(new Environment
                {
                    Name = node.Attributes["name"]?.Value,
                    Uri = node.Attributes["uri"]?.Value,
                    IsDefault = isDefault
                });
            }
            return environments;
        }
    }
}
