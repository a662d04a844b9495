/*
 * Loads its texture from content on construction and keeps a fixed source rectangle and tint.
 * Position, origin, scale, rotation and alpha are public and can change between frames, for
 * example through animations. draw multiplies the tint's alpha by the clamped Alpha and issues one
 * SpriteBatch.Draw.
 */
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Scene
{
    /// <summary>
    /// A 2D image (or part of one) drawn at a position around its origin (the centre by default),
    /// with scale, rotation, tint and alpha.
    /// </summary>
    public class Sprite : AlphaAnimationTarget, ScaleAnimationTarget
    {
        private readonly Texture2D mTexture;
        private readonly Rectangle? mSource;
        private readonly Color mColor;

        public Vector2 Pos { get; set; }
        public Vector2 Origin { get; set; }
        public float Scale { get; set; }
        public float Rotation { get; set; }
        public float Alpha { get; set; }

        public Sprite(string asset, Vector2 pos, Color color, ContentManager content)
            : this(asset, pos, null, color, content) { }

        public Sprite(string asset, Vector2 pos, Rectangle source, Color color, ContentManager content)
            : this(asset, pos, (Rectangle?)source, color, content) { }

        private Sprite(string asset, Vector2 pos, Rectangle? source, Color color, ContentManager content)
        {
            mTexture = content.Load<Texture2D>(asset);
            mSource = source;
            mColor = color;
            Pos = pos;
            Scale = 1f;
            Alpha = 1f;
            Rectangle r = source ?? mTexture.Bounds;
            // The origin sits at the centre of the drawn region, so Pos marks the sprite's centre
            // and rotation and scale happen around it. Example: a 64x32 source gives an origin of
            // (32,16).
            Origin = new Vector2(r.Width / 2f, r.Height / 2f);
        }

        /// <summary>
        /// Draws into a begun (non-premultiplied) SpriteBatch.
        /// </summary>
        public void draw(SpriteBatch spriteBatch)
        {
            if (Alpha <= 0f)
                return;
            // Only the alpha is scaled, which suits NonPremultiplied blending. Example: tint alpha
            // 255 with Alpha 0.5 gives (int)127.5 = 127.
            Color c = new Color((int)mColor.R, mColor.G, mColor.B, (int)(mColor.A * MathHelper.Clamp(Alpha, 0f, 1f)));
            spriteBatch.Draw(mTexture, Pos, mSource, c, Rotation, Origin, Scale, SpriteEffects.None, 0f);
        }
    }
}
