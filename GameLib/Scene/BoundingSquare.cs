using System;
using Microsoft.Xna.Framework;

namespace GameLib.Scene
{
    /// <summary>
    /// An axis-aligned rectangle in scene units, y growing upwards (top &gt;= bottom).
    /// A new empty square becomes the first point or square added to it.
    /// </summary>
    public class BoundingSquare
    {
        private float mLeft = float.PositiveInfinity;
        private float mTop = float.NegativeInfinity;
        private float mRight = float.NegativeInfinity;
        private float mBottom = float.PositiveInfinity;

        public BoundingSquare() { }

        /// <summary>
        /// A square holding only the point.
        /// </summary>
        public BoundingSquare(float x, float y) : this(x, y, x, y) { }

        public BoundingSquare(float left, float top, float right, float bottom)
        {
            mLeft = left;
            mTop = top;
            mRight = right;
            mBottom = bottom;
        }

        /// <summary>
        /// The square relative moved by offset.
        /// </summary>
        public BoundingSquare(BoundingSquare relative, Vector2 offset) : this(relative, offset.X, offset.Y) { }

        public BoundingSquare(BoundingSquare relative, float offsetX, float offsetY)
            : this(relative.mLeft + offsetX, relative.mTop + offsetY, relative.mRight + offsetX, relative.mBottom + offsetY) { }

        public float Width
        {
            get { return mRight - mLeft; }
        }

        public float Height
        {
            get { return mTop - mBottom; }
        }

        public Vector2 TopLeft
        {
            get { return new Vector2(mLeft, mTop); }
        }

        public Vector2 BottomRight
        {
            get { return new Vector2(mRight, mBottom); }
        }

        /// <summary>
        /// Grows the square to hold the point.
        /// </summary>
        public void add(float x, float y)
        {
            mLeft = Math.Min(mLeft, x);
            mRight = Math.Max(mRight, x);
            mTop = Math.Max(mTop, y);
            mBottom = Math.Min(mBottom, y);
        }

        /// <summary>
        /// Grows the square to hold the other.
        /// </summary>
        public void add(BoundingSquare other)
        {
            add(other.mLeft, other.mTop);
            add(other.mRight, other.mBottom);
        }

        public bool isInside(float x, float y)
        {
            return x >= mLeft && x <= mRight && y >= mBottom && y <= mTop;
        }

        /// <summary>
        /// How far the point lies outside per axis: negative left of / below the square, positive
        /// right of / above it, 0 inside its range.
        /// </summary>
        public Vector2 getDistanceFromSquare(float x, float y)
        {
            float dx = x < mLeft ? x - mLeft : (x > mRight ? x - mRight : 0f);
            float dy = y < mBottom ? y - mBottom : (y > mTop ? y - mTop : 0f);
            return new Vector2(dx, dy);
        }
    }
}
