/*
 * Wraps an ordered list of values under the type tag "list". Positions can be reached by int or by
 * numeric string, and out-of-range reads return a new empty string value instead of throwing.
 * Writes past the end are dropped, so only Add grows the list. Concat and JSON output build new
 * lists, and the backing list is shared with whoever supplied it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MParserLibrary
{
    public class ElixirListType : ElixirDataType, IEnumerator<ElixirDataType>, IEnumerable<ElixirDataType>
    {
        /// <summary>
        /// The list from the constructor or SetValue is held by reference, so outside changes to it
        /// show through.
        /// </summary>
        private List<ElixirDataType> _value;

        public ElixirListType(List<ElixirDataType> value)
        {
            _value = value;
        }

        public override string type => "list";
        public override object value => _value;
        public override int length => _value.Count;
        public override object elements => _value;

        /// <summary>
        /// Each item is unwrapped through its reflected JsonFormat property, so nested containers
        /// serialize as plain JSON arrays and objects.
        /// </summary>
        [ElixirJsonFormat]
        protected override object? JsonFormat => _value.Select(v =>
            v.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).Where(x => x.GetCustomAttribute(typeof(ElixirJsonFormatAttribute)) != null).ElementAt(0).GetValue(v)
        ).ToList();

        public ElixirDataType Current => throw new NotImplementedException();
        object IEnumerator.Current => throw new NotImplementedException();

        /// <summary>
        /// A read at or past the end returns a new, unstored empty string value; a write there is
        /// ignored, so assigning this[5] on a three-item list changes nothing.
        /// </summary>
        public override ElixirDataType this[int index] { get { return index < _value.Count ? _value[index] : new ElixirStringType(""); } set { if (index < _value.Count) _value[index] = value; } }
        public override ElixirDataType this[string key]
        {
            get
            {
                // Numeric keys map to positions, so "2" reads item 2; a key that is not an integer
                // reads as an empty string, and writing to it is ignored.
                if (int.TryParse(key, out int index))
                {
                    return this[index];
                }
                else
                    return new ElixirStringType("");
            }
            set
            {
                if (int.TryParse(key, out int index))
                {
                    this[index] = value;
                }
            }
        }

        public override void Add(ElixirDataType other)
        {
            _value.Add(other);
        }
        /// <summary>
        /// The key is ignored; the value is appended at the end.
        /// </summary>
        public override void Add(string key, ElixirDataType value)
        {
            _value.Add(value);
        }
        public override bool ContainsKey(string key)
        {
            // True only for integer keys below the count: on a three-item list, "2" is true and
            // "3" or "x" is false.
            if (int.TryParse(key, out int index))
            {
                if (index < this.length)
                    return true;
                else
                    return false;
            }
            else
                return false;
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
            _value = (List<ElixirDataType>)value;
        }

        /// <summary>
        /// Builds a new list of this list's items followed by other, or by the other list's items,
        /// leaving both operands unchanged; any other type throws.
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
            {
                var lst = (List<ElixirDataType>)this.value;
                return new ElixirListType(lst.Append(other).ToList());
            }
            else if (other.type == "list")
            {
                var lst = (List<ElixirDataType>)this.value;
                return new ElixirListType(lst.Concat((List<ElixirDataType>)other).ToList());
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
        /// Enumerates the backing list, so changing it while iterating throws, as it does for List.
        /// </summary>
        public IEnumerator<ElixirDataType> GetEnumerator()
        {
            return _value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _value.GetEnumerator();
        }
    }
}
