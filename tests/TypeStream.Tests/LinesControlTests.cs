/*
 * Hosts a LinesControl in a scrolling window and checks its starting layout of six boxes in three
 * rows of two. It then checks how a box that grows by typing moves the other boxes and enlarges
 * the control.
 */
using DorraBex;
using Xunit;
using static TypeStream.Tests.Window;

namespace TypeStream.Tests;

public class LinesControlTests
{
    [Fact]
    public void LaysOutThreeRowsOfTwoAndAGrownBoxPushesTheBoxesAfterIt()
    {
        using var form = new Form { ClientSize = new Size(900, 600), AutoScroll = true };
        var lines = new LinesControl();
        var grown = 0;
        lines.SizeGrow += (s, e) => grown++;
        form.Controls.Add(lines);
        form.Show();
        // Waiting until the timer is off lets the first layout finish before the boxes are grouped
        // by their Top.
        Pump(() => !Get<System.Windows.Forms.Timer>(lines, "_timer").Enabled);

        var boxes = lines.Controls.Cast<TextControl>().ToList();
        var rows = boxes.GroupBy(b => b.Top).ToList();
        Assert.Equal(new[] { 2, 2, 2 }, rows.Select(r => r.Count()));
        Assert.True(rows[1].Key > rows[0].Max(b => b.Bottom) && rows[2].Key > rows[1].Max(b => b.Bottom));

        boxes[0].Focus();
        Pump(() => Offset(boxes[0]) == 0);
        var before = boxes.Select(b => b.Location).ToList();
        // Wider than any row of random text, and taller than any box by 31 lines.
        Type(boxes[0], new string('W', 40) + string.Concat(Enumerable.Repeat("x\r", 31)));
        // Lets pending layout work run before positions are compared.
        Application.DoEvents();

        Assert.Equal(boxes[0].Right, boxes[1].Left);
        Assert.Equal(before[1].Y, boxes[1].Top);
        // The box beside the grown one only moves to its right edge, while every box in the later
        // rows moves down by the same shift with its X unchanged.
        var shift = boxes[2].Top - before[2].Y;
        Assert.True(shift > 0);
        Assert.All(boxes.Skip(2).Zip(before.Skip(2), (b, p) => b.Location - new Size(p)), d => Assert.Equal(new Point(0, shift), d));
        Assert.True(grown > 0 && lines.Width >= boxes[1].Right && lines.Height >= boxes.Max(b => b.Bottom));

        // The last box grows too, with nothing after it.
        boxes[5].Focus();
        Pump(() => Offset(boxes[5]) == 0);
        Type(boxes[5], new string('W', 40) + "\r");
        Assert.True(lines.Width >= boxes[5].Right);
    }
}
