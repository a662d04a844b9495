/*
 * Lets the player pick the left stick's sensitivity from three steps, low, medium and high, shown
 * as text and stored in the save game. The constructor maps the saved float to a step from 1 to 3.
 * Left and right on the stick change the step with wrap-around and play a menuChange cue, and A
 * closes the dialog and writes the step's float back. Step 1 is saved as 0.6, step 2 as 1 and step
 * 3 as 1.9.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLib;
using GameLib.GamePad;
using GameLib.UI;

namespace Tangram.UI
{
    public class StickSensitivityDialog : Dialog2DBase
    {
        private ButtonControl mAButton = ButtonControl.getControl(ButtonControl.Bt.A);
        private StickControl mStick = StickControl.getControl(StickControl.St.LEFT_LEFTRIGHT);
        /// <summary>
        /// Current step, from 1 to 3.
        /// </summary>
        private int mSensitivity;
        private TangramGame mMyGame;
        /// <summary>
        /// Text element whose text is replaced in place whenever the step changes.
        /// </summary>
        private TextElem mSensitivityElem;

        public StickSensitivityDialog(TangramGame myGame)
            : base(null, myGame)
        {
            mMyGame = myGame;
            Background = myGame.createUIBackground();
            mLines.setTextAttributes(mMyGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLines.addText(Properties.Resources.stickSensitivityDialog_title);
            mLines.addVertPadding(20f);

            float sensitivity = mMyGame.SaveGame.LStickSensitivity;
            // Any saved value below 1 counts as low and any value above 1 as high, so only exactly
            // 1 gives medium; for example, 0.6 gives step 1 and 1.9 gives step 3.
            if (sensitivity < 1f)
            {
                mSensitivity = 1;
            }
            else if (sensitivity > 1f)
            {
                mSensitivity = 3;
            }
            else
            {
                mSensitivity = 2;
            }

            mLines.setTextAttributes(mMyGame.StandardFont, TangramGame.DIALOG_CHOICE_COLOR);
            mLines.addText(Properties.Resources.stickSensitivityDialog_msg_sensitivity + ": ");
            mSensitivityElem = mLines.addText(getSensitivityAsText());

            mLines.addVertPadding(20f);
            mLines.setTextAttributes(mMyGame.XBoxStickArrowsLeftRightFont, 0.75f, Color.White);
            mLines.addText("a");
            mLines.setTextAttributes(mMyGame.XBoxSticksFont, 0.75f, Color.White);
            mLines.addText("a");
            mLines.setTextAttributes(mMyGame.XBoxStickArrowsLeftRightFont, 0.75f, Color.White);
            mLines.addText("b");
            mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + Properties.Resources.stickSensitivityDialog_msg_adjust);

            mLines.addHorzPadding(50);
            mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
            mLines.addText("b");
            mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + Properties.Resources.msg_select);

            calcBoundsAndPositions();
        }

        private String getSensitivityAsText()
        {
            switch (mSensitivity)
            {
                case 1: return Properties.Resources.stickSensitivityDialog_msg_low;
                case 2: return Properties.Resources.stickSensitivityDialog_msg_medium;
                case 3: return Properties.Resources.stickSensitivityDialog_msg_high;
            }

            // Values outside 1 to 3 fall back to the low text.
            return Properties.Resources.stickSensitivityDialog_msg_low;
        }

        public override void update(GamePadState pad, float elapsedSeconds)
        {
            StickControl.Dir dir = mStick.getStickDirection2LeftRight(pad, elapsedSeconds);
            if (StickControl.isLeft(dir))
            {
                // Stepping left from low wraps to high, and stepping right from high wraps to low.
                --mSensitivity;

                if (mSensitivity < 1)
                {
                    mSensitivity = 3;
                }

                mSensitivityElem.Text = getSensitivityAsText();
                mMyGame.SoundBank.PlayCue("menuChange");
            }
            else if (StickControl.isRight(dir))
            {
                ++mSensitivity;

                if (mSensitivity > 3)
                {
                    mSensitivity = 1;
                }

                mSensitivityElem.Text = getSensitivityAsText();
                mMyGame.SoundBank.PlayCue("menuChange");
            }
            else if (mAButton != null && mAButton.isTriggered(pad, elapsedSeconds))
            {
                // The dialog is hidden before the value is saved, and both happen in the same
                // call.
                mMyGame.Dialogs.hideCurrentDialog();
                mMyGame.SoundBank.PlayCue("menuSelect");

                // default covers step 1 and any value outside 1 to 3, and saves 0.6.
                switch (mSensitivity)
                {
                    default: mMyGame.SaveGame.LStickSensitivity = 0.6f; break;
                    case 2: mMyGame.SaveGame.LStickSensitivity = 1f; break;
                    case 3: mMyGame.SaveGame.LStickSensitivity = 1.9f; break;
                }
            }
        }
    }
}
