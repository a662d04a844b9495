using System;
using System.Collections.Generic;

namespace GameLib.Animation
{
    /// <summary>
    /// An animation made of timed segments that run one after the other. Each segment eases its
    /// progress p (0..1) with its factor as p^factor, so 1 is linear and values below 1 start fast.
    /// </summary>
    public abstract class SegmentAnimation : AnimationBase
    {
        private readonly List<float> mDurations = new List<float>();
        private readonly List<float> mFactors = new List<float>();
        private int mIndex;
        private float mTime;
        private float mTotal;
        private bool mRunning;

        protected void clearSegments()
        {
            mDurations.Clear();
            mFactors.Clear();
            mTotal = 0f;
            mRunning = false;
        }

        protected void addSegment(float duration, float factor)
        {
            duration = Math.Max(0f, duration);
            mDurations.Add(duration);
            mFactors.Add(factor);
            mTotal += duration;
        }

        /// <summary>
        /// Called when segment index begins (also at start and on each loop).
        /// </summary>
        protected abstract void beginSegment(int index);

        /// <summary>
        /// Applies segment index at the eased progress (0..1).
        /// </summary>
        protected abstract void apply(int index, float progress);

        public override void start()
        {
            mIndex = 0;
            mTime = 0f;
            mRunning = mDurations.Count > 0;
            if (mRunning)
            {
                beginSegment(0);
                apply(0, 0f);
            }
        }

        public override void stop()
        {
            mRunning = false;
        }

        public override bool isRunning()
        {
            return mRunning;
        }

        public override void update(float elapsedSeconds)
        {
            if (!mRunning)
                return;
            mTime += elapsedSeconds;
            while (mTime >= mDurations[mIndex])
            {
                apply(mIndex, 1f);
                mTime -= mDurations[mIndex];
                if (++mIndex == mDurations.Count)
                {
                    if (!Loop || mTotal <= 0f)
                    {
                        mRunning = false;
                        mTime = 0f;
                        return;
                    }
                    mIndex = 0;
                }
                beginSegment(mIndex);
            }
            float p = mTime / mDurations[mIndex];
            float factor = mFactors[mIndex];
            apply(mIndex, factor > 0f && factor != 1f ? (float)Math.Pow(p, factor) : p);
        }
    }

    /// <summary>
    /// Animates one float through a sequence of values, one segment between each pair.
    /// float.PositiveInfinity means "the current value": as a start it reads the target, as a
    /// goal the segment holds (writes nothing) for its duration.
    /// </summary>
    public abstract class FloatAnimation : SegmentAnimation
    {
        protected readonly List<float> mValues = new List<float>();
        /// <summary>
        /// The value written last.
        /// </summary>
        protected float mCurrent;
        private float mFrom;

        protected abstract void setValue(float value);

        protected virtual float getValue()
        {
            return mCurrent;
        }

        /// <summary>
        /// Replaces the sequence: every step between two values takes duration seconds.
        /// </summary>
        protected void setValues(float duration, float factor, float[] values)
        {
            clearSegments();
            mValues.Clear();
            mValues.AddRange(values);
            for (int i = 1; i < values.Length; i++)
                addSegment(duration, factor);
        }

        protected override void beginSegment(int index)
        {
            mFrom = float.IsPositiveInfinity(mValues[index]) ? getValue() : mValues[index];
        }

        protected override void apply(int index, float progress)
        {
            float to = mValues[index + 1];
            if (float.IsPositiveInfinity(to))
                return;
            mCurrent = mFrom * (1f - progress) + to * progress;
            setValue(mCurrent);
        }
    }
}
