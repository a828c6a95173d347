/*
 * Holds the measured size of a character or string and an extra spacing value.
 */
using System.Drawing;

namespace DorraBex
{
    public class CharacterFont{
        public float extraSpace;
        public SizeF size;

        public CharacterFont(float extraSpace, SizeF size)
        {
            this.extraSpace = extraSpace;
            this.size = size;
        }
    }
}
