/*
 * Checks the Elixir value types through their conversions, operators, comparisons, Concat,
 * indexers and JSON text. Each kind converts to bool, double, string, list and dictionary, and a
 * binary operator takes its rule from its left operand, so the same operator can mean sum, append
 * or merge.
 */
using MParserLibrary;
using Xunit;

namespace TypeStream.Tests;

public class ValueModelTests
{
    static ElixirDataType B(bool v) => new ElixirBooleanType(v);
    static ElixirDataType N(double v) => new ElixirDecimalType(v);
    static ElixirDataType S(string v) => new ElixirStringType(v);
    static ElixirDataType L(params ElixirDataType[] v) => new ElixirListType(v.ToList());
    static ElixirDataType H(params (string, ElixirDataType)[] v) => new ElixirHashType(v.ToDictionary(kv => kv.Item1, kv => kv.Item2));

    [Fact]
    public void EachKindCastsToBoolDoubleStringListAndDictionary()
    {
        // A string is true only for the text true, an empty list is false, a non-empty hash is
        // true and zero is false.
        Assert.Equal(new[] { true, false, true, false, false, true },
            new[] { B(true), N(0), S("true"), S("yes"), L(), H(("a", N(1))) }.Select(v => (bool)v));
        // A non-numeric string converts to 0, and a list or hash converts to its count, so two
        // items give 2.
        Assert.Equal(new[] { 1d, 2.5, 4, 0, 2, 1 },
            new[] { B(true), N(2.5), S("4"), S("abc"), L(N(1), N(2)), H(("a", N(1))) }.Select(v => (double)v));
        Assert.Equal(new[] { "True", "5", "x" }, new[] { B(true), N(5), S("x") }.Select(v => (string)v));

        var list = L(N(1), S("a"));
        Assert.Same(list.value, (List<ElixirDataType>)list);
        Assert.Equal(5d, (double)((List<ElixirDataType>)N(5)).Single());
        Assert.Equal(new[] { "0", "1" }, ((Dictionary<string, ElixirDataType>)list).Keys);

        // The decimal type's own conversion is the one C# picks here.
        Dictionary<string, ElixirDataType> number = new ElixirDecimalType(5);
        Assert.Equal(5d, (double)number["number"]);
        Assert.Equal(new[] { "number" }, ((Dictionary<string, ElixirDataType>)N(5)).Keys);
    }

    [Fact]
    public void OperatorsDispatchOnTheLeftOperand()
    {
        // With the string on the left, + still adds as numbers, so "2" + 3 gives the number 5.
        var sum = S("2") + N(3);
        Assert.Equal(("number", 5d), (sum.type, (double)sum));
        Assert.Equal(new[] { false, true, false }, new[] { B(true) + B(false), B(true) - B(false), B(true) * B(true) }.Select(v => (bool)v));
        Assert.Equal(new[] { 6d, 1.5, 3 }, new[] { N(2) * N(3), N(6) / N(4), N(7) % N(4) }.Select(v => (double)v));

        var (a, b, c) = (N(1), N(2), N(3));
        Assert.Equal(new[] { 1d, 2, 3 }, ((List<ElixirDataType>)(L(a, b) + c)).Select(v => (double)v));
        // Removal goes by identity, not value: the new N(3) does not match c, so c stays while b
        // goes.
        Assert.Equal(new[] { a, c }, (List<ElixirDataType>)(L(a, b, c) - L(b, N(3))));
        Assert.Empty((List<ElixirDataType>)(L(a) * N(2)));

        // Hash plus hash keeps the left keys and takes the right operand's value for any key both
        // have.
        var merged = (Dictionary<string, ElixirDataType>)(H(("k", N(1)), ("j", N(1))) + H(("k", N(2))));
        Assert.Equal(2d, (double)merged["k"]);
        Assert.Equal(new[] { "k" }, ((Dictionary<string, ElixirDataType>)(H(("k", N(1)), ("j", N(1))) - H(("j", N(9))))).Keys);
    }

    [Fact]
    public void ComparisonsWithBoolStringAndInt()
    {
        Assert.True(L() == false);
        Assert.True(N(3) != false);
        Assert.True(S("abc") == "abc");
        // This holds when the comparison with a string is by text, where "10" sorts before "9".
        Assert.True(N(10) < "9");
        Assert.True(S("b") >= "a");
        Assert.True(S("abc") == 0);
        Assert.True(L(N(1), N(2)) == 2);
        Assert.True(B(true) > 0);
        Assert.True(N(3) <= 3);
        Assert.False(N(3) < 3);
    }

    [Fact]
    public void ConcatOfAScalarAListAndAString()
    {
        var (a, b) = (N(1), B(true));
        // Concat builds a list from scalars and spreads a list argument into it, while on a string
        // it joins text, giving a1.
        Assert.Equal(new[] { a, b }, (List<ElixirDataType>)a.Concat(b));
        Assert.Equal(new[] { a, b, a }, (List<ElixirDataType>)a.Concat(L(b, a)));
        Assert.Equal(new[] { b, a }, (List<ElixirDataType>)L(b).Concat(a));
        Assert.Equal("a1", (string)S("a").Concat(a));
    }

    [Fact]
    public void IndexersAddContainsKeyAndClear()
    {
        var list = L(N(1));
        // Reading a missing index gives an empty string value instead of throwing, and writing
        // index 5 on a one-item list adds nothing.
        Assert.Equal("", (string)list[5]);
        list[5] = N(2);
        list.Add(N(3));
        Assert.Equal(new[] { 1d, 3 }, ((List<ElixirDataType>)list).Select(v => (double)v));
        Assert.Equal(3d, (double)list["1"]);
        Assert.True(list.ContainsKey("1"));
        Assert.False(list.ContainsKey("2"));

        var hash = H(("0", N(1)));
        Assert.Equal("", (string)hash["missing"]);
        // On a hash an int index writes key "4", and Add with a single value uses the count as its
        // key, so two entries give "2".
        hash[4] = N(4);
        hash.Add(N(2));
        hash.Add("k", S("v"));
        Assert.Equal(new[] { "0", "4", "2", "k" }, ((Dictionary<string, ElixirDataType>)hash).Keys);
        Assert.True(hash.ContainsKey("4"));
        hash.Clear();
        Assert.Equal(0, hash.length);
    }

    [Fact]
    public void AddToAHashOverwritesTheKeyEqualToItsCount()
    {
        var hash = H(("a", N(1)), ("2", N(2)));
        // Add takes the count, 2, as its key, and since "2" already exists its value is replaced
        // and no key is added.
        hash.Add(N(3));
        Assert.Equal(new[] { "a", "2" }, ((Dictionary<string, ElixirDataType>)hash).Keys);
        Assert.Equal(3d, (double)hash["2"]);
    }

    [Fact]
    public void ToStringOfAHashIsIndentedJson()
    {
        var hash = H(("l", L(N(1), S("a"))), ("n", N(2)), ("s", S("x")), ("b", B(true)));
        // Keys come out in insertion order with a two-space indent, and the line ends are
        // normalized so the check does not depend on the platform's newline.
        Assert.Equal("{\n  \"l\": [\n    1,\n    \"a\"\n  ],\n  \"n\": 2,\n  \"s\": \"x\",\n  \"b\": true\n}",
            hash.ToString().Replace("\r\n", "\n"));
    }
}
