using System.Collections.Generic;
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.UI
{
    /// <summary>
    /// A box of lines placed on the 1280x720 virtual screen by its anchor, with an optional
    /// background sized to it. Its animations are advanced by the FrameContainer or the
    /// DialogManager that shows it.
    /// </summary>
    public class Frame
    {
        /// <summary>Distance kept from the screen edges when anchored to them.</summary>
        private const float ANCHOR_MARGIN = 20f;

        private protected readonly GameBase mOwnerGame;
        protected LineContainer mLines = new LineContainer();
        /// <summary>Space between the content and the frame's edge (inside the background).</summary>
        protected float mPadding;
        protected SpriteBatch mSpriteBatch;
        private UIBackground mBackground;
        private bool mLaidOut;
        private readonly List<AnimationBase> mAnimations = new List<AnimationBase>();
        private readonly List<AnimationBase> mRestartOnShow = new List<AnimationBase>();

        /// <summary>
        /// A frame its owner draws itself (between SpriteBatch Begin and End).
        /// </summary>
        public Frame(GameBase myGame)
        {
            mOwnerGame = myGame;
            mSpriteBatch = myGame.SpriteBatch;
        }

        /// <summary>
        /// A frame meant to be shown through the container (container.showFrame).
        /// </summary>
        public Frame(GameBase myGame, FrameContainer container)
            : this(myGame)
        {
        }

        public Anchor Anchor { get; set; }

        public float Padding
        {
            get { return mPadding; }
            set { mPadding = value; }
        }

        public LineContainer Lines
        {
            get { return mLines; }
        }

        /// <summary>
        /// Assigned after calcBoundsAndPositions, it is sized (and the frame laid out) at once.
        /// </summary>
        public UIBackground Background
        {
            get { return mBackground; }
            set
            {
                mBackground = value;
                if (mLaidOut)
                {
                    calcBoundsAndPositions();
                }
            }
        }

        /// <summary>
        /// Sizes the frame to its lines plus padding and background borders, places it by its
        /// anchor and lays the lines out in it.
        /// </summary>
        public virtual void calcBoundsAndPositions()
        {
            Vector2 size = mLines.measure();
            mLines.layout(placeFrame(size), size.X);
        }

        /// <summary>
        /// Adds an animation advanced while the frame is shown; restartOnShow starts it each time
        /// the frame is shown.
        /// </summary>
        public void addAnimation(AnimationBase animation, bool restartOnShow = false)
        {
            mAnimations.Add(animation);
            if (restartOnShow)
            {
                mRestartOnShow.Add(animation);
            }
        }

        /// <summary>
        /// Draws background and lines into the already begun SpriteBatch.
        /// </summary>
        public virtual void draw()
        {
            if (mBackground != null)
            {
                mBackground.draw(mSpriteBatch);
            }
            mLines.draw(mSpriteBatch);
        }

        /// <summary>
        /// Places a frame around content of the given size; returns the content's top-left.
        /// </summary>
        private protected Vector2 placeFrame(Vector2 contentSize)
        {
            Vector4 inset = new Vector4(mPadding);
            if (mBackground != null)
            {
                inset += new Vector4(mBackground.mLeft, mBackground.mTop, mBackground.mRight, mBackground.mBottom);
            }
            Vector2 size = contentSize + new Vector2(inset.X + inset.Z, inset.Y + inset.W);
            Vector2 area = new Vector2(mOwnerGame.VirtualWidth, mOwnerGame.VirtualHeight) - new Vector2(2f * ANCHOR_MARGIN);
            Vector2 pos = new Vector2(ANCHOR_MARGIN) + Placement.anchorPoint(Anchor, area) - Placement.anchorPoint(Anchor, size);
            pos = new Vector2((float)System.Math.Round(pos.X), (float)System.Math.Round(pos.Y));
            if (mBackground != null)
            {
                mBackground.setDestination(pos, size);
            }
            mLaidOut = true;
            return pos + new Vector2(inset.X, inset.Y);
        }

        internal void updateAnimations(float elapsedSeconds)
        {
            for (int i = 0; i < mAnimations.Count; i++)
            {
                mAnimations[i].update(elapsedSeconds);
            }
        }

        /// <summary>
        /// Called when the frame is shown: lays it out if that was never done and restarts the
        /// animations marked for it.
        /// </summary>
        internal void prepareShow()
        {
            if (!mLaidOut)
            {
                calcBoundsAndPositions();
            }
            foreach (AnimationBase animation in mRestartOnShow)
            {
                animation.start();
            }
        }
    }

    /// <summary>
    /// Game component that draws the frames shown in it (in the order shown) and advances their
    /// animations.
    /// </summary>
    public class FrameContainer : DrawableGameComponent
    {
        private readonly GameBase mMyGame;
        private readonly List<Frame> mFrames = new List<Frame>();

        public FrameContainer(GameBase myGame)
            : base(myGame)
        {
            mMyGame = myGame;
        }

        /// <summary>
        /// Shows the frame (again), restarting its show animations.
        /// </summary>
        public void showFrame(Frame frame)
        {
            lock (mFrames)
            {
                if (!mFrames.Contains(frame))
                {
                    mFrames.Add(frame);
                }
            }
            frame.prepareShow();
        }

        public void hideFrame(Frame frame)
        {
            lock (mFrames)
            {
                mFrames.Remove(frame);
            }
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (Frame frame in getFrames())
            {
                frame.updateAnimations(elapsedSeconds);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = mMyGame.SpriteBatch;
            foreach (Frame frame in getFrames())
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                frame.draw();
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }

        private Frame[] getFrames()
        {
            lock (mFrames)
            {
                return mFrames.ToArray();
            }
        }
    }
}
