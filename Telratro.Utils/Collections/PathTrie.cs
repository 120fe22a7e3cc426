using System;
using System.Collections.Generic;

namespace Telratro.Utils.Collections
{
    /// <summary>
    /// A tree of values keyed by relative path, one node per path segment ('\' or '/' separated,
    /// compared case-insensitively). The empty path is the root node. Nodes on the way to a stored
    /// path exist without a payload of their own.
    /// </summary>
    public class PathTrie<T>
    {
        private static readonly char[] _separators = { '\\', '/' };

        private readonly Node _root = new Node(null, string.Empty);

        /// <summary>
        /// The node at <paramref name="relativePath"/>, or null when there is none. The empty path
        /// gives the root node.
        /// </summary>
        public Node Find(string relativePath)
        {
            var node = _root;
            foreach (var segment in Split(relativePath))
            {
                if (!node.Children.TryGetValue(segment, out node))
                {
                    return null;
                }
            }
            return node;
        }

        /// <summary>
        /// Stores <paramref name="payload"/> at <paramref name="relativePath"/>, creating the nodes
        /// on the way.
        /// </summary>
        public void Put(string relativePath, T payload)
        {
            GetOrCreate(relativePath).Payload = payload;
        }

        /// <summary>
        /// Removes every node and the root's payload.
        /// </summary>
        public void Clear()
        {
            _root.Children.Clear();
            _root.ClearPayload();
        }

        /// <summary>
        /// Moves <paramref name="node"/> with its subtree under the node at
        /// <paramref name="newParentPath"/> (created if needed), keeping its name. A node already
        /// there under that name is replaced.
        /// </summary>
        public void Move(Node node, string newParentPath)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            if (node.Parent == null)
            {
                throw new InvalidOperationException("The root node cannot be moved.");
            }

            var newParent = GetOrCreate(newParentPath);
            for (var ancestor = newParent; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ancestor == node)
                {
                    throw new InvalidOperationException("A node cannot be moved under itself.");
                }
            }

            node.Parent.Children.Remove(node.Name);
            node.Parent = newParent;
            newParent.Children[node.Name] = node;
        }

        private Node GetOrCreate(string relativePath)
        {
            var node = _root;
            foreach (var segment in Split(relativePath))
            {
                Node child;
                if (!node.Children.TryGetValue(segment, out child))
                {
                    child = new Node(node, segment);
                    node.Children.Add(segment, child);
                }
                node = child;
            }
            return node;
        }

        private static string[] Split(string relativePath)
        {
            return (relativePath ?? string.Empty).Split(_separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// One path segment of the trie.
        /// </summary>
        public class Node
        {
            private T _payload;

            internal Node(Node parent, string name)
            {
                Parent = parent;
                Name = name;
                Children = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
            }

            /// <summary>
            /// The segment name; empty for the root.
            /// </summary>
            public string Name { get; private set; }

            internal Node Parent { get; set; }

            internal Dictionary<string, Node> Children { get; }

            /// <summary>
            /// Tells whether a payload was stored at this node.
            /// </summary>
            public bool HasPayload { get; private set; }

            /// <summary>
            /// The stored payload, or default(T) when none was stored. Setting it stores it.
            /// </summary>
            public T Payload
            {
                get { return _payload; }
                set
                {
                    _payload = value;
                    HasPayload = true;
                }
            }

            /// <summary>
            /// Removes this node and its subtree from the trie. On the root, removes every node
            /// and the root's payload.
            /// </summary>
            public void Remove()
            {
                if (Parent == null)
                {
                    Children.Clear();
                    ClearPayload();
                    return;
                }
                Node current;
                if (Parent.Children.TryGetValue(Name, out current) && current == this)
                {
                    Parent.Children.Remove(Name);
                }
            }

            /// <summary>
            /// Renames this node in place, keeping its subtree. A sibling already named
            /// <paramref name="newName"/> is replaced.
            /// </summary>
            public void Rename(string newName)
            {
                if (Parent == null)
                {
                    throw new InvalidOperationException("The root node cannot be renamed.");
                }
                if (string.IsNullOrEmpty(newName) || newName.IndexOfAny(_separators) >= 0)
                {
                    throw new ArgumentException("A node name must be a single, non-empty path segment.", nameof(newName));
                }
                Parent.Children.Remove(Name);
                Name = newName;
                Parent.Children[newName] = this;
            }

            internal void ClearPayload()
            {
                _payload = default(T);
                HasPayload = false;
            }
        }
    }
}
