/*
 * Builds a flowing layout of text boxes from a stream of layout events. A background task writes
 * rows of "Text" events, each row closed by a "return" event, into a shared stream. A
 * one-millisecond UI timer then reads one event per tick: it places each new box to the right of
 * the last one and wraps to a new row on "return". When a box later changes size, the boxes after
 * it in its row are pushed right and later rows are pushed down. Arrow keys that leave one box are
 * handed to the box entered next, and scroll requests from boxes are forwarded as the most
 * recently saved position.
 */
using MParserLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DorraBex;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8604 // Possible null reference argument.

public partial class LinesControl : UserControl
{
    /// <summary>
    /// Written by the task that Run starts and read by the timer handler, which reads Current and
    /// then moves forward one step per tick.
    /// </summary>
    private readonly SharedStream<ElixirHashType> _reader;
    private event EventHandler<System.Drawing.SizeF>? ScrollAdjustementEvent;
    private event EventHandler? SizeGrowEvent;
    private readonly System.Windows.Forms.Timer _timer;
    /// <summary>
    /// Grid shape read by Run: with 3 rows of 2 boxes it writes 3 × (2 + 1) = 9 events.
    /// </summary>
    private int _rowCount;
    private int _boxesPerRow;
    private int _countControls;
    /// <summary>
    /// Height of the tallest box in the row being built; it is added to Y on each return and then
    /// reset to 0.
    /// </summary>
    private float _maxHeight;
    /// <summary>
    /// Top-left corner for the next box; X advances by each box width, and Y advances by the row
    /// height plus 1.
    /// </summary>
    private System.Drawing.PointF _position;
    /// <summary>
    /// Arrow key carried from the box just left to the box entered next; 0 means none.
    /// </summary>
    private Keys _lastNavigationKey;
    /// <summary>
    /// Callers push positions through PositionsStack; TextScrollAdjustementMethod only uses the top
    /// one and discards the rest.
    /// </summary>
    private Stack<System.Drawing.PointF> _positionsStack;
    public int Index { get; set; } = -1;

    public event EventHandler<System.Drawing.SizeF> ScrollAdjustement
    {
        add => ScrollAdjustementEvent += value;
        remove => ScrollAdjustementEvent -= value;
    }
    public event EventHandler SizeGrow
    {
        add => SizeGrowEvent += value;
        remove => SizeGrowEvent -= value;
    }
    public System.Collections.Generic.Stack<System.Drawing.PointF> PositionsStack => _positionsStack;
    public LinesControl()
    {
        TabStop = false;
        TabIndex = 0;
        _countControls = 0;
        InitializeComponent();
        _boxesPerRow = 2;
        _rowCount = 3;
        // _reader, _rowCount and _boxesPerRow must be set before Run, because the task it starts
        // reads them; the task is not awaited.
        _reader = new(1 << 12, 1);
        Run();
        _lastNavigationKey = 0;
        _positionsStack = new();
        _maxHeight = 0;
        _position = new(0, 0);
        // One event per tick spreads box creation over many ticks on the UI thread, so the
        // constructor does not build every box itself.
        _timer = new() { Interval = 1 };
        // If Reset throws EndOfStreamException, the Tick handler is never attached and the timer
        // never starts, so the control stays empty.
        try
        {
            _reader.Reset(1);
            _timer.Tick += _timer_Tick;
            _timer.Start();
        }
        catch (EndOfStreamException)
        {
        }
    }

    private void _timer_Tick(object? sender, EventArgs e)
    {
        try
        {
            // Only the first element of the current entry's second item is read; its "événement"
            // and "type" values choose what to build.
            var current = _reader.Current.Item2[0];
            if (current["événement"] == "control" && current["type"] == "Text")
            {
                Debug.WriteLine("position = " + _position.ToString());
                // Each box is placed absolutely at _position, and TabIndex follows creation order,
                // so Tab walks the boxes row by row.
                TextControl control = new(_reader) { TabStop = true, TabIndex = _countControls, Left = (int)_position.X, Top = (int)_position.Y };
                control.Enter += TextEnterMethod;
                control.Leave += TextLeaveMethod;
                control.ScrollAdjustement += TextScrollAdjustementMethod;
                _countControls++;
                Controls.Add(control);
                // Index is the box's slot in Controls, which holds only boxes, so
                // TextSizeGrowMethod can walk Controls from it and cast each entry to TextControl.
                control.Index = Controls.Count - 1;
                control.SizeChanged += TextSizeGrowMethod;
                if (_maxHeight < control.Height)
                    _maxHeight = control.Height;
                _position = new(_position.X + control.Width, _position.Y);
                // Width only grows: boxes 100 and 120 wide put X at 220, so a control 200 wide
                // becomes 220 wide.
                if (_position.X > Width)
                {
                    Width = (int)_position.X;
                }
            }
            else if (current["événement"] == "control" && current["type"] == "return")
            {
                // The extra 1 leaves a one-pixel gap: with boxes 23 and 30 high, the next row
                // starts 31 below the last one.
                _position = new(0, _position.Y + _maxHeight + 1);
                if (_position.Y > Height)
                {
                    Height = (int)_position.Y;
                }
                _maxHeight = 0;
            }
            _reader.MoveForward(1);
        }
        catch (EndOfStreamException)
        {
            // Reaching the end of the stream stops the timer, so the positions are logged once and
            // no later tick reads the stream.
            foreach (Control i in Controls)
            {
                Debug.WriteLine("Position : " + i.Left.ToString() + "," + i.Top.ToString());
            }
            _timer.Stop();
        }
    }
    /// <summary>
    /// Only Right and Left are saved and cleared on the box; any other key leaves
    /// _lastNavigationKey as it was.
    /// </summary>
    private void TextLeaveMethod(object? sender, EventArgs e)
    {
        if (sender is TextControl control)
        {
            if (control.LastPressedKey == Keys.Right)
            {
                _lastNavigationKey = control.LastPressedKey;
                control.LastPressedKey = 0;
            }
            else if (control.LastPressedKey == Keys.Left)
            {
                _lastNavigationKey = control.LastPressedKey;
                control.LastPressedKey = 0;
            }
        }
    }

    /// <summary>
    /// As in the grid view, the stored key is passed on and cleared, so a later box entered by
    /// mouse or Tab carries no stale key.
    /// </summary>
    private void TextEnterMethod(object? sender, EventArgs e)
    {
        if (sender is TextControl control)
        {
            control.LastPressedKey = _lastNavigationKey;
            _lastNavigationKey = 0;
        }
    }
    private void TextScrollAdjustementMethod(object? sender, System.Drawing.SizeF e)
    {
        // With an empty stack nothing is raised; otherwise only the most recently pushed position
        // is sent, older ones are dropped, and the box's own argument e is ignored.
        if (_positionsStack.Any())
        {
            var pos = _positionsStack.Pop();
            _positionsStack.Clear();
            ScrollAdjustementEvent?.Invoke(sender, new(pos.X, pos.Y));
        }
    }
    /// <summary>
    /// Keeps boxes from overlapping after one resizes. For example, a box at Left 0 that grows to
    /// 120 wide moves a neighbour at Left 100 to Left 120. A box at Top 0 that grows to 40 high
    /// while the next row starts at 24 moves every later box down by 16.
    /// </summary>
    private void TextSizeGrowMethod(object? sender, EventArgs e)
    {
        if (sender is TextControl control)
        {
            var child = control;
            // Walks forward through the box's own row; the first box with a larger Top belongs to
            // the next row and ends the walk.
            for (int i = control.Index + 1; i < Controls.Count; i++)
            {
                if (Controls[i].Top > child.Top)
                    break;
                else
                {
                    // child ends as the last box of the row, so child.Index + 1 starts the next row.
                    if (child.Left + child.Width > Controls[i].Left)
                        Controls[i].Left = child.Left + child.Width;
                    child = (TextControl)Controls[i];
                }
            }
            if (child.Index + 1 < Controls.Count && control.Top + control.Height > Controls[child.Index + 1].Top)
            {
                // The following rows all move down by the same amount, so each keeps its boxes
                // side by side.
                var shift = control.Top + control.Height - Controls[child.Index + 1].Top;
                for (int i = child.Index + 1; i < Controls.Count; i++)
                {
                    Controls[i].Top += shift;
                    // When this loop runs, it leaves control as the last box, so the Height check
                    // below measures the bottom of the whole layout.
                    control = (TextControl)Controls[i];
                }
            }
            // The control only grows here, and SizeGrow is raised only when it actually grew.
            if (child.Left + child.Width > Width
                || control.Top + control.Height > Height)
            {
                if (child.Left + child.Width > Width)
                    Width = child.Left + child.Width;
                if (control.Top + control.Height > Height)
                    Height = control.Top + control.Height;
                SizeGrowEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }
    /// <summary>
    /// Writes events in the order the timer consumes them: each row's Text events, then that row's
    /// return, and FinalizeWrite after all rows.
    /// </summary>
    private Task Run()
    => Task.Run(() =>
    {
        for (int i = 0; i < _rowCount; i++)
        {
            for (int j = 0; j < _boxesPerRow; j++)
            {
                _reader.Write(new(new()
                    {
                        { "événement", "control" },
                        { "type", "Text" },
                        { "action", "insert" },
                    }));
            }
            _reader.Write(new(new()
                {
                    { "événement", "control" },
                    { "type", "return" },
                    { "action", "insert" },
                }));
        }
        _reader.FinalizeWrite();
    });
}
