/*
 * Draws text runs with a red 20-point font and advances a caller-held position by the width a
 * CharacterFontBuilder measures, so repeated Draw calls place runs left to right on one line. The
 * instance owns its brush and font until Dispose.
 */
using System.Drawing;
using System.Drawing.Text;
using DorraBex;

namespace TypeStream
{
	public class Style : IDisposable
	{
        /// <summary>
        /// Constructor
        /// </summary>
        public Style()
        {
			_foreColor = System.Drawing.Color.Red;
			_brush = new System.Drawing.SolidBrush(_foreColor);
            _font = new System.Drawing.Font("Bodoni MT", 20);
        }
        /// <summary>
        /// Background
        /// </summary>
        public System.Drawing.Color BackColor { get => _backColor; set => _backColor = value; }
        /// <summary>
        /// Foreground
        /// </summary>
        public System.Drawing.Color ForeColor { get => _foreColor;

            set
            {
                // The brush is rebuilt so that later Draw calls use the new color, and the old one
                // is disposed to release its GDI handle.
                _foreColor = value;
                // delete old brush
                _brush.Dispose();
                // create a new brush
                _brush = new System.Drawing.SolidBrush(_foreColor);
            }
        }

        virtual public void Draw(Graphics g, string text, CharacterFontBuilder fontBuilder, ref PointF position)
        {
            g.DrawString(text, _font, _brush, position);

            // The advance comes from the builder, not from DrawString: a width of 40 plus extra
            // space 2 moves X from 10 to 52, and Y is unchanged.
            var res = fontBuilder.CalculateSize(text);

            position = new PointF(position.X + res.size.Width + res.extraSpace, position.Y);
        }
        
        public void Dispose()
        {
            if (_brush != null)
            {
                _brush.Dispose();
            }
            if (_font != null)
            {
                _font.Dispose();
            }
        }

        /// <summary>
        /// Stored and returned only; Draw does not paint the background.
        /// </summary>
        System.Drawing.Color _backColor;
        System.Drawing.Color _foreColor;
        System.Drawing.Brush _brush;
        System.Drawing.Font _font;

    }
}
