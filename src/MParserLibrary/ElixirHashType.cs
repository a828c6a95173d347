/*
 * Wraps a string-keyed dictionary of values under the type tag "hash". Indexers and Add write into
 * the backing dictionary, which is shared with the caller rather than copied, and misses read as a
 * new empty string value. Enumeration goes straight to that dictionary. JSON output unwraps each
 * entry to its plain form by finding the value's marked JsonFormat property through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MParserLibrary
{
    public class ElixirHashType : ElixirDataType, IEnumerator<KeyValuePair<string, ElixirDataType>>, IEnumerable<KeyValuePair<string, ElixirDataType>>
    {
        /// <summary>
        /// The dictionary passed to the constructor or to SetValue is held by reference, so outside
        /// changes to it show through here, and the reverse.
        /// </summary>
        private Dictionary<string, ElixirDataType> _value;

        public ElixirHashType(Dictionary<string, ElixirDataType> value)
        {
            _value = value;
        }

        public override string type => "hash";
        public override object value => _value;
        public override int length => _value.Keys.Count;
        public override object elements => _value;

        /// <summary>
        /// For each entry, reflection finds the first non-public instance property carrying
        /// ElixirJsonFormatAttribute on the value's runtime type and reads it. Nested lists and
        /// hashes recurse the same way, so the JSON holds plain numbers, text and containers. A
        /// value type with no such property makes ElementAt(0) throw.
        /// </summary>
        [ElixirJsonFormat]
        protected override object? JsonFormat => _value.ToDictionary(kv => kv.Key, kv => kv.Value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).Where(x => x.GetCustomAttribute(typeof(ElixirJsonFormatAttribute)) != null).ElementAt(0).GetValue(kv.Value));
        public KeyValuePair<string, ElixirDataType> Current => _value.GetEnumerator().Current;

        object IEnumerator.Current => _value.GetEnumerator().Current;

        /// <summary>
        /// An int index is used as its decimal text, so this[3] and this["3"] hit the same entry. A
        /// read of a missing key returns a new empty string value without storing it, and a write
        /// adds or replaces.
        /// </summary>
        public override ElixirDataType this[int index] { get { return _value.ContainsKey(index.ToString()) ? _value[index.ToString()] : new ElixirStringType(""); } set { if (_value.ContainsKey(index.ToString())) _value[index.ToString()] = value; else _value.Add(index.ToString(), value); } }
        public override ElixirDataType this[string key] { get { return _value.ContainsKey(key) ? _value[key] : new ElixirStringType(""); } set { if (_value.ContainsKey(key)) _value[key] = value; else _value.Add(key, value); } }

        /// <summary>
        /// The key is the current entry count as text: with two entries it is "2". If "2" already
        /// exists, for example with keys "a" and "2", that entry is replaced and the count stays at
        /// 2.
        /// </summary>
        public override void Add(ElixirDataType other)
        {
            if (_value.ContainsKey(_value.Keys.Count.ToString()))
            {
                _value[_value.Keys.Count.ToString()] = other;
            }
            else
                _value.Add(_value.Keys.Count.ToString(), other);
        }
        /// <summary>
        /// Upsert: an existing key is overwritten, not rejected as Dictionary.Add would.
        /// </summary>
        public override void Add(string key, ElixirDataType value)
        {
            if (_value.ContainsKey(key))
                _value[key] = value;
            else
                _value.Add(key, value);
        }
        public override bool ContainsKey(string key)
        {
            return _value.ContainsKey(key);
        }

        public override void Clear()
        {
            _value.Clear();
        }
        public override object GetValue()
        {
            return _value;
        }
        public override void SetValue(object value)
        {
            _value = (Dictionary<string, ElixirDataType>)value;
        }
        /// <summary>
        /// Combining two hashes here gives a two-item list, not a merge; the + operator is what
        /// merges.
        /// </summary>
        public override ElixirDataType Concat(ElixirDataType other)
        {
            if (
                other.type == "boolean" ||
                other.type == "number" ||
                other.type == "constantString" ||
                other.type == "hash" ||
                other.type == "grammar"
            )
                return new ElixirListType(new List<ElixirDataType>() { this, other });
            else if (other.type == "list")
            {
                var otherList = (List<ElixirDataType>)other.value;
                var thisList = new List<ElixirDataType>() { this };
                return new ElixirListType(thisList.Concat(otherList).ToList());
            }
            else
                throw new NotImplementedException();
        }
        public bool MoveNext()
        {
            return GetEnumerator().MoveNext();
        }

        public void Reset()
        {
            GetEnumerator().Reset();
        }
        public void Dispose()
        {
            GetEnumerator().Dispose();
        }

        /// <summary>
        /// Enumerates the backing dictionary's pairs, so changing the hash while enumerating
        /// throws, as it does for Dictionary.
        /// </summary>
        public IEnumerator<KeyValuePair<string, ElixirDataType>> GetEnumerator()
        {
            return _value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _value.GetEnumerator();
        }

        /// <summary>
        /// Hands out the backing dictionary itself, so changes through the result change this hash.
        /// </summary>
        public static implicit operator Dictionary<string, ElixirDataType>(ElixirHashType data)
        {
            return data._value;
        }

    }
}
