using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.UI
{
    /// <summary>
    /// A row of elements side by side, vertically centred on the row; optionally indented by a
    /// left padding and at least a given width.
    /// </summary>
    public class LineElem
    {
        private readonly List<AtomicElem> mElems = new List<AtomicElem>();
        private readonly float mLeftPadding;
        private readonly float mMinWidth;
        /// <summary>Alignment of the row in the width it is laid out in.</summary>
        internal Align mAlign = Align.CENTER;

        public LineElem()
        {
        }

        public LineElem(PaddingElem leftPadding, float width)
        {
            mLeftPadding = leftPadding.Bounds.X;
            mMinWidth = width;
        }

        /// <summary>
        /// Appends one text element per string.
        /// </summary>
        public void addElems(SpriteFont font, float scale, Color color, params string[] texts)
        {
            foreach (string text in texts)
            {
                mElems.Add(new TextElem(text, font, scale, color));
            }
        }

        public void addElems(params AtomicElem[] elems)
        {
            mElems.AddRange(elems);
        }

        /// <summary>
        /// The last text element of the row, or null.
        /// </summary>
        public TextElem getLastText()
        {
            for (int i = mElems.Count - 1; i >= 0; i--)
            {
                if (mElems[i] is TextElem text)
                {
                    return text;
                }
            }
            return null;
        }

        /// <summary>
        /// Width and height of the row (a negative height pulls the following rows up).
        /// </summary>
        internal Vector2 Bounds
        {
            get
            {
                float width = mLeftPadding;
                float height = 0f;
                for (int i = 0; i < mElems.Count; i++)
                {
                    Vector2 b = mElems[i].Bounds;
                    width += b.X;
                    height = i == 0 ? b.Y : Math.Max(height, b.Y);
                }
                return new Vector2(Math.Max(width, mMinWidth), height);
            }
        }

        /// <summary>
        /// Places the elements in a row whose top-left is topLeft, aligned in parentWidth.
        /// </summary>
        internal void layout(Vector2 topLeft, float parentWidth)
        {
            Vector2 bounds = Bounds;
            float x = topLeft.X + Placement.alignOffset(mAlign, parentWidth - bounds.X) + mLeftPadding;
            foreach (AtomicElem elem in mElems)
            {
                Vector2 b = elem.Bounds;
                elem.setPosInfo(new Vector2(x, topLeft.Y + (bounds.Y - b.Y) / 2f), b.X, mAlign);
                x += b.X;
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            foreach (AtomicElem elem in mElems)
            {
                elem.draw(spriteBatch);
            }
        }
    }

    /// <summary>
    /// The lines of a frame, top to bottom. Texts and elements are appended to the open line
    /// with the current text attributes; a break, a vertical padding, a paragraph or a whole
    /// line closes it. Each vertical padding is a line of its own.
    /// </summary>
    public class LineContainer
    {
        private readonly List<LineElem> mLines = new List<LineElem>();
        private bool mLineOpen;
        private SpriteFont mFont;
        private float mScale = 1f;
        private Color mColor = Color.White;
        private Align mAlign = Align.CENTER;

        public int Count
        {
            get { return mLines.Count; }
        }

        /// <summary>
        /// Font and colour at scale 1; the alignment stays.
        /// </summary>
        public void setTextAttributes(SpriteFont font, Color color)
        {
            setTextAttributes(font, 1f, color, mAlign);
        }

        public void setTextAttributes(SpriteFont font, float scale, Color color)
        {
            setTextAttributes(font, scale, color, mAlign);
        }

        public void setTextAttributes(SpriteFont font, Color color, Align align)
        {
            setTextAttributes(font, 1f, color, align);
        }

        /// <summary>
        /// Attributes of the texts added next; a line takes the alignment current when it opens.
        /// </summary>
        public void setTextAttributes(SpriteFont font, float scale, Color color, Align align)
        {
            mFont = font;
            mScale = scale;
            mColor = color;
            mAlign = align;
        }

        /// <summary>
        /// The first text joins the open line, each further one starts a new line. Returns the
        /// last text element.
        /// </summary>
        public TextElem addText(params string[] texts)
        {
            TextElem elem = null;
            for (int i = 0; i < texts.Length; i++)
            {
                if (i > 0)
                {
                    mLineOpen = false;
                }
                elem = new TextElem(texts[i], mFont, mScale, mColor);
                addElem(elem);
            }
            return elem;
        }

        /// <summary>
        /// Appends an element to the open line.
        /// </summary>
        public void addElem(AtomicElem elem)
        {
            if (!mLineOpen)
            {
                addLine(new LineElem());
                mLineOpen = true;
            }
            mLines[mLines.Count - 1].addElems(elem);
        }

        public void addHorzPadding(float width)
        {
            addElem(new PaddingElem(width, 0f));
        }

        /// <summary>
        /// Closes the open line and adds a line of the given height (negative moves up).
        /// </summary>
        public void addVertPadding(float height)
        {
            LineElem line = new LineElem();
            line.addElems(new PaddingElem(0f, height));
            addLine(line);
        }

        /// <summary>
        /// Closes the open line.
        /// </summary>
        public void addBreak()
        {
            mLineOpen = false;
        }

        /// <summary>
        /// Adds the text word-wrapped to lines of at most width pixels (newlines break too).
        /// </summary>
        public void addParagraph(float width, string text)
        {
            foreach (string part in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in part.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && mFont.MeasureString(longer).X * mScale > width)
                    {
                        addTextLine(line);
                        line = word;
                    }
                    else
                    {
                        line = longer;
                    }
                }
                addTextLine(line.Length == 0 ? " " : line);
            }
        }

        /// <summary>
        /// Closes the open line and adds the given one (it takes the current alignment).
        /// </summary>
        public void addLine(LineElem line)
        {
            insertLine(mLines.Count, line);
        }

        public void insertLine(int index, LineElem line)
        {
            line.mAlign = mAlign;
            mLines.Insert(index, line);
            mLineOpen = false;
        }

        public void deleteLine(int index)
        {
            mLines.RemoveAt(index);
            mLineOpen = false;
        }

        public void deleteLastLine()
        {
            if (mLines.Count > 0)
            {
                deleteLine(mLines.Count - 1);
            }
        }

        public LineElem getLine(int index)
        {
            return mLines[index];
        }

        public void clearLines()
        {
            mLines.Clear();
            mLineOpen = false;
        }

        public void draw(SpriteBatch spriteBatch)
        {
            foreach (LineElem line in mLines)
            {
                line.draw(spriteBatch);
            }
        }

        /// <summary>
        /// Width of the widest line and height down to the lowest line bottom.
        /// </summary>
        internal Vector2 measure()
        {
            float width = 0f, y = 0f, bottom = 0f;
            foreach (LineElem line in mLines)
            {
                Vector2 b = line.Bounds;
                width = Math.Max(width, b.X);
                y += b.Y;
                bottom = Math.Max(bottom, y);
            }
            return new Vector2(width, bottom);
        }

        /// <summary>
        /// Places the lines one below the other from topLeft, each aligned in width.
        /// </summary>
        internal void layout(Vector2 topLeft, float width)
        {
            float y = topLeft.Y;
            foreach (LineElem line in mLines)
            {
                line.layout(new Vector2(topLeft.X, y), width);
                y += line.Bounds.Y;
            }
        }

        private void addTextLine(string text)
        {
            LineElem line = new LineElem();
            line.addElems(new TextElem(text, mFont, mScale, mColor));
            addLine(line);
        }
    }
}
