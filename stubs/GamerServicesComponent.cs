// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent (MonoGame has
// none): each Update signs in the local profile that Guide.ShowSignIn asked for, and signs a profile
// out when the Guide button (Buttons.BigButton) of its controller is pressed.
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>Pumps sign-in and sign-out.</summary>
    public class GamerServicesComponent : GameComponent
    {
        private static Texture2D mBlankPicture;
        private readonly bool[] mGuideWasPressed = new bool[4];

        public GamerServicesComponent(Game game) : base(game)
        {
        }

        /// <summary>The local profile's gamertag: the environment variable TANGRAM_GAMERTAG, else "Player".</summary>
        public static string Gamertag
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("TANGRAM_GAMERTAG");
                return string.IsNullOrWhiteSpace(name) ? "Player" : name.Trim();
            }
        }

        /// <summary>The blank gamer picture (made on the game's GraphicsDevice).</summary>
        internal static Texture2D BlankPicture { get { return mBlankPicture; } }

        public override void Initialize()
        {
            base.Initialize();
            createPicture();
        }

        public override void Update(GameTime gameTime)
        {
            createPicture();
            PlayerIndex? signIn = Guide.takePendingSignIn();
            if (signIn != null && Gamer.SignedInGamers[signIn.Value] == null)
            {
                SignedInGamer gamer = new SignedInGamer(Gamertag, signIn.Value);
                mGuideWasPressed[(int)signIn.Value] = true;  // a held Guide button signs out only after release
                Gamer.SignedInGamers.add(gamer);
                SignedInGamer.raiseSignedIn(gamer);
            }
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                int i = (int)gamer.PlayerIndex;
                bool pressed = GamePad.GetState(gamer.PlayerIndex).Buttons.BigButton == ButtonState.Pressed;
                if (pressed && !mGuideWasPressed[i])
                {
                    Gamer.SignedInGamers.remove(gamer);
                    SignedInGamer.raiseSignedOut(gamer);
                }
                mGuideWasPressed[i] = pressed;
            }
            base.Update(gameTime);
        }

        private void createPicture()
        {
            GraphicsDevice device = Game.GraphicsDevice;
            if (device != null && (mBlankPicture == null || mBlankPicture.IsDisposed || mBlankPicture.GraphicsDevice != device))
            {
                Texture2D picture = new Texture2D(device, 64, 64);
                Color[] pixels = new Color[64 * 64];
                Array.Fill(pixels, Color.Gray);
                picture.SetData(pixels);
                mBlankPicture = picture;
            }
        }
    }
}
