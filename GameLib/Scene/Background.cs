/*
 * A game component that clears the screen to a fixed colour each frame and then draws an ordered
 * list of sprites with the game's shared SpriteBatch. Subclasses can put animations in
 * mAnimations, which Update advances by the elapsed seconds. Sprites are drawn in the order they
 * were added, with Deferred sorting, so later ones land on top.
 */
using System.Collections.Generic;
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Scene
{
    /// <summary>
    /// A full-screen background: clears to a colour and draws its sprites in order; its
    /// animations are advanced in Update.
    /// </summary>
    public class Background : DrawableGameComponent
    {
        protected static readonly Vector2 SCREEN_CENTER = GameBase.SCREEN_CENTER;

        protected GameBase mMyGame;
        protected SpriteBatch mSpriteBatch;
        protected AnimationContainer mAnimations = new AnimationContainer();
        private readonly Color mClearColor;
        private readonly List<Sprite> mSprites = new List<Sprite>();

        public Background(Color clearColor, GameBase myGame)
            : base(myGame)
        {
            mClearColor = clearColor;
            mMyGame = myGame;
            // This can still be null at construction; Draw fetches the batch again if so.
            mSpriteBatch = myGame.SpriteBatch;
        }

        public void addSprite(Sprite sprite)
        {
            mSprites.Add(sprite);
        }

        public void removeSprite(int index)
        {
            // An out-of-range index is ignored. Removing a sprite shifts every later sprite down
            // by one index.
            if (index >= 0 && index < mSprites.Count)
                mSprites.RemoveAt(index);
        }

        public int getSpriteCount()
        {
            return mSprites.Count;
        }

        public Sprite getSprite(int index)
        {
            return mSprites[index];
        }

        public override void Update(GameTime gameTime)
        {
            mAnimations.update((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(mClearColor);
            if (mSpriteBatch == null)
                mSpriteBatch = mMyGame.SpriteBatch;
            // NonPremultiplied fits Sprite.draw, which scales only the tint's alpha and leaves its
            // RGB as they are.
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            foreach (Sprite sprite in mSprites)
                sprite.draw(mSpriteBatch);
            mSpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
