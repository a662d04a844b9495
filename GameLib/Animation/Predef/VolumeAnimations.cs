using Microsoft.Xna.Framework.Audio;

namespace GameLib.Animation.Predef
{
    /// <summary>
    /// Changes the volume of an XACT audio category linearly from one value to another.
    /// </summary>
    public abstract class VolumeAnimation : FloatAnimation
    {
        private AudioCategory mCategory;

        protected VolumeAnimation(AudioCategory category, float duration, float from, float to)
        {
            mCategory = category;
            mCurrent = from;
            setValues(duration, 1f, new float[] { from, to });
        }

        /// <summary>
        /// The volume set last (the start volume before the first update).
        /// </summary>
        public float CurrentVolume
        {
            get { return mCurrent; }
        }

        protected override void setValue(float value)
        {
            mCategory.SetVolume(value);
        }
    }

    /// <summary>
    /// Fades a category's volume from one value to another.
    /// </summary>
    public class VolumeFadeIn : VolumeAnimation
    {
        public VolumeFadeIn(AudioCategory category, float duration, float from, float to)
            : base(category, duration, from, to) { }
    }

    /// <summary>
    /// Fades a category's volume from a value down to 0.
    /// </summary>
    public class VolumeFadeOut : VolumeAnimation
    {
        public VolumeFadeOut(AudioCategory category, float duration, float from)
            : base(category, duration, from, 0f) { }
    }
}
