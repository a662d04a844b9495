namespace GameLib
{
    /// <summary>
    /// A countdown advanced by the caller's update: an int is a duration in milliseconds, a float
    /// one in seconds.
    /// </summary>
    public class GameTimer
    {
        private float mRemainingSeconds;

        /// <summary>Expires after the given milliseconds.</summary>
        public GameTimer(int milliseconds)
        {
            mRemainingSeconds = milliseconds / 1000f;
        }

        /// <summary>Expires after the given seconds.</summary>
        public GameTimer(float seconds)
        {
            mRemainingSeconds = seconds;
        }

        /// <summary>Counts the elapsed time down.</summary>
        public void update(float elapsedSeconds)
        {
            mRemainingSeconds -= elapsedSeconds;
        }

        /// <summary>True once the duration has run down.</summary>
        public bool isExpired()
        {
            return mRemainingSeconds <= 0f;
        }

        /// <summary>Starts again with a new duration in seconds.</summary>
        public void restart(float seconds)
        {
            mRemainingSeconds = seconds;
        }
    }
}
