using System;
using System.Collections.Generic;

namespace Telratro.Utils.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Tells whether the collection is null or holds no element (arrays included).
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// Removes the elements that match, through the list's own RemoveAt (so an observable
        /// collection raises its events), and returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> list, Predicate<T> match)
        {
            int removed = 0;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Pops the elements one at a time as the sequence is read, until the stack is empty;
        /// elements pushed while reading are returned too.
        /// </summary>
        public static IEnumerable<T> PopAll<T>(this Stack<T> stack)
        {
            while (stack.Count > 0)
            {
                yield return stack.Pop();
            }
        }
    }
}
