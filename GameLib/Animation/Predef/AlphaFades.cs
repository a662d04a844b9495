namespace GameLib.Animation.Predef
{
    /// <summary>
    /// Fades a target from its alpha at start() to 1.
    /// </summary>
    public class AlphaFadeIn : AlphaAnimation
    {
        public AlphaFadeIn(AlphaAnimationTarget target, float duration)
        {
            init(target, float.PositiveInfinity);
            addAlphas(duration, 1f, 1f);
        }
    }

    /// <summary>
    /// Fades a target from its alpha to 0, optionally after a delay (seconds) in which the alpha
    /// is left alone.
    /// </summary>
    public class AlphaFadeOut : AlphaAnimation
    {
        public AlphaFadeOut(AlphaAnimationTarget target, float duration, float delay = 0f)
        {
            init(target, float.PositiveInfinity);
            if (delay > 0f)
                addAlphas(delay, 1f, float.PositiveInfinity);
            addAlphas(duration, 1f, 0f);
        }
    }

    /// <summary>
    /// A looping pulse: the scale goes minScale -> maxScale -> minScale, duration seconds each way.
    /// </summary>
    public class UniformScaleLoop : UniformScaleAnimation
    {
        public UniformScaleLoop(ScaleAnimationTarget target, float maxScale, float minScale, float factor, float duration)
        {
            mTarget = target;
            setValues(duration, factor, new float[] { minScale, maxScale, minScale });
            Loop = true;
        }
    }
}
