/*
 * Base for dialogs that set a volume on a scale of steps from 0 to MAX_VOLUME_INDEX. The
 * constructor turns the given volume into a step with Util.volumeValueToIndex. Each stick step
 * left or right applies the new level at once through setVolume, and A closes the dialog and
 * stores the level through saveVolume. The nested Music and SoundFX classes send those two calls
 * to the background's music or effect volume and to the save game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLib;
using GameLib.GamePad;
using GameLib.UI;

namespace Tangram.UI
{
    public abstract class VolumeDialog : Dialog2DBase
    {
        /// <summary>
        /// Highest step; steps run from 0 to 10 and do not wrap.
        /// </summary>
        public static readonly int MAX_VOLUME_INDEX = 10;

        private ButtonControl mAButton = ButtonControl.getControl(ButtonControl.Bt.A);
        private StickControl mStick = StickControl.getControl(StickControl.St.LEFT_LEFTRIGHT);
        /// <summary>
        /// Current step, which update keeps within 0 to MAX_VOLUME_INDEX.
        /// </summary>
        private int mVolumeIndex;
        private TangramGame mMyGame;
        private TextElem mVolumeElem;

        /// <summary>
        /// Called on every step change with the converted level, so the player hears the level
        /// while adjusting it.
        /// </summary>
        public abstract void setVolume(float volume);

        /// <summary>
        /// Called once, when A confirms, with the final level.
        /// </summary>
        public abstract void saveVolume(float volume);

        public VolumeDialog(String title, float volume, TangramGame myGame)
            : base(null, myGame)
        {
            mMyGame = myGame;
            Background = myGame.createUIBackground();
            mLines.setTextAttributes(mMyGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLines.addText(title);
            mLines.addVertPadding(20f);

            mVolumeIndex = Util.volumeValueToIndex(volume);

            mLines.setTextAttributes(mMyGame.StandardFont, TangramGame.DIALOG_CHOICE_COLOR);
            mLines.addText(Properties.Resources.volumeDialog_msg_volume + ": ");
            mVolumeElem = mLines.addText(mVolumeIndex.ToString());

            mLines.addVertPadding(20f);
            mLines.setTextAttributes(mMyGame.XBoxStickArrowsLeftRightFont, 0.75f, Color.White);
            mLines.addText("a");
            mLines.setTextAttributes(mMyGame.XBoxSticksFont, 0.75f, Color.White);
            mLines.addText("a");
            mLines.setTextAttributes(mMyGame.XBoxStickArrowsLeftRightFont, 0.75f, Color.White);
            mLines.addText("b");
            mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + Properties.Resources.volumeDialog_msg_adjust);

            mLines.addHorzPadding(50);
            mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
            mLines.addText("b");
            mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + Properties.Resources.msg_select);

            calcBoundsAndPositions();
        }

        public override void update(GamePadState pad, float elapsedSeconds)
        {
            StickControl.Dir dir = mStick.getStickDirection2LeftRight(pad, elapsedSeconds);
            if (StickControl.isLeft(dir))
            {
                // At step 0 a further step left does nothing: the text stays the same and
                // setVolume is not called.
                if (mVolumeIndex > 0)
                {
                    --mVolumeIndex;
                    mVolumeElem.Text = mVolumeIndex.ToString();
                    setVolume(Util.volumeIndexToValue(mVolumeIndex));
                }
            }
            else if (StickControl.isRight(dir))
            {
                if (mVolumeIndex < MAX_VOLUME_INDEX)
                {
                    ++mVolumeIndex;
                    mVolumeElem.Text = mVolumeIndex.ToString();
                    setVolume(Util.volumeIndexToValue(mVolumeIndex));
                }
            }
            else if (mAButton != null && mAButton.isTriggered(pad, elapsedSeconds))
            {
                mMyGame.Dialogs.hideCurrentDialog();
                mMyGame.SoundBank.PlayCue("menuSelect");

                saveVolume(Util.volumeIndexToValue(mVolumeIndex));
            }
        }

        public class Music : VolumeDialog
        {
            public Music(TangramGame myGame)
                : base(Properties.Resources.volumeDialog_title_music, myGame.Background.MusicVolume, myGame)
            {
            }

            /// <summary>
            /// Setting MusicVolume twice ends any running fade, since the setter sets the fade to
            /// null, and leaves the category at the stored level; a paused melody is resumed so it
            /// can be heard while the player adjusts it.
            /// </summary>
            public override void showDialog()
            {
                GameBackground background = mMyGame.Background;
                Cue melodyCue = background.MelodyCue;
                float musicVolume = background.MusicVolume;

                background.MusicVolume = 0f;
                background.MusicVolume = musicVolume;

                if (melodyCue.IsPaused)
                {
                    melodyCue.Resume();
                }
            }

            public override void dialogWasHidden()
            {
                // Relies on the enum order: from PLAY onward the melody is paused again when the
                // dialog closes, while earlier phases pause it only when the volume was set to 0.
                if (mMyGame.Phase >= Phase.PLAY || mMyGame.Background.MusicVolume == 0f)
                {
                    mMyGame.Background.MelodyCue.Pause();
                }
            }

            public override void setVolume(float volume)
            {
                mMyGame.Background.MusicVolume = volume;
            }

            public override void saveVolume(float volume)
            {
                mMyGame.SaveGame.MusicVolume = volume;
            }
        }

        public class SoundFX : VolumeDialog
        {
            public SoundFX(TangramGame myGame)
                : base(Properties.Resources.volumeDialog_title_soundFX, myGame.Background.SoundFXVolume, myGame)
            {
            }

            public override void setVolume(float volume)
            {
                mMyGame.Background.SoundFXVolume = volume;
                // Plays a sample cue after each change so the new effect level can be heard.
                mMyGame.SoundBank.PlayCue("noDrop");
            }

            public override void saveVolume(float volume)
            {
                mMyGame.SaveGame.SoundFXVolume = volume;
            }
        }
    }
}
