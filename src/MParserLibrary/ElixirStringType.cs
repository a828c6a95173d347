/*
 * Wraps a piece of text under the type tag "constantString". It stores the bare text but exposes
 * it quoted through value, which the base bool cast relies on, and bare through GetValue and the
 * string cast. Concat joins text rather than building a list as the other scalars do.
 */
using System;

namespace MParserLibrary
{
    public class ElixirStringType : ElixirDataType
    {
        /// <summary>
        /// The bare text, without the surrounding quotes that value adds.
        /// </summary>
        private string _value = string.Empty;

        public ElixirStringType(string value)
        {
            _value = value;
        }

        public override string type => "constantString";
        /// <summary>
        /// For the text abc this yields "abc" with the quote characters included; code that needs
        /// the bare text uses GetValue or the string cast.
        /// </summary>
        public override object value => "\"" + _value + "\"";
        /// <summary>
        /// Counts the bare text's characters, so the quotes added by value do not count.
        /// </summary>
        public override int length => _value.Length;
        public override object elements => null;

        [ElixirJsonFormat]
        protected override object? JsonFormat => _value;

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
            _value = "";
        }
        public override object GetValue()
        {
            return _value;
        }
        public override void SetValue(object value)
        {
            _value = (string)value;
        }

        /// <summary>
        /// Joins this text with the other value's string cast: "a" with the number 2 gives "a2",
        /// and with true gives "aTrue". A list or hash contributes its indented JSON text.
        /// </summary>
        public override ElixirDataType Concat(ElixirDataType other)
        {
            if (
                    other.type == "boolean" ||
                    other.type == "number" ||
                    other.type == "constantString" ||
                    other.type == "list" ||
                    other.type == "hash" ||
                    other.type == "grammar"
                )
                return new ElixirStringType((string)this + (string)other);
            else
                throw new NotImplementedException();
        }
    }
}
