using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telratro.Utils.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Keeps the first element for each key, in order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The first element with the greatest key; throws <see cref="InvalidOperationException"/>
        /// on an empty sequence.
        /// </summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var comparer = Comparer<TKey>.Default;
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    throw new InvalidOperationException("The sequence contains no elements.");
                }
                var max = enumerator.Current;
                var maxKey = keySelector(max);
                while (enumerator.MoveNext())
                {
                    var key = keySelector(enumerator.Current);
                    if (comparer.Compare(key, maxKey) > 0)
                    {
                        max = enumerator.Current;
                        maxKey = key;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// The elements of both sequences, the first sequence first, keeping the first element for
        /// each key.
        /// </summary>
        public static IEnumerable<T> UnionBy<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector)
        {
            return first.Concat(second).DistinctBy(keySelector);
        }

        /// <summary>
        /// A queue holding the elements in order.
        /// </summary>
        public static Queue<T> ToQueue<T>(this IEnumerable<T> source)
        {
            return new Queue<T>(source);
        }

        /// <summary>
        /// An empty sequence of the source's element type, without enumerating the source; useful
        /// to name an anonymous element type.
        /// </summary>
        public static IEnumerable<T> TakeNone<T>(this IEnumerable<T> source)
        {
            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Repeats the sequence endlessly; an empty sequence gives an empty result.
        /// </summary>
        public static IEnumerable<T> RepeatForever<T>(this IEnumerable<T> source)
        {
            var items = source.ToList();
            if (items.Count == 0)
            {
                yield break;
            }
            while (true)
            {
                foreach (var item in items)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The item followed by the elements of the sequence.
        /// </summary>
        public static IEnumerable<T> PrependCollection<T>(this IEnumerable<T> source, T item)
        {
            yield return item;
            foreach (var element in source)
            {
                yield return element;
            }
        }

        /// <summary>
        /// Wraps a non-generic enumerator so LINQ (OfType, Cast) can read it.
        /// </summary>
        public static IEnumerable AsEnumerable(this IEnumerator enumerator)
        {
            while (enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }

        /// <summary>
        /// A new observable collection holding the elements.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
