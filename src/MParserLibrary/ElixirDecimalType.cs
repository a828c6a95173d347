/*
 * Wraps one double as a scalar of the dynamic value family under the type tag "number". It mirrors
 * the boolean wrapper: indexers, Add and ContainsKey are inert, Concat builds new lists, and it
 * adds implicit conversions to string, list and dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MParserLibrary
{
    public class ElixirDecimalType : ElixirDataType
    {
        private double _value;

        public ElixirDecimalType(double value)
        {
            _value = value;
        }

        public override string type => "number";
        public override object value => _value;
        /// <summary>
        /// The length of the number's text in the current culture, not a magnitude: 12.5 gives
        /// "12.5", so 4.
        /// </summary>
        public override int length => _value.ToString().Length;
        public override object elements => null;

        [ElixirJsonFormat]
        protected override object? JsonFormat => _value;

        /// <summary>
        /// Both indexers return this same instance and their setters discard the value.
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

        public override void Clear()
        {
            // Clearing resets the value to 0.
            _value = 0;
        }
        public override object GetValue()
        {
            return _value;
        }
        public override void SetValue(object value)
        {
            // Unboxes directly, so a boxed int or string throws InvalidCastException; only a boxed
            // double is accepted.
            _value = (double)value;
        }
        /// <summary>
        /// Never changes either operand: a scalar, hash or grammar value gives [this, other], a
        /// list gives this in front of its items, and any other type throws.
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

        /// <summary>
        /// Uses the current culture, so the decimal separator may be a comma.
        /// </summary>
        public static implicit operator string(ElixirDecimalType data)
        {
            return data._value.ToString();
        }
        /// <summary>
        /// Holds this same instance, unlike the base explicit cast, which wraps a new
        /// ElixirDecimalType.
        /// </summary>
        public static implicit operator List<ElixirDataType>(ElixirDecimalType data)
        {
            return new List<ElixirDataType>() { data };
        }
        public static implicit operator Dictionary<string, ElixirDataType>(ElixirDecimalType data)
        {
            // Same result as the base cast: {"number": value}.
            return (Dictionary<string, ElixirDataType>)(ElixirDataType)data;
        }
    }
}
