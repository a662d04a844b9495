using GameLib.Scene;

namespace GameLib.Animation
{
    /// <summary>
    /// Changes the alpha of a target through a sequence of alphas.
    /// </summary>
    public class AlphaAnimation : FloatAnimation
    {
        private AlphaAnimationTarget mTarget;

        /// <summary>
        /// Fades from one alpha to another and starts.
        /// </summary>
        public void changeAlpha(AlphaAnimationTarget target, float duration, float factor, float from, float to)
        {
            init(target, from);
            addAlphas(duration, factor, to);
            start();
        }

        /// <summary>
        /// Begins a new sequence at startAlpha (PositiveInfinity = the target's alpha at start).
        /// </summary>
        public void init(AlphaAnimationTarget target, float startAlpha)
        {
            mTarget = target;
            setValues(0f, 1f, new float[] { startAlpha });
        }

        /// <summary>
        /// Appends a step to alpha (PositiveInfinity = hold the current alpha for duration).
        /// </summary>
        public void addAlphas(float duration, float factor, float alpha)
        {
            mValues.Add(alpha);
            addSegment(duration, factor);
        }

        protected override void setValue(float value)
        {
            mTarget.Alpha = value;
        }

        protected override float getValue()
        {
            return mTarget.Alpha;
        }
    }

    /// <summary>
    /// Scales a target uniformly through a sequence of scales.
    /// </summary>
    public class UniformScaleAnimation : FloatAnimation
    {
        protected ScaleAnimationTarget mTarget;

        /// <summary>
        /// Runs from scales[0] through the following values, duration seconds per step, and starts.
        /// </summary>
        public void scale(ScaleAnimationTarget target, float duration, float factor, params float[] scales)
        {
            mTarget = target;
            setValues(duration, factor, scales);
            start();
        }

        protected override void setValue(float value)
        {
            mTarget.Scale = value;
        }

        protected override float getValue()
        {
            return mTarget.Scale;
        }
    }

    /// <summary>
    /// Feeds a sequence of values into a delegate.
    /// </summary>
    public class GenericAnimation : FloatAnimation
    {
        private SetValueDelegate mSetter;

        /// <summary>
        /// Runs from values[0] through the following values, duration seconds per step, and starts.
        /// </summary>
        public void change(SetValueDelegate setter, float duration, float factor, params float[] values)
        {
            mSetter = setter;
            setValues(duration, factor, values);
            start();
        }

        protected override void setValue(float value)
        {
            mSetter(value);
        }
    }

    /// <summary>
    /// Turns a 3D model about one axis through its virtual setRotation.
    /// </summary>
    public class RotateAnimation3D : FloatAnimation
    {
        public enum Axis { X_AXIS, Z }

        private readonly Axis mAxis;
        private Model3D mTarget;

        public RotateAnimation3D(Axis axis)
        {
            mAxis = axis;
        }

        /// <summary>
        /// Turns from startRotation by delta (radians) and starts.
        /// </summary>
        public void rotateBy(Model3D target, float duration, float factor, float startRotation, float delta)
        {
            mTarget = target;
            setValues(duration, factor, new float[] { startRotation, startRotation + delta });
            start();
        }

        protected override void setValue(float value)
        {
            mTarget.setRotation(mAxis, value);
        }

        protected override float getValue()
        {
            return mTarget.getRotation(mAxis);
        }
    }

    /// <summary>
    /// Turns a sprite.
    /// </summary>
    public class RotateAnimation2D : FloatAnimation
    {
        private Sprite mTarget;

        /// <summary>
        /// Turns from startRotation by delta (radians) and starts.
        /// </summary>
        public void rotateBy(Sprite target, float duration, float factor, float startRotation, float delta)
        {
            mTarget = target;
            setValues(duration, factor, new float[] { startRotation, startRotation + delta });
            start();
        }

        protected override void setValue(float value)
        {
            mTarget.Rotation = value;
        }

        protected override float getValue()
        {
            return mTarget.Rotation;
        }
    }
}
