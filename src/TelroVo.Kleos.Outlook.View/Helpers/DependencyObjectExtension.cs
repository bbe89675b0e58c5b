using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// Walks the element trees: parents through the logical and visual trees, children through the
    /// logical tree (<see cref="FindChild{T}(DependencyObject)"/>, <see cref="FindChildren{T}"/>) or the
    /// visual tree (<see cref="FindVisualChildren{T}"/>).
    /// </summary>
    internal static class DependencyObjectExtension
    {
        /// <summary>
        /// The nearest parent of <paramref name="child"/> of type <typeparamref name="T"/>, or null.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParentObject(child);
            while (parent != null)
            {
                var typed = parent as T;
                if (typed != null)
                {
                    return typed;
                }
                parent = GetParentObject(parent);
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of <paramref name="element"/> of type <typeparamref name="T"/> below
        /// <paramref name="stopAt"/>; null when the walk reaches <paramref name="stopAt"/> or the root first.
        /// </summary>
        public static T GetAncestor<T>(this DependencyObject element, DependencyObject stopAt) where T : DependencyObject
        {
            DependencyObject parent = GetParentObject(element);
            while (parent != null && parent != stopAt)
            {
                var typed = parent as T;
                if (typed != null)
                {
                    return typed;
                }
                parent = GetParentObject(parent);
            }
            return null;
        }

        public static bool TryFindChild<T>(this DependencyObject parent, out T child) where T : DependencyObject
        {
            child = FindChild<T>(parent);
            return child != null;
        }

        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            return FindChild<T>(parent, x => true);
        }

        /// <summary>
        /// The first descendant of <paramref name="parent"/> (depth first) of type <typeparamref name="T"/>
        /// that matches <paramref name="predicate"/>, or null.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, Func<T, bool> predicate) where T : DependencyObject
        {
            foreach (T child in FindChildren(parent, predicate))
            {
                return child;
            }
            return null;
        }

        /// <summary>
        /// Every descendant of <paramref name="parent"/> of type <typeparamref name="T"/> that matches
        /// <paramref name="predicate"/>, depth first.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent, Func<T, bool> predicate) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            foreach (DependencyObject child in GetChildObjects(parent))
            {
                var typed = child as T;
                if (typed != null && predicate(typed))
                {
                    yield return typed;
                }
                foreach (T descendant in FindChildren(child, predicate))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Every descendant of <paramref name="parent"/> in the visual tree of type <typeparamref name="T"/>.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null || !IsVisual(parent))
            {
                yield break;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var typed = child as T;
                if (typed != null)
                {
                    yield return typed;
                }
                foreach (T descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The logical parent of <paramref name="child"/>, or its visual parent when it has none.
        /// </summary>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            var contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }
                return (contentElement as FrameworkContentElement)?.Parent;
            }

            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null && frameworkElement.Parent != null)
            {
                return frameworkElement.Parent;
            }

            return IsVisual(child) ? VisualTreeHelper.GetParent(child) : null;
        }

        private static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent)
        {
            if (parent is ContentElement || parent is FrameworkElement)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(parent))
                {
                    var dependencyObject = child as DependencyObject;
                    if (dependencyObject != null)
                    {
                        yield return dependencyObject;
                    }
                }
            }
            else if (IsVisual(parent))
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }

        private static bool IsVisual(DependencyObject element)
        {
            return element is Visual || element is Visual3D;
        }
    }
}
