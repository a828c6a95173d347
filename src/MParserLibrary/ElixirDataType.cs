/*
 * Base of the dynamic values: each subclass reports a type tag ("boolean", "number",
 * "constantString", "list", "hash") and a raw value. The explicit casts convert any value to bool,
 * double, string, list or dictionary by switching on that tag. The arithmetic and comparison
 * operators choose their behaviour from the left operand's tag and bring the right operand over
 * with those casts. ToString serializes whatever the subclass exposes through its JsonFormat
 * property as indented JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MParserLibrary
{
    public abstract class ElixirDataType
    {
        /// <summary>
        /// Dispatch key for every cast and operator below; a tag that no branch knows makes them
        /// throw NotImplementedException.
        /// </summary>
        public abstract string type { get; }
        /// <summary>
        /// Not always the same as GetValue: a constantString's value is its text wrapped in double
        /// quotes, while GetValue returns the bare text.
        /// </summary>
        public abstract object value { get; }
        public abstract int length { get; }
        public abstract object elements { get; }

        public abstract object GetValue();
        public abstract void SetValue(object value);

        #region add operators
        public abstract ElixirDataType Concat(ElixirDataType other);
        #endregion

        #region indexers
        public abstract ElixirDataType this[string key] { get; set; }
        public abstract ElixirDataType this[int index] { get; set; }
        #endregion

        #region Manage structure
        public abstract void Add(ElixirDataType other);
        public abstract void Add(string key, ElixirDataType value);
        public abstract bool ContainsKey(string key);
        public abstract void Clear();
        #endregion

        #region casting operators
        /// <summary>
        /// Truthiness: a number is true unless it is 0, a list or hash is true when it is
        /// non-empty, and a constantString is true only when its quoted value is exactly
        /// "\"true\"". So the bare text true counts, but True or yes do not.
        /// </summary>
        public static explicit operator bool(ElixirDataType data)
        {
            if (data.type == "boolean")
                return (bool)data.value;
            else if (data.type == "number")
                return (double)data.value != 0;
            else if (data.type == "constantString")
                return (string)data.value == "\"true\"";
            else if (data.type == "list")
                return ((List<ElixirDataType>)data.value).Count > 0;
            else if (data.type == "hash")
                return ((Dictionary<string, ElixirDataType>)data.value).Keys.Count > 0;
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// A boolean gives 1 or 0, and a list or hash gives its item count. A constantString is
        /// parsed with the current culture: "3.5" gives 3.5 where the decimal point is a period,
        /// and text that fails to parse, such as "abc", gives 0 instead of throwing.
        /// </summary>
        public static explicit operator double(ElixirDataType data)
        {
            if (data.type == "boolean")
                return (bool)data.value ? 1 : 0;
            else if (data.type == "number")
                return (double)data.value;
            else if (data.type == "constantString")
            {
                // The string cast yields the bare text, not the quoted value, so the quotes do not
                // break the parse.
                if (double.TryParse((string)data, out double result))
                    return result;
                else
                    return 0;
            }
            else if (data.type == "list")
                return ((List<ElixirDataType>)data.value).Count;
            else if (data.type == "hash")
                return ((Dictionary<string, ElixirDataType>)data.value).Keys.Count;
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// A boolean gives "True" or "False", and a number gives double.ToString in the current
        /// culture. A constantString gives its bare text, and a list or hash gives its JSON from
        /// ToString.
        /// </summary>
        public static explicit operator string(ElixirDataType data)
        {
            if (data.type == "boolean")
                return ((bool)data.value).ToString();
            else if (data.type == "number")
                return ((double)data.value).ToString();
            else if (data.type == "constantString")
                return (string)data.GetValue();
            else if (data.type == "list")
                return data.ToString();
            else if (data.type == "hash")
                return data.ToString();
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// A scalar is wrapped in a new one-item list holding a new wrapper. A list returns its own
        /// backing list, so changes to the result change the source. A hash returns its values in
        /// dictionary enumeration order, without the keys.
        /// </summary>
        public static explicit operator List<ElixirDataType>(ElixirDataType data)
        {
            if (data.type == "boolean")
                return new List<ElixirDataType>() { new ElixirBooleanType((bool)data) };
            else if (data.type == "number")
                return new List<ElixirDataType>() { new ElixirDecimalType((double)data) };
            else if (data.type == "constantString")
                return new List<ElixirDataType>() { new ElixirStringType((string)data) };
            else if (data.type == "list")
                return (List<ElixirDataType>)data.value;
            else if (data.type == "hash")
                return ((Dictionary<string, ElixirDataType>)data.value).Values.ToList();
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// A scalar becomes a one-entry map keyed by its tag: the number 5 gives {"number": 5}. A
        /// hash returns its own backing dictionary.
        /// </summary>
        public static explicit operator Dictionary<string, ElixirDataType>(ElixirDataType data)
        {
            if (
                data.type == "boolean" ||
                data.type == "number" ||
                data.type == "constantString")
            {
                // The ElixirHashType is turned into the returned dictionary by that class's
                // implicit conversion, which hands over its backing dictionary.
                return new ElixirHashType(new Dictionary<string, ElixirDataType>()
                {
                    { data.type, data}
                });
            }
            else if (data.type == "list")
            {
                var value = new Dictionary<string, ElixirDataType>();
                // Positions become text keys: a list [a, b] gives {"0": a, "1": b}.
                for (int i = 0; i < data.length; i++)
                {
                    value.Add(i.ToString(), ((ElixirListType)data)[i]);
                }
                return new ElixirHashType(value);
            }
            else if (data.type == "hash")
                return (Dictionary<string, ElixirDataType>)data.value;
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// A text becomes a constant string, as in { "événement", "control" }.
        /// </summary>
        public static implicit operator ElixirDataType(string value)
        {
            // Lets plain text be passed wherever a value is expected; the text is stored bare,
            // without quotes.
            return new ElixirStringType(value);
        }
        #endregion

        #region Operators
        /// <summary>
        /// The left operand's tag decides everything, and the right operand is converted to match.
        /// For numbers and constantStrings the result is a numeric sum, so "2" + "3" gives the
        /// number 5, not "23"; text joining is Concat's job.
        /// </summary>
        public static ElixirDataType operator +(ElixirDataType d1, ElixirDataType d2)
        {
            if (d1.type == "boolean") // + is the same as boolean and
            {
                return new ElixirBooleanType((bool)d1 && (bool)d2);
            }
            else if (d1.type == "number")
            {
                return new ElixirDecimalType((double)d1 + (double)d2);
            }
            else if (d1.type == "constantString")
            {
                return new ElixirDecimalType((double)d1 + (double)d2);
            }
            else if (d1.type == "list")
            {
                // The right side goes through the list cast, so a scalar is appended as a new
                // one-item wrapper and a hash contributes its values.
                return new ElixirListType(((List<ElixirDataType>)d1.value).Concat((List<ElixirDataType>)d2).ToList());
            }
            else if (d1.type == "hash")
            {
                // Builds a new map so neither operand changes; the right side's entries overwrite
                // the left's on duplicate keys: {"a":1} + {"a":2,"b":3} gives {"a":2,"b":3}.
                var keys = new Dictionary<string, ElixirDataType>();
                foreach (var kv in (Dictionary<string, ElixirDataType>)d1)
                {
                    keys[kv.Key] = kv.Value;
                }
                foreach (var kv in (Dictionary<string, ElixirDataType>)d2)
                {
                    keys[kv.Key] = kv.Value;
                }
                return new ElixirHashType(keys);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// Mirrors +: numbers and constantStrings subtract numerically, and lists and hashes
        /// subtract items or keys into new containers.
        /// </summary>
        public static ElixirDataType operator -(ElixirDataType d1, ElixirDataType d2)
        {
            if (d1.type == "boolean") // - is the same as boolean and not
            {
                return new ElixirBooleanType((bool)d1 && !(bool)d2);
            }
            else if (d1.type == "number")
            {
                return new ElixirDecimalType((double)d1 - (double)d2);
            }
            else if (d1.type == "constantString")
            {
                return new ElixirDecimalType((double)d1 - (double)d2);
            }
            else if (d1.type == "list")
            {
                var list2 = (List<ElixirDataType>)d2;
                // The copy keeps d1's backing list unchanged.
                var list1 = new List<ElixirDataType>((List<ElixirDataType>)d1);
                foreach (var l in list2)
                {
                    // List.Remove matches through Equals, which this class leaves as reference
                    // equality, so only the very same instances are removed, one occurrence for
                    // each right-side item.
                    list1.Remove(l);
                }
                return new ElixirListType(list1);
            }
            else if (d1.type == "hash")
            {
                // A scalar right side becomes {tag: value}, so subtracting a number removes only
                // the key "number".
                var hash2 = (Dictionary<string, ElixirDataType>)d2;
                var hash1 = new Dictionary<string, ElixirDataType>((Dictionary<string, ElixirDataType>)d1);
                foreach (var kv in hash2)
                {
                    hash1.Remove(kv.Key);
                }
                return new ElixirHashType(hash1);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Only numbers and constantStrings multiply; a boolean left side always gives false, and a
        /// list or hash gives an empty container.
        /// </summary>
        public static ElixirDataType operator *(ElixirDataType d1, ElixirDataType d2)
        {
            if (d1.type == "boolean")
            {
                return new ElixirBooleanType(false);
            }
            else if (d1.type == "number" || d1.type == "constantString")
            {
                return new ElixirDecimalType((double)d1 * (double)d2);
            }
            else if (d1.type == "list")
            {
                return new ElixirListType(new List<ElixirDataType>());
            }
            else if (d1.type == "hash")
            {
                return new ElixirHashType(new Dictionary<string, ElixirDataType>());
            }
            else
                throw new NotImplementedException();
        }

        public static ElixirDataType operator /(ElixirDataType d1, ElixirDataType d2)
        {
            if (d1.type == "boolean")
            {
                return new ElixirBooleanType(false);
            }
            else if (d1.type == "number" || d1.type == "constantString")
            {
                // Double division follows IEEE rules: 1 / 0 gives Infinity and 0 / 0 gives NaN,
                // with no exception.
                return new ElixirDecimalType((double)d1 / (double)d2);
            }
            else if (d1.type == "list")
            {
                return new ElixirListType(new List<ElixirDataType>());
            }
            else if (d1.type == "hash")
            {
                return new ElixirHashType(new Dictionary<string, ElixirDataType>());
            }
            else
                throw new NotImplementedException();
        }

        public static ElixirDataType operator %(ElixirDataType d1, ElixirDataType d2)
        {
            if (d1.type == "boolean")
            {
                return new ElixirBooleanType(false);
            }
            else if (d1.type == "number" || d1.type == "constantString")
            {
                // Double remainder keeps the dividend's sign: -7 % 3 gives -1, and x % 0 gives
                // NaN.
                return new ElixirDecimalType((double)d1 % (double)d2);
            }
            else if (d1.type == "list")
            {
                return new ElixirListType(new List<ElixirDataType>());
            }
            else if (d1.type == "hash")
            {
                return new ElixirHashType(new Dictionary<string, ElixirDataType>());
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Anything that is not a boolean is compared by its truthiness, so an empty list == false
        /// holds.
        /// </summary>
        public static bool operator ==(ElixirDataType d1, bool d2)
        {
            if (d1.type == "boolean")
                return (bool)d1.value == d2;
            else if (d1.type == "number" || d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return (bool)d1 == d2;
            else
                throw new NotImplementedException();
        }
        public static bool operator !=(ElixirDataType d1, bool d2)
        {
            return !(d1 == d2);
        }
        /// <summary>
        /// Two nulls are equal and one null is not; the null checks use object casts, which avoids
        /// calling this operator again.
        /// </summary>
        public static bool operator ==(ElixirDataType d1, string d2)
        {
            if ((object)d1 == null && d2 == null) return true;
            if ((object)d1 == null || d2 == null) return false;

            // Compares the string cast ordinally with ==, so the number 5 equals "5" and true
            // equals "True" but not "true".
            if (d1.type == "boolean" || d1.type == "number" || d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return (string)d1 == d2;
            else
                throw new NotImplementedException();
        }
        public static bool operator !=(ElixirDataType d1, string d2)
        {
            return !(d1 == d2);
        }
        /// <summary>
        /// Uses the culture-sensitive string.CompareTo, not numeric order: the number 10 against
        /// "9" compares "10" to "9", so 10 &gt; "9" is false.
        /// </summary>
        public static bool operator >(ElixirDataType d1, string d2)
        {
            if (d1.type == "boolean" || d1.type == "number" || d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return ((string)d1).CompareTo(d2) > 0;
            else
                throw new NotImplementedException();
        }

        public static bool operator <(ElixirDataType d1, string d2)
        {
            if (d1.type == "boolean" || d1.type == "number" || d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return ((string)d1).CompareTo(d2) < 0;
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// Defined as the negation of &lt;, so it holds whenever the value is equal to or after d2.
        /// </summary>
        public static bool operator >=(ElixirDataType d1, string d2)
        {
            return !(d1 < d2);
        }
        public static bool operator <=(ElixirDataType d1, string d2)
        {
            return !(d1 > d2);
        }
        /// <summary>
        /// Numeric comparison: a constantString is parsed (unparsable text counts as 0), and a list
        /// or hash is compared by item count.
        /// </summary>
        public static bool operator ==(ElixirDataType d1, int d2)
        {
            if (d1.type == "boolean")
                return ((bool)d1.value ? 1 : 0) == d2;
            else if (d1.type == "number")
                return (double)d1.value == d2;
            else if (d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return (double)d1 == d2;
            else
                throw new NotImplementedException();
        }
        public static bool operator !=(ElixirDataType d1, int d2)
        {
            return !(d1 == d2);
        }
        public static bool operator >(ElixirDataType d1, int d2)
        {
            if (d1.type == "boolean")
                return ((bool)d1.value ? 1 : 0) > d2;
            else if (d1.type == "number")
                return (double)d1.value > d2;
            else if (d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return (double)d1 > d2;
            else
                throw new NotImplementedException();
        }

        public static bool operator <(ElixirDataType d1, int d2)
        {
            if (d1.type == "boolean")
                return ((bool)d1.value ? 1 : 0) < d2;
            else if (d1.type == "number")
                return (double)d1.value < d2;
            else if (d1.type == "constantString" || d1.type == "list" || d1.type == "hash")
                return (double)d1 < d2;
            else
                throw new NotImplementedException();
        }
        public static bool operator >=(ElixirDataType d1, int d2)
        {
            return !(d1 < d2);
        }
        public static bool operator <=(ElixirDataType d1, int d2)
        {
            return !(d1 > d2);
        }
        #endregion

        /// <summary>
        /// Marker that the list and hash look up by reflection to serialize nested values; the base
        /// returns an empty object, which serializes as {}.
        /// </summary>
        [ElixirJsonFormat]
        protected virtual object? JsonFormat { get; } = new object();

        protected ElixirDataType() { }

        /// <summary>
        /// Builds a fresh options object on each call; only indentation is set.
        /// </summary>
        protected static JsonSerializerOptions GetJsonSerializerOptions()
        {
            JsonSerializerOptions options = new()
            {
                WriteIndented = true,
            };

            return options;
        }
        /// <summary>
        /// The JSON of JsonFormat: a number prints as a bare number, and a constantString prints as
        /// its text in JSON quotes.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(JsonFormat, GetJsonSerializerOptions());
        }

        /// <summary>
        /// The hash code and Equals stay reference-based; the == overloads above do not affect
        /// them, and list subtraction relies on this.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

    }
}
