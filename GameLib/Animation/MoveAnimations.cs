using System;
using GameLib.Scene;
using GameLib.UI;
using Microsoft.Xna.Framework;

namespace GameLib.Animation
{
    /// <summary>
    /// Moves a 3D model from where it is to a point through its virtual setPos.
    /// </summary>
    public class MoveAnimation3D : SegmentAnimation
    {
        private Model3D mTarget;
        private Vector3 mTo;
        private Vector3 mFrom;
        private Vector3 mEnd;

        /// <summary>
        /// Moves to the point (a float.PositiveInfinity component keeps that coordinate) and starts.
        /// </summary>
        public void move(Model3D target, float duration, float factor, Vector3 to)
        {
            mTarget = target;
            mTo = to;
            clearSegments();
            addSegment(duration, factor);
            start();
        }

        public override void start()
        {
            if (mTarget == null)
                return;
            mFrom = mTarget.Pos;
            mEnd = new Vector3(keep(mTo.X, mFrom.X), keep(mTo.Y, mFrom.Y), keep(mTo.Z, mFrom.Z));
            base.start();
        }

        private static float keep(float to, float from)
        {
            return float.IsPositiveInfinity(to) ? from : to;
        }

        protected override void beginSegment(int index) { }

        protected override void apply(int index, float progress)
        {
            Vector3 v = mFrom * (1f - progress) + mEnd * progress;
            mTarget.setPos(v.X, v.Y, v.Z);
        }
    }

    /// <summary>
    /// Moves a sprite from where it is to a point.
    /// </summary>
    public class MoveAnimation2D : SegmentAnimation
    {
        private Sprite mTarget;
        private Vector2 mTo;
        private Vector2 mFrom;

        /// <summary>
        /// Moves to the point and starts.
        /// </summary>
        public void move(Sprite target, float duration, float factor, Vector2 to)
        {
            mTarget = target;
            mTo = to;
            clearSegments();
            addSegment(duration, factor);
            start();
        }

        public override void start()
        {
            if (mTarget == null)
                return;
            mFrom = mTarget.Pos;
            base.start();
        }

        protected override void beginSegment(int index) { }

        protected override void apply(int index, float progress)
        {
            mTarget.Pos = mFrom * (1f - progress) + mTo * progress;
        }
    }

    /// <summary>
    /// Moves several UI elements horizontally together, by a sequence of x offsets.
    /// </summary>
    public class MultiMoveAnimation2D : SegmentAnimation
    {
        private AtomicElem[] mElems = new AtomicElem[0];
        private float[] mStartX = new float[0];
        private readonly System.Collections.Generic.List<float> mDx = new System.Collections.Generic.List<float>();
        private float mOffset;

        /// <summary>
        /// Sets the elements to move and clears the offsets.
        /// </summary>
        public void init(AtomicElem[] elems)
        {
            mElems = elems;
            mDx.Clear();
            clearSegments();
        }

        /// <summary>
        /// Appends one step per offset, each moving all elements by it in duration seconds.
        /// </summary>
        public void addMoveByX(float duration, float factor, float[] dx)
        {
            foreach (float d in dx)
            {
                mDx.Add(d);
                addSegment(duration, factor);
            }
        }

        public override void start()
        {
            mStartX = Array.ConvertAll(mElems, e => e.Pos.X);
            base.start();
        }

        protected override void beginSegment(int index)
        {
            mOffset = 0f;
            for (int i = 0; i < index; i++)
                mOffset += mDx[i];
        }

        protected override void apply(int index, float progress)
        {
            float offset = mOffset + mDx[index] * progress;
            for (int i = 0; i < mElems.Length; i++)
                mElems[i].setPos(mStartX[i] + offset, mElems[i].Pos.Y);
        }
    }
}
