/*
 * A key/value pair with settable properties and a parameterless constructor, so serializers can
 * create and fill it.
 */
using System;

namespace TorvaDor
{
    [Serializable]
    public class SerializableKeyValuePair<K, V>
    {
        public K Key { get; set; }
        public V Value { get; set; }

        public SerializableKeyValuePair() { }

        public SerializableKeyValuePair(K key, V value)
        {
            Key = key; Value = value;
        }
    }
}
