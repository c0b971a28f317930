/*
 * Draws a property text into a rectangle in the font each subclass picks: Arial bold 10, regular 8
 * or italic 8. When the text does not fit, it is cut to at most two lines and ended with an
 * ellipsis. The cut text and its height are worked out on the first Draw and cached, so later
 * calls reuse them even with a different rectangle or graphics.
 */
using System.Drawing;

namespace ObjectBrowser
{
    public abstract class PropertyData
    {
        private static readonly Brush _BLACK_BRUSH = new SolidBrush(Color.Black);
        private static readonly StringFormat _STRINGFORMAT = new StringFormat();
        private const int _MAXIMUM_DRAWN_LINES = 2;
        private const string _delimiterString = "...";

        private string _measuredText = null;
        private float _textHeight = 0f;

        protected abstract Font UsedFont { get; }

        private bool TextIsMeasured { get { return !(_measuredText == null); } }

        private readonly string _text = "";
        public string Text
        {
            get { return _text; }
        }

        public PropertyData(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Draws the content of this instance on the specified graphics.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="textRect"></param>
        public float Draw(Graphics g, RectangleF textRect)
        {
            // The returned height is the one measured on the first call.
            if (TextIsMeasured == false)
                measureText(g, textRect.Size);

            g.DrawString(_measuredText, UsedFont, _BLACK_BRUSH, textRect, _STRINGFORMAT);
            return _textHeight;
        }

        private void measureText(Graphics g, SizeF size)
        {
            _measuredText = _text;
            int charFit = 0;
            int lineFit = 0;
            bool tooMuchLinesNeeded = true, textMinimized = false;

            // Drops one trailing character per pass and measures again, until MeasureString
            // reports at most two lines for the given size.
            while (tooMuchLinesNeeded)
            {
                _textHeight = g.MeasureString(_measuredText, UsedFont, size, _STRINGFORMAT, out charFit, out lineFit).Height;
                if (tooMuchLinesNeeded = (lineFit > _MAXIMUM_DRAWN_LINES))
                {
                    textMinimized = true;
                    // remove last char of text will reduce the needed lines, and converges across calculation to desired result
                    _measuredText = _measuredText.Remove(_measuredText.Length - 1, 1);
                }
            }
            if (textMinimized)
            {
                // The last three kept characters are swapped for "...", so the length stays that
                // of the fitting text; 40 fitting characters become 37 plus the ellipsis.
                // _textHeight keeps the value measured before this swap.
                _measuredText = _measuredText.Remove(_measuredText.Length - _delimiterString.Length, _delimiterString.Length);
                _measuredText += _delimiterString;
            }
        }
    }

    public class MajorPropertyData : PropertyData
    {
        private static readonly Font _BOLD_FONT = new Font("Arial", 10, FontStyle.Bold);
        public MajorPropertyData(string text) : base(text) { }

        protected override Font UsedFont { get { return _BOLD_FONT; } }
    }

    public class MinorPropertyData : PropertyData
    {
        private static readonly Font _REGULAR_FONT = new Font("Arial", 8, FontStyle.Regular);
        public MinorPropertyData(string text) : base(text) { }

        protected override Font UsedFont { get { return _REGULAR_FONT; } }
    }

    public class RemarkPropertyData : PropertyData
    {
        private static readonly Font _ITALIC_FONT = new Font("Arial", 8, FontStyle.Italic);
        public RemarkPropertyData(string text) : base(text) { }

        protected override Font UsedFont { get { return _ITALIC_FONT; } }
    }
}
