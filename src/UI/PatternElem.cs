using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using GameLib.UI;
using GameLib.Scene;

namespace Tangram.UI {
    /// <summary>
    /// A UIElement that represents one of the preset patterns. It can also show a checkmark, if the pattern
    /// has been solved by the user.
    /// </summary>
    public class PatternElem : AtomicElem {

        /// <summary>
        /// a reference to the game instance
        /// </summary>
        private TangramGame mMyGame;
        /// <summary>
        /// the index of the pattern in the list of patterns
        /// </summary>
        private int mIndex;

        /// <summary>
        /// the pattern that is represented by this PatternElem
        /// </summary>
        private Pattern mPattern;
        /// <summary>
        /// a sprite with a checkmark image
        /// </summary>
        private Sprite mCheckMark;
        /// <summary>
        /// in trial mode a sprite representing a lock image indicating that the respective pattern is locked
        /// </summary>
        private Sprite mTrialModeLock;
        /// <summary>
        /// the height of the containing slot
        /// </summary>
        private float mOuterHeight;

        /// <summary>
        /// Initializes a new instance of the PatternElem class.
        /// This constructor is used when the PatternElem is created before the UI is created
        /// </summary>
        /// <param name="pattern">the pattern which is represented by this PatternElem</param>
        /// <param name="myGame">reference to the game instance</param>
        public PatternElem(Pattern pattern, TangramGame myGame)
            : base(Color.White) {

            mMyGame = myGame;
            mPattern = pattern;
            // The bounds are twice the pattern's target size, for example a target of 40 by 30
            // gives bounds of 80 by 60.
            mBounds = new Vector2(pattern.TargetWidth * 2, pattern.TargetHeight * 2);

            // Without a slot height, the element's own height is used, so calculatePos centers it
            // vertically on itself.
            mOuterHeight = mBounds.Y;
            calculateOriginFromBounds();
        }

        /// <summary>
        /// Initializes a new instance of the PatternElem class.
        /// This constructor also initalizes the checkmark sprite.
        /// </summary>
        /// <param name="pattern">the pattern which is represented by this PatternElem</param>
        /// <param name="index">index of the pattern in the list of patterns</param>
        /// <param name="outerHeight">the height of the containing slot</param>
        /// <param name="myGame">reference to the game instance</param>
        public PatternElem(Pattern pattern, int index, float outerHeight, TangramGame myGame) : this(pattern, myGame) {

            mIndex = index;
            mOuterHeight = outerHeight;
            // The checkmark and the lock are only created by this constructor, so elements built
            // with the short constructor never draw either of them.
            mCheckMark = new Sprite("Images\\checkMark", new Vector2(0, outerHeight), Color.White, myGame.Content);
            // The negative Y origin of -30 draws the sprite 30 pixels below its position.
            mCheckMark.Origin = new Vector2(mCheckMark.Origin.X, -30);

            // initialize lock image for trial mode
            if (Guide.IsTrialMode) {
                // The lock sprite exists only when the game starts in trial mode. If trial mode
                // has ended since then, the lock is still null but the checks on Guide.IsTrialMode
                // will then be false.
                mTrialModeLock = new Sprite("Images\\lockedPattern", new Vector2(0, outerHeight), Color.White, myGame.Content);
                mTrialModeLock.Origin = new Vector2(mTrialModeLock.Origin.X, -30);
            }
        }

        /// <summary>
        /// Draws the pattern by using the drawShapes method of pattern itself.
        /// </summary>
        public override void draw(SpriteBatch spriteBatch) {
            mPattern.drawShapes(spriteBatch, true);
        }

        /// <summary>
        /// Draws the pattern by using the drawShapes method of pattern itself.
        /// A checkmark is drawn, if the pattern was solved.
        /// </summary>
        public void draw(SpriteBatch spriteBatch, bool showBlur) {
            mPattern.drawShapes(spriteBatch, showBlur);

            // The solved state is looked up by mIndex in the current type's pattern list, not
            // through mPattern, so mIndex must stay in step with the position of the pattern in
            // that list.
            if (mCheckMark != null && mMyGame.SaveGame.isSolved(mMyGame.Patterns[mMyGame.PuzzleType][mIndex].ID))
                mCheckMark.draw(spriteBatch);

            // draw lock in trial mode for locked patterns
            if (Guide.IsTrialMode && mIndex >= PatternSelectDialog.TRIAL_MODE_PATTERN_COUNT)
                mTrialModeLock.draw(spriteBatch);
        }

        /// <summary>
        /// Calculates the mPos variable given the oriPos variable.
        /// mPos is the position of the middle of this PatternElem itself,
        /// oriPos is the position of the containing slot.
        /// The checkmark sprite is correctly positioned in relation to mPos.
        /// </summary>
        protected override void calculatePos() {
            // The X position is the slot's left edge plus half the element width, for example an
            // origin X of 100 and a width of 80 give 140.
            mPos.X = mOriPos.X + mBounds.X / 2;
            // Vertical centering uses the slot height rather than the element's own height, so
            // shorter patterns are centered within taller slots.
            mPos.Y = mOriPos.Y + mOuterHeight / 2;

            mPattern.setShapesPos(mPos);
            if (mCheckMark != null)
                mCheckMark.Pos = mPos;

            if (Guide.IsTrialMode && mTrialModeLock != null)
                mTrialModeLock.Pos = mPos;
        }

        /// <summary>
        /// Sets the position info of this PatternElem as normal.
        /// </summary>
        /// <param name="oriPos">the new oriPos variable</param>
        /// <param name="parentWidth">the new parentWidth variable</param>
        /// <param name="align">the new align variable</param>
        public override void setPosInfo(Vector2 oriPos, float parentWidth, Align align) {
            base.setPosInfo(oriPos, parentWidth, align);
        }

        /// <summary>
        /// Sets the position variables and also updates the position of the pattern and the checkmark
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        public override void setPos(float x, float y) {
            base.setPos(x, y);

            // Unlike calculatePos, the given coordinates are applied directly to the shapes and
            // the checkmark, with no centering offset.
            Vector2 v = new Vector2(x, y);
            mPattern.setShapesPos(v);
            if (mCheckMark != null)
                mCheckMark.Pos = v;

            if (Guide.IsTrialMode && mTrialModeLock != null)
                mTrialModeLock.Pos = mPos;
        }

        /// <summary>
        /// Shifts this PatternElem to the left as a part of the animation played when the first element in the
        /// PatternSelectDialog is deleted.
        /// </summary>
        /// <param name="x">amount in pixels</param>
        public void shiftToLeftAfterDelete(float x) {
            // Decrementing the index keeps it in step with the pattern list after the first
            // element has been removed, which keeps the solved and lock checks in draw correct.
            mIndex--;
            setPos(Pos.X - x, Pos.Y);
        }

        /// <summary>
        /// Shifts this PatternElem to the right as a part of the animation played when the first element in the
        /// PatternSelectDialog  is "deselected".
        /// </summary>
        /// <param name="x">amount in pixels</param>
        public void shiftToRightAfterDelete(float x) {
            // The index is left unchanged here, because nothing is removed from the list when the
            // element is shifted to the right.
            setPos(Pos.X + x, Pos.Y);
        }
    }
}
