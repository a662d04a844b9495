using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using GameLib.GamePad;
using GameLib.IO;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    /// <summary>
    /// Base of a game played with one controller on a 1280 x 720 screen. The game draws into
    /// SceneTarget, which is shown scaled by the player's title-safe zoom. It provides fonts, the
    /// sprite batch, XACT audio, the camera, the dialog stack and the save worker, and runs the
    /// start through its GameInitComponent: loading (loadContentAsyncPart1, then Part2, on a
    /// worker thread), "press START", sign-in, loadPlayerData, the zoom definition at the first
    /// start, then initComplete. Sign-out returns to "press START".
    /// </summary>
    public abstract class GameBase : Game
    {
        public const int VIRTUAL_WIDTH = 1280;
        public const int VIRTUAL_HEIGHT = 720;
        public static readonly Vector2 SCREEN_CENTER = new Vector2(VIRTUAL_WIDTH / 2, VIRTUAL_HEIGHT / 2);

        protected Vector3 mCameraPos;
        protected Vector3 mLookAt;
        protected Matrix mView = Matrix.Identity;
        /// <summary>45 degrees, 16:9, near 1 and far 1000: fits a camera some 100 units away.</summary>
        protected Matrix mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)VIRTUAL_WIDTH / VIRTUAL_HEIGHT, 1f, 1000f);
        protected BoundingFrustum mBoundingFrustum;
        protected DialogManager mDialogs;
        protected GameInitComponent mGameInitComponent;

        private readonly GraphicsDeviceManager mGraphics;
        private readonly int mMinLoadingMilliseconds;
        private readonly string mFontAsset, mXactSettings, mWaveBankName, mSoundBankName;
        private RenderTarget2D mSceneTarget;
        private SpriteBatch mSpriteBatch;
        private SpriteFont mStandardFont, mXBoxButtonsFont, mXBoxSysButtonsFont, mXBoxSticksFont, mXBoxStickArrowsLeftRightFont;
        private AudioEngine mAudioEngine;
        private WaveBank mWaveBank;
        private SoundBank mSoundBank;
        private SaveWorker mSaveWorker;
        private PlayerIndex mPlayerIndex = PlayerIndex.One;
        private bool mPaused = true;
        private bool mUnpauseAfterRelease;
        private float mTitleSafeZoom = 1f;
        private readonly List<GameComponent> mStandardComponents = new List<GameComponent>();
        private readonly List<GameComponent> mNewStandardComponents = new List<GameComponent>();
        private bool mStandardComponentsActive;

        /// <summary>
        /// minLoadingMilliseconds: the loading screen ("loading game data") stays up at least this
        /// long, even when loading is quicker, so it is not just a flash. fontAsset: the standard
        /// font. xactSettings, waveBank, soundBank: the XACT files in Content/Audio (.xgs, .xwb,
        /// .xsb), named without extension.
        /// </summary>
        protected GameBase(int minLoadingMilliseconds, string fontAsset, string xactSettings, string waveBank, string soundBank)
        {
            mMinLoadingMilliseconds = minLoadingMilliseconds;
            mFontAsset = fontAsset;
            mXactSettings = xactSettings;
            mWaveBankName = waveBank;
            mSoundBankName = soundBank;
            mGraphics = new GraphicsDeviceManager(this);
            mGraphics.PreferredBackBufferWidth = VIRTUAL_WIDTH;
            mGraphics.PreferredBackBufferHeight = VIRTUAL_HEIGHT;
            Content = new SharedContentManager(Services, "Content");
            Window.Title = GameName;
            mBoundingFrustum = new BoundingFrustum(mView * mProjection);
            Components.Add(new GamerServicesComponent(this));
            SignedInGamer.SignedOut += onSignedOut;
        }

        public abstract string GameName { get; }
        public int VirtualWidth { get { return VIRTUAL_WIDTH; } }
        public int VirtualHeight { get { return VIRTUAL_HEIGHT; } }
        public GraphicsDeviceManager Graphics { get { return mGraphics; } }
        /// <summary>The render target every frame is drawn into (1280 x 720, with depth buffer).</summary>
        public RenderTarget2D SceneTarget { get { return mSceneTarget; } }
        public SpriteBatch SpriteBatch { get { return mSpriteBatch; } }
        public SpriteFont StandardFont { get { return mStandardFont; } }
        public SpriteFont XBoxButtonsFont { get { return mXBoxButtonsFont; } }
        public SpriteFont XBoxSysButtonsFont { get { return mXBoxSysButtonsFont; } }
        public SpriteFont XBoxSticksFont { get { return mXBoxSticksFont; } }
        public SpriteFont XBoxStickArrowsLeftRightFont { get { return mXBoxStickArrowsLeftRightFont; } }
        public AudioEngine AudioEngine { get { return mAudioEngine; } }
        public SoundBank SoundBank { get { return mSoundBank; } }
        public DialogManager Dialogs { get { return mDialogs; } }
        public GameInitComponent GameInitComponent { get { return mGameInitComponent; } }
        public SaveWorker SaveWorker { get { return mSaveWorker; } }
        public Matrix Projection { get { return mProjection; } }
        public Matrix View { get { return mView; } }
        public BoundingFrustum BoundingFrustum { get { return mBoundingFrustum; } }

        /// <summary>The controller of the player: the one that pressed START.</summary>
        public PlayerIndex PlayerIndex
        {
            get { return mPlayerIndex; }
            internal set { mPlayerIndex = value; }
        }

        /// <summary>Share of the screen the scene is shown in (title-safe zoom, 1 = all of it).</summary>
        internal float TitleSafeZoom
        {
            get { return mTitleSafeZoom; }
            set { mTitleSafeZoom = value; }
        }

        internal int MinLoadingMilliseconds { get { return mMinLoadingMilliseconds; } }

        /// <summary>The text of the game's resource key.</summary>
        public abstract string getResourceText(string key);

        /// <summary>Creates the component that shows the loading screen and runs the start.</summary>
        protected abstract GameInitComponent createGameInitComponent();

        /// <summary>First loading step, on the loading thread: the base chooses the shared storage
        /// device (for the data of all players); overrides call it first.</summary>
        public virtual void loadContentAsyncPart1()
        {
            mSaveWorker.selectSharedDevice();
        }

        /// <summary>Second loading step, on the loading thread; after a sign-out it runs again
        /// before the next player's data is loaded.</summary>
        public abstract void loadContentAsyncPart2();

        /// <summary>Loads the signed-in player's data, on a worker thread (the player's storage
        /// device is chosen).</summary>
        public abstract void loadPlayerData();

        /// <summary>After the player signed out: hides the dialogs and the game, forgets the
        /// player's storage and shows "press START" again. Overrides call it first.</summary>
        public virtual void resetGameToDetectPlayerState()
        {
            for (int i = mDialogs.Count; i > 0; i--)
            {
                mDialogs.hideCurrentDialog();
            }
            mSaveWorker.releaseUserDevice();
            pauseGame();
            setStandardComponentsActive(false);
            mGameInitComponent.reset();
        }

        /// <summary>Adds a component of the game proper (any thread). These components are updated
        /// and drawn only while the game runs, not during the start (loading, press START,
        /// sign-in); they keep running while paused and check isPaused themselves.</summary>
        public void registerStandardComponent(GameComponent component)
        {
            lock (mNewStandardComponents)
            {
                mNewStandardComponents.Add(component);
            }
        }

        public bool isPaused()
        {
            return mPaused;
        }

        public void pauseGame()
        {
            mPaused = true;
            mUnpauseAfterRelease = false;
        }

        public void unpauseGame()
        {
            mPaused = false;
            mUnpauseAfterRelease = false;
        }

        /// <summary>Unpauses once no button of the player's controller is held, so the press that
        /// closed a dialog does not act in the game.</summary>
        public void unpauseGameAfterAllButtonsReleased()
        {
            mUnpauseAfterRelease = true;
        }

        internal void setStandardComponentsActive(bool active)
        {
            mStandardComponentsActive = active;
            foreach (GameComponent component in mStandardComponents)
            {
                setActive(component, active);
            }
        }

        private static void setActive(GameComponent component, bool active)
        {
            component.Enabled = active;
            if (component is DrawableGameComponent)
            {
                ((DrawableGameComponent)component).Visible = active;
            }
        }

        protected override void Initialize()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mSceneTarget = new RenderTarget2D(GraphicsDevice, VIRTUAL_WIDTH, VIRTUAL_HEIGHT, false,
                SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            mStandardFont = Content.Load<SpriteFont>(mFontAsset);
            mXBoxButtonsFont = Content.Load<SpriteFont>("Fonts/XBoxButtons");
            mXBoxSysButtonsFont = Content.Load<SpriteFont>("Fonts/XBoxSysButtons");
            mXBoxSticksFont = Content.Load<SpriteFont>("Fonts/XBoxSticks");
            mXBoxStickArrowsLeftRightFont = Content.Load<SpriteFont>("Fonts/XBoxStickArrowsLeftRight");
            string audio = Path.Combine(Content.RootDirectory, "Audio");
            mAudioEngine = new AudioEngine(Path.Combine(audio, mXactSettings + ".xgs"));
            mWaveBank = new WaveBank(mAudioEngine, Path.Combine(audio, mWaveBankName + ".xwb"));
            mSoundBank = new SoundBank(mAudioEngine, Path.Combine(audio, mSoundBankName + ".xsb"));
            mDialogs = new DialogManager(this);
            mSaveWorker = new SaveWorker(this);
            mGameInitComponent = createGameInitComponent();
            mGameInitComponent.DrawOrder = int.MaxValue;
            Components.Add(mGameInitComponent);
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            ButtonControl.sFrame++;
            lock (mNewStandardComponents)
            {
                foreach (GameComponent component in mNewStandardComponents)
                {
                    setActive(component, mStandardComponentsActive);
                    mStandardComponents.Add(component);
                    Components.Add(component);
                }
                mNewStandardComponents.Clear();
            }
            mAudioEngine.Update();
            GamePadState pad = Microsoft.Xna.Framework.Input.GamePad.GetState(mPlayerIndex);
            if (mUnpauseAfterRelease && pad.Buttons == new GamePadButtons((Buttons)0))
            {
                unpauseGame();
            }
            if (!mGameInitComponent.isDefiningZoom())
            {
                mDialogs.update(pad, (float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            base.Update(gameTime);
            mSaveWorker.update();
        }

        /// <summary>Draws the components (by DrawOrder), the dialogs and the player display into
        /// SceneTarget, then shows it centred on the screen, scaled by the title-safe zoom.</summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(mSceneTarget);
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
            if (!mGameInitComponent.isDefiningZoom())
            {
                mDialogs.draw();
            }
            mGameInitComponent.drawPlayerDisplay();
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = (int)(pp.BackBufferWidth * mTitleSafeZoom);
            int height = (int)(pp.BackBufferHeight * mTitleSafeZoom);
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            mSpriteBatch.Draw(mSceneTarget, new Rectangle((pp.BackBufferWidth - width) / 2, (pp.BackBufferHeight - height) / 2, width, height), Color.White);
            mSpriteBatch.End();
        }

        /// <summary>Writes pending saves before the program ends (e.g. the window was closed).</summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            if (mSaveWorker != null)
            {
                mSaveWorker.waitUntilIdle(5000);
            }
            base.OnExiting(sender, args);
        }

        protected override void Dispose(bool disposing)
        {
            SignedInGamer.SignedOut -= onSignedOut;
            base.Dispose(disposing);
        }

        private void onSignedOut(object sender, SignedOutEventArgs e)
        {
            if (mGameInitComponent != null)
            {
                mGameInitComponent.playerSignedOut(e.Gamer);
            }
        }

        /// <summary>
        /// A ContentManager whose loaded assets can be looked up from any thread while the loading
        /// thread loads more (MonoGame creates the graphics resources of other threads on the main
        /// thread, in its own queue).
        /// </summary>
        private class SharedContentManager : ContentManager
        {
            private readonly ConcurrentDictionary<string, object> mLoaded = new ConcurrentDictionary<string, object>();

            public SharedContentManager(IServiceProvider services, string rootDirectory)
                : base(services, rootDirectory)
            {
            }

            public override T Load<T>(string assetName)
            {
                object asset;
                if (mLoaded.TryGetValue(assetName, out asset) && asset is T)
                {
                    return (T)asset;
                }
                T loaded = base.Load<T>(assetName);
                mLoaded[assetName] = loaded;
                return loaded;
            }
        }
    }
}
