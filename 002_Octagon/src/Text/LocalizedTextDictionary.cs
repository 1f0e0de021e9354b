/*
 * Implements IDictionary of string to string by passing each call on to an inner Dictionary, and
 * also carries the SpriteFont the texts are meant to be drawn with. The content reader fills Font
 * and hands over the inner dictionary, while the public constructor starts empty with no font.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
namespace OctagonLibrary.Text
{
    public class LocalizedTextDictionary : IDictionary<string, string>
    {
        /// <summary>
        /// Only set inside this assembly, by the content reader after loading the font.
        /// </summary>
        public SpriteFont Font { get; internal set; }

        public string this[string key]
        {
            get { return internalDictionary[key]; }
            set { internalDictionary[key] = value; }
        }

        public ICollection<string> Keys
        {
            get { return internalDictionary.Keys; }
        }

        public ICollection<string> Values
        {
            get { return internalDictionary.Values; }
        }

        private Dictionary<string, string> internalDictionary;

        public int Count
        {
            get { return internalDictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public LocalizedTextDictionary()
        {
            internalDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Uses the given dictionary itself rather than a copy, so changes made through either are
        /// seen by both.
        /// </summary>
        internal LocalizedTextDictionary(Dictionary<string, string> basedic)
        {
            if (basedic == null)
            {
                throw new ArgumentNullException("basedic");
            }
            internalDictionary = basedic;
        }

        public void Add(string key, string value)
        {
            internalDictionary.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return internalDictionary.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return internalDictionary.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return internalDictionary.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<string, string> keyValuePair)
        {
            Add(keyValuePair.Key, keyValuePair.Value);
        }

        public void Clear()
        {
            internalDictionary.Clear();
        }

        /// <summary>
        /// True only when the key is present and its stored value equals the pair's value.
        /// </summary>
        public bool Contains(KeyValuePair<string, string> item)
        {
            return internalDictionary.ContainsKey(item.Key) && internalDictionary[item.Key] == item.Value;
        }

        /// <summary>
        /// Fills the array starting at arrayIndex in the inner dictionary's enumeration order.
        /// </summary>
        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            // arrayIndex may equal the array length, which only works when Count is 0.
            if (arrayIndex < 0 || arrayIndex > array.Length)
                throw new ArgumentOutOfRangeException("arrayIndex");
            // Throws when the space left is too small; for example, length 5, index 3 and Count 3
            // leaves 2 slots for 3 items.
            if (array.Length - arrayIndex < Count)
                throw new ArithmeticException();

            foreach (KeyValuePair<string, string> item in internalDictionary)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>
        /// Removes the key only when its current value matches; otherwise returns false and leaves
        /// the entry.
        /// </summary>
        public bool Remove(KeyValuePair<string, string> item)
        {
            return internalDictionary.ContainsKey(item.Key) && internalDictionary[item.Key] == item.Value && internalDictionary.Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return internalDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
