/*
 * Runs the tutorial as a phase state machine. Game code reports player events through the set*
 * methods, and each of them acts only in its matching phase, where it picks the next phase and
 * flags a dialog. update() shows a flagged dialog or ticks a reminder timer. The dialog's close
 * callback then applies the phase chosen for it, chains another dialog or arms a timer, and
 * unpauses the game. The allow* methods unlock controls by enum order, and selected phases are
 * written to the save so the tutorial can resume; in trial mode, a tip frame is drawn until Back
 * hides it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using GameLib;
using GameLib.UI;
using GameLib.GamePad;


namespace Tangram
{
    public class Tutorial
    {
        /// <summary>
        /// Order matters: the allow* methods compare phases with &gt;=, so a phase's position
        /// decides which controls are enabled; MOVE_OVERLAP_REMINDER sits after MOVE, so moving
        /// stays allowed during reminders.
        /// </summary>
        public enum Phase
        {
            FIRST_VISIT,
            START,
            INTRO1,
            INTRO2,
            MOVE,
            MOVE_OVERLAP_REMINDER,
            OVERLAP,
            ROTATE,
            SELECT1,
            SELECT2,
            FLIP1,
            FLIP2,
            MOVE_ALL1,
            MOVE_ALL2,
            PRECISION1,
            PRECISION2,
            OUTRO1,
            OUTRO2,
            COMPLETE
        }



        public Tutorial(Phase phase, TangramGame myGame)
        {
            mMyGame = myGame;

            // A fresh start waits in START and goes to INTRO2 once the shuffle ends; any other
            // phase starts in INTRO1 and resumes at that phase after the shuffle.
            if (phase == Phase.START || phase == Phase.FIRST_VISIT)
            {
                mPhase = Phase.START;
                mFirstPhaseAfterStart = Phase.INTRO2;
            }
            else
            {
                mPhase = Phase.INTRO1;
                mFirstPhaseAfterStart = phase;
            }

            // The tip frame exists only in trial mode; once Back clears it, draw and the Back
            // check do nothing more.
            if (Guide.IsTrialMode)
            {
                mTrialGameComment = new Frame(mMyGame, mMyGame.Frames);
                mTrialGameComment.Background = new UIBackground(new Color(Color.White, 0.5f),
                                                                   10, mMyGame.Content);
                mTrialGameComment.Anchor = Anchor.TOP_CENTER;
                mTrialGameComment.Lines.setTextAttributes(mMyGame.StandardFont, 0.65f, TangramGame.TEXT_COLOR, Align.LEFT);
                mTrialGameComment.Lines.addParagraph(1024f, Properties.Resources.tutorialDialog_msg_trialGameTip);
                mTrialGameComment.calcBoundsAndPositions();
            }
        }




        public void update(float elapsedSeconds)
        {
            // A pending dialog takes priority, so the timer is not advanced in a frame that opens
            // a dialog.
            if (mMustDisplayNextDialog)
            {
                displayDialog();
            }
            else if (mTimer != null)
            {
                mTimer.update(elapsedSeconds);
                if (mTimer.isExpired())
                {
                    // Cleared before timerExpired runs, so each timer fires once; a new one is
                    // only created by a dialog's close callback.
                    mTimer = null;
                    timerExpired();
                }
            }

            // Runs every update, whether or not a dialog is pending.
            checkBackButtonToHideTrialGameComment();
        }



        public void checkBackButtonToHideTrialGameComment()
        {
            if (mTrialGameComment != null)
            {
                GamePadState gamepad = GamePad.GetState(mMyGame.PlayerIndex);
                // The frame is dropped on the first update that reads Back as pressed, so the cue
                // plays once even if the button is held.
                if (gamepad.Buttons.Back == ButtonState.Pressed)
                {
                    mTrialGameComment = null;
                    mMyGame.SoundBank.PlayCue("menuSelect");
                }
                
            }
        }   // checkBackButtonToHideTrialGameComment



        public void draw()
        {
            if (mTrialGameComment != null)
            {
                mTrialGameComment.draw();
            }
        }



        private void displayDialog()
        {
            // Defaults keep the current phase, chain nothing and arm no timer; INTRO1 relies on
            // this, so its next step comes from setShuffleCompleted.
            string message = "";
            Phase phaseAfterClose = mPhase;
            bool mustDisplayNextDialogAfterClose = false;
            int startTimerAfterClose = 0;

            switch (mPhase)
            {
                case Phase.INTRO1:
                    message += Properties.Resources.tutorialDialog_msg_intro1;
                    break;

                case Phase.INTRO2:
                    message += Properties.Resources.tutorialDialog_msg_intro2;
                    phaseAfterClose = Phase.MOVE;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.MOVE:
                    message += Properties.Resources.tutorialDialog_msg_move;
                    // Each step that waits for the player arms a reminder timer when its dialog
                    // closes; when it expires, timerExpired shows this step again.
                    startTimerAfterClose = 5000;
                    break;

                case Phase.MOVE_OVERLAP_REMINDER:
                    message += Properties.Resources.tutorialDialog_msg_moveOverlapReminder;
                    startTimerAfterClose = 7500;
                    break;

                case Phase.OVERLAP:
                    message += Properties.Resources.tutorialDialog_msg_overlap;
                    phaseAfterClose = Phase.ROTATE;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.ROTATE:
                    message += Properties.Resources.tutorialDialog_msg_rotate;
                    // A reminder repeats the same text with the reminder prefix.
                    if (mIsReminderDialog)
                    {
                        message = Properties.Resources.tutorialDialog_msg_reminderSnippet + "\n \n " + message;
                    }
                    startTimerAfterClose = 7500;
                    break;

                case Phase.SELECT1:
                    message += Properties.Resources.tutorialDialog_msg_select1;
                    // A first showing gets a lead-in snippet and a reminder gets the reminder
                    // prefix instead; each *1 phase then chains straight into its *2 dialog.
                    if (!mIsReminderDialog)
                    {
                        message = Properties.Resources.tutorialDialog_msg_snippet1 + " " + message;
                    }
                    else
                    {
                        message = Properties.Resources.tutorialDialog_msg_reminderSnippet + "\n \n " + message;
                    }
                    phaseAfterClose = Phase.SELECT2;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.SELECT2:
                    message += Properties.Resources.tutorialDialog_msg_select2;
                    startTimerAfterClose = 20000;
                    break;

                case Phase.FLIP1:
                    message += Properties.Resources.tutorialDialog_msg_flip1;
                    if (!mIsReminderDialog)
                    {
                        message = Properties.Resources.tutorialDialog_msg_snippet2 + " " + message;
                    }
                    else
                    {
                        message = Properties.Resources.tutorialDialog_msg_reminderSnippet + "\n \n " + message;
                    }
                    phaseAfterClose = Phase.FLIP2;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.FLIP2:
                    message += Properties.Resources.tutorialDialog_msg_flip2;
                    startTimerAfterClose = 10000;
                    break;

                case Phase.MOVE_ALL1:
                    message += Properties.Resources.tutorialDialog_msg_moveAll1;
                    if (!mIsReminderDialog)
                    {
                        message = Properties.Resources.tutorialDialog_msg_snippet3 + " " + message;
                    }
                    else
                    {
                        message = Properties.Resources.tutorialDialog_msg_reminderSnippet + "\n \n " + message;
                    }
                    phaseAfterClose = Phase.MOVE_ALL2;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.MOVE_ALL2:
                    message += Properties.Resources.tutorialDialog_msg_moveAll2;
                    startTimerAfterClose = 7500;
                    break;

                case Phase.PRECISION1:
                    message += Properties.Resources.tutorialDialog_msg_precision1;
                    if (!mIsReminderDialog)
                    {
                        message = Properties.Resources.tutorialDialog_msg_snippet1 + " " + message;
                    }
                    else
                    {
                        message = Properties.Resources.tutorialDialog_msg_reminderSnippet + "\n \n " + message;
                    }
                    phaseAfterClose = Phase.PRECISION2;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.PRECISION2:
                    message += Properties.Resources.tutorialDialog_msg_precision2;
                    startTimerAfterClose = 20000;
                    break;

                case Phase.OUTRO1:
                    message += Properties.Resources.tutorialDialog_msg_outro1;
                    phaseAfterClose = Phase.OUTRO2;
                    mustDisplayNextDialogAfterClose = true;
                    break;

                case Phase.OUTRO2:
                    // Tells the desk the tutorial is over when this last dialog opens, not when it
                    // closes.
                    mMyGame.Desk.tutorialIsFinished();
                    message += Properties.Resources.tutorialDialog_msg_outro2;
                    // COMPLETE has no case in this switch, so nothing more is shown; switchPhase
                    // saves it on close.
                    phaseAfterClose = Phase.COMPLETE;
                    break;
            }


            // The closure captures the locals above, so the choices made now apply only when the
            // player closes the dialog: phase change and save, chaining, new timer, then
            // unpausing.
            TutorialDialog tutorialDialog = new TutorialDialog(mMyGame, message,
            () =>
            {
                mDialogVisible = false;
                switchPhase(phaseAfterClose);
                mMustDisplayNextDialog = mustDisplayNextDialogAfterClose;
                if (startTimerAfterClose > 0)
                {
                    mTimer = new GameTimer(startTimerAfterClose);
                }
                mMyGame.unpauseGameAfterAllButtonsReleased();
            });

            mMyGame.Dialogs.showDialog(tutorialDialog);

            mDialogVisible = true;
            mMustDisplayNextDialog = false;
            // Reset after the message is built, so the reminder prefix affects just this one
            // dialog; the game stays paused until the close callback runs.
            mIsReminderDialog = false;
            mMyGame.pauseGame();    // Pause game timer
        }

        /// <summary>
        /// A confirm dialog closed with B that shows a title, the message wrapped to WIDTH and an
        /// OK option; calcBoundsAndPositions runs last, after all lines are added.
        /// </summary>
        private class TutorialDialog : ConfirmDialog
        {
            private const int WIDTH = 800;


            public TutorialDialog(TangramGame myGame, String text, ConfirmDialogClosedDelegate closedDelegate)
                : base(ButtonControl.Bt.B, null, "menuSelect", myGame, closedDelegate)
            {
                mLines.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR, Align.CENTER);
                mLines.addText(Properties.Resources.tutorialDialog_title);
                mLines.addVertPadding(20f);

                mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
                mLines.addParagraph(WIDTH, text);

                mLines.addVertPadding(20f);
                addButtonOption("b", Properties.Resources.msg_ok, TangramGame.TEXT_COLOR, 0.75f, 0.75f);

                this.Background = myGame.createUIBackground();

                calcBoundsAndPositions();
            }
        }



        public bool isDialogVisible()
        {
            return mDialogVisible;
        }       // isDialogVisible



        /// <summary>
        /// Each control unlocks at its phase and stays on in every later phase, including COMPLETE.
        /// </summary>
        public bool allowMove()
        {
            return mPhase >= Phase.MOVE;
        }

        public bool allowRotate()
        {
            return mPhase >= Phase.ROTATE;
        }

        public bool allowCrosshair()
        {
            return mPhase >= Phase.SELECT2;
        }

        public bool allowFlip()
        {
            return mPhase >= Phase.FLIP2;
        }   // allowFlip


        public bool allowMoveAll()
        {
            return mPhase >= Phase.MOVE_ALL2;
        }   // allowMoveAll



        /// <summary>
        /// Acts while waiting in START, or in INTRO1 when resuming. This shows the intro dialog
        /// during the shuffle.
        /// </summary>
        public void setShuffleDelayTimerExpired()
        {
            // Accepting INTRO1 as well lets a resumed tutorial, which starts in INTRO1, show its
            // intro dialog; that dialog keeps the phase unchanged on close.
            if (mPhase == Phase.START || mPhase == Phase.INTRO1)
            {
                switchPhase(Phase.INTRO1);
                mMustDisplayNextDialog = true;
            }
        }   // setShuffleDelayTimerExpired


        public void setShuffleCompleted()
        {
            // Acts only once the phase is INTRO1, then jumps to INTRO2 for a fresh start or to the
            // saved phase when resuming.
            if (mPhase == Phase.INTRO1)
            {
                switchPhase(mFirstPhaseAfterStart);
                mMustDisplayNextDialog = true;
            }
        }   // setShuffleCompleted



        public void setOverlap()
        {
            // An overlap also counts during the reminder phase, and the armed reminder timer is
            // dropped so it no longer fires.
            if (mPhase == Phase.MOVE || mPhase == Phase.MOVE_OVERLAP_REMINDER)
            {
                switchPhase(Phase.OVERLAP);
                mMustDisplayNextDialog = true;
                mTimer = null;
            }
        }   // setOverlap



        public void setRotate(float rotation)
        {
            if (mPhase == Phase.ROTATE)
            {
                // Rotation is summed as absolute values, so turning back and forth counts too;
                // e.g. three turns of 0.6 rad reach 1.8 >= pi/2 (about 1.571) and advance to
                // SELECT1. The sum is never reset.
                mAccumulatedRotation += Math.Abs(rotation);
                if (mAccumulatedRotation >= MathHelper.PiOver2)
                {
                    switchPhase(Phase.SELECT1);
                    mMustDisplayNextDialog = true;
                    mTimer = null;
                }
            }
        }   // setRotate



        public void setNewTanSelected()
        {
            if (mPhase == Phase.SELECT2)
            {
                switchPhase(Phase.FLIP1);
                mMustDisplayNextDialog = true;
                mTimer = null;
            }
        }   // setNewTanSelected



        public void setFlipped()
        {
            if (mPhase == Phase.FLIP2)
            {
                switchPhase(Phase.MOVE_ALL1);
                mMustDisplayNextDialog = true;
                mTimer = null;
            }
        }   // setFlipped



        public void setMoveAll(float distance)
        {
            if (mPhase == Phase.MOVE_ALL2)
            {
                // Distances add up as passed; e.g. 20 + 20 + 15 reaches 55 >= 50 and moves on to
                // PRECISION1.
                mAccumulatedMoveAll += distance;
                if (mAccumulatedMoveAll >= 50f)
                {
                    switchPhase(Phase.PRECISION1);
                    mMustDisplayNextDialog = true;
                    mTimer = null;
                }
            }
        }   // setMoveAll



        public void setPrecision()
        {
            if (mPhase == Phase.PRECISION2)
            {
                switchPhase(Phase.OUTRO1);
                mMustDisplayNextDialog = true;
                mTimer = null;
            }
        }   // setPrecision




        private void timerExpired()
        {
            // Handles expiry of the reminder timer armed when a dialog closes; any other phase is
            // ignored.
            switch (mPhase)
            {
                case Phase.MOVE:
                case Phase.MOVE_OVERLAP_REMINDER:
                    // The move reminder has its own phase, whose dialog re-arms the timer on
                    // close, so the reminder keeps repeating until an overlap is reported.
                    switchPhase(Phase.MOVE_OVERLAP_REMINDER);
                    mMustDisplayNextDialog = true;
                    break;

                case Phase.ROTATE:
                    // ROTATE keeps its phase and only shows its dialog again with the reminder
                    // prefix.
                    mMustDisplayNextDialog = true;      
                    mIsReminderDialog = true;
                    break;

                case Phase.SELECT2:
                    // Steps back to the *1 phase without switchPhase, so nothing is saved; the
                    // reminder *1 dialog then chains to *2 again, which re-arms the timer.
                    mPhase = Phase.SELECT1;
                    mMustDisplayNextDialog = true;
                    mIsReminderDialog = true;
                    break;

                case Phase.FLIP2:
                    mPhase = Phase.FLIP1;
                    mMustDisplayNextDialog = true;
                    mIsReminderDialog = true;
                    break;

                case Phase.MOVE_ALL2:
                    mPhase = Phase.MOVE_ALL1;
                    mMustDisplayNextDialog = true;
                    mIsReminderDialog = true;
                    break;

                case Phase.PRECISION2:
                    mPhase = Phase.PRECISION1;
                    mMustDisplayNextDialog = true;
                    mIsReminderDialog = true;
                    break;
            }
        }   // timerExpired



        private void switchPhase(Phase phase)
        {
            // Only the first phase of each step, plus COMPLETE, is saved; e.g. reaching FLIP2
            // leaves FLIP1 stored, so a resumed tutorial repeats the flip step from its first
            // dialog. The empty cases fall through to the save.
            mPhase = phase;

            switch (mPhase)
            {
                case Phase.MOVE:

                case Phase.ROTATE:

                case Phase.SELECT1:

                case Phase.FLIP1:

                case Phase.MOVE_ALL1:
                        
                case Phase.PRECISION1:

                case Phase.OUTRO1:

                case Phase.COMPLETE:
                    mMyGame.SaveGame.TutorialPhase = mPhase;
                    break;
            }
        }   // switchPhase





        private TangramGame mMyGame;
        private Phase mPhase;
        /// <summary>
        /// Phase entered once the shuffle completes: INTRO2 for a fresh start, else the phase
        /// passed in.
        /// </summary>
        private Phase mFirstPhaseAfterStart;
        /// <summary>
        /// True from showing a tutorial dialog until its close callback runs.
        /// </summary>
        private bool mDialogVisible = false;
        private bool mMustDisplayNextDialog = false;
        /// <summary>
        /// Set by timerExpired and cleared right after the next message is built.
        /// </summary>
        private bool mIsReminderDialog = false;
        /// <summary>
        /// Null when no reminder is armed; every set* method that completes a step clears it.
        /// </summary>
        private GameTimer       mTimer = null;

        /// <summary>
        /// Null outside trial mode and after Back hides it.
        /// </summary>
        private Frame mTrialGameComment = null;

        private float mAccumulatedRotation = 0f;
        private float mAccumulatedMoveAll = 0f;


    }   // Tutorial
}
