namespace GameLib.Animation
{
    /// <summary>
    /// Base of every animation: configured (which starts it), advanced by update and polled
    /// with isRunning.
    /// </summary>
    public abstract class AnimationBase
    {
        /// <summary>
        /// When set, the animation starts again from its beginning once it is done.
        /// </summary>
        public bool Loop { get; set; }

        public virtual void start() { }

        public virtual void stop() { }

        public abstract void update(float elapsedSeconds);

        public abstract bool isRunning();
    }

    /// <summary>
    /// Something whose alpha (0 = invisible, 1 = opaque) can be animated.
    /// </summary>
    public interface AlphaAnimationTarget
    {
        float Alpha { get; set; }
    }

    /// <summary>
    /// Something whose uniform scale can be animated.
    /// </summary>
    public interface ScaleAnimationTarget
    {
        float Scale { get; set; }
    }

    /// <summary>
    /// Receives the current value of a GenericAnimation.
    /// </summary>
    public delegate void SetValueDelegate(float value);
}
