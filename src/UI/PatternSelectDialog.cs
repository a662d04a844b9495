/*
 * Lets the player browse the patterns of the current puzzle type on a sideways-scrolling strip,
 * then start one, go back, or delete one that has a creator name. The selected index lives in
 * mMyGame.PuzzleType.CurrentPattern, which the dialog and its PatternStrip both read and write.
 * Strip moves and deletions call updateDisplay, which rewrites the status text and rebuilds the
 * button hint line. In trial mode only the first TRIAL_MODE_PATTERN_COUNT patterns can be started
 * and the rest open a teaser dialog. One static UsageMessage frame is shown with the dialog and
 * hidden with it.
 */
using System.Collections.Generic;
using GameLib.Animation;
using GameLib.Animation.Predef;
using GameLib.GamePad;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Tangram.UI {
    public class PatternSelectDialog : Dialog2DBase {
        /// <summary>
        /// Starting is allowed while CurrentPattern is below this, so in trial mode indexes 0 to 3
        /// can be played.
        /// </summary>
        public static readonly int TRIAL_MODE_PATTERN_COUNT = 4;

        private PatternStrip mStrip;
        private TextElem mCurrentPatternState;
        /// <summary>
        /// Index in mLines where the trial-mode message begins, or -1 when there is none; draw uses
        /// it to remove the message once trial mode ends.
        /// </summary>
        private int mTrialModeMessageIndex;
        /// <summary>
        /// Static, so the first dialog created builds it and every later instance reuses it.
        /// </summary>
        private static UsageMessage sUsageMessage;
        protected TangramGame mMyGame;
        private StickControl mLeftStick = StickControl.getControl(StickControl.St.LEFT);
        private ButtonControl mAButton = ButtonControl.getControl(ButtonControl.Bt.A);
        private ButtonControl mBButton = ButtonControl.getControl(ButtonControl.Bt.B);
        private ButtonControl mBackButton = ButtonControl.getControl(ButtonControl.Bt.Back);
        private ButtonControl mYButton = ButtonControl.getControl(ButtonControl.Bt.Y);
        private ButtonControl mLeftShoulderButton = ButtonControl.getControl(ButtonControl.Bt.LeftShoulder);
        private ButtonControl mRightShoulderButton = ButtonControl.getControl(ButtonControl.Bt.RightShoulder);
        
        public PatternSelectDialog(TangramGame myGame) : base(null, myGame) {
            mMyGame = myGame;

            mLines.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLines.addText(Properties.Resources.patternSelectDialog_title);
            if (Guide.IsTrialMode) {
                // Taken before addBreak; draw later deletes two lines starting at this index.
                mTrialModeMessageIndex = mLines.Count;
                mLines.addBreak();
                mLines.setTextAttributes(myGame.StandardFont, 0.65f, TangramGame.TEXT_COLOR);
                mLines.addText(Properties.Resources.patternSelectDialog_msg_trialMode);
                // Pads the message to the same 30 units of height the non-trial branch uses: if
                // the message measures 40 units tall, it is drawn 26 tall at scale 0.65 and 4
                // units of padding follow.
                mLines.addVertPadding(30f - myGame.StandardFont.MeasureString(Properties.Resources.patternSelectDialog_msg_trialMode).Y * 0.65f);
            } else {
                mTrialModeMessageIndex = -1;
                mLines.addVertPadding(30f);
            }

            mStrip = new PatternStrip(this, myGame);
            mLines.addElem(mStrip);
            mLines.addVertPadding(30f);

            mLines.setTextAttributes(myGame.StandardFont, 1f, TangramGame.TEXT_COLOR);
            // Placeholder text; updateDisplay replaces it with the current pattern's status.
            mCurrentPatternState = mLines.addText("-\n");
            // Each change made through setValuesBetweenAnimations fades the old text out and the
            // new text in, 0.125 each.
            mCurrentPatternState.addBeforeChangeAnimation(new AlphaFadeOut(mCurrentPatternState, 0.125f), this);
            mCurrentPatternState.addAfterChangeAnimation(new AlphaFadeIn(mCurrentPatternState, 0.125f), this);

            mLines.addVertPadding(30f);

            // Placeholder that must stay the last line, because updateDisplay deletes the last
            // line and appends a fresh button line in its place.
            mLines.addText("Replaced with button line");

            if (sUsageMessage == null) {
                sUsageMessage = new UsageMessage(mMyGame);
            }

            Background = myGame.createUIBackground();
        }

        public override void draw() {
            // Runs once when trial mode ends while this dialog exists; resetting the index to -1
            // stops it from deleting lines again.
            if (mTrialModeMessageIndex > -1 && !Guide.IsTrialMode) {
                // The same index is deleted twice because the second line shifts down into it.
                mLines.deleteLine(mTrialModeMessageIndex);
                mLines.deleteLine(mTrialModeMessageIndex);
                LineElem line = new LineElem();
                line.addElems(new PaddingElem(0f, 30f));
                // The message is replaced by a plain 30-unit padding line, matching the non-trial
                // layout, and layout is recalculated.
                mLines.insertLine(mTrialModeMessageIndex, line);
                calcBoundsAndPositions();
                mTrialModeMessageIndex = -1;
            }

            base.draw();
        }

        public override void showDialog() {
            // CurrentPattern may have changed while the dialog was hidden, so the status and
            // button lines are rebuilt before showing.
            updateDisplay();
            mMyGame.Frames.showFrame(sUsageMessage);
        }

        public override void dialogWasHidden() {
            mMyGame.Frames.hideFrame(sUsageMessage);
        }

        /// <summary>
        /// Handles at most one action per frame, checked in this order: A, then B or Back, Y, the
        /// shoulder buttons, and last the left stick.
        /// </summary>
        public override void update(GamePadState pad, float elapsedSeconds) {
            if (mAButton.isTriggered(pad, elapsedSeconds)) {
                // Example in trial mode: CurrentPattern 3 starts the pattern, while CurrentPattern
                // 4 shows the teaser dialog instead.
                if (!Guide.IsTrialMode || mMyGame.PuzzleType.CurrentPattern < TRIAL_MODE_PATTERN_COUNT) {
                    // The tutorial is marked complete before the game switches to the SHUFFLE
                    // phase.
                    mMyGame.Desk.setTutorial(Tutorial.Phase.COMPLETE);
                    mMyGame.switchPhase(Phase.SHUFFLE);
                    mMyGame.SoundBank.PlayCue("menuSelect");
                } else {
                    mMyGame.Dialogs.showDialog(
                        new FullVersionTeaserDialog(Properties.Resources.fullVersionTeaserDialog_msg_introLockedPattern, Properties.Resources.msg_back, mMyGame, null)
                    );
                    mMyGame.SoundBank.PlayCue("menuSelect");
                }
            } else if (mBButton.isTriggered(pad, elapsedSeconds) || mBackButton.isTriggered(pad, elapsedSeconds)) {
                mMyGame.switchPhase(Phase.SELECT_PUZZLE);
                mMyGame.SoundBank.PlayCue("menuSelect");
            } else if (mYButton.isTriggered(pad, elapsedSeconds)) {
                // Does nothing unless the current pattern has a creator name.
                deleteCurrentPattern();
            } else if (mLeftShoulderButton.isTriggered(pad, elapsedSeconds, 0.4f)) {
                // Shoulder buttons jump four patterns; the strip clamps the target to the ends, so
                // from index 2 this lands on 0.
                mStrip.changeCurrentPatternIndex(-4);
            } else if (mRightShoulderButton.isTriggered(pad, elapsedSeconds, 0.4f)) {
                mStrip.changeCurrentPatternIndex(4);
            } else {
                // A left or right stick direction moves one pattern; any other direction leaves
                // the selection as it is.
                StickControl.Dir dir = mLeftStick.getStickDirection2LeftRight(pad, elapsedSeconds);
                if (dir == StickControl.Dir.Left) {
                    mStrip.changeCurrentPatternIndex(-1);
                } else if (dir == StickControl.Dir.Right) {
                    mStrip.changeCurrentPatternIndex(1);
                }
            }
        }

        public void updateDisplay() {
            // Solved state and creator name both come from the current pattern; a non-null creator
            // name picks the user-defined message variants and makes the delete hint appear.
            bool solved = mMyGame.SaveGame.isSolved(mMyGame.Patterns[mMyGame.PuzzleType][mMyGame.PuzzleType.CurrentPattern].ID);
            string creatorName = mMyGame.Patterns[mMyGame.PuzzleType][mMyGame.PuzzleType.CurrentPattern].CreatorName;

            // Four messages: solved or unsolved, each with or without a creator name. The number
            // shown is 1-based, so index 0 appears as "1". Solved text uses the title color.
            if (solved) {
                if (creatorName == null) {
                    mCurrentPatternState.setValuesBetweenAnimations(
                        string.Format(Properties.Resources.patternSelectDialog_msg_patternSolved, (mMyGame.PuzzleType.CurrentPattern + 1).ToString()),
                        TangramGame.DIALOG_TITLE_COLOR
                    );
                } else {
                    mCurrentPatternState.setValuesBetweenAnimations(
                        string.Format(Properties.Resources.patternSelectDialog_msg_patternSolvedUserDefined, (mMyGame.PuzzleType.CurrentPattern + 1).ToString(), creatorName),
                        TangramGame.DIALOG_TITLE_COLOR
                    );
                }
            } else {
                if (creatorName == null) {
                    mCurrentPatternState.setValuesBetweenAnimations(
                        string.Format(Properties.Resources.patternSelectDialog_msg_patternUnsolved, (mMyGame.PuzzleType.CurrentPattern + 1).ToString()),
                        TangramGame.TEXT_COLOR
                    );
                } else {
                    mCurrentPatternState.setValuesBetweenAnimations(
                        string.Format(Properties.Resources.patternSelectDialog_msg_patternUnsolvedUserDefined, (mMyGame.PuzzleType.CurrentPattern + 1).ToString(), creatorName),
                        TangramGame.TEXT_COLOR
                    );
                }
            }

            // Swaps the last line (the placeholder on the first call, the previous button line
            // afterwards) for a break and a new button line, so the delete hint follows the
            // current pattern.
            mLines.deleteLastLine();
            mLines.addBreak();
            addButtonLine(creatorName != null);

            // Layout is recalculated because the text and the button line may have changed width.
            calcBoundsAndPositions();
        }

        /// <summary>
        /// Appends the hint line. Each single letter drawn in XBoxButtonsFont is a button icon,
        /// followed by its label, with 50 units of padding between pairs. The delete pair is added
        /// only when showDelete is true.
        /// </summary>
        private void addButtonLine(bool showDelete) {
            mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
            mLines.addText("b");
            mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + Properties.Resources.msg_select);
            mLines.addHorzPadding(50f);
            
            mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
            mLines.addText("d");
            mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + Properties.Resources.msg_back);

            if (showDelete) {
                mLines.addHorzPadding(50f);
                
                mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
                mLines.addText("c");
                mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
                mLines.addText(" " + Properties.Resources.patternSelectDialog_msg_delete);                    
            }
        }

        /// <summary>
        /// Only patterns with a creator name can be deleted; for others the Y press is ignored. The
        /// pattern is previewed, and a yes/no dialog asks for confirmation.
        /// </summary>
        private void deleteCurrentPattern() {
            // i is captured by the callback below, so it keeps the index that was current when Y
            // was pressed.
            int i = mMyGame.PuzzleType.CurrentPattern;
            Pattern pattern = mMyGame.Patterns[mMyGame.PuzzleType][i];
            if (pattern.CreatorName != null) {
                mMyGame.showPatternToDelete(new PatternElem(pattern, mMyGame));

                YesNoDialog dialog = new YesNoDialog(
                    Properties.Resources.reallyDeletePattern_title,
                    Properties.Resources.msg_yes,
                    Properties.Resources.msg_no,
                    "menuSelect", TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR,
                    mMyGame,
                    delegate(bool yesChoice) {
                        // The preview is hidden whether the answer is yes or no.
                        mMyGame.hidePatternToDelete();
                        if (yesChoice) {
                            // The order matters: the saved data, then the list, then
                            // CurrentPattern is clamped to the new last index, and only then does
                            // updateDisplay read the list at that index. Deleting index 4 of 5
                            // patterns leaves 4, so CurrentPattern becomes min(4, 3) = 3.
                            mMyGame.GameData.deletePattern(mMyGame.PuzzleType, pattern.ID);
                            mMyGame.Patterns[mMyGame.PuzzleType].RemoveAt(i);
                            mMyGame.PuzzleType.CurrentPattern = System.Math.Min(mMyGame.PuzzleType.CurrentPattern, mMyGame.Patterns[mMyGame.PuzzleType].Count - 1);

                            // Keeps the strip's PatternElem array aligned with the shortened
                            // pattern list.
                            mStrip.deletePattern(i);

                            updateDisplay();
                        }
                    }
                );
                dialog.Background = mMyGame.createUIBackground();
                mMyGame.Dialogs.showDialog(dialog);
                mMyGame.SoundBank.PlayCue("menuSelect");
            }
        }

        /// <summary>
        /// Draws one PatternElem per pattern in a horizontal row, with the current pattern
        /// centered, and scrolls the row with a move animation when the selection changes.
        /// </summary>
        private class PatternStrip : AtomicElem {
            private static readonly float PATTERN_GAP = 20f;
            private static readonly float BROWSE_SPEED = 0.25f;
            private static readonly float BROWSE_ANIM_FACTOR = 1f;

            private PatternElem[] mPatterns;
            private float mMaxPatternHeight;
            private PatternSelectDialog mMyDialog;
            private TangramGame mMyGame;
            private MultiMoveAnimation2D mAnimation = new MultiMoveAnimation2D();
                        
            public PatternStrip(PatternSelectDialog dialog, TangramGame myGame)
                : base(Color.White)
            {
                mMyGame = myGame;
                mMyDialog = dialog;

                List<Pattern> patterns = mMyGame.Patterns[mMyGame.PuzzleType];
                foreach (Pattern pattern in patterns) {
                    // Every element gets the tallest pattern's doubled target height, so all
                    // elements share one height.
                    mMaxPatternHeight = System.Math.Max(mMaxPatternHeight, pattern.TargetHeight * 2f);
                }
                mPatterns = new PatternElem[patterns.Count];
                for (int i = 0; i < mPatterns.Length; i++) {
                    mPatterns[i] = new PatternElem(patterns[i], i, mMaxPatternHeight, mMyGame);
                }

                // 0.5 times 2 makes the width exactly VirtualWidth.
                mBounds = new Vector2(0.5f * mMyGame.VirtualWidth * 2f, mMaxPatternHeight);   // size is irrelevant for positioning this, too big makes performance bad
                calculateOriginFromBounds();

                // The dialog runs the animation, so the strip does not have to update it itself.
                dialog.addAnimation(mAnimation, false);
            }            

            // helpers =============
            protected override void calculatePos() {
                // Centers the current pattern at mOriPos.X + mOrigin.X. xC is that center minus
                // half the current width. Patterns to the left are placed outward from xC, each
                // shifted by its own width plus PATTERN_GAP. Patterns to the right start one
                // current width plus a gap past xC. Example: with a current width of 100, the next
                // pattern goes at xC+120; if that pattern is 80 wide, the one after goes at
                // xC+220.
                int current = mMyGame.PuzzleType.CurrentPattern;

                float xC = mOriPos.X + mOrigin.X - mPatterns[current].Bounds.X / 2f;
                float yC = mOriPos.Y;
                mPatterns[current].setPosInfo(new Vector2(xC, yC));

                float x = 0f;
                for (int i = current - 1; i >= 0; i--) {
                    x -= PATTERN_GAP + mPatterns[i].Bounds.X;
                    mPatterns[i].setPosInfo(new Vector2(xC+x, yC));
                }

                x = mPatterns[current].Bounds.X + PATTERN_GAP;
                for (int i = current + 1; i < mPatterns.Length; i++) {
                    mPatterns[i].setPosInfo(new Vector2(xC+x, yC));
                    x += mPatterns[i].Bounds.X + PATTERN_GAP;
                }
            }

            public override void draw(SpriteBatch spriteBatch) {
                int current = mMyGame.PuzzleType.CurrentPattern;

                // The current pattern is drawn with true and all others with false.
                mPatterns[current].draw(spriteBatch, true);

                // Walks outward from the current pattern and stops at the first one whose center
                // is at or past the left screen edge, since every pattern further out lies further
                // left.
                for (int i = current - 1; i >= 0; i--) {
                    if (mPatterns[i].Pos.X + mPatterns[i].Bounds.X / 2f <= 0) {
                        break;
                    }
                    mPatterns[i].draw(spriteBatch, false);
                }

                for (int i = current + 1; i < mPatterns.Length; i++) {
                    // Same cut on the right, at the screen width.
                    if (mPatterns[i].Pos.X - mPatterns[i].Bounds.X / 2f >= mMyGame.VirtualWidth) {
                        break;
                    }
                    mPatterns[i].draw(spriteBatch, false);
                }
            }

            public void changeCurrentPatternIndex(int direction) {
                // Input is ignored while a scroll is running and when the move would go past
                // either end.
                if (mAnimation.isRunning() || (direction < 0 && mMyGame.PuzzleType.CurrentPattern == 0) || (direction > 0 && mMyGame.PuzzleType.CurrentPattern == mPatterns.Length - 1)) {
                    return;
                }

                // Jumps of 4 are clamped: at index 6 of 8 patterns, +4 becomes 7.
                int current = mMyGame.PuzzleType.CurrentPattern;
                int target = current + direction;
                float dX = 0f;
                if (direction < 0) {
                    target = System.Math.Max(target, 0);
                    // dX is the distance between the two centers: half of each width plus a gap,
                    // plus the width and a gap for every skipped pattern. Example: current 100,
                    // target 80, one skipped pattern of 60 gives 90 + 20 + 80 = 190. Moving left
                    // shifts the row right, so dX is positive.
                    dX = (mPatterns[current].Bounds.X + mPatterns[target].Bounds.X) / 2f + PATTERN_GAP;
                    for (int i = current - 1; i > target; i--) {
                        dX += mPatterns[i].Bounds.X + PATTERN_GAP;
                    }
                } else {
                    target = System.Math.Min(target, mPatterns.Length - 1);
                    dX = -(mPatterns[current].Bounds.X + mPatterns[target].Bounds.X) / 2f - PATTERN_GAP;
                    for (int i = current + 1; i < target; i++) {
                        dX -= mPatterns[i].Bounds.X + PATTERN_GAP;
                    }
                }
                // The index is updated at the start of the scroll, so updateDisplay below already
                // shows the target pattern while the strip moves.
                mMyGame.PuzzleType.CurrentPattern = target;
                
                // Every PatternElem is moved by the same dX.
                mAnimation.init(mPatterns);
                mAnimation.addMoveByX(BROWSE_SPEED, BROWSE_ANIM_FACTOR, new float[] { dX });
                mAnimation.start();

                mMyDialog.updateDisplay();
                mMyGame.SoundBank.PlayCue("menuChange");
            }

            /// <summary>
            /// Builds an array one shorter. If a pattern followed the deleted one, it and every
            /// later pattern shift left by half the deleted width, half their new neighbor's width
            /// and a gap, so the next pattern takes the center slot. Example: widths 100 and 80
            /// give a shift of 110.
            /// </summary>
            public void deletePattern(int index) {
                PatternElem[] newPatterns = new PatternElem[mPatterns.Length - 1];
                System.Array.Copy(mPatterns, newPatterns, index);
                if (index < newPatterns.Length) {
                    System.Array.Copy(mPatterns, index + 1, newPatterns, index, newPatterns.Length - index);
                    for (int i = index; i < newPatterns.Length; i++) {
                        newPatterns[i].shiftToLeftAfterDelete((mPatterns[index].Bounds.X + mPatterns[index+1].Bounds.X) / 2f + PATTERN_GAP);
                    }
                } else {
                    for (int i = 0; i < newPatterns.Length; i++) {
                        newPatterns[i].shiftToRightAfterDelete((mPatterns[index].Bounds.X + mPatterns[index-1].Bounds.X) / 2f + PATTERN_GAP);
                    }
                }
                mPatterns = newPatterns;
            }
        }

        /// <summary>
        /// Hint frame anchored at the bottom center. It mixes text and glyph fonts on one line and
        /// is laid out once, in the constructor.
        /// </summary>
        private class UsageMessage : Frame {
            public UsageMessage(TangramGame myGame) : base(myGame, myGame.Frames) {
                Anchor = Anchor.BOTTOM | Anchor.CENTER;
                mPadding = 20f;

                mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.CENTER);
                mLines.addText(Properties.Resources.patternSelectDialog_msg_changeSelection + " ");
                mLines.setTextAttributes(myGame.XBoxStickArrowsLeftRightFont, 0.75f, Color.White);
                mLines.addText("a");
                mLines.setTextAttributes(myGame.XBoxSticksFont, 0.75f, Color.White);
                mLines.addText("a");
                mLines.setTextAttributes(myGame.XBoxStickArrowsLeftRightFont, 0.75f, Color.White);
                mLines.addText("b");
                mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
                mLines.addText(" "+Properties.Resources.patternSelectDialog_msg_and+" ");
                mLines.setTextAttributes(myGame.XBoxButtonsFont, 0.75f, Color.White);
                mLines.addText("e");
                mLines.addHorzPadding(5f);
                mLines.addText("f");

                calcBoundsAndPositions();
            }
        }
    }
}
