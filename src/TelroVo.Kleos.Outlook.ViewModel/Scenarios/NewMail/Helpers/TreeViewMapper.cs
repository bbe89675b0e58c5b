/*
 * Turns a dictionary of entries, each an id mapped to an array holding a parent id and a text,
 * into a forest of TreeItemWrapper nodes, and later collects the nodes the user has checked at any
 * depth of that forest.
 */
using System.Collections.Generic;
using System.Linq;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers
{
    /// <summary>
    /// Builds the nodes of a tree question, whose entries map an id to its parent's id (empty for
    /// a root) and its text, and finds the nodes chosen.
    /// </summary>
    public static class TreeViewMapper
    {
        public static List<TreeItemWrapper> GenerateTree(Dictionary<string, string[]> tree)
        {
            var roots = new List<TreeItemWrapper>();
            if (tree == null)
            {
                return roots;
            }

            // Every node is made before any is linked, so a child can be attached whatever order
            // its parent is enumerated in; the text is element 1 of the array, empty when the
            // array is shorter.
            var nodes = tree.ToDictionary(x => x.Key, x => new TreeItemWrapper { Id = x.Key, Text = Part(x.Value, 1) });
            foreach (var entry in tree)
            {
                var parentId = Part(entry.Value, 0);
                // An empty parent id, or one matching no key, makes the entry a root:
                // {"a":["","Root"],"b":["a","Child"]} gives one root, a, with child b.
                if (!string.IsNullOrEmpty(parentId) && nodes.TryGetValue(parentId, out var parent))
                {
                    parent.Children.Add(nodes[entry.Key]);
                }
                else
                {
                    roots.Add(nodes[entry.Key]);
                }
            }
            return roots;
        }

        public static TreeItemWrapper FindItemChecked(List<TreeItemWrapper> tree)
        {
            return FindItemMultiSelection(tree).FirstOrDefault();
        }

        public static IEnumerable<TreeItemWrapper> FindItemMultiSelection(List<TreeItemWrapper> tree)
        {
            // A null tree yields an empty list; the result is materialized, so reading it twice
            // does not walk the tree again.
            return (tree ?? new List<TreeItemWrapper>()).Traverse(x => x.Children).Where(x => x.IsChecked).ToList();
        }

        private static string Part(string[] value, int index)
        {
            return value != null && value.Length > index ? value[index] : string.Empty;
        }
    }
}
