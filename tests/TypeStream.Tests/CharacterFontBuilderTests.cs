/*
 * Builds a character measurer for one font and checks its sizes: a string's width is the sum of
 * its characters' widths, its height is the tallest of them, and any character outside 0 to 255
 * other than the marker throws.
 */
using DorraBex;
using Xunit;

namespace TypeStream.Tests;

public class CharacterFontBuilderTests
{
    [Fact]
    public void MeasuresCharacters0To255AndTheMarkerAndRefusesAnyOther()
    {
        using var font = new Font("Bodoni MT", 20);
        var builder = new CharacterFontBuilder(font);
        builder.InitializeSizeFont();

        var (a, b) = (builder.CalculateSize("a"), builder.CalculateSize("b"));
        Assert.Equal(20, a.extraSpace);
        Assert.True(a.size.Width > 0 && a.size.Height > 0);
        Assert.True(builder.CalculateSize("▪").size.Width > 0);
        Assert.Equal(7.8f, builder.CalculateSize("  ").size.Width / 2, 3);
        Assert.True(builder.CalculateSize("\u00ff").size.Height > 0);

        var ab = builder.CalculateSize("ab");
        Assert.Equal(a.size.Width + b.size.Width, ab.size.Width, 3);
        Assert.Equal(Math.Max(a.size.Height, b.size.Height), ab.size.Height);

        // A string that mixes a known character with an unknown one still throws, so one bad
        // character fails the whole measure.
        Assert.Throws<CharacterNotFoundException>(() => builder.CalculateSize("€"));
        Assert.Throws<CharacterNotFoundException>(() => builder.CalculateSize("a€"));
    }
}
