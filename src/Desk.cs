using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using GameLib.Animation;
using GameLib.Scene;
using GameLib.UI;
using Tangram.Shapes;
using Tangram.UI;

namespace Tangram {

    /// <summary>
    /// The display where the puzzle is played.
    /// </summary>
    public class Desk : DrawableGameComponent {
        /// <summary>
        /// The move speed of the tans.
        /// </summary>
        private static readonly float MOVE_SPEED = 0.05f;

        /// <summary>
        /// The rotation speed of the tans.
        /// </summary>
        private static readonly float ROTATION_SPEED = 0.0015f;

        /// <summary>
        /// The maximum inclination angle when the left stick is used to select new tan.
        /// </summary>
        private static readonly float MAX_SELECT_ANGLE_DEVIATION = MathHelper.ToRadians(20f);

        /// <summary>
        /// The duration of the crosshair moving to a new selected tan.
        /// </summary>
        private static readonly float CROSSHAIR_MOVE_DURATION = 0.25f;

        /// <summary>
        /// The "game board" where the puzzle is played on.
        /// </summary>
        private static readonly BoundingSquare DESK_BOUNDS = new BoundingSquare(-84, 47.25f, 84, -47.25f);

        /// <summary>
        /// The game where this desk belongs to.
        /// </summary>
        private TangramGame mMyGame;

        /// <summary>
        /// The tans which are used play the puzzle.
        /// </summary>
        private Tan[] mTans;

        /// <summary>
        /// The current pattern which is to be built.
        /// </summary>
        private Pattern mPattern;

        /// <summary>
        /// The index of the current selected tan.
        /// </summary>
        private int mSelectedIndex = -1;

        /// <summary>
        /// The index of the next selected tan.
        /// </summary>
        private int mNextSelectedIndex;

        /// <summary>
        /// True, when the current pattern is solved by the player.
        /// </summary>
        private bool mCurrentPatternSolved;

        /// <summary>
        /// The crosshair instance.
        /// </summary>
        private Crosshair mCrosshair;

        /// <summary>
        /// The shuffle timer.
        /// </summary>
        private GameLib.GameTimer mShuffleTimer;

        /// <summary>
        /// The shuffle animations.
        /// </summary>
        private AnimationContainer mShuffleAnimations;

        /// <summary>
        /// The move animation of the crosshair.
        /// </summary>
        private MoveAnimation3D mCrosshairMoveAnimation;

        /// <summary>
        /// The pause timer is used to disable moving of tans for a short time after the B button is released.
        /// </summary>
        private GameLib.GameTimer mIgnoreMoveTimer;

        /// <summary>
        /// The GamePadState of the last game cycle, needed to detect the release of the B button.
        /// </summary>
        private GamePadState mPrevGamePadState;

        /// <summary>
        /// The effect which is used when a puzzle is solved.
        /// </summary>
        private BloomEffect mBloomEffect;

        /// <summary>
        /// Animation of the bloom filter when a puzzle is solved.
        /// </summary>
        private AnimationContainer mBloomAnim = new AnimationContainer();

        /// <summary>
        /// The tutorial object, which is only set only if the desk is used for solving tutorial puzzle.
        /// </summary>
        private Tutorial mTutorial;

        private Frame mTrialNotice;

        /// <summary>
        /// The flip button.
        /// </summary>
        private GameLib.GamePad.ButtonControl mFlipButton = GameLib.GamePad.ButtonControl.getControl(GameLib.GamePad.ButtonControl.Bt.RightShoulder);

        /// <summary>
        /// The start button.
        /// </summary>
        private GameLib.GamePad.ButtonControl mStartButton = GameLib.GamePad.ButtonControl.getControl(GameLib.GamePad.ButtonControl.Bt.START);

        private bool mDoNotSave;

        /// <summary>
        ///  A flag showing whether to do soem data saves.
        /// </summary>
        public bool DoNotSave {
            get { return mDoNotSave; }
        }

        /// <summary>
        /// Create new instance.
        /// </summary>
        /// <param name="myGame">The game this desk belongs to.</param>
        public Desk(TangramGame myGame)
            : base(myGame) {
            mMyGame = myGame;
            DrawOrder = 1000;
            UpdateOrder = 1000;

            // The trial notice is built only in trial mode.
            if (Guide.IsTrialMode) {
                mTrialNotice = new Frame(mMyGame);
                mTrialNotice.Anchor = Anchor.CENTER;
                mTrialNotice.Lines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);
                mTrialNotice.Lines.addText(Properties.Resources.desk_msg_trialMode);
                mTrialNotice.calcBoundsAndPositions();
            }
        }

        /// <summary>
        /// Called from game component to load the content, which can't be loaded in the constructor.
        /// </summary>
        public void loadContent() {
            mCrosshair = new Crosshair(mMyGame);
            mBloomEffect = new BloomEffect(0.75f, 2f, 1f, 1f, 1f, 1f, mMyGame);
        }

        /// <summary>
        /// Draw the desk with all its content.
        /// </summary>
        /// <param name="gameTime">The time for the current game cycle.</param>
        public override void Draw(GameTime gameTime) {
            Phase phase = mMyGame.Phase;

            // The phase order matters: every phase from SHUFFLE on draws the desk, and the
            // crosshair shows only from CROSSHAIR_INTRO through CROSSHAIR_OUTRO.
            if (phase >= Phase.SHUFFLE) {

                Matrix view = mMyGame.View;
                BoundingFrustum boundingFrustum = mMyGame.BoundingFrustum;
                GraphicsDevice graphicsDevice = mMyGame.GraphicsDevice;

                // Only the 3D tans go through the bloom pass, and sprite overlays are drawn after
                // it without bloom.
                mBloomEffect.prepare(graphicsDevice);
                foreach (Tan tan in mTans) {
                    tan.draw(graphicsDevice, view, boundingFrustum);
                }
                mBloomEffect.apply(mMyGame.SpriteBatch);

                if (phase >= Phase.CROSSHAIR_INTRO && phase <= Phase.CROSSHAIR_OUTRO) {
                    mCrosshair.draw(graphicsDevice, view, boundingFrustum);
                }

                SpriteBatch spriteBatch = mMyGame.SpriteBatch;
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                if (mPattern != null) {
                    mPattern.drawShapes(spriteBatch, true);
                } else {
                    foreach (Tan tan in mTans) {
                        tan.Shape.drawSprite(spriteBatch, true);
                    }
                    foreach (Tan tan in mTans) {
                        tan.Shape.drawSprite(spriteBatch, false);
                    }
                }

                if (mTutorial != null) {
                    mTutorial.draw();
                } else if (mTrialNotice != null) {
                    // The notice is dropped once the game is bought, so it stops being drawn.
                    if (!Guide.IsTrialMode) { mTrialNotice = null; } else { mTrialNotice.draw(); }
                }

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Update the desk with all its content.
        /// </summary>
        /// <param name="gameTime">The time for the current game cycle.</param>
        public override void Update(GameTime gameTime) {
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (mMyGame.isPaused()) {
                if (mTutorial != null) {
                    mTutorial.checkBackButtonToHideTrialGameComment();
                }
                return;
            }

            if (mTutorial != null) {
                mTutorial.update(elapsedSeconds);
                // The tutorial is checked again because its update may clear it, for example when
                // it finishes.
                if (mTutorial != null && mTutorial.isDialogVisible()) {
                    return;
                }
            }

            Phase phase = mMyGame.Phase;

            // Shuffle runs before the pad is read, so input is ignored while tans are being
            // animated.
            if (phase == Phase.SHUFFLE) {
                shuffle(elapsedSeconds);
                return;
            }

            GamePadState pad = GamePad.GetState(mMyGame.PlayerIndex);

            if (mTutorial == null || mTutorial.allowCrosshair()) {
                // mSelectedIndex is -1 during the crosshair move and shuffle, so the NoDrop lookup
                // is guarded.
                mCrosshair.update(elapsedSeconds, pad, mSelectedIndex != -1 && mTans[mSelectedIndex].NoDrop);
            }

            switch (phase) {
                case Phase.CROSSHAIR_WAIT_FOR_SELECTION:
                    checkForNewTanSelection(pad);
                    break;

                case Phase.CROSSHAIR_MOVE:
                    moveCrosshairToNewTan(elapsedSeconds);
                    break;

                case Phase.PLAY:

                    if (mStartButton.isTriggered(pad, elapsedSeconds)) {
                        mMyGame.pauseGame();
                        if (mTutorial == null) {
                            if (mMyGame.GameType == GameType.STANDARD) {
                                mMyGame.Dialogs.showDialog(new PauseDialog(false, false, mCurrentPatternSolved, mMyGame));
                            } else {
                            // In free-build mode the pause dialog offers saving only while the
                            // selected tan can be dropped.
                            mMyGame.Dialogs.showDialog(new PauseDialog(true, !mTans[mSelectedIndex].NoDrop, false, mMyGame));
                            }
                        } else {
                            YesNoDialog dialog = new YesNoDialog(
                                Properties.Resources.reallyQuitTutorial_title,
                                Properties.Resources.reallyQuitTutorial_subTitle,
                                0,
                                Properties.Resources.msg_yes,
                                Properties.Resources.msg_no,
                                "menuSelect",
                                TangramGame.DIALOG_TITLE_COLOR,
                                TangramGame.DIALOG_CHOICE_COLOR,
                                mMyGame,
                                delegate(bool yesChoice) {
                                    mMyGame.unpauseGame();
                                    if (yesChoice) {
                                        // Leaving the tutorial marks it complete in the save, so
                                        // it is not offered again.
                                        mTutorial = null;
                                        mMyGame.SaveGame.TutorialPhase = Tutorial.Phase.COMPLETE;
                                        mMyGame.switchPhase(Phase.SELECT_GAME);
                                    }
                                });
                            dialog.Background = mMyGame.createUIBackground();
                            mMyGame.Dialogs.showDialog(dialog);
                        }
                        mMyGame.SoundBank.PlayCue("menuSelect");
                    } else {
                        // if B was released since the previous cycle, moving is ignored for a short time
                        // so that starting a puzzle can't cause an autorotating piece.
                        if (mPrevGamePadState.Buttons.B == ButtonState.Pressed && pad.Buttons.B == ButtonState.Released) {
                            // A 250 ms pause after B is released blocks movement. Otherwise a B
                            // press that started the puzzle could carry into play as fine movement
                            // and rotation.
                            mIgnoreMoveTimer = new GameLib.GameTimer(250);
                        } else if (mIgnoreMoveTimer != null) {
                            mIgnoreMoveTimer.update(elapsedSeconds);
                            if (mIgnoreMoveTimer.isExpired()) {
                                mIgnoreMoveTimer = null;
                            }
                        } else {
                            // Movement only runs on frames with no B release and no pause running,
                            // so the release frame itself never moves a tan.
                            moveTan(pad, elapsedSeconds);
                        }
                    }
                    break;
            }
            // The previous state is stored on every frame, including non-PLAY phases, so a release
            // is detected against the very last frame.
            mPrevGamePadState = pad;

            // Bloom animations are cleared once they finish, so hasAnimations skips the update on
            // later frames.
            if (mBloomAnim.hasAnimations()) {
                mBloomAnim.update(elapsedSeconds);
                if (!mBloomAnim.isRunning()) {
                    mBloomAnim.clear();
                }
            }
        }
            
        /// <summary>
        /// Activate/Deactivate tutorial mode.
        /// </summary>
        /// <param name="phase">Activate Tutorial mode for next phase. Set to COMPLETE to deactivate tutorial mode. </param>
        public void setTutorial(Tutorial.Phase phase) {
            if (phase != Tutorial.Phase.COMPLETE) {
                mTutorial = new Tutorial(phase, mMyGame);
            } else {
                mTutorial = null;
            }
        }

        /// <summary>
        /// Returns true, when tutorial mode is active.
        /// </summary>
        public bool isTutorial() {
            return mTutorial != null;
        }

        /// <summary>
        /// Init tans for current puzzle type.
        /// </summary>
        public void initTans() {
            TanShape[] shapes;
            float margin = 64f;

            if (mMyGame.GameType == GameType.STANDARD) {
                shapes = mMyGame.PuzzleType.getTanShapes(Vector2.Zero, null);
                mPattern = mMyGame.Patterns[mMyGame.PuzzleType][mMyGame.PuzzleType.CurrentPattern];
                // The pattern sprites are placed at an offset of their size plus a 64 px margin.
                mPattern.setShapesPos(new Vector2(mPattern.TargetWidth + margin, mPattern.TargetHeight + margin));
            } else {
                shapes = mMyGame.PuzzleType.getTanShapes(new Vector2(145f + margin, 80f + margin), mMyGame.Content);
                mPattern = null;
            }
            mDoNotSave = false;
            mCurrentPatternSolved = false;
            mTans = mMyGame.PuzzleType.getTans(mMyGame, shapes);
            mShuffleTimer = null;
            mShuffleAnimations = null;

            mMyGame.SoundBank.PlayCue("puzzleStart");
        }

        /// <summary>
        /// Move the selected tan according to the given game pad state. Rotate tan, if right stick is used. Flip tan, if flip button is pressed.
        /// </summary>
        /// <param name="pad">State of the game pad.</param>
        /// <param name="elapsedSeconds">The elpased time since last call in seconds.</param>
        private void moveTan(GamePadState pad, float elapsedSeconds) {
            Vector2 leftStick = pad.ThumbSticks.Left;

            float elapsedMilliseconds = elapsedSeconds * 1000;

            // A new tan pos is calculated, tan is set and rotation/flipping may only be performed if the new
            // position is still inside of bounds.
            if (pad.Buttons.Y == ButtonState.Released) {

                bool posSet = false;
                bool doOverlapCheck = false;

                if (mTutorial == null || mTutorial.allowMove()) {
                    if (leftStick.X != 0 || leftStick.Y != 0) {

                        // with elapsedMilliseconds multiplication at the end, the chance of skipping an overlapping is really neglible
                        leftStick *= (float)Math.Pow(leftStick.Length(), 3.0) * MOVE_SPEED * mMyGame.SaveGame.LStickSensitivity * elapsedMilliseconds;
                        if (pad.Buttons.B == ButtonState.Pressed) {
                            // Holding B slows movement tenfold for fine placement.
                            leftStick /= 10;
                        }

                        Vector3 selTanPos = mTans[mSelectedIndex].Pos;
                        float posX = selTanPos.X + leftStick.X;
                        float posY = selTanPos.Y + leftStick.Y;

                        if (mTans[mSelectedIndex].Shape.isInsideBoundsWithPosition(posX, posY, DESK_BOUNDS)) {
                            bool doNewTan = true;
                            do {
                                // Without B, or when the tan already overlaps, it moves freely;
                                // overlap is only flagged afterwards. With B held on a droppable
                                // tan, the step is halved until it no longer overlaps.
                                if (pad.Buttons.B == ButtonState.Released || mTans[mSelectedIndex].NoDrop) {
                                    mTans[mSelectedIndex].setPos(posX, posY, 0f);
                                    mCrosshair.setPos(posX, posY, 1f);
                                    doOverlapCheck = true;
                                    posSet = true;
                                    break;
                                } else if (selectedTanOverlapsOtherIfMovedToPos(posX, posY)) {
                                    // After the first overlap, the tan is no longer placed on the
                                    // first free position. The loop keeps halving the step and
                                    // advancing from the last free position to creep up to the
                                    // contact point.
                                    doNewTan = false;

                                    // The step can shrink to zero through float underflow, which
                                    // ends the loop without moving the tan.
                                    if (leftStick.Length() == 0) {
                                        break;
                                    }

                                    leftStick /= 2;
                                } else if (doNewTan) {
                                    mTans[mSelectedIndex].setPos(posX, posY, 0f);
                                    mCrosshair.setPos(posX, posY, 1f);
                                    posSet = true;
                                    break;
                                } else if (leftStick.Length() > 0) {
                                    leftStick /=2;
                                    // The free position is taken as the new base, so later,
                                    // smaller steps add on top of it.
                                    selTanPos.X = posX;
                                    selTanPos.Y = posY;
                                } else {
                                    // Halving has reached zero, so the tan sits as close as the
                                    // float step allows. The tutorial counts this as precise
                                    // placement.
                                    mTans[mSelectedIndex].setPos(posX, posY, 0f);
                                    mCrosshair.setPos(posX, posY, 1f);
                                    posSet = true;
                                    if (mTutorial != null) {
                                        mTutorial.setPrecision();
                                    }
                                    break;
                                }

                                posX = selTanPos.X + leftStick.X;
                                posY = selTanPos.Y + leftStick.Y;
                            } while (true);
                        } else {
                            // If the target is outside the board, the tan is pulled back by its
                            // overshoot so it rests against the edge. The position is only set if
                            // that differs from where it already is.
                            Vector2 outsideBoundsLengths = mTans[mSelectedIndex].Shape.getMaxDistanceFromBoundsWithPosition(posX, posY, DESK_BOUNDS);
                            posX -= outsideBoundsLengths.X;
                            posY -= outsideBoundsLengths.Y;
                            if (posX != selTanPos.X || posY != selTanPos.Y) {
                                mTans[mSelectedIndex].setPos(posX, posY, 0f);
                                mCrosshair.setPos(posX, posY, 1f);
                                doOverlapCheck = true;
                                posSet = true;
                            }
                        }
                    }
                }

                float rightStickX = pad.ThumbSticks.Right.X;
                if (mTutorial == null || mTutorial.allowRotate()) {
                    if (rightStickX != 0) {
                        // with elapsedMilliseconds multiplication at the end, the chance of skipping an overlapping is really neglible
                        float rotValue = rightStickX * rightStickX * (-Math.Sign(rightStickX) * elapsedMilliseconds) * ROTATION_SPEED;
                        if (rotValue != 0) {
                            float oldRasterRotation = mTans[mSelectedIndex].getRasterRotation();
                            mTans[mSelectedIndex].addRotation(rotValue);
                            if (mTutorial != null) {
                                mTutorial.setRotate(rotValue);
                            }
                            // Only a change of raster step counts: it triggers the tick sound and
                            // the checks. Smaller changes still add up across frames.
                            if (mTans[mSelectedIndex].getRasterRotation() != oldRasterRotation) {
                                Vector3 selTanPos = mTans[mSelectedIndex].Pos;
                                if (mTans[mSelectedIndex].Shape.isInsideBoundsWithPosition(selTanPos.X, selTanPos.Y, DESK_BOUNDS)) {
                                    doOverlapCheck = true;
                                    posSet = true;

                                    mMyGame.SoundBank.PlayCue("rotationTick");
                                } else {
                                    // A rotation that would leave the board is undone by
                                    // subtracting the same amount.
                                    mTans[mSelectedIndex].addRotation(-rotValue);
                                }
                            }
                        }
                    }
                }

                if (mTutorial == null || mTutorial.allowFlip()) {
                    // flip() returning false skips the whole branch, since no flip took place.
                    if (mFlipButton.isTriggered(pad, elapsedSeconds) && mTans[mSelectedIndex].flip()) {
                        Vector3 selTanPos = mTans[mSelectedIndex].Pos;
                        if (mTans[mSelectedIndex].Shape.isInsideBoundsWithPosition(selTanPos.X, selTanPos.Y, DESK_BOUNDS)) {
                            doOverlapCheck = true;
                            posSet = true;

                            mMyGame.SoundBank.PlayCue("flipTan");
                            if (mTutorial != null) {
                                mTutorial.setFlipped();
                            }
                        } else {
                            // A second flip undoes a flip that left the tan outside the board.
                            mTans[mSelectedIndex].flip();
                            mMyGame.SoundBank.PlayCue("noDrop");
                        }
                    }
                }

                if (doOverlapCheck) {
                    checkForTanOverlap();
                }

                if (mPattern != null) {
                    // The solved percentage is only recomputed when something moved, and never
                    // once the pattern is solved, so the bloom and chime play once per puzzle.
                    if (posSet && !mCurrentPatternSolved) {
                        float percentage = mPattern.getSolvedTargetPercentage(mTans);
                        if (percentage >= mPattern.TargetPercentage) {
                            // The pattern counts as solved once coverage reaches its
                            // TargetPercentage threshold, not necessarily 100%.
                            mMyGame.SaveGame.setSolved(mMyGame.Patterns[mMyGame.PuzzleType][mMyGame.PuzzleType.CurrentPattern].ID);

                            GenericAnimation anim;
                            anim = (GenericAnimation)mBloomAnim.add(new GenericAnimation());
                            // Bloom threshold, intensity and blur are animated away from their
                            // resting values of 0.75, 1 and 2, which resetBloomIntensity restores.
                            anim.change(new SetValueDelegate(mBloomEffect.setBloomThreshold), 0.2f, 1f, mBloomEffect.BloomThreshold, 0.25f,  0.5f);
                            anim = (GenericAnimation)mBloomAnim.add(new GenericAnimation());
                            anim.change(new SetValueDelegate(mBloomEffect.setBloomIntensity), 0.2f, 1f, mBloomEffect.BloomIntensity, 2f, 1f);
                            anim = (GenericAnimation)mBloomAnim.add(new GenericAnimation());
                            anim.change(new SetValueDelegate(mBloomEffect.setBlurAmount), 0.2f, 1f, mBloomEffect.BlurAmount, 10f, 4f);

                            mMyGame.SoundBank.PlayCue("successChimes");
                            mCurrentPatternSolved = true;

                            // mark tans as done
                            foreach (Tan t in mTans) {
                                t.setCurrentPatternSolved();
                            }
                        }
                        mMyGame.setSolvedPercentage(percentage, mPattern.TargetPercentage);
                    }
                }
            } else {
                if (mTutorial == null || mTutorial.allowMoveAll()) {
                    if (leftStick.X != 0 || leftStick.Y != 0) {

                        // no correction to position, as we don't have a selected tan as focus and we can't care for several ones.
                        leftStick *= (float)Math.Pow(leftStick.Length(), 3.0) * MOVE_SPEED * elapsedMilliseconds;

                        bool posSet = true;
                        // The move is accepted only if every tan stays inside the board. The loop
                        // stops at the first tan that would leave it.
                        for (int i = 0; posSet && i < mTans.Length; i++) {
                            Vector3 tanPos = mTans[i].Pos;
                            posSet = mTans[i].Shape.isInsideBoundsWithPosition(leftStick.X + tanPos.X, leftStick.Y + tanPos.Y, DESK_BOUNDS);
                        }

                        if (!posSet) {
                            Vector2 maxOutsideValues = Vector2.Zero;
                            for (int i = 0; i < mTans.Length; i++) {
                                Vector3 tanPos = mTans[i].Pos;

                                Vector2 tanValues = mTans[i].Shape.getMaxDistanceFromBoundsWithPosition(leftStick.X + tanPos.X, leftStick.Y + tanPos.Y, DESK_BOUNDS);

                                // The largest overshoot in each direction is kept per axis across
                                // all tans, so subtracting it keeps even the farthest tan on the
                                // board.
                                if (tanValues.X > 0) {
                                    maxOutsideValues.X = Math.Max(maxOutsideValues.X, tanValues.X);
                                } else if (tanValues.X < 0) {
                                    maxOutsideValues.X = Math.Min(maxOutsideValues.X, tanValues.X);
                                }

                                if (tanValues.Y > 0) {
                                    maxOutsideValues.Y = Math.Max(maxOutsideValues.Y, tanValues.Y);
                                } else if (tanValues.Y < 0) {
                                    maxOutsideValues.Y = Math.Min(maxOutsideValues.Y, tanValues.Y);
                                }
                            }

                            leftStick.X = leftStick.X - maxOutsideValues.X;
                            leftStick.Y = leftStick.Y - maxOutsideValues.Y;

                            // If the clamp cancels the move entirely, nothing is set and the
                            // tutorial gets no report.
                            if (leftStick != Vector2.Zero) {
                                posSet = true;
                            }
                        }

                        if (posSet) {
                            for (int i = 0; i < mTans.Length; i++) {
                                Vector3 tanPos = mTans[i].Pos;
                                mTans[i].setPos(leftStick.X + tanPos.X, leftStick.Y + tanPos.Y, 0f);
                                if (i == mSelectedIndex) {
                                    mCrosshair.setPos(leftStick.X + tanPos.X, leftStick.Y + tanPos.Y, 1f);
                                }
                            }
                            if (mTutorial != null) {
                                mTutorial.setMoveAll(leftStick.Length());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if currently selected tan in current position overlaps any other tan and let tan flash if this is the case. Also updates noDrop flag.
        /// </summary>
        private void checkForTanOverlap() {
            Vector3 pos = mTans[mSelectedIndex].Pos;
            bool noDrop = selectedTanOverlapsOtherIfMovedToPos(pos.X, pos.Y);
            if (noDrop != mTans[mSelectedIndex].NoDrop) {
                // The tan is repositioned only when NoDrop changes, because setPos refreshes its
                // overlap colour.
                mTans[mSelectedIndex].NoDrop = noDrop;
                // this will update the color!
                mTans[mSelectedIndex].setPos(pos.X, pos.Y, 0f);
            }
            if (mTutorial != null) {
                if (noDrop) { mTutorial.setOverlap(); }
            }
        }

        /// <summary>
        /// Reset bloom effect to normal.
        /// </summary>
        public void resetBloomIntensity() {
            mBloomEffect.setBloomThreshold(0.75f);
            mBloomEffect.setBloomIntensity(1f);
            mBloomEffect.setBlurAmount(2f);

            mBloomAnim.clear();
        }

        /// <summary>
        /// Check if a currently selected tan is overlapping others if it is moved to given position.
        /// </summary>
        /// <param name="x">The x-value of the location, the tan would be moved to.</param>
        /// <param name="y">The y-value of the location, the tan would be moved to.</param>
        /// <returns>True if intersected.</returns>
        private bool selectedTanOverlapsOtherIfMovedToPos(float x, float y) {
            for (int i = 0; i < mTans.Length; i++) {
                if (i != mSelectedIndex && mTans[mSelectedIndex].Shape.intersectsShapeIfMovedToPos(mTans[i].Shape, x, y)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check for a new tan selection by using the left game pad stick.
        /// </summary>
        /// <param name="pad">State of the game pad.</param>
        private void checkForNewTanSelection(GamePadState pad) {
            // Selection only reacts to a stick pushed almost fully over, at 95% of its range, so
            // resting drift does not jump between tans.
            if (pad.ThumbSticks.Left.Length() < 0.95f) {
                return;
            }

            Vector2 leftStick = pad.ThumbSticks.Left;
            Vector3 selectedTanPos = mTans[mSelectedIndex].Pos;
            GameLib.Util.calcRotationAsRad(leftStick.X, leftStick.Y);

            float nearestDistance = float.MaxValue;
            int nearestIndex = -1;
            for (int i = 0; i < mTans.Length; i++) {
                if (i != mSelectedIndex) {
                    Vector3 relPos = mTans[i].Pos - selectedTanPos;
                    float distance = relPos.Length();
                    // Of the tans within 20 degrees of the stick direction, the nearest one is
                    // chosen. If none fall in that cone, nothing changes.
                    if (distance < nearestDistance) {
                        float angle = GameLib.Util.getAngleBetweenVectors(leftStick.X, leftStick.Y, relPos.X, relPos.Y);
                        if (angle < MAX_SELECT_ANGLE_DEVIATION) {
                            nearestDistance = distance;
                            nearestIndex = i;
                        }
                    }
                }
            }

            if (nearestIndex > -1) {
                mTans[mSelectedIndex].setSelected(false);
                // mSelectedIndex stays -1 until the crosshair arrives, so no tan can be moved
                // during the crosshair move.
                mSelectedIndex = -1;
                mNextSelectedIndex = nearestIndex;

                float posX = mTans[mNextSelectedIndex].Pos.X;
                float posY = mTans[mNextSelectedIndex].Pos.Y;

                mCrosshairMoveAnimation = new MoveAnimation3D();
                mCrosshairMoveAnimation.move(mCrosshair, CROSSHAIR_MOVE_DURATION, 1f,
                                        new Vector3(posX, posY, float.PositiveInfinity));
                mCrosshair.setRotationDuration(Crosshair.ROTATE_DURATION_QUICK);

                mMyGame.switchPhase(Phase.CROSSHAIR_MOVE);
                mMyGame.SoundBank.PlayCue("crosshairMove");
            }
        }

        /// <summary>
        /// Generate shuffle animation and let it run.
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed time.</param>
        private void shuffle(float elapsedSeconds) {
            // The shuffle is a state machine advanced one step per frame: a 1 s wait, then
            // building the animations, then running them, then finishing setup.
            if (mShuffleTimer == null) {
                mShuffleTimer = new GameLib.GameTimer(1000);
            } else  if (!mShuffleTimer.isExpired()) {
                mShuffleTimer.update(elapsedSeconds);
            } else if (mShuffleAnimations == null) {
                if (mTutorial != null) {
                    mTutorial.setShuffleDelayTimerExpired();
                }
                mShuffleAnimations = mMyGame.PuzzleType.getShuffleAnimations(mTans);
            } else if (mShuffleAnimations.isRunning()) {
                mShuffleAnimations.update(elapsedSeconds);
            } else {

                if (mTutorial != null) {
                    mTutorial.setShuffleCompleted();
                }
                completeTanSetup(mMyGame.PuzzleType.StartTanIndex);
            }
        }

        /// <summary>
        /// Set selected tan to index value.
        /// </summary>
        /// <param name="selectedIndex">An index value between 0 and tans array length-1.</param>
        private void completeTanSetup(int selectedIndex) {
            // make selection the main difference between play and shuffle phases
            mSelectedIndex = selectedIndex;

            mTans[mSelectedIndex].setSelected(true);
            // set crosshair manually, as first pos and size info is inside of animation for shuffling
            mCrosshair.setPos(mTans[mSelectedIndex].Pos.X, mTans[mSelectedIndex].Pos.Y, 1f);

            mMyGame.switchPhase(Phase.PLAY);
        }

        /// <summary>
        /// The moving of the crosshair from on to another tan.
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed time since last call in seconds.</param>
        private void moveCrosshairToNewTan(float elapsedSeconds) {
            if (mCrosshairMoveAnimation.isRunning()) {
                mCrosshairMoveAnimation.update(elapsedSeconds);
            } else {
                mSelectedIndex = mNextSelectedIndex;
                mTans[mSelectedIndex].setSelected(true);
                mCrosshair.setRotationDuration(Crosshair.ROTATE_DURATION_STANDARD);
                mMyGame.switchPhase(Phase.CROSSHAIR_WAIT_FOR_SELECTION);
                mCrosshairMoveAnimation = null;
                if (mTutorial != null) {
                    mTutorial.setNewTanSelected();
                }
            }
        }

        /// <summary>
        /// Create a dialog and save a new pattern the player recently build.
        /// </summary>
        public void savePattern() {
            // The union of all tan bounds gives the extent of the built pattern, and index 0 seeds
            // it.
            BoundingSquare pattern = new BoundingSquare();
            for (int i = 0; i < mTans.Length; i++) {
                if (i == 0) {
                    pattern = new BoundingSquare(mTans[i].Shape.BoundingSquare, mTans[i].Pos.X, mTans[i].Pos.Y);
                } else {
                    pattern.add(new BoundingSquare(mTans[i].Shape.BoundingSquare, mTans[i].Pos.X, mTans[i].Pos.Y));
                }
            }
            float posXPatternCenter = pattern.TopLeft.X + pattern.Width / 2f;
            // The Y centre starts from BottomRight, because desk Y grows upward (DESK_BOUNDS top
            // is +47.25, bottom is -47.25).
            float posYPatternCenter = pattern.BottomRight.Y + pattern.Height / 2f;

            ConfirmDialog dialog = new ConfirmDialog(
                Properties.Resources.patternSavedDialog_title,
                Properties.Resources.msg_ok,
                "menuSelect",
                TangramGame.DIALOG_TITLE_COLOR,
                TangramGame.DIALOG_CHOICE_COLOR,
                mMyGame,
                delegate() { mMyGame.unpauseGameAfterAllButtonsReleased(); });
            dialog.Background = mMyGame.createUIBackground();
            mMyGame.Dialogs.showDialog(dialog);

            string patternData = mMyGame.GameInitComponent.Gamertag;  // used here, as mMyGame.Gamertag is not init in face-to-face mode
            for (int i = 0; i < mTans.Length; i++) {
                // Each tan is stored relative to the pattern centre, so a saved pattern does not
                // depend on where it was built on the desk. Entries are separated by "/" and
                // follow the gamertag.
                patternData += ("/" + mTans[i].getValuesAsString(posXPatternCenter, posYPatternCenter));
            }

            GameData.PatternInfo patternInfo = mMyGame.GameData.saveNewPattern(mMyGame.PuzzleType, patternData);
            // The new pattern is appended to the in-memory list as well, so it can be selected
            // without reloading.
            mMyGame.Patterns[mMyGame.PuzzleType].Add(new Pattern(mMyGame.PuzzleType, patternInfo, mMyGame.Content));
        }

        /// <summary>
        /// get all puzzle data important to reinitialize an active puzzle if another puzzle will be loaded
        /// </summary>
        public System.Collections.Generic.List<string> getCurrentlyActivePuzzleData() {
            System.Collections.Generic.List<string> activePuzzleData = new System.Collections.Generic.List<string>();

            // Slot 0 holds the pattern ID, or an empty string in free-build mode where mPattern is
            // null. Slot 1 holds the selected index. Slots 2 to 8 hold one entry per tan, assuming
            // seven tans.
            activePuzzleData.Add(mPattern == null ? "" : mPattern.ID);  // Position 0
            activePuzzleData.Add("" + mSelectedIndex);  // Position 1

            for (int i = 0; i < mTans.Length; i++) {
                // Offsets of 0,0 store absolute desk positions, which setupTansToStoredPositions
                // reads back as they are.
                activePuzzleData.Add(mTans[i].getValuesAsString(0, 0));  // Positions 2 - 8
            }

            return activePuzzleData;
        }

        /// <summary>
        /// set the puzzle tans up the state is was saved in
        /// </summary>
        public void setupTansToStoredPositions(System.Collections.Generic.List<string> activePuzzleData) {
            for (int i = 0; i < mTans.Length; i++) {
                // Each stored tan entry is split on ';' as X;Y;raster rotation steps;flipped.
                // Entries start at index 2, after the pattern ID and the selected index written by
                // getCurrentlyActivePuzzleData.
                string[] tanData = activePuzzleData[i + 2].Split(';');
                // Positions are parsed with the invariant culture, so a saved decimal point reads
                // the same under any console locale. The rotation and flag fields are parsed
                // without a culture.
                mTans[i].setPos(float.Parse(tanData[0], System.Globalization.CultureInfo.InvariantCulture),
                                float.Parse(tanData[1], System.Globalization.CultureInfo.InvariantCulture), 0f);
                // The stored rotation is a count of raster steps, and multiplying by
                // Tan.ROTATION_RASTER turns it back into an angle. Example: 3 steps gives 3 *
                // ROTATION_RASTER.
                mTans[i].setRotation(RotateAnimation3D.Axis.Z, int.Parse(tanData[2]) * Tan.ROTATION_RASTER);
                // Flip is applied as a toggle on the tan's current state, so it gives the saved
                // orientation only when the tan starts unflipped.
                if (bool.Parse(tanData[3])) {
                    mTans[i].flip();
                }
            }
            // Selection has to come before the overlap check, because checkForTanOverlap reads
            // mTans[mSelectedIndex].
            completeTanSetup(int.Parse(activePuzzleData[1]));
            // NoDrop is recomputed from the restored layout instead of being stored, so a restored
            // overlapping tan is coloured as not droppable right away.
            checkForTanOverlap();
        }

        /// <summary>
        /// a tutorial was left for another tutorial
        /// fix the current tutorial, so that it can be played normally in normal mode
        /// </summary>
        public void tutorialIsFinished() {
            // Fixed raster rotations and positions for each of the seven tans. Tan 6 is also
            // forced unflipped, because flip() toggles.
            mTans[0].setPos(2.209982f, -7.983584f, 0f);
            mTans[0].setRotation(RotateAnimation3D.Axis.Z, -9 * Tan.ROTATION_RASTER);

            mTans[1].setPos(6.291715f, 14.95626f, 0f);
            mTans[1].setRotation(RotateAnimation3D.Axis.Z, 27 * Tan.ROTATION_RASTER);

            mTans[2].setPos(16.35629f, -17.62023f, 0f);
            mTans[2].setRotation(RotateAnimation3D.Axis.Z, -72 * Tan.ROTATION_RASTER);

            mTans[3].setPos(-21.07033f, -17.06754f, 0f);
            mTans[3].setRotation(RotateAnimation3D.Axis.Z, 27 * Tan.ROTATION_RASTER);

            mTans[4].setPos(30f, 0f, 0f);
            mTans[4].setRotation(RotateAnimation3D.Axis.Z, -18 * Tan.ROTATION_RASTER);

            mTans[5].setPos(6.576001f, 33.10452f, 0f);
            mTans[5].setRotation(RotateAnimation3D.Axis.Z, 6 * Tan.ROTATION_RASTER);

            mTans[6].setPos(-20, 7f, 0f);
            mTans[6].setRotation(RotateAnimation3D.Axis.Z, 0);
            if (mTans[6].Shape.Flipped) {
                mTans[6].flip();
            }

            mTutorial = null;

            // Setting DoNotSave marks that this layout was placed by code and not built by the
            // player.
            mDoNotSave = true;
        }
    }
}
