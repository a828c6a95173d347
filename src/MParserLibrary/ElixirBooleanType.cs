/*
 * Wraps one bool as a scalar value of the dynamic value family, reported under the type tag
 * "boolean". It keeps the base class's container interface by making indexers, Add and ContainsKey
 * inert. Concat is how it combines with other values, always into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MParserLibrary
{
    public class ElixirBooleanType : ElixirDataType
    {
        private bool _value;

        public ElixirBooleanType(bool value)
        {
            _value = value;
        }

        public override string type => "boolean";
        public override object value => _value;
        /// <summary>
        /// The length of the bool's text, not a count: "True" gives 4 and "False" gives 5.
        /// </summary>
        public override int length => _value.ToString().Length;
        public override object elements => null;

        [ElixirJsonFormat]
        protected override object? JsonFormat => _value;

        /// <summary>
        /// Both indexers return this same instance and their setters discard the value, so indexing
        /// a scalar yields the scalar itself.
        /// </summary>
        public override ElixirDataType this[int index] { get { return this; } set { return; } }
        public override ElixirDataType this[string key] { get { return this; } set { return; } }
        public override void Add(ElixirDataType other)
        {
            return;
        }
        public override void Add(string key, ElixirDataType value)
        {
            return;
        }
        public override bool ContainsKey(string key)
        {
            return false;
        }
        public override object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Clearing resets the flag to false, the bool default.
        /// </summary>
        public override void Clear()
        {
            _value = false;
        }
        public override void SetValue(object value)
        {
            // Unboxes directly, so the argument must be a boxed bool; anything else throws
            // InvalidCastException.
            _value = (bool)value;
        }

        /// <summary>
        /// Never changes either operand: a boolean, number, constantString, hash or grammar value
        /// gives the two-item list [this, other]; a list gives a new list with this in front of the
        /// other list's items; any other type throws.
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
                // The items themselves are shared with the other list and not copied; only the
                // outer list is new.
                var otherList = (List<ElixirDataType>)other.value;
                var thisList = new List<ElixirDataType>() { this };
                return new ElixirListType(thisList.Concat(otherList).ToList());
            }
            else
                throw new NotImplementedException();
        }
    }
}
