using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Scene
{
    /// <summary>
    /// A glow around the bright parts of what is drawn between prepare() and apply(), built from
    /// render targets, SpriteBatch and blend states (no shader): the bright parts (colour minus
    /// the threshold) are blurred at half size and added onto GameBase.SceneTarget.
    /// The saturations are accepted but not applied (1 = unchanged colours; blend states can't mix channels).
    /// </summary>
    public class BloomEffect
    {
        /// <summary>
        /// Taps on each side of the centre in a blur pass.
        /// </summary>
        private const int BLUR_TAPS = 4;
        private const float MAX_BLOOM_FACTOR = 8f;

        private static readonly BlendState SUBTRACT = new BlendState
        {
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };
        private static readonly BlendState ADD = new BlendState
        {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
        };
        private static readonly BlendState ADD_COLOR = new BlendState
        {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.Zero,
            AlphaDestinationBlend = Blend.One,
        };

        private readonly GameBase mMyGame;
        private float mBloomThreshold;
        private float mBlurAmount;
        private float mBloomIntensity;
        private float mBaseIntensity;
        private RenderTarget2D mScene;
        private RenderTarget2D mHalfA;
        private RenderTarget2D mHalfB;
        private Texture2D mPixel;

        public BloomEffect(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity,
            float bloomSaturation, float baseSaturation, GameBase myGame)
        {
            mBloomThreshold = bloomThreshold;
            mBlurAmount = blurAmount;
            mBloomIntensity = bloomIntensity;
            mBaseIntensity = baseIntensity;
            mMyGame = myGame;
        }

        /// <summary>
        /// Colour level (0..1) above which a colour glows.
        /// </summary>
        public float BloomThreshold
        {
            get { return mBloomThreshold; }
        }

        public float BloomIntensity
        {
            get { return mBloomIntensity; }
        }

        /// <summary>
        /// Blur radius (standard deviation) in half-size pixels.
        /// </summary>
        public float BlurAmount
        {
            get { return mBlurAmount; }
        }

        public void setBloomThreshold(float value)
        {
            mBloomThreshold = MathHelper.Clamp(value, 0f, 0.99f);
        }

        public void setBloomIntensity(float value)
        {
            mBloomIntensity = Math.Max(0f, value);
        }

        public void setBlurAmount(float value)
        {
            mBlurAmount = Math.Max(0f, value);
        }

        /// <summary>
        /// Redirects drawing into the effect's own (cleared) target.
        /// </summary>
        public void prepare(GraphicsDevice graphics)
        {
            if (mScene == null)
            {
                int w = mMyGame.VirtualWidth, h = mMyGame.VirtualHeight;
                mScene = new RenderTarget2D(graphics, w, h, false, SurfaceFormat.Color, DepthFormat.Depth24);
                mHalfA = new RenderTarget2D(graphics, w / 2, h / 2);
                mHalfB = new RenderTarget2D(graphics, w / 2, h / 2);
                mPixel = new Texture2D(graphics, 1, 1);
                mPixel.SetData(new Color[] { Color.White });
            }
            graphics.SetRenderTarget(mScene);
            graphics.Clear(Color.Transparent);
        }

        /// <summary>
        /// Composes what was drawn since prepare(), plus its glow, onto GameBase.SceneTarget and
        /// makes that the render target again.
        /// </summary>
        public void apply(SpriteBatch spriteBatch)
        {
            GraphicsDevice graphics = spriteBatch.GraphicsDevice;
            Rectangle half = mHalfA.Bounds;

            // bright parts: half-size copy minus the threshold (clamped at 0)
            graphics.SetRenderTarget(mHalfA);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            spriteBatch.Draw(mScene, half, Color.White);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, SUBTRACT, SamplerState.PointClamp, null, null);
            spriteBatch.Draw(mPixel, half, new Color(mBloomThreshold, mBloomThreshold, mBloomThreshold));
            spriteBatch.End();

            blur(graphics, spriteBatch, mHalfA, mHalfB, Vector2.UnitX);
            blur(graphics, spriteBatch, mHalfB, mHalfA, Vector2.UnitY);

            graphics.SetRenderTarget(mMyGame.SceneTarget);
            Rectangle full = new Rectangle(0, 0, mScene.Width, mScene.Height);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null);
            float b = MathHelper.Clamp(mBaseIntensity, 0f, 1f);
            spriteBatch.Draw(mScene, full, new Color(b, b, b, 1f));
            spriteBatch.End();

            // glow = bright / (1 - threshold) * intensity, added in passes of at most 1
            float bloom = Math.Min(MAX_BLOOM_FACTOR, mBloomIntensity / (1f - mBloomThreshold));
            spriteBatch.Begin(SpriteSortMode.Immediate, ADD_COLOR, SamplerState.LinearClamp, null, null);
            for (; bloom > 0.004f; bloom -= 1f)
            {
                float c = Math.Min(1f, bloom);
                spriteBatch.Draw(mHalfA, full, new Color(c, c, c, c));
            }
            spriteBatch.End();
        }

        /// <summary>
        /// One direction of a Gaussian blur: weighted copies of source at offsets along dir.
        /// </summary>
        private void blur(GraphicsDevice graphics, SpriteBatch spriteBatch, RenderTarget2D source,
            RenderTarget2D target, Vector2 dir)
        {
            float sigma = Math.Max(mBlurAmount, 0.01f);
            float step = Math.Max(1f, sigma / 2f);
            float[] weights = new float[BLUR_TAPS + 1];
            float sum = 0f;
            for (int k = 0; k <= BLUR_TAPS; k++)
            {
                weights[k] = (float)Math.Exp(-(k * step) * (k * step) / (2f * sigma * sigma));
                sum += k == 0 ? weights[k] : 2f * weights[k];
            }
            graphics.SetRenderTarget(target);
            graphics.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.Immediate, ADD, SamplerState.LinearClamp, null, null);
            for (int k = -BLUR_TAPS; k <= BLUR_TAPS; k++)
            {
                float w = weights[Math.Abs(k)] / sum;
                if (w >= 0.002f)
                    spriteBatch.Draw(source, dir * (k * step), new Color(w, w, w, w));
            }
            spriteBatch.End();
        }
    }
}
