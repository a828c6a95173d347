/*
 * Measures characters of one font with TextRenderer, caches a CharacterFont per character in a
 * Hashtable, and sums the cached entries to size whole strings. InitializeSizeFont must run once
 * before any lookup: it fills codes 0 to 255 and 9642, and Hashtable.Add throws on a key already
 * present.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DorraBex
{
    public class CharacterFontBuilder
    {
        private Font _font;
        private int _fontHeight;
        private Hashtable _sizeFont;

        public CharacterFontBuilder (Font font)
        {
            _font = font;
            _sizeFont = new Hashtable();
        }

        /// <summary>
        /// The width is half the width of the character drawn twice. sizeOne and sizeExtra are
        /// measured alike, so extraWidth equals extraSize and they cancel. Example: single 10 and
        /// double 16 give width 8 and extraSpace (8-10)&gt;&gt;1, which is -1.
        /// </summary>
        protected void ComputeSize(int i){
            var flags = TextFormatFlags.NoPadding | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PrefixOnly | TextFormatFlags.SingleLine;
            var sizeOne = TextRenderer.MeasureText(((char)i).ToString(), _font, new Size(1,1), flags);
            var sizeTwo = TextRenderer.MeasureText(((char)i).ToString() + ((char)i).ToString(), _font, new Size(1,1), flags);
            var sizeExtra = TextRenderer.MeasureText(((char)i).ToString(), _font, new Size(1,1), flags);
            var auxSize = new Size(sizeTwo.Width-sizeExtra.Width,sizeExtra.Height);
            int extraSize = sizeOne.Width - auxSize.Width;
            int extraSpace;
            int extraWidth = sizeExtra.Width - auxSize.Width ;
            int width = sizeTwo.Width - extraWidth + extraSize;
            width = width >> 1;
            extraSpace = ((width-sizeExtra.Width) >>1);
            var size = new Size(width, sizeExtra.Height+1);
            // Space gets a fixed width of 7.8, and both space and code 9642 get no extra space.
            if(i == 32){
                _sizeFont.Add((char)i,new CharacterFont(0f,new SizeF(7.8f,size.Height)));
            }
            else if(i == 9642){
                _sizeFont.Add((char)i,new CharacterFont(0,size));
            }
            else
                _sizeFont.Add((char)i,new CharacterFont(extraSpace,size));
            _fontHeight=Math.Max(size.Height,_fontHeight);
        }
        public void InitializeSizeFont(){
            _fontHeight=0;
            for (int i = 0; i < 256; i++)
            {
                ComputeSize(i);
            }
            ComputeSize(9642);
        }

        /// <summary>
        /// A single character returns its cached size with extra space 20. Longer strings add the
        /// widths and extra spaces, keep the tallest height and add 9. For example, widths 8 and 7,
        /// heights 15 and 16, and extras -1 and 0 give 15 by 16 and 8. An uncached character reads
        /// as null, and that failure, like any other, becomes CharacterNotFoundException.
        /// </summary>
        public CharacterFont CalculateSize(string s) {
            try{
                if(s.Length==1)
                {
                    var characterSize = (CharacterFont) _sizeFont[s[0]]!;
                    return new CharacterFont(20,characterSize.size);
                }
                SizeF size = new Size(0,0);
                float extraSpace = 0;
                foreach (var item in s) {
                    CharacterFont characterSize = (CharacterFont) _sizeFont[item]!;
                    extraSpace+=characterSize.extraSpace;
                    size.Height = Math.Max(size.Height,characterSize.size.Height);
                    size.Width += characterSize.size.Width;
                }

                return new CharacterFont(extraSpace + 9,size);
            }catch(Exception){
                throw new CharacterNotFoundException("Un caractère est manquant");
            }
        }
    }
}
