/*
 * Builds a grid of text boxes in a table layout from the same kind of event stream. A background
 * task writes rows of "Text" events, each row closed by "return", and the constructor reads the
 * stream to the end at once. Each box goes into the next column cell of the current row, and
 * "return" starts a new row. The control's size is then set from the widest row and the tallest
 * box. Arrow keys that leave a box are handed to the box entered next, and box scroll requests
 * forward the last saved position.
 */
using MParserLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DorraBex;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8604 // Possible null reference argument.

public partial class VellarixControl : TableLayoutPanel
{
    private readonly SharedStream<ElixirHashType> _reader;
    private event EventHandler<System.Drawing.SizeF>? ScrollAdjustementEvent;
    private int _rowCount;
    private int _boxesPerRow;
    private int _countControls;
    /// <summary>
    /// Height of the tallest box in any row; it is never reset between rows.
    /// </summary>
    private float _maxHeight;
    /// <summary>
    /// _totalWidth sums the box widths of the row being built; _maxWidth keeps the largest such
    /// sum, taken at each return.
    /// </summary>
    private float _totalWidth;
    private float _maxWidth;
    /// <summary>
    /// Table cell for the next box: X is the column and Y is the row.
    /// </summary>
    private Point _position;
    private Keys _lastNavigationKey;
    private Stack<System.Drawing.PointF> _positionsStack;

    public event EventHandler<System.Drawing.SizeF> ScrollAdjustement
    {
        add => ScrollAdjustementEvent += value;
        remove => ScrollAdjustementEvent -= value;
    }

    public Stack<System.Drawing.PointF> PositionsStack => _positionsStack;
    public VellarixControl()
    {
        TabStop = false;
        TabIndex = 0;
        // InitializeComponent then sets AutoSize to true, so that is the value in effect
        // afterwards.
        AutoSize = false;
        _countControls = 0;
        InitializeComponent();
        // Grid size for the generated events: rows of text boxes, each row followed by one
        // "return" event, so 1 × (2 + 1) = 3 events.
        _boxesPerRow = 2;
        _rowCount = 1;
        _reader = new(1 << 12, 1);
        // Must come after the grid counts and _reader are set, because the task it starts reads
        // them; the task is not awaited.
        Run();
        _lastNavigationKey = 0;
        _positionsStack = new();
        _maxHeight = 0;
        _totalWidth = 0;
        _maxWidth = 0;
        _position = new(0, 0);
        // If Reset throws EndOfStreamException, layout and sizing are both skipped and the
        // designer size stays.
        try
        {
            _reader.Reset(1);
            InitializeLayout();
            // Example: boxes 100 and 120 wide and 23 and 30 high give Width 220 and Height 30,
            // because Height is one box height, not a sum over rows.
            Width = (int)_maxWidth;
            Height = (int)_maxHeight;
        }
        catch (EndOfStreamException)
        {
        }
    }

    private void InitializeLayout()
    {
        try
        {
            // Reads until the stream throws EndOfStreamException, which the catch below treats as
            // the normal end.
            while (true)
            {
                var current = _reader.Current.Item2[0];
                if (current["événement"] == "control" && current["type"] == "Text")
                {
                    Debug.WriteLine("position = " + _position.ToString());
                    TextControl control = new(_reader) { TabStop = true, TabIndex = _countControls };
                    control.Enter += TextEnterMethod;
                    control.Leave += TextLeaveMethod;
                    control.SizeChanged += TextSizeChangedMethod;
                    control.ScrollAdjustement += TextScrollAdjustementMethod;
                    _countControls++;
                    _totalWidth += control.Width;
                    if (_maxHeight < control.Height)
                        _maxHeight = control.Height;
                    // One AutoSize column style is added for every box placed.
                    ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    // Boxes are placed by cell (column, row), and the table works out their pixel
                    // positions.
                    Controls.Add(control, _position.X, _position.Y);
                    control.Index = Controls.Count - 1;
                    _position = new(_position.X + 1, _position.Y);
                }
                else if (current["événement"] == "control" && current["type"] == "return")
                {
                    RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    // Layout runs once for each finished row.
                    PerformLayout();
                    _position = new(0, _position.Y + 1);
                    // A row's width counts only at its return, so boxes after the last return
                    // never reach _maxWidth.
                    if (_maxWidth < _totalWidth)
                        _maxWidth = _totalWidth;
                    _totalWidth = 0;
                }
                _reader.MoveForward(1);
            }   
        }
        catch (EndOfStreamException)
        {
        }
    }
    private void TextSizeChangedMethod(object? sender, EventArgs e)
    {
    }

    private void TextLeaveMethod(object? sender, EventArgs e)
    {
        if (sender is TextControl control)
        {
            // Up and Down are saved as well, for moving between rows; any other key leaves the
            // saved key as it was.
            if (control.LastPressedKey == Keys.Right || control.LastPressedKey == Keys.Down)
            {
                _lastNavigationKey = control.LastPressedKey;
                control.LastPressedKey = 0;
            }
            else if (control.LastPressedKey == Keys.Left || control.LastPressedKey == Keys.Up)
            {
                _lastNavigationKey = control.LastPressedKey;
                control.LastPressedKey = 0;
            }
        }
    }

    /// <summary>
    /// Hands on the saved key and clears it, so a box later entered by mouse or Tab gets 0.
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
        // With an empty stack nothing is raised; otherwise the top position is logged and sent,
        // and the rest of the stack is dropped.
        if (_positionsStack.Any())
        {
            var pos = _positionsStack.Pop();
            Debug.WriteLine("PositionsStack : " + pos.X.ToString() + "," + pos.Y.ToString());
            _positionsStack.Clear();
            ScrollAdjustementEvent?.Invoke(sender, new(pos.X, pos.Y));
        }
    }
    /// <summary>
    /// Writes each row's Text events, then that row's return, and calls FinalizeWrite after all
    /// rows; InitializeLayout reads them in this order.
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
