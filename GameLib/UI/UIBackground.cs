using System;
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.UI
{
    /// <summary>
    /// A panel behind a frame: an image drawn as a nine-slice (its corners keep their size, the
    /// borders and the middle stretch), or a plain coloured rectangle. The border sizes are also
    /// the space a frame leaves between the panel's edge and its content.
    /// </summary>
    public class UIBackground : AlphaAnimationTarget
    {
        private static Texture2D sWhitePixel;
        /// <summary>Null for a plain coloured panel.</summary>
        private readonly Texture2D mTexture;
        private readonly Color mColor;
        private Rectangle mDestination;
        internal readonly int mLeft, mTop, mRight, mBottom;

        /// <summary>
        /// An image with borders of the given sizes (in image and screen pixels).
        /// </summary>
        public UIBackground(string asset, Color color, float alpha, int left, int top, int right, int bottom,
                            ContentManager content)
        {
            mTexture = content.Load<Texture2D>(asset);
            mColor = color;
            Alpha = alpha;
            mLeft = left;
            mTop = top;
            mRight = right;
            mBottom = bottom;
        }

        /// <summary>
        /// An image stretched over the whole destination.
        /// </summary>
        public UIBackground(string asset, Color color, float alpha, ContentManager content)
            : this(asset, color, alpha, 0, 0, 0, 0, content)
        {
        }

        /// <summary>
        /// A plain panel of the colour (its alpha included) with the given border on each side.
        /// </summary>
        public UIBackground(Color color, int border, ContentManager content)
        {
            mColor = color;
            Alpha = 1f;
            mLeft = mTop = mRight = mBottom = border;
        }

        public float Alpha { get; set; }

        public Rectangle Destination
        {
            get { return mDestination; }
        }

        public void setDestination(Vector2 pos, Vector2 size)
        {
            mDestination = new Rectangle((int)Math.Round(pos.X), (int)Math.Round(pos.Y),
                                         (int)Math.Round(size.X), (int)Math.Round(size.Y));
        }

        public void draw(SpriteBatch spriteBatch)
        {
            Color color = Placement.withAlpha(mColor, Alpha);
            Rectangle d = mDestination;
            if (color.A == 0 || d.Width <= 0 || d.Height <= 0)
            {
                return;
            }
            if (mTexture == null)
            {
                if (sWhitePixel == null || sWhitePixel.IsDisposed)
                {
                    sWhitePixel = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                    sWhitePixel.SetData(new[] { Color.White });
                }
                spriteBatch.Draw(sWhitePixel, d, color);
                return;
            }
            int tw = mTexture.Width, th = mTexture.Height;
            int sl = Math.Min(mLeft, tw / 2), sr = Math.Min(mRight, tw / 2);
            int st = Math.Min(mTop, th / 2), sb = Math.Min(mBottom, th / 2);
            int[] sx = { 0, sl, tw - sr, tw };
            int[] sy = { 0, st, th - sb, th };
            int[] dx = { d.Left, d.Left + (sl > 0 ? Math.Min(mLeft, d.Width / 2) : 0),
                         d.Right - (sr > 0 ? Math.Min(mRight, d.Width / 2) : 0), d.Right };
            int[] dy = { d.Top, d.Top + (st > 0 ? Math.Min(mTop, d.Height / 2) : 0),
                         d.Bottom - (sb > 0 ? Math.Min(mBottom, d.Height / 2) : 0), d.Bottom };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Rectangle source = new Rectangle(sx[i], sy[j], sx[i + 1] - sx[i], sy[j + 1] - sy[j]);
                    Rectangle target = new Rectangle(dx[i], dy[j], dx[i + 1] - dx[i], dy[j + 1] - dy[j]);
                    if (source.Width > 0 && source.Height > 0 && target.Width > 0 && target.Height > 0)
                    {
                        spriteBatch.Draw(mTexture, target, source, color);
                    }
                }
            }
        }
    }
}
