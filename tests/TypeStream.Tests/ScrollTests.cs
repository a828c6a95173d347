/*
 * Drives the main window's scrolling panel through its wheel handler, its two bars, the Ctrl key
 * and a window resize, after first making the grid taller than the view. Expected offsets come
 * from the program's own bar-value converter, called by reflection, so each check compares the
 * grid's Top or Left with the bar's current value instead of a fixed number. Each test opens its
 * own window and disposes of it afterwards.
 */
using DorraBex;
using Xunit;
using static TypeStream.Tests.Window;

namespace TypeStream.Tests;

/// <summary>
/// La vue de TypeStreamControl : molette, Ctrl + molette, barres, suivi du point d'insertion et
/// redimensionnement.
/// </summary>
public class ScrollTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh window.
    /// </summary>
    readonly Form1 _form = Open();

    public void Dispose() => _form.Dispose();

    TypeStreamControl Panel => Find<TypeStreamControl>(_form);
    VellarixControl Grid => Find<VellarixControl>(_form);
    VScrollBar Bar => Find<VScrollBar>(Panel);
    HScrollBar HBar => Find<HScrollBar>(Panel);
    /// <summary>
    /// Height left for the grid once the horizontal bar's height is taken off the panel.
    /// </summary>
    int PanelHeight => Panel.Height - HBar.Height;

    /// <summary>Top, or Left, that the program gives for a bar value.</summary>
    int ViewFor(ScrollBar bar, int value) => -(int)typeof(TypeStreamControl).Assembly.GetType("TypeStream.UsingScrollBarsConverter")
        .GetMethod("ConvertFromValue").Invoke(null, bar == Bar
            ? new object[] { PanelHeight, Grid.Height, value, bar.LargeChange }
            : new object[] { Panel.Width - Bar.Width, Grid.Width, value, bar.LargeChange });

    /// <summary>Types 25 short lines in the first box, so the grid is taller than the view.</summary>
    TextControl MakeTall()
    {
        var box = Boxes(_form)[0];
        for (int i = 0; i < 25; i++)
        {
            Type(box, "x\r");
            // Settling after each line lets the size change and the marker tracking run before the
            // next key.
            Settle();
        }
        return box;
    }

    void Wheel(int delta)
    {
        // A delta of 120 is one wheel notch, and its sign gives the direction.
        Call(Panel, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
        Settle();
    }

    /// <summary>Lets the layout and the calls that the size changes post run.</summary>
    static void Settle()
    {
        for (int i = 0; i < 10; i++) Application.DoEvents();
    }

    [Fact]
    public void TheViewFollowsTheMarkerBelowTheVisiblePart()
    {
        var box = MakeTall();
        // The marker's line starts at the box Top plus the heights of the lines above it.
        var markerTop = box.Top + (int)Get<SizeF[]>(box, "_lengths").Take(Line(box)).Sum(l => l.Height);
        Assert.True(Grid.Top < 0);
        Assert.InRange(Grid.Top + markerTop, 0, PanelHeight);
    }

    [Fact]
    public void TheWheelAloneScrollsTheViewBothWays()
    {
        MakeTall();
        // The test treats the bar's range as 100, so the highest value the thumb reaches is 100
        // minus LargeChange.
        var (start, step, end) = (Bar.Value, Bar.SmallChange, 100 - Bar.LargeChange);
        Wheel(120);
        Assert.Equal(Math.Max(0, start - step), Bar.Value);
        Assert.Equal(ViewFor(Bar, Bar.Value), Grid.Top);
        Wheel(-120);
        // One notch up from start, clamped at 0, then one notch down, clamped at end. For example,
        // start 0 stays at 0 and then becomes step.
        Assert.Equal(Math.Min(end, Math.Max(0, start - step) + step), Bar.Value);
        Assert.Equal(ViewFor(Bar, Bar.Value), Grid.Top);
    }

    [Fact]
    public void DraggingEitherBarMovesTheView()
    {
        MakeTall();
        Call(Bar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbTrack, 10));
        Assert.Equal(ViewFor(Bar, 10), Grid.Top);
        // The two boxes are wider than the view.
        Assert.True(HBar.Enabled);
        Call(HBar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbTrack, 30));
        Assert.Equal(ViewFor(HBar, 30), Grid.Left);
    }

    [Fact]
    public void CtrlWheelZoomsEveryBoxAndTheOffsetStaysWithinTheBar()
    {
        MakeTall();
        var top = Grid.Top;
        Ctrl(true);
        try
        {
            Wheel(120);
            Assert.Equal(top, Grid.Top);
            for (int i = 0; i < 4; i++) Wheel(-120);
        }
        finally
        {
            Ctrl(false);
        }
        foreach (var box in Boxes(_form))
        {
            // One notch up and four down make three notches down in net, and after them every box
            // is expected at 0.7.
            Assert.Equal(0.7f, Get<float>(box, "_zoomFactor"), 3);
            Assert.Equal((int)(Get<SizeF[]>(box, "_lengths").Max(l => l.Width) * Get<float>(box, "_zoomFactor")), box.Width);
        }
        // Zooming out shrinks the grid, so its Top may be pulled up to the lowest offset that
        // still fills the view, or set to 0 once the bar is off.
        Assert.Equal(Bar.Enabled ? Math.Max(top, -(Grid.Height - PanelHeight)) : 0, Grid.Top);
        Assert.InRange(Bar.Value, 0, 100 - Bar.LargeChange);

        // Ten notches more go no lower than 0.1.
        Ctrl(true);
        try
        {
            for (int i = 0; i < 10; i++) Wheel(-120);
        }
        finally
        {
            Ctrl(false);
        }
        Assert.All(Boxes(_form), box => Assert.Equal(0.1f, Get<float>(box, "_zoomFactor"), 3));
    }

    [Fact]
    public void ResizingTheWindowReturnsTheViewToTheOrigin()
    {
        MakeTall();
        Assert.True(Grid.Top < 0);
        _form.Height += 40;
        // Pump waits for the view to return to the origin, because the resize does not move it at
        // once.
        Pump(() => Grid.Top == 0);
        Assert.Equal((0, 0, 0), (Grid.Left, Bar.Value, HBar.Value));
    }
}
