using System.Drawing.Imaging;
using DorraBex;
using Xunit;
using static TypeStream.Tests.Window;

namespace TypeStream.Tests;

/// <summary>
/// Les zones de texte de la fenêtre, menées par les méthodes que Windows Forms appelle.
/// </summary>
public class GridTests
{
    [Fact]
    public void AClickPutsTheMarkerAtTheClickedCharacterAlsoOnTheMarkersLineAndPastItsEnd()
    {
        using var form = Open();
        var (first, second) = (Boxes(form)[0], Boxes(form)[1]);
        var line = Lines(first)[0].Substring(1);

        Call(first, "OnMouseDown", At(first, 0, 10));
        Assert.Equal((0, 9), (Line(first), Offset(first)));
        Assert.Equal(line.Insert(9, "▪"), Lines(first)[0]);

        // Past the end of the marker's line, on its second row.
        Call(first, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2000, (int)(Get<Font>(first, "_font").GetHeight() * 1.5), 0));
        Assert.Equal(30, Offset(first));
        Type(first, "Z");
        Assert.Equal(line + "Z▪", Lines(first)[0]);

        // A click in the other box moves the marker there; the first box drops its own.
        var other = Lines(second)[0];
        Call(second, "OnMouseDown", At(second, 0, 3));
        Pump(() => second.Focused);
        Assert.Equal(other.Insert(3, "▪"), Lines(second)[0]);
        Assert.Equal((line + "Z", (int?)null), (Lines(first)[0], Offset(first)));

        // In a zoomed box the click lands on the character drawn under it.
        first.Zoom(2f);
        var zoomed = At(first, 0, 5);
        Call(first, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, zoomed.X * 2, zoomed.Y * 2, 0));
        Assert.Equal((0, 5), (Line(first), Offset(first)));
    }

    [Fact]
    public void ARealClickInABoxWithoutMarkerPutsItAtTheClickedCharacterOfALowerLine()
    {
        using var form = Open();
        var (first, second) = (Boxes(form)[0], Boxes(form)[1]);
        // A first line of 30 characters, which wraps once a marker is added to it.
        second.Focus();
        Pump(() => Offset(second) == 0);
        Type(second, new string('x', 30) + "\r");
        first.Focus();
        Pump(() => Offset(second) == null);

        // The press goes through the display, which focuses the box before OnMouseDown; the
        // pointer then goes back over the window, where the keys of the other tests go.
        var at = second.PointToScreen(At(second, 1, 3).Location);
        System.Diagnostics.Process.Start("xdotool", $"mousemove {at.X} {at.Y} click 1 mousemove restore").WaitForExit();
        Pump(() => Offset(second) != null);
        Assert.Equal((1, 3), (Line(second), Offset(second)));
    }

    [Fact]
    public void HoveringABoxWithoutMarkerDrawsTheBarUnderTheMouse()
    {
        using var form = Open();
        var (first, second) = (Boxes(form)[0], Boxes(form)[1]);
        second.Focus();
        Pump(() => Offset(second) == 0);
        Key(second, Keys.Right);
        Type(second, "\r");
        first.Focus();
        Pump(() => Offset(second) == null);

        var at = At(second, 1, 0);
        Call(second, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 1, at.Y, 0));
        Assert.Equal(new Point(1, (int)Get<SizeF[]>(second, "_lengths")[0].Height), Get<Point?>(second, "_caret"));
        Call(second, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 1, 5000, 0));
        Assert.Null(Get<Point?>(second, "_caret"));
    }

    [Fact]
    public void TypingBackspaceAndEnterEditAtTheMarker()
    {
        using var form = Open();
        var box = Boxes(form)[0];
        var lines = Lines(box).Select(l => l.Replace("▪", "")).ToList();

        Type(box, "ab\b");
        Assert.Equal("a▪" + lines[0], Lines(box)[0]);
        Assert.Same(Get<Style>(box, "_defaultStyle"), box.Styles[0][0]);
        Type(box, "\r");
        Assert.Equal(new[] { "a", "▪" + lines[0] }, Lines(box).Take(2));
        Assert.Equal((1, 0), (Line(box), Offset(box)));

        // Each line is drawn from a cached image that matches what it now holds.
        foreach (var image in Get<Dictionary<int, Bitmap>>(box, "_imageCache"))
        {
            using var fresh = new Bitmap(image.Value.Width, image.Value.Height);
            using (var g = Graphics.FromImage(fresh)) Call(box, "DrawLine", g, image.Key, new PointF(0, 0));
            Assert.Equal(Pixels(fresh), Pixels(image.Value));
        }

        Type(box, "\b");
        Assert.Equal(lines.ToArray(), Lines(box).Select(l => l.Replace("▪", "")).Select((l, i) => i == 0 ? l.Substring(1) : l).ToArray());
        Assert.Equal((0, 1), (Line(box), Offset(box)));

        // The box releases what it draws with.
        box.Dispose();
    }

    static byte[] Pixels(Bitmap bitmap)
    {
        var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var bytes = new byte[data.Stride * data.Height];
        System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
        bitmap.UnlockBits(data);
        return bytes;
    }

    [Fact]
    public void ArrowsMoveTheMarkerAndAtTheEdgeTheFocusGoesToTheOtherBox()
    {
        using var form = Open();
        var (first, second) = (Boxes(form)[0], Boxes(form)[1]);
        var last = Lines(first).Length - 1;

        Key(first, Keys.Right);
        Assert.Equal((0, 1), (Line(first), Offset(first)));
        Key(first, Keys.Left);
        Assert.Equal(0, Offset(first));
        for (int i = 0; i < last; i++) Key(first, Keys.Down);
        Assert.Equal(last, Line(first));

        Key(first, Keys.Down);
        Pump(() => second.Focused);
        Assert.Equal((0, 0), (Line(second), Offset(second)));
        Assert.Null(Offset(first));
        Assert.DoesNotContain(Lines(first), l => l.Contains("▪"));

        Key(second, Keys.Up);
        Pump(() => first.Focused);
        Assert.Equal((last, Lines(first)[last].Length - 1), (Line(first), Offset(first)));

        Key(first, Keys.Tab);
        Pump(() => second.Focused);
        Assert.Equal((0, 0), (Line(second), Offset(second)));
    }
}
