/*
 * Turns a URL query string into a read-only lookup from names to values. Parse splits the text
 * into pairs, percent-decodes each side and collects them in a NameValueCollection. The nested
 * adapter then exposes that collection through ILookup without copying it, and each grouping it
 * yields wraps the value array the collection returns for one key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Telratro.Core.Communication;

namespace Telratro.Business
{
    public class QueryStringParser : IQueryStringParser
    {
        public ILookup<string, string> Parse(string queryString)
        {
            var nameValueCollection = new NameValueCollection();

            // A null query string skips parsing and gives an empty lookup rather than null.
            if (queryString is object)
            {
                // TrimStart strips every leading '?', and RemoveEmptyEntries drops the gaps in
                // input such as "a=1&&b=2".
                string[] pairs = queryString
                    .TrimStart(new[] { '?' })
                    .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string pair in pairs)
                {
                    // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c".
                    string[] parts = pair.Split(new[] { '=' }, 2, StringSplitOptions.None);

                    if (parts.Length > 1)
                    {
                        // UnescapeDataString decodes percent escapes but leaves '+' as a plus sign
                        // rather than turning it into a space.
                        string key = Uri.UnescapeDataString(parts[0]);
                        string value = Uri.UnescapeDataString(parts[1]);

                        // Add appends to an existing key, and the default collection compares keys
                        // case-insensitively, so "a=1&A=2" ends up as one key with the values "1"
                        // and "2".
                        nameValueCollection.Add(key, value);
                    }
                    else
                    {
                        string value = Uri.UnescapeDataString(parts[0]);
                        // A pair without '=', such as "flag", is stored as a value under the null
                        // key.
                        nameValueCollection.Add(null, value);
                    }
                }
            }

            return new NameValueCollectionLookupAdapter(nameValueCollection);
        }

        private class NameValueCollectionLookupAdapter : ILookup<string, string>
        {
            private readonly NameValueCollection _nameValueCollection;

            public NameValueCollectionLookupAdapter(NameValueCollection nameValueCollection)
            {
                _nameValueCollection = nameValueCollection;
            }

            /// <summary>
            /// Yields one grouping per distinct key, in the collection's key order, including the
            /// null key when bare values were present.
            /// </summary>
            public IEnumerator<IGrouping<string, string>> GetEnumerator()
            {
                foreach (string key in _nameValueCollection.Keys)
                {
                    string[] values = _nameValueCollection.GetValues(key);
                    if (values != null)
                    {
                        yield return new Grouping<string, string>(key, values);
                    }
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public bool Contains(string key)
            {
                return _nameValueCollection.GetValues(key) is object;
            }

            public int Count
            {
                // Counts distinct keys, the null key included, not the total number of values.
                get { return _nameValueCollection.Count; }
            }

            public IEnumerable<string> this[string key]
            {
                get
                {
                    IEnumerable<string> values = _nameValueCollection.GetValues(key);
                    // A missing key gives an empty sequence instead of null, as ILookup callers
                    // expect.
                    return values ?? Enumerable.Empty<string>();
                }
            }

            /// <summary>
            /// Pairs a key with its values and enumerates them by delegating to the stored
            /// sequence.
            /// </summary>
            private class Grouping<TKey, TValue> : IGrouping<TKey, TValue>
            {
                public Grouping(TKey key, IEnumerable<TValue> values)
                {
                    Key = key;
                    _values = values;
                }

                public IEnumerator<TValue> GetEnumerator()
                {
                    return _values.GetEnumerator();
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return GetEnumerator();
                }

                public TKey Key { get; }

                private readonly IEnumerable<TValue> _values;
            }
        }
    }
}
