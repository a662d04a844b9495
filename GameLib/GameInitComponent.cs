using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using GameLib.GamePad;
using GameLib.IO;
using GameLib.Scene;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    /// <summary>
    /// The start of the game, as a background component drawn over everything: the loading
    /// screen while worker threads load, "press START to begin", the sign-in of the profile on
    /// the controller that pressed START, "loading player data", the title-safe zoom definition
    /// at the first start, then initComplete. Afterwards it keeps the player (gamertag, picture,
    /// presence), shows the player display and runs the zoom definition from the options.
    /// </summary>
    public abstract class GameInitComponent : Background
    {
        /// <summary>The step the start is in (in this order; RUNNING once the game runs).</summary>
        public enum MainThreadAction
        {
            LOAD_GAME_DATA, WAIT_FOR_GAME_DATA, DETECT_PLAYER, SIGN_IN, LOAD_PLAYER_DATA, DEFINE_ZOOM, START_GAME, RUNNING
        }

        private const float MIN_ZOOM = 0.8f;
        private const float ZOOM_STEP = 0.01f;

        protected MainThreadAction mMainThreadAction = MainThreadAction.LOAD_GAME_DATA;

        private readonly string mSelectSound, mChangeSound;
        private readonly Color mHighlightColor, mTextColor;
        private volatile bool mWorkerRunning, mInitContentLoaded;
        private Exception mWorkerError;
        private int mIdleFrames;
        private float mDelaySeconds, mLoadingSeconds;
        private readonly bool[] mStartWasPressed = { true, true, true, true };
        private SignedInGamer mPlayer;
        private Texture2D mGamerPicture;
        private bool mGameDataLoaded, mSignOutPending, mZoomFromMenu;
        private TitleSafeZoomData mZoomData;
        private Texture2D mCornerSprite;
        private StickControl mZoomStickUpDown, mZoomStickLeftRight;
        private ButtonControl mZoomConfirmButton;
        private Frame mPlayerDisplay;
        private bool mPlayerDisplayShown;

        /// <summary>
        /// selectSound, changeSound: cues for confirming and for changing a value (zoom
        /// definition, GameLib's dialogs); backgroundColor: the loading screen's clear colour;
        /// highlightColor: the zoom corner arrows and dialog titles; textColor: dialog texts.
        /// </summary>
        protected GameInitComponent(string selectSound, string changeSound, Color backgroundColor,
                                    Color highlightColor, Color textColor, GameBase myGame)
            : base(backgroundColor, myGame)
        {
            mSelectSound = selectSound;
            mChangeSound = changeSound;
            mHighlightColor = highlightColor;
            mTextColor = textColor;
        }

        /// <summary>The signed-in player's profile (null before sign-in).</summary>
        public SignedInGamer Player
        {
            get { return mPlayer; }
        }

        public string Gamertag
        {
            get { return mPlayer != null ? mPlayer.Gamertag : mMyGame.getResourceText("gameInit_msg_noProfileGamertag"); }
        }

        public Texture2D GamerPicture
        {
            get { return mGamerPicture; }
        }

        public void setGamerPresence(GamerPresenceMode mode)
        {
            if (mPlayer != null)
            {
                mPlayer.Presence.PresenceMode = mode;
            }
        }

        /// <summary>Shows the player's picture, gamertag (in gamertagColor) and controller number
        /// at the anchor, over the menus; alpha 0..1 is its opacity.</summary>
        public void showPlayerDisplay(Anchor anchor, SpriteFont font, float scale, Color textColor,
                                      Color gamertagColor, Align align, float alpha)
        {
            textColor = withAlpha(textColor, alpha);
            mPlayerDisplay = new Frame(mMyGame);
            mPlayerDisplay.Anchor = anchor;
            var lines = mPlayerDisplay.Lines;
            lines.setTextAttributes(font, scale, textColor, align);
            if (mGamerPicture != null)
            {
                lines.addElem(new ImageElem(mGamerPicture, withAlpha(Color.White, alpha)));
                lines.addBreak();
            }
            lines.setTextAttributes(font, scale, withAlpha(gamertagColor, alpha), align);
            lines.addText(Gamertag);
            lines.addBreak();
            lines.setTextAttributes(font, scale, textColor, align);
            lines.addText(String.Format(mMyGame.getResourceText("playerDisplay_msg_controller"), (int)mMyGame.PlayerIndex + 1));
            if (mMyGame.SaveWorker.StorageDevice == null)
            {
                lines.addBreak();
                lines.addText(mMyGame.getResourceText("playerDisplay_msg_savingDisabled"));
            }
            mPlayerDisplay.calcBoundsAndPositions();
            mPlayerDisplayShown = true;
        }

        public void hidePlayerDisplay()
        {
            mPlayerDisplayShown = false;
        }

        /// <summary>Lets the player set the title-safe zoom: corner arrows mark the edges of the
        /// shown area, the stick moves them, A confirms and keeps it. fromMenu: called from the
        /// game's options (otherwise the first start, which goes on with initComplete).</summary>
        public void startTitleSafeZoomDefinition(bool fromMenu)
        {
            mZoomFromMenu = fromMenu;
            mZoomStickUpDown = StickControl.getControl(StickControl.St.LEFT);
            mZoomStickLeftRight = StickControl.getControl(StickControl.St.LEFT);
            mZoomConfirmButton = ButtonControl.getControl(ButtonControl.Bt.A);
            if (mCornerSprite == null)
            {
                mCornerSprite = getTitleSafeCornerSprite();
            }
            showDefineZoomMessage(!fromMenu);
            mMainThreadAction = MainThreadAction.DEFINE_ZOOM;
        }

        /// <summary>Loads the loading screen's own content (on the loading thread, first).</summary>
        protected abstract void loadContentAsync();
        /// <summary>Draws the loading screen, or the zoom message while the zoom is defined.</summary>
        protected abstract void drawForGameInit(GameTime gameTime);
        /// <summary>The start is done: the game takes over.</summary>
        protected abstract void initComplete();
        /// <summary>Each show*Message returns the milliseconds to wait before the next step.</summary>
        protected abstract int showLoadingGameDataMessage();
        protected abstract int showLoadingPlayerDataMessage();
        protected abstract int showPressStartToBeginMessage(bool afterSignout);
        protected abstract void showDefineZoomMessage(bool firstGameStart);
        /// <summary>The arrow drawn in each corner of the shown area (pointing to its top-left corner).</summary>
        protected abstract Texture2D getTitleSafeCornerSprite();

        internal bool isDefiningZoom()
        {
            return mMainThreadAction == MainThreadAction.DEFINE_ZOOM;
        }

        public override void Update(GameTime gameTime)
        {
            if (mWorkerError != null)
            {
                ExceptionDispatchInfo.Capture(mWorkerError).Throw();
            }
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (mMainThreadAction > MainThreadAction.LOAD_GAME_DATA)
            {
                base.Update(gameTime);
            }
            mDelaySeconds -= elapsed;
            mLoadingSeconds += elapsed;
            mIdleFrames = mWorkerRunning ? 0 : mIdleFrames + 1;
            // Two idle frames: a dialog shown by the worker has reached the dialog stack.
            bool ready = mIdleFrames >= 2 && mDelaySeconds <= 0f && mMyGame.Dialogs.Count == 0;

            if (mSignOutPending && !mWorkerRunning)
            {
                mMyGame.resetGameToDetectPlayerState();
                return;
            }
            switch (mMainThreadAction)
            {
                case MainThreadAction.LOAD_GAME_DATA:
                    if (!mInitContentLoaded && !mWorkerRunning)
                    {
                        startWorker(delegate
                        {
                            loadContentAsync();
                            mInitContentLoaded = true;
                            mMyGame.loadContentAsyncPart1();
                            mMyGame.loadContentAsyncPart2();
                            mZoomData = new TitleSafeZoomData(mMyGame);
                        });
                    }
                    else if (mInitContentLoaded)
                    {
                        mDelaySeconds = showLoadingGameDataMessage() / 1000f;
                        mMainThreadAction = MainThreadAction.WAIT_FOR_GAME_DATA;
                    }
                    break;

                case MainThreadAction.WAIT_FOR_GAME_DATA:
                    if (ready && mLoadingSeconds * 1000f >= mMyGame.MinLoadingMilliseconds)
                    {
                        mGameDataLoaded = true;
                        mMyGame.TitleSafeZoom = mZoomData.Zoom;
                        mDelaySeconds = showPressStartToBeginMessage(false) / 1000f;
                        mMainThreadAction = MainThreadAction.DETECT_PLAYER;
                    }
                    break;

                case MainThreadAction.DETECT_PLAYER:
                    if (ready)
                    {
                        detectPlayer();
                    }
                    break;

                case MainThreadAction.SIGN_IN:
                    if (!Guide.IsVisible)
                    {
                        signIn();
                    }
                    break;

                case MainThreadAction.LOAD_PLAYER_DATA:
                    if (ready)
                    {
                        if (mZoomData.Defined)
                        {
                            mMainThreadAction = MainThreadAction.START_GAME;
                        }
                        else
                        {
                            startTitleSafeZoomDefinition(false);
                        }
                    }
                    break;

                case MainThreadAction.DEFINE_ZOOM:
                    defineZoom(elapsed);
                    break;

                case MainThreadAction.START_GAME:
                    mMainThreadAction = MainThreadAction.RUNNING;
                    mMyGame.setStandardComponentsActive(true);
                    mMyGame.unpauseGame();
                    initComplete();
                    break;
            }
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                mStartWasPressed[(int)i] = Microsoft.Xna.Framework.Input.GamePad.GetState(i).Buttons.Start == ButtonState.Pressed;
            }
        }

        /// <summary>During the start (and the zoom definition): the loading screen, the message
        /// and the corner arrows over everything else.</summary>
        public override void Draw(GameTime gameTime)
        {
            if (mMainThreadAction == MainThreadAction.LOAD_GAME_DATA || mMainThreadAction == MainThreadAction.RUNNING)
            {
                return;
            }
            base.Draw(gameTime);
            drawForGameInit(gameTime);
            if (mMainThreadAction == MainThreadAction.DEFINE_ZOOM)
            {
                SpriteBatch spriteBatch = mMyGame.SpriteBatch;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                Vector2[] corners = { Vector2.Zero, new Vector2(GameBase.VIRTUAL_WIDTH, 0), new Vector2(GameBase.VIRTUAL_WIDTH, GameBase.VIRTUAL_HEIGHT), new Vector2(0, GameBase.VIRTUAL_HEIGHT) };
                for (int i = 0; i < corners.Length; i++)
                {
                    spriteBatch.Draw(mCornerSprite, corners[i], null, mHighlightColor, i * MathHelper.PiOver2, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                }
                spriteBatch.End();
            }
        }

        /// <summary>Called by GameBase after the dialogs are drawn.</summary>
        internal void drawPlayerDisplay()
        {
            if (mPlayerDisplayShown && mPlayerDisplay != null && mMainThreadAction == MainThreadAction.RUNNING)
            {
                mMyGame.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                mPlayerDisplay.draw();
                mMyGame.SpriteBatch.End();
            }
        }

        /// <summary>Back to "press START" after the player signed out (GameBase.resetGameToDetectPlayerState).</summary>
        internal void reset()
        {
            mSignOutPending = false;
            mPlayer = null;
            mGamerPicture = null;
            mPlayerDisplayShown = false;
            mZoomFromMenu = false;
            mGameDataLoaded = false;
            mDelaySeconds = showPressStartToBeginMessage(true) / 1000f;
            mMainThreadAction = MainThreadAction.DETECT_PLAYER;
        }

        internal void playerSignedOut(SignedInGamer gamer)
        {
            if (mPlayer != null && gamer == mPlayer)
            {
                mSignOutPending = true;
            }
        }

        /// <summary>Shows a message with an OK choice (GameLib's texts, by resource key). Any thread.</summary>
        internal void showMessageDialog(string titleKey, string messageKey)
        {
            mMyGame.Dialogs.showDialog(new ConfirmDialog(mMyGame.getResourceText(titleKey), mMyGame.getResourceText(messageKey), 0,
                mMyGame.getResourceText("msg_ok"), mSelectSound, mHighlightColor, mTextColor, mMyGame, null));
        }

        /// <summary>START on any controller makes it the player's controller and signs its profile in.</summary>
        private void detectPlayer()
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (!mStartWasPressed[(int)i] && Microsoft.Xna.Framework.Input.GamePad.GetState(i).Buttons.Start == ButtonState.Pressed)
                {
                    mMyGame.PlayerIndex = i;
                    if (Gamer.SignedInGamers[i] == null)
                    {
                        Guide.ShowSignIn(1, false);
                    }
                    mMainThreadAction = MainThreadAction.SIGN_IN;
                    return;
                }
            }
        }

        /// <summary>With the profile signed in, loads the player's data (and the game data again
        /// after a sign-out) on a worker thread; without one, back to "press START".</summary>
        private void signIn()
        {
            mPlayer = Gamer.SignedInGamers[mMyGame.PlayerIndex];
            if (mPlayer == null)
            {
                mDelaySeconds = showPressStartToBeginMessage(false) / 1000f;
                mMainThreadAction = MainThreadAction.DETECT_PLAYER;
                return;
            }
            mGamerPicture = mPlayer.GetProfile().GamerPicture;
            mDelaySeconds = showLoadingPlayerDataMessage() / 1000f;
            bool loadGameData = !mGameDataLoaded;
            mGameDataLoaded = true;
            PlayerIndex player = mMyGame.PlayerIndex;
            startWorker(delegate
            {
                if (loadGameData)
                {
                    mMyGame.loadContentAsyncPart2();
                }
                mMyGame.SaveWorker.selectUserDevice(player);
                mMyGame.loadPlayerData();
            });
            mMainThreadAction = MainThreadAction.LOAD_PLAYER_DATA;
        }

        /// <summary>Stick up/right widens the shown area, down/left narrows it; A keeps it.</summary>
        private void defineZoom(float elapsed)
        {
            GamePadState pad = Microsoft.Xna.Framework.Input.GamePad.GetState(mMyGame.PlayerIndex);
            StickControl.Dir upDown = mZoomStickUpDown.getStickDirection2UpDown(pad, elapsed, 0.5f);
            StickControl.Dir leftRight = mZoomStickLeftRight.getStickDirection2LeftRight(pad, elapsed);
            int step = upDown == StickControl.Dir.UP || leftRight == StickControl.Dir.Right ? 1
                     : upDown == StickControl.Dir.DOWN || leftRight == StickControl.Dir.Left ? -1 : 0;
            float zoom = MathHelper.Clamp(mMyGame.TitleSafeZoom + step * ZOOM_STEP, MIN_ZOOM, 1f);
            if (zoom != mMyGame.TitleSafeZoom)
            {
                mMyGame.TitleSafeZoom = zoom;
                mMyGame.SoundBank.PlayCue(mChangeSound);
            }
            if (mZoomConfirmButton.isTriggered(pad, elapsed))
            {
                mMyGame.SoundBank.PlayCue(mSelectSound);
                mZoomData.Zoom = zoom;
                mZoomData.Defined = true;
                mMyGame.SaveWorker.addSaveClient(mZoomData);
                mMainThreadAction = mZoomFromMenu ? MainThreadAction.RUNNING : MainThreadAction.START_GAME;
            }
        }

        private void startWorker(ThreadStart work)
        {
            mWorkerRunning = true;
            Thread thread = new Thread(delegate()
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    mWorkerError = e;
                }
                finally
                {
                    mWorkerRunning = false;
                }
            });
            thread.IsBackground = true;
            thread.Name = "GameInit";
            thread.Start();
        }

        private static Color withAlpha(Color color, float alpha)
        {
            return new Color(color.R, color.G, color.B, (byte)(color.A * MathHelper.Clamp(alpha, 0f, 1f)));
        }

        /// <summary>GameLib's own save, shared by all players: the title-safe zoom.</summary>
        private class TitleSafeZoomData : SavedDataBase
        {
            public float Zoom;
            /// <summary>False until a zoom was confirmed (no file yet: the first start).</summary>
            public bool Defined;

            public TitleSafeZoomData(GameBase myGame)
                : base(SaveWorker.StorageType.NORMAL, "titleSafeZoom.sav", myGame)
            {
            }

            protected override void saveData(FileStream sout)
            {
                new TypedWriter(sout).write(Zoom);
            }

            protected override void loadData(FileStream sin)
            {
                Zoom = MathHelper.Clamp(new TypedReader(sin).readFloat(), MIN_ZOOM, 1f);
                Defined = true;
            }

            protected override void initFreshData()
            {
                Zoom = 1f;
                Defined = false;
            }
        }
    }
}
