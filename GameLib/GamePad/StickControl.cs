using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameLib.GamePad
{
    /// <summary>
    /// Reads a thumbstick as menu steps: a direction is reported when the stick is pushed past
    /// the threshold, and repeated while it stays there. Like ButtonControl, each control keeps
    /// its own state and starts afresh after a frame in which it was not asked.
    /// </summary>
    public class StickControl
    {
        /// <summary>LEFT: the left stick, its stronger axis decides; LEFT_LEFTRIGHT: the left
        /// stick's horizontal axis only.</summary>
        public enum St { LEFT, LEFT_LEFTRIGHT }

        /// <summary>A stick step.</summary>
        public enum Dir { NONE, UP, DOWN, Left, Right }

        private const float DEFAULT_THRESHOLD = 0.5f;
        /// <summary>Seconds before a held direction repeats, and between repeats.</summary>
        private const float REPEAT_FIRST = 0.4f;
        private const float REPEAT_NEXT = 0.15f;

        private readonly St mStick;
        private long mLastFrame = long.MinValue;
        private Dir mLastDir = Dir.NONE;
        private float mRepeatSeconds;

        private StickControl(St stick)
        {
            mStick = stick;
        }

        /// <summary>A new control for the stick.</summary>
        public static StickControl getControl(St stick)
        {
            return new StickControl(stick);
        }

        /// <summary>Left, Right or NONE.</summary>
        public Dir getStickDirection2LeftRight(GamePadState pad, float elapsedSeconds)
        {
            Vector2 s = pad.ThumbSticks.Left;
            Dir dir = Dir.NONE;
            if (Math.Abs(s.X) >= DEFAULT_THRESHOLD && (mStick == St.LEFT_LEFTRIGHT || Math.Abs(s.X) >= Math.Abs(s.Y)))
            {
                dir = s.X < 0 ? Dir.Left : Dir.Right;
            }
            return step(dir, elapsedSeconds);
        }

        /// <summary>UP, DOWN or NONE, with the given threshold (0..1).</summary>
        public Dir getStickDirection2UpDown(GamePadState pad, float elapsedSeconds, float threshold)
        {
            Vector2 s = pad.ThumbSticks.Left;
            Dir dir = Dir.NONE;
            if (mStick == St.LEFT && Math.Abs(s.Y) >= threshold && Math.Abs(s.Y) >= Math.Abs(s.X))
            {
                dir = s.Y > 0 ? Dir.UP : Dir.DOWN;
            }
            return step(dir, elapsedSeconds);
        }

        public static bool isLeft(Dir dir)
        {
            return dir == Dir.Left;
        }

        public static bool isRight(Dir dir)
        {
            return dir == Dir.Right;
        }

        private Dir step(Dir dir, float elapsedSeconds)
        {
            bool fresh = mLastFrame < ButtonControl.sFrame - 1;
            mLastFrame = ButtonControl.sFrame;
            Dir last = mLastDir;
            mLastDir = dir;
            if (fresh)
            {
                mRepeatSeconds = REPEAT_FIRST;
                return Dir.NONE;
            }
            if (dir == Dir.NONE)
            {
                return Dir.NONE;
            }
            if (dir != last)
            {
                mRepeatSeconds = REPEAT_FIRST;
                return dir;
            }
            mRepeatSeconds -= elapsedSeconds;
            if (mRepeatSeconds > 0f)
            {
                return Dir.NONE;
            }
            mRepeatSeconds += REPEAT_NEXT;
            return dir;
        }
    }
}
