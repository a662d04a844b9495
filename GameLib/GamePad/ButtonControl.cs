using Microsoft.Xna.Framework.Input;

namespace GameLib.GamePad
{
    /// <summary>
    /// Edge detection for one button: each getControl call gives a control of its own, which
    /// remembers the button's state between its calls. A control that was not asked in the
    /// previous frame (its dialog was covered, its branch skipped) starts afresh, so a button
    /// still held from an earlier press does not trigger it.
    /// </summary>
    public class ButtonControl
    {
        /// <summary>The controller buttons.</summary>
        public enum Bt { A, B, X, Y, Back, START, LeftShoulder, RightShoulder }

        private static readonly Buttons[] BUTTONS =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.Start,
            Buttons.LeftShoulder, Buttons.RightShoulder
        };

        /// <summary>Frame number, advanced by GameBase once per update.</summary>
        internal static long sFrame;

        private readonly Buttons mButton;
        private long mLastFrame = long.MinValue;
        private bool mWasPressed;
        private float mHeldSeconds;

        private ButtonControl(Bt button)
        {
            mButton = BUTTONS[(int)button];
        }

        /// <summary>A new control for the button.</summary>
        public static ButtonControl getControl(Bt button)
        {
            return new ButtonControl(button);
        }

        /// <summary>True in the frame the button is newly pressed.</summary>
        public bool isTriggered(GamePadState pad, float elapsedSeconds)
        {
            return isTriggered(pad, elapsedSeconds, float.PositiveInfinity);
        }

        /// <summary>True when the button is newly pressed, and again every repeatDelay seconds
        /// while it is held.</summary>
        public bool isTriggered(GamePadState pad, float elapsedSeconds, float repeatDelay)
        {
            bool pressed = pad.IsButtonDown(mButton);
            bool fresh = mLastFrame < sFrame - 1;
            mLastFrame = sFrame;
            bool triggered = false;
            if (pressed && !fresh)
            {
                if (!mWasPressed)
                {
                    triggered = true;
                    mHeldSeconds = 0f;
                }
                else
                {
                    mHeldSeconds += elapsedSeconds;
                    if (mHeldSeconds >= repeatDelay)
                    {
                        mHeldSeconds -= repeatDelay;
                        triggered = true;
                    }
                }
            }
            else if (fresh)
            {
                mHeldSeconds = 0f;
            }
            mWasPressed = pressed;
            return triggered;
        }
    }
}
