using System.Collections.Generic;
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.UI
{
    /// <summary>
    /// An element of a line: it has a size (mBounds), is given a slot by the layout (setPosInfo)
    /// and is drawn around mPos, which by default is the centre of the element.
    /// </summary>
    public abstract class AtomicElem
    {
        protected Color mColor;
        /// <summary>Size on screen.</summary>
        protected Vector2 mBounds;
        /// <summary>Top-left corner of the element after alignment in its slot.</summary>
        protected Vector2 mOriPos;
        /// <summary>Drawing position (the centre, unless a subclass decides otherwise).</summary>
        protected Vector2 mPos;
        /// <summary>mPos relative to mOriPos (half of mBounds after calculateOriginFromBounds).</summary>
        protected Vector2 mOrigin;
        private Vector2 mSlotPos;
        private float mSlotWidth;
        private Align mSlotAlign;
        private bool mPlaced;

        protected AtomicElem(Color color)
        {
            mColor = color;
        }

        public Vector2 Pos
        {
            get { return mPos; }
        }

        public Vector2 Bounds
        {
            get { return mBounds; }
        }

        protected void calculateOriginFromBounds()
        {
            mOrigin = mBounds / 2f;
        }

        /// <summary>
        /// Derives mPos from mOriPos.
        /// </summary>
        protected virtual void calculatePos()
        {
            mPos = mOriPos + mOrigin;
        }

        public abstract void draw(SpriteBatch spriteBatch);

        /// <summary>
        /// Places the element in a slot whose top-left is oriPos and whose width is parentWidth,
        /// aligned in it; the slot is kept, so a change of size re-aligns the element.
        /// </summary>
        public virtual void setPosInfo(Vector2 oriPos, float parentWidth, Align align)
        {
            mSlotPos = oriPos;
            mSlotWidth = parentWidth;
            mSlotAlign = align;
            mPlaced = true;
            realign();
        }

        /// <summary>
        /// Places the element with its top-left corner at oriPos.
        /// </summary>
        public void setPosInfo(Vector2 oriPos)
        {
            setPosInfo(oriPos, 0f, Align.LEFT);
        }

        public virtual void setPos(float x, float y)
        {
            mPos = new Vector2(x, y);
        }

        /// <summary>
        /// Aligns the element in its slot again (after its size changed).
        /// </summary>
        protected void realign()
        {
            if (mPlaced)
            {
                mOriPos = new Vector2(mSlotPos.X + Placement.alignOffset(mSlotAlign, mSlotWidth - mBounds.X), mSlotPos.Y);
                calculatePos();
            }
        }
    }

    /// <summary>
    /// A text in one font, scale and colour. Alpha and Scale (a factor on top of the text's scale,
    /// around its centre) can be animated. Assigning Text plays the before-change animation,
    /// swaps the text when it is done, then plays the after-change animation.
    /// </summary>
    public class TextElem : AtomicElem, AlphaAnimationTarget, ScaleAnimationTarget
    {
        private readonly SpriteFont mFont;
        private readonly float mTextScale;
        private string mText;
        private float mAlpha = 1f;
        private float mScale = 1f;
        private AnimationBase mBeforeChange;
        private AnimationBase mAfterChange;
        private bool mChangePending;
        private string mPendingText;
        private Color? mPendingColor;

        public TextElem(string text, SpriteFont font, Color color)
            : this(text, font, 1f, color)
        {
        }

        public TextElem(string text, SpriteFont font, float scale, Color color)
            : base(color)
        {
            mFont = font;
            mTextScale = scale;
            setText(text);
        }

        public string Text
        {
            get { return mText; }
            set { change(value, null); }
        }

        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public float Alpha
        {
            get { return mAlpha; }
            set { mAlpha = value; }
        }

        public float Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        /// <summary>
        /// The animation played before the text changes (the caller advances it).
        /// </summary>
        public void addBeforeChangeAnimation(AnimationBase animation)
        {
            mBeforeChange = animation;
        }

        /// <summary>
        /// As above; the owner dialog advances the animation.
        /// </summary>
        public void addBeforeChangeAnimation(AnimationBase animation, Dialog2DBase owner)
        {
            mBeforeChange = animation;
            owner.addAnimation(animation);
        }

        /// <summary>
        /// The animation played after the text has changed (the caller advances it).
        /// </summary>
        public void addAfterChangeAnimation(AnimationBase animation)
        {
            mAfterChange = animation;
        }

        /// <summary>
        /// As above; the owner dialog advances the animation.
        /// </summary>
        public void addAfterChangeAnimation(AnimationBase animation, Dialog2DBase owner)
        {
            mAfterChange = animation;
            owner.addAnimation(animation);
        }

        public void setTextIgnoringBeforeAndAfterAnimations(string text)
        {
            mChangePending = false;
            setText(text);
        }

        /// <summary>
        /// Changes text and colour together, between the before- and after-change animations.
        /// </summary>
        public void setValuesBetweenAnimations(string text, Color color)
        {
            change(text, color);
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            applyPendingChange();
            spriteBatch.DrawString(mFont, mText, mPos, Placement.withAlpha(mColor, mAlpha), 0f,
                mOrigin / mTextScale, mTextScale * mScale, SpriteEffects.None, 0f);
        }

        private void change(string text, Color? color)
        {
            mPendingText = text;
            mPendingColor = color;
            if (!mChangePending)
            {
                mChangePending = true;
                if (mBeforeChange != null)
                {
                    mBeforeChange.start();
                }
            }
            applyPendingChange();
        }

        /// <summary>
        /// Swaps in the pending values once the before-change animation is done.
        /// </summary>
        private void applyPendingChange()
        {
            if (mChangePending && (mBeforeChange == null || !mBeforeChange.isRunning()))
            {
                mChangePending = false;
                if (mPendingColor.HasValue)
                {
                    mColor = mPendingColor.Value;
                }
                setText(mPendingText);
                if (mAfterChange != null)
                {
                    mAfterChange.start();
                }
            }
        }

        private void setText(string text)
        {
            mText = text ?? "";
            mBounds = mFont.MeasureString(mText) * mTextScale;
            calculateOriginFromBounds();
            realign();
        }
    }

    /// <summary>
    /// A picture, with optional labels placed at pixel offsets in it.
    /// </summary>
    public class ImageElem : AtomicElem
    {
        private readonly Texture2D mTexture;
        private readonly List<TextElem> mLabels = new List<TextElem>();
        private readonly List<Vector2> mLabelOffsets = new List<Vector2>();

        public ImageElem(Texture2D texture, Color color)
            : base(color)
        {
            mTexture = texture;
            mBounds = new Vector2(texture.Width, texture.Height);
            calculateOriginFromBounds();
        }

        public ImageElem(string asset, Color color, ContentManager content)
            : this(content.Load<Texture2D>(asset), color)
        {
        }

        /// <summary>
        /// Adds a label on the anchor's side of offsetInImage (TOP_RIGHT: above it and to its
        /// right), so labels grow away from the point they name.
        /// </summary>
        public void addText(string text, Vector2 offsetInImage, SpriteFont font, float scale, Color color, Anchor anchor)
        {
            TextElem label = new TextElem(text, font, scale, color);
            mLabels.Add(label);
            mLabelOffsets.Add(offsetInImage - label.Bounds + Placement.anchorPoint(anchor, label.Bounds));
        }

        protected override void calculatePos()
        {
            base.calculatePos();
            for (int i = 0; i < mLabels.Count; i++)
            {
                mLabels[i].setPosInfo(mOriPos + mLabelOffsets[i]);
            }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(mTexture, mPos - mOrigin, mColor);
            foreach (TextElem label in mLabels)
            {
                label.draw(spriteBatch);
            }
        }
    }

    /// <summary>
    /// Empty space of a given width and height.
    /// </summary>
    public class PaddingElem : AtomicElem
    {
        public PaddingElem(float width, float height)
            : base(Color.Transparent)
        {
            mBounds = new Vector2(width, height);
        }

        public override void draw(SpriteBatch spriteBatch)
        {
        }
    }
}
