using System;
using System.Collections;
using System.Collections.Generic;

namespace ProMISe.Custom
{
    /// <summary>
    /// Dictionary plus linked list: lookup by key and iteration in insertion order. Items are
    /// yielded as (value, key) tuples.
    /// </summary>
    public class LinkedHashMap<T, U> : IEnumerable<Tuple<U, T>>
    {
        private readonly Dictionary<T, LinkedListNode<Tuple<U, T>>> dictionary = new Dictionary<T, LinkedListNode<Tuple<U, T>>>();
        private readonly LinkedList<Tuple<U, T>> linkedList = new LinkedList<Tuple<U, T>>();

        public U this[T key]
        {
            get
            {
                // A missing key returns default(U) instead of throwing.
                return !dictionary.ContainsKey(key) ? default : dictionary[key].Value.Item1;
            }
            set
            {
                // Reassigning an existing key moves it to the end of the order.
                if (dictionary.ContainsKey(key)) //Updating a key's position would be O(n), so just remove and add the node.
                    linkedList.Remove(dictionary[key]);
                dictionary[key] = new LinkedListNode<Tuple<U, T>>(Tuple.Create(value, key));
                linkedList.AddLast(dictionary[key]);
            }
        }

        public bool ContainsKey(T k)
        {
            return dictionary.ContainsKey(k);
        }

        /// <summary>
        /// Return the first Value and remove the value from the map.
        /// </summary>
        public U PopFirst()
        {
            // The map must not be empty, because First is null on an empty list and the removal
            // throws.
            LinkedListNode<Tuple<U, T>> node = linkedList.First;
            linkedList.Remove(node);
            dictionary.Remove(node.Value.Item2);
            return node.Value.Item1;
        }

        public IEnumerator<Tuple<U, T>> GetEnumerator()
        {
            return linkedList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The dictionary and the linked list always hold the same entries, so either count is valid.
        /// </summary>
        public int Count => dictionary.Count;
    }
}
