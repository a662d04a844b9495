using System.Collections.Generic;

namespace GameLib.Animation
{
    /// <summary>
    /// A group of animations advanced together; it runs while any of them runs.
    /// </summary>
    public class AnimationContainer : AnimationBase
    {
        private readonly List<AnimationBase> mAnimations = new List<AnimationBase>();

        /// <summary>
        /// Adds the animation and returns it.
        /// </summary>
        public AnimationBase add(AnimationBase animation)
        {
            mAnimations.Add(animation);
            return animation;
        }

        public void clear()
        {
            mAnimations.Clear();
        }

        public bool hasAnimations()
        {
            return mAnimations.Count > 0;
        }

        /// <summary>
        /// Starts every animation of the container.
        /// </summary>
        public override void start()
        {
            for (int i = 0; i < mAnimations.Count; i++)
                mAnimations[i].start();
        }

        public override void stop()
        {
            for (int i = 0; i < mAnimations.Count; i++)
                mAnimations[i].stop();
        }

        public override void update(float elapsedSeconds)
        {
            for (int i = 0; i < mAnimations.Count; i++)
                mAnimations[i].update(elapsedSeconds);
        }

        public override bool isRunning()
        {
            for (int i = 0; i < mAnimations.Count; i++)
                if (mAnimations[i].isRunning())
                    return true;
            return false;
        }
    }
}
