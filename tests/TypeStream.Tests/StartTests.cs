/*
 * Opens the main window and checks that it holds two boxes, each with 1 to 30 lines of exactly 30
 * printable ASCII characters. It also checks that the vertical bar is on exactly when the grid is
 * at least as tall as the view.
 */
using Xunit;

namespace TypeStream.Tests;

public class StartTests
{
    [Fact]
    public void TheWindowOpensWithTwoBoxesOfRandomLinesAndTheBarsSetForTheInnerSize()
    {
        using var form = Window.Open();
        var boxes = Window.Boxes(form);
        Assert.Equal(2, boxes.Count);
        foreach (var box in boxes)
        {
            var lines = Window.Lines(box).Select(l => l.Replace("▪", "")).ToArray();
            Assert.InRange(lines.Length, 1, 30);
            Assert.All(lines, l => Assert.Matches("^[ -~]{30}$", l));
        }
        var grid = Window.Find<DorraBex.VellarixControl>(form);
        var panel = Window.Find<TypeStreamControl>(form);
        var bar = Window.Find<VScrollBar>(panel);
        Assert.Equal(grid.Height >= panel.Height - Window.Find<HScrollBar>(panel).Height, bar.Enabled);
    }
}
