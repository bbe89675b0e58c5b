/*
 * Walks trees depth-first, yielding each node before its children. It keeps a stack of enumerators
 * instead of recursing, so depth does not nest iterators. Nodes are produced lazily as the caller
 * advances.
 */
using System;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.ViewModel.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Every node of the trees rooted in source, each before its children.
        /// </summary>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            if (source == null)
            {
                // A null source yields nothing. A null from children is treated as a leaf.
                yield break;
            }

            var stack = new Stack<IEnumerator<T>>();
            stack.Push(source.GetEnumerator());
            try
            {
                while (stack.Count > 0)
                {
                    // Peek, not Pop, so the parent's enumerator resumes after its children are
                    // done.
                    var enumerator = stack.Peek();
                    if (!enumerator.MoveNext())
                    {
                        stack.Pop().Dispose();
                        continue;
                    }

                    var item = enumerator.Current;
                    yield return item;
                    // Children are requested only after the caller has taken the item, so a caller
                    // that stops early never expands it.
                    var next = children(item);
                    if (next != null)
                    {
                        stack.Push(next.GetEnumerator());
                    }
                }
            }
            finally
            {
                // Runs when the caller stops early or an exception occurs, and disposes every
                // enumerator still open.
                while (stack.Count > 0)
                {
                    stack.Pop().Dispose();
                }
            }
        }
    }
}
