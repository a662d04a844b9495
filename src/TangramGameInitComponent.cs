/*
 * Runs the loading and title screen. loadContentAsync builds a background and a pulsing message,
 * both starting hidden, and an invisible gamer picture. The overridden show…Message methods change
 * the message with a fade-out and fade-in and return the wait in milliseconds. While the inherited
 * main-thread action lies strictly between LOAD_GAME_DATA and START_GAME, Update spawns tangram
 * pattern sprites that drift, spin and fade, and drawForGameInit paints them under the message.
 * The mShowDefineZoomMessage flag pauses the patterns and swaps the screen for the zoom frame.
 * initComplete then sends the player to the tutorial question or to game selection.
 */
namespace Tangram
{
    using System;
    using System.Collections.Generic;
    using GameLib;
    using GameLib.Animation;
    using GameLib.Animation.Predef;
    using GameLib.GamePad;
    using GameLib.Scene;
    using GameLib.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;

    public class TangramGameInitComponent : GameInitComponent
    {
        /// <summary>
        /// Seconds for each fade when the message text changes; the show…Message methods return
        /// twice this in milliseconds (0.25 * 2 * 1000 = 500) as the time a text change takes.
        /// </summary>
        private static readonly float TEXT_FADE_IN_FADE_OUT_DURATION = 0.25f;
        /// <summary>
        /// Every pattern sprite starts here and moves 640 px left or right, so from x 640 it ends
        /// at x 0 or x 1280.
        /// </summary>
        private static readonly Vector2 START_POS = new Vector2(640.0f, 540.0f);
        private const float PATTERN_FADE_DURATION = 1.5f;
        private const float PATTERN_SHOW_DURATION = 6.0f;
        /// <summary>
        /// 9 seconds in all (1.5 + 6 + 1.5). The scale, rotation and move animations each span this
        /// whole time, and the spawn interval is a tenth of it.
        /// </summary>
        private const float PATTERN_TOTAL_DURATION =
            PATTERN_FADE_DURATION + PATTERN_SHOW_DURATION + PATTERN_FADE_DURATION;
        private const float PATTERN_MOVE_DISTANCE = 640.0f;
        private const float PATTERN_ROTATION = MathHelper.Pi;
        /// <summary>
        /// One cell of the samplePatterns sheet, which is read as 8 columns by 5 rows, 40 cells in
        /// all.
        /// </summary>
        private const int PATTERN_SOURCE_WIDTH = 148;
        private const int PATTERN_SOURCE_HEIGHT = 188;
        private const int PATTERN_SOURCE_X_COUNT = 8;
        private const int PATTERN_SOURCE_Y_COUNT = 5;
        /// <summary>
        /// Extra pixels subtracted from the gamer picture's y, lifting it further above the
        /// message.
        /// </summary>
        private const int GAMER_PICTURE_GAP = 10;

        private TextElem mMessage;
        private Frame mDefineZoomMessage;
        /// <summary>
        /// When true, Update neither spawns nor steps patterns, and drawForGameInit draws only the
        /// zoom frame.
        /// </summary>
        private bool mShowDefineZoomMessage = false;
        private Sprite mBackground;
        private AlphaFadeIn mTextFadeIn;
        private AlphaFadeIn mBackgroundFadeIn;
        private UniformScaleLoop mPulse;
        private GenericAnimation mGamerPictureFade;
        private Rectangle mGamerPictureDestRect;
        /// <summary>
        /// Starts fully transparent. drawForGameInit skips the picture while alpha is 0, and
        /// showLoadingPlayerDataMessage animates only this alpha byte.
        /// </summary>
        private Color mGamerPictureColor = new Color(255, 255, 255, 0);

        /// <summary>
        /// Live patterns, each a sprite with its own animations; Update drops an entry once those
        /// stop running.
        /// </summary>
        private List<PatternInfo> mPatterns;
        /// <summary>
        /// First expires after 0.1 s of pattern time, then is restarted with 0.9 s after each
        /// spawn.
        /// </summary>
        private GameTimer mPatternTimer;
        /// <summary>
        /// Counts spawned patterns; it picks the sheet cell and alternates the move direction, with
        /// even counts going left.
        /// </summary>
        private int mPatternCounter = 0;
        private Random mRandom;

        public TangramGameInitComponent(TangramGame myGame)
            : base("menuSelect", "menuChange", Color.Black, Color.Red, TangramGame.TEXT_COLOR, myGame)
        {
        }

        protected override void loadContentAsync()
        {
            // no need to load the content twice...
            mMyGame.Content.Load<Texture2D>("Images/samplePatterns");

            mPatterns = new List<PatternInfo>();
            mPatternTimer = new GameTimer(0.10f);
            mRandom = new Random();

            mBackground = new Sprite("Images/loadingScreen", GameBase.SCREEN_CENTER, Color.White, mMyGame.Content);
            // Background and message stay invisible until showLoadingGameDataMessage starts their
            // 0.5 s fade-ins.
            mBackground.Alpha = 0.0f;
            addSprite(mBackground);
            mBackgroundFadeIn = new AlphaFadeIn(mBackground, 0.5f);
            mAnimations.add(mBackgroundFadeIn);

            mMessage = new TextElem(Properties.Resources.gameInit_msg_loadingGameData, mMyGame.StandardFont, TangramGame.TEXT_COLOR);
            // The text is centred on the screen centre, horizontally and vertically.
            mMessage.setPosInfo(new Vector2(GameBase.SCREEN_CENTER.X, GameBase.SCREEN_CENTER.Y - mMessage.Bounds.Y / 2.0f), 0, Align.CENTER);
            mMessage.Alpha = 0.0f;
            mTextFadeIn = new AlphaFadeIn(mMessage, 0.5f);
            mAnimations.add(mTextFadeIn);
            // These two are registered as the message's before-change and after-change animations,
            // which is why a text change takes two fade durations;
            // setTextIgnoringBeforeAndAfterAnimations bypasses them.
            AlphaFadeOut textFadeOut = new AlphaFadeOut(mMessage, TEXT_FADE_IN_FADE_OUT_DURATION);
            mAnimations.add(textFadeOut);
            mMessage.addBeforeChangeAnimation(textFadeOut);
            AlphaFadeIn textFadeIn = new AlphaFadeIn(mMessage, TEXT_FADE_IN_FADE_OUT_DURATION);
            mAnimations.add(textFadeIn);
            mMessage.addAfterChangeAnimation(textFadeIn);

            mGamerPictureFade = new GenericAnimation();
            mAnimations.add(mGamerPictureFade);
            // 64 by 64 at x 608, so it is centred on x 640; its y is pulled up by half the message
            // height plus GAMER_PICTURE_GAP.
            mGamerPictureDestRect = new Rectangle(608, 296 - (int)mMessage.Bounds.Y / 2 - GAMER_PICTURE_GAP, 64, 64);

            // Started at once and looped, so the pulse is already running when the text fades in.
            mPulse = new UniformScaleLoop(mMessage, 1.1f, 1.0f, 1.0f, 0.75f);
            mPulse.Loop = true;
            mPulse.start();
            mAnimations.add(mPulse);

            // Its lines are rebuilt on every showDefineZoomMessage call.
            mDefineZoomMessage = new Frame(mMyGame);
            mDefineZoomMessage.Anchor = Anchor.CENTER;
            mDefineZoomMessage.Padding = 250.0f;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Patterns run only after game data loading has been passed and before the game
            // starts, and are frozen, not cleared, while the zoom prompt shows.
            if (mMainThreadAction > MainThreadAction.LOAD_GAME_DATA &&
                mMainThreadAction < MainThreadAction.START_GAME &&
                !mShowDefineZoomMessage)
            {
                // At most one pattern spawns per frame: on expiry one sprite is built and the
                // timer restarts.
                mPatternTimer.update((float)gameTime.ElapsedGameTime.TotalSeconds);
                if (mPatternTimer.isExpired())
                {
                    // Cycles through all 40 sheet cells. For example, counter 13 gives cell 13,
                    // row 1, col 5, so the source rectangle is (740, 188, 148, 188). Counter 40
                    // wraps back to cell 0.
                    int cell = mPatternCounter % (PATTERN_SOURCE_X_COUNT * PATTERN_SOURCE_Y_COUNT);
                    int row = cell / PATTERN_SOURCE_X_COUNT;
                    int col = cell - row * PATTERN_SOURCE_X_COUNT;
                    Rectangle source = new Rectangle(col * PATTERN_SOURCE_WIDTH, row * PATTERN_SOURCE_HEIGHT, PATTERN_SOURCE_WIDTH, PATTERN_SOURCE_HEIGHT);
                    Sprite sprite = new Sprite("Images/samplePatterns", START_POS, source,
                                               Color.White, mMyGame.Content);

                    AnimationContainer animations = new AnimationContainer();

                    // fade
                    AlphaAnimation alphaAnim = new AlphaAnimation();
                    // Alpha begins at 0; the three segments last 1.5, 6 and 1.5 seconds, adding up
                    // to PATTERN_TOTAL_DURATION, and the last one ends at 0.
                    alphaAnim.init(sprite, 0.0f);
                    alphaAnim.addAlphas(PATTERN_FADE_DURATION, 1, 1);
                    alphaAnim.addAlphas(PATTERN_SHOW_DURATION, 1, float.PositiveInfinity);
                    alphaAnim.addAlphas(PATTERN_FADE_DURATION, 1, 0);
                    alphaAnim.start(); 
                    animations.add(alphaAnim);

                    // scale
                    UniformScaleAnimation scaleAnim = new UniformScaleAnimation();
                    scaleAnim.scale(sprite, PATTERN_TOTAL_DURATION, 1.0f, 0.5f, 1.25f);
                    animations.add(scaleAnim);

                    // rotate
                    RotateAnimation2D rotateAnim = new RotateAnimation2D();
                    // Start angle is uniform in [0, 2π). The turn is π plus up to ±π/4: NextDouble
                    // 0.75 gives π + 0.5 * π/4 = 1.125π, so every turn lies between 0.75π and
                    // 1.25π.
                    float randomStartRotation = (float)(mRandom.NextDouble() * MathHelper.TwoPi);
                    rotateAnim.rotateBy(sprite, PATTERN_TOTAL_DURATION, 1.0f, randomStartRotation,
                                        PATTERN_ROTATION + (float)(mRandom.NextDouble() - 0.5) * 2.0f * MathHelper.PiOver4);
                    animations.add(rotateAnim);

                    // move
                    MoveAnimation2D moveAnim = new MoveAnimation2D();
                    // The counter is incremented here, after the cell was chosen: counter 0 moves
                    // to x 0, counter 1 to x 1280, and so on alternately.
                    moveAnim.move(sprite, PATTERN_TOTAL_DURATION, 1.0f, START_POS + Vector2.UnitX *
                                  (mPatternCounter++ % 2 == 0 ? -PATTERN_MOVE_DISTANCE : PATTERN_MOVE_DISTANCE));
                    animations.add(moveAnim);
                    mPatterns.Add(new PatternInfo(sprite, animations));

                    // The next spawn comes 0.9 s later, so with 9 s lifetimes about ten patterns
                    // overlap on screen.
                    mPatternTimer.restart(PATTERN_TOTAL_DURATION * 0.1f);
                }

                float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Walks backwards so that RemoveAt(i) cannot shift an unvisited entry into an
                // index already passed.
                for (int i = mPatterns.Count - 1; i >= 0; i--)
                {
                    PatternInfo pattern = mPatterns[i];
                    pattern.mAnimations.update(seconds);
                    if (!pattern.mAnimations.isRunning())
                    {
                        // Once the container reports it is no longer running, the pattern is
                        // dropped and no longer drawn.
                        mPatterns.RemoveAt(i);
                    }
                }
            }
        }

        protected override void drawForGameInit(GameTime gameTime)
        {
            // NonPremultiplied treats colours as straight alpha, so the alpha-0 white of
            // mGamerPictureColor draws nothing and partial alphas blend as set.
            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // The zoom prompt replaces everything. Otherwise content is drawn only once
            // loadContentAsync has assigned mMessage, which it does after mPatterns.
            if (mShowDefineZoomMessage)
            {
                mDefineZoomMessage.draw();
            }
            else if (mMessage != null)
            {
                if (mPatterns != null)
                {
                    // Patterns go first; Immediate mode draws in call order, so the message and
                    // picture end up on top.
                    foreach (PatternInfo pattern in mPatterns)
                    {
                        pattern.mSprite.draw(mSpriteBatch);
                    }
                }
                mMessage.draw(mSpriteBatch);
                if (mGamerPictureColor.A > 0)
                {
                    mSpriteBatch.Draw(GamerPicture, mGamerPictureDestRect, mGamerPictureColor);
                }
            }
            mSpriteBatch.End();
        }

        /// <summary>
        /// Players at FIRST_VISIT get the first-visit question. Those part-way through are asked
        /// whether to continue from their saved phase. Only COMPLETE skips straight to game selection.
        /// </summary>
        protected override void initComplete()
        {
            SaveGame saveGame = ((TangramGame)mMyGame).SaveGame;
            if (saveGame.TutorialPhase == Tutorial.Phase.FIRST_VISIT)
            {
                // The message names the signed-in gamer, and a yes answer starts the tutorial from
                // START.
                showTutorialQuestion(
                    Properties.Resources.firstVisitToGameDialog_title,
                    String.Format(Properties.Resources.firstVisitToGameDialog_msg, mMyGame.GameInitComponent.Gamertag),
                    Tutorial.Phase.START);
            }
            else if (saveGame.TutorialPhase != Tutorial.Phase.COMPLETE)
            {
                // Resumes from the phase already stored rather than from START.
                showTutorialQuestion(
                    Properties.Resources.continueTutorialDialog_title,
                    Properties.Resources.continueTutorialDialog_subtitle,
                    saveGame.TutorialPhase);
            }
            else
            {
                ((TangramGame)mMyGame).switchPhase(Phase.SELECT_GAME);
            }
        }

        /// <summary>
        /// Yes is preselected, and the callback captures tutorialStartPhase for when the answer
        /// arrives.
        /// </summary>
        private void showTutorialQuestion(string title, string subtitle, Tutorial.Phase tutorialStartPhase)
        {
            YesNoDialog dialog = new YesNoDialog(title, subtitle, YesNoDialog.Choice.YES,
                Properties.Resources.msg_yes, Properties.Resources.msg_no,
                "menuSelect", TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR, mMyGame,
                delegate(bool yesChoice)
                {
                    mMyGame.unpauseGame();
                    // A no stores COMPLETE, so a later initComplete on the same SaveGame goes
                    // straight to SELECT_GAME.
                    if (yesChoice)
                    {
                        UI.HelpDialog.startTutorial(tutorialStartPhase, (TangramGame)mMyGame);
                    }
                    else
                    {
                        ((TangramGame)mMyGame).SaveGame.TutorialPhase = Tutorial.Phase.COMPLETE;
                        ((TangramGame)mMyGame).switchPhase(Phase.SELECT_GAME);
                    }
                });
            // The background is set before showDialog receives the dialog.
            dialog.Background = ((TangramGame)mMyGame).createUIBackground();
            mMyGame.Dialogs.showDialog(dialog);
        }

        override protected int showLoadingGameDataMessage()
        {
            // Starts both 0.5 s fade-ins; the returned 500 ms matches their length.
            mTextFadeIn.start();
            mBackgroundFadeIn.start();
            return 500;
        }

        override protected int showLoadingPlayerDataMessage()
        {
            // Maps the animated 0 to 1 value onto the alpha byte over 0.25 s; for example 0.5
            // gives (byte)127.5 = 127.
            mGamerPictureFade.change((currentValue) => { mGamerPictureColor.A = (byte)(currentValue * 255.0f); },
                TEXT_FADE_IN_FADE_OUT_DURATION, 1.0f, 0.0f, 1.0f);
            mMessage.Text = String.Format(Properties.Resources.gameInit_msg_loadingPlayerData, Gamertag);
            return (int)((TEXT_FADE_IN_FADE_OUT_DURATION * 2.0f) * 1000);
        }

        override protected int showPressStartToBeginMessage(bool afterSignout)
        {
            // Hides the gamer picture and leaves the zoom prompt, so patterns resume if the
            // main-thread action is still in range.
            mGamerPictureColor = new Color(255, 255, 255, 0);
            mShowDefineZoomMessage = false;
            if (afterSignout)
            {
                // After a sign-out the text is swapped with no fades, so there is nothing to wait
                // for and 0 is returned.
                mMessage.setTextIgnoringBeforeAndAfterAnimations(Properties.Resources.gameInit_msg_pressStartToBegin);
                return 0;
            }
            else
            {
                mMessage.Text = Properties.Resources.gameInit_msg_pressStartToBegin;
            }
            return (int)((TEXT_FADE_IN_FADE_OUT_DURATION * 2.0f) * 1000);
        }

        override protected void showDefineZoomMessage(bool firstGameStart)
        {
            mShowDefineZoomMessage = true;
            // Cleared first so that repeated calls rebuild the text instead of appending to it.
            mDefineZoomMessage.Lines.clearLines();
            // Each setTextAttributes call styles the text added after it: left-aligned body text,
            // then a centred glyph from the button font, then the action label.
            mDefineZoomMessage.Lines.setTextAttributes(mMyGame.StandardFont, TangramGame.TEXT_COLOR, Align.LEFT);
            if (firstGameStart)
            {
                mDefineZoomMessage.Lines.addText(Properties.Resources.gameInit_msg_defineZoomAtFirstStart);
            }
            else
            {
                mDefineZoomMessage.Lines.addText(Properties.Resources.gameInit_msg_defineZoom);
            }
            mDefineZoomMessage.Lines.addVertPadding(30.0f);
            mDefineZoomMessage.Lines.setTextAttributes(mMyGame.XBoxButtonsFont, Color.White, Align.CENTER);
            mDefineZoomMessage.Lines.addText("b");
            mDefineZoomMessage.Lines.setTextAttributes(mMyGame.StandardFont, TangramGame.TEXT_COLOR, Align.LEFT);
            // On the first start the label is followed by a smaller centred hint about the options
            // menu; otherwise the label is just OK.
            if (firstGameStart)
            {
                mDefineZoomMessage.Lines.addText(" " + Properties.Resources.msg_continue);
                mDefineZoomMessage.Lines.addVertPadding(30.0f);
                mDefineZoomMessage.Lines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.CENTER);
                mDefineZoomMessage.Lines.addText(Properties.Resources.gameInit_msg_defineZoomInOptionsMenu);
            }
            else
            {
                mDefineZoomMessage.Lines.addText(" " + Properties.Resources.msg_ok);
            }
            // Layout is computed only after every line is in place.
            mDefineZoomMessage.calcBoundsAndPositions();

        }

        override protected Texture2D getTitleSafeCornerSprite()
        {
            return mMyGame.Content.Load<Texture2D>("Images/titleSafeCornerArrow");
        }

        /// <summary>
        /// Pairs a spawned sprite with its animations, so Update can step them and drawForGameInit
        /// can draw the sprite.
        /// </summary>
        private struct PatternInfo
        {
            public Sprite mSprite;
            public AnimationContainer mAnimations;

            public PatternInfo(Sprite sprite, AnimationContainer animations)
            {
                mSprite = sprite;
                mAnimations = animations;
            }
        }
    }
}
