using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib
{
    /// <summary>Game start, gamer privileges, volume steps and 2D geometry.</summary>
    public static class Util
    {
        /// <summary>Returned by calcLineIntersectionPoint when the segments don't cross.</summary>
        public static readonly Vector2 NOT_A_POINT = new Vector2(float.MinValue, float.MinValue);

        /// <summary>Highest volume index: the volume steps are 0..10.</summary>
        public const int MAX_VOLUME_INDEX = 10;

        /// <summary>
        /// Runs the game. If it fails with an exception, the error is written to the console and
        /// shown on a crash screen, in the game's standard font at the given scale, until a
        /// controller button, Escape or closing the window ends the program (exit code 1).
        /// </summary>
        public static void runGame<T>(string fontAsset, float fontScale) where T : GameBase, new()
        {
            try
            {
                using (T game = new T())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Environment.ExitCode = 1;
                try
                {
                    using (CrashScreen screen = new CrashScreen(e, fontAsset, fontScale))
                    {
                        screen.Run();
                    }
                }
                catch (Exception screenError)
                {
                    Console.Error.WriteLine("The crash screen could not be shown: " + screenError.Message);
                }
            }
        }

        /// <summary>True when the player may send messages to friends.</summary>
        public static bool canSendFriendMessage(SignedInGamer gamer)
        {
            return gamer != null && gamer.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked;
        }

        /// <summary>True when the player may buy content online.</summary>
        public static bool canPurchaseOnlineContent(SignedInGamer gamer)
        {
            return gamer != null && gamer.Privileges.AllowPurchaseContent;
        }

        /// <summary>Volume 0..1 to the nearest step 0..10.</summary>
        public static int volumeValueToIndex(float volume)
        {
            return (int)MathHelper.Clamp((float)Math.Round(volume * MAX_VOLUME_INDEX), 0, MAX_VOLUME_INDEX);
        }

        /// <summary>Volume step 0..10 to the volume 0..1.</summary>
        public static float volumeIndexToValue(int index)
        {
            return MathHelper.Clamp(index, 0, MAX_VOLUME_INDEX) / (float)MAX_VOLUME_INDEX;
        }

        /// <summary>
        /// The point where the segments (x1,y1)-(x2,y2) and (x3,y3)-(x4,y4) cross, or NOT_A_POINT.
        /// Only a crossing inside both segments counts: segments that merely touch at an end, or
        /// lie on one line, don't cross, so shapes may lie edge to edge.
        /// </summary>
        public static Vector2 calcLineIntersectionPoint(float x1, float y1, float x2, float y2,
                                                        float x3, float y3, float x4, float y4)
        {
            const float EPSILON = 0.001f;
            float denominator = (x2 - x1) * (y4 - y3) - (y2 - y1) * (x4 - x3);
            if (Math.Abs(denominator) < 1e-9f)
            {
                return NOT_A_POINT;
            }
            float t = ((x3 - x1) * (y4 - y3) - (y3 - y1) * (x4 - x3)) / denominator;
            float u = ((x3 - x1) * (y2 - y1) - (y3 - y1) * (x2 - x1)) / denominator;
            if (t <= EPSILON || t >= 1f - EPSILON || u <= EPSILON || u >= 1f - EPSILON)
            {
                return NOT_A_POINT;
            }
            return new Vector2(x1 + t * (x2 - x1), y1 + t * (y2 - y1));
        }

        /// <summary>Direction of the vector (x, y) in radians, counter-clockwise from +x (-pi..pi).</summary>
        public static float calcRotationAsRad(float x, float y)
        {
            return (float)Math.Atan2(y, x);
        }

        /// <summary>
        /// The angle between the vectors (x1, y1) and (x2, y2) in radians, 0..pi whichever side
        /// the second lies on (Desk compares it with a cone half-width).
        /// </summary>
        public static float getAngleBetweenVectors(float x1, float y1, float x2, float y2)
        {
            float angle = Math.Abs(calcRotationAsRad(x2, y2) - calcRotationAsRad(x1, y1));
            return angle > MathHelper.Pi ? MathHelper.TwoPi - angle : angle;
        }

        /// <summary>Shows an exception the way a console game's crash screen does.</summary>
        private class CrashScreen : Game
        {
            private readonly Exception mError;
            private readonly string mFontAsset;
            private readonly float mFontScale;
            private SpriteBatch mSpriteBatch;
            private SpriteFont mFont;
            private List<string> mLines;
            private bool mReleased;

            public CrashScreen(Exception error, string fontAsset, float fontScale)
            {
                mError = error;
                mFontAsset = fontAsset;
                mFontScale = fontScale;
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
                graphics.PreferredBackBufferWidth = GameBase.VIRTUAL_WIDTH;
                graphics.PreferredBackBufferHeight = GameBase.VIRTUAL_HEIGHT;
                Content.RootDirectory = "Content";
                Window.Title = "Error";
            }

            protected override void LoadContent()
            {
                mSpriteBatch = new SpriteBatch(GraphicsDevice);
                mFont = Content.Load<SpriteFont>(mFontAsset);
                mLines = wrap("An error has occurred. Press a button to end the game.\n\n"
                              + mError.GetType().Name + ": " + mError.Message + "\n" + mError.StackTrace,
                              GameBase.VIRTUAL_WIDTH - 128);
            }

            protected override void Update(GameTime gameTime)
            {
                bool pressed = Keyboard.GetState().IsKeyDown(Keys.Escape);
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    GamePadButtons buttons = Microsoft.Xna.Framework.Input.GamePad.GetState(i).Buttons;
                    pressed |= buttons != new GamePadButtons((Buttons)0);
                }
                if (pressed && mReleased)
                {
                    Exit();
                }
                mReleased |= !pressed;
                base.Update(gameTime);
            }

            protected override void Draw(GameTime gameTime)
            {
                GraphicsDevice.Clear(Color.Black);
                mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                float y = 48;
                float lineHeight = mFont.LineSpacing * mFontScale;
                foreach (string line in mLines)
                {
                    if (y + lineHeight > GameBase.VIRTUAL_HEIGHT - 48)
                    {
                        break;
                    }
                    mSpriteBatch.DrawString(mFont, line, new Vector2(64, y), Color.White, 0f, Vector2.Zero, mFontScale, SpriteEffects.None, 0f);
                    y += lineHeight;
                }
                mSpriteBatch.End();
                base.Draw(gameTime);
            }

            /// <summary>Splits the text into lines no wider than width; characters the font lacks
            /// become '?'.</summary>
            private List<string> wrap(string text, float width)
            {
                StringBuilder known = new StringBuilder();
                foreach (char c in text.Replace("\r", ""))
                {
                    known.Append(c == '\n' || mFont.Characters.Contains(c) ? c : '?');
                }
                List<string> lines = new List<string>();
                foreach (string paragraph in known.ToString().Split('\n'))
                {
                    string line = "";
                    foreach (string word in paragraph.Split(' '))
                    {
                        string candidate = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && mFont.MeasureString(candidate).X * mFontScale > width)
                        {
                            lines.Add(line);
                            candidate = word;
                        }
                        line = candidate;
                    }
                    lines.Add(line);
                }
                return lines;
            }
        }
    }
}
