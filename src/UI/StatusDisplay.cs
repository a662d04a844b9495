/*
 * Shows how close the player is to solving the puzzle, as a text line and a bar over a framed
 * background in the bottom-right corner. setSolvedPercentage maps each percentage to a bar width
 * and chooses which alpha animation runs. Fade-in, fade-out and after-solve animations change the
 * alpha of the text, the bar and the background. The frame shows itself on construction but stays
 * fully transparent until the percentage passes 80. reset returns it to that transparent starting
 * state.
 */
using GameLib.Animation;
using GameLib.Animation.Predef;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tangram.UI {
    public class StatusDisplay : Frame {
        private static readonly Color TARGET_COLOR = new Color(255, 224, 0);

        private TextElem mText;
        private UIBackground mProgress;
        private float mMaxProgressWidth;
        private Vector2 mProgressPos;
        private Vector2 mProgressBounds;

        private AnimationContainer mFadeIn;
        private AnimationContainer mFadeOut;

        private AnimationContainer mHideAfterSolved;

        public StatusDisplay(TangramGame myGame) : base(myGame, myGame.Frames) {
            // The frame is registered as shown at once; the alpha values set below keep it
            // invisible.
            myGame.Frames.showFrame(this);

            Anchor = Anchor.BOTTOM | Anchor.RIGHT;

            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mText = mLines.addText(Properties.Resources.desk_msg_approachingSolution);
            calcBoundsAndPositions();

            Background = new UIBackground("Images/statusDisplayFrame", Color.White, 0.6f, 15, 15, 15, 15, myGame.Content);
            mProgress = new UIBackground("Images/dot", TARGET_COLOR, 0, myGame.Content);
            // The bar area is based on the background rectangle, overhanging it by 6 on each side
            // and 5 above and below. A 200 by 40 background at (100, 300) gives a bar area up to
            // 212 wide and 50 high, starting at (94, 295).
            Rectangle rect = Background.Destination;
            mMaxProgressWidth = rect.Width + 12;
            mProgressPos = new Vector2(rect.X - 6, rect.Y - 5);
            // The width starts at 0 and is set only by setSolvedPercentage.
            mProgressBounds = new Vector2(0f, rect.Height + 10);
            
            mText.Alpha = 0f;
            mProgress.Alpha = 0f;
            Background.Alpha = 0f;
            
            mFadeIn = new AnimationContainer();
            mFadeIn.add(new AlphaFadeIn(mText, 0.5f));
            mFadeIn.add(new AlphaFadeIn(mProgress, 0.5f));
            mFadeIn.add(new AlphaFadeIn(Background, 0.5f));
            addAnimation(mFadeIn);

            mFadeOut = new AnimationContainer();
            mFadeOut.add(new AlphaFadeOut(mText, 0.5f));
            mFadeOut.add(new AlphaFadeOut(mProgress, 0.5f));
            mFadeOut.add(new AlphaFadeOut(Background, 0.5f));
            addAnimation(mFadeOut);

            mHideAfterSolved = new AnimationContainer();
            // After solving, only the bar and the background fade out; the solved text stays
            // visible.
            mHideAfterSolved.add(new AlphaFadeOut(mProgress, 0.5f, 3f));
            mHideAfterSolved.add(new AlphaFadeOut(Background, 0.5f, 3f));
            addAnimation(mHideAfterSolved);
        }

        /// <summary>
        /// Drawn in this order so the text sits above the bar and the bar above the background.
        /// </summary>
        public override void draw() {
            Background.draw(mSpriteBatch);
            mProgress.draw(mSpriteBatch);

            mLines.draw(mSpriteBatch);
        }

        public void setSolvedPercentage(float percentage, float targetPercentage) {
            // Three bands. At or above the target, the bar is full and the text reads solved.
            // Above 80, the bar grows from 0 at 80 to full at the target. Otherwise the bar is
            // empty, and fading out starts only below 70, so between 70 and 80 the current
            // visibility stays as it is.
            if (percentage >= targetPercentage) {
                mProgressBounds.X = mMaxProgressWidth;
                mProgress.setDestination(mProgressPos, mProgressBounds);
                mText.Text = Properties.Resources.desk_msg_solved;

                // Fade-in is started only when not fully visible, and fade-out is stopped so the
                // two do not both change the alpha.
                if (mText.Alpha < 1f) {
                    mFadeIn.start();
                    mFadeOut.stop();
                }
                mHideAfterSolved.start();
            } else if (percentage > 80f) {
                // Example: with a target of 95, a percentage of 87.5 gives a scale of 0.5 and half
                // the maximum width, truncated to a whole number.
                float scale = (percentage - 80f) / (targetPercentage - 80f);
                mProgressBounds.X = System.Math.Min(mMaxProgressWidth, (float)(int)(mMaxProgressWidth * scale));
                mProgress.setDestination(mProgressPos, mProgressBounds);
                if (mText.Alpha < 1f) {
                    mFadeIn.start();
                    mFadeOut.stop();
                }
            } else {
                mProgressBounds.X = 0f;
                mProgress.setDestination(mProgressPos, mProgressBounds);
                // Fades out only when something is still visible.
                if (percentage < 70f && mText.Alpha > 0f) {
                    mFadeIn.stop();
                    mFadeOut.start();
                }
            }
        }

        /// <summary>
        /// All three animations are stopped before the alpha is reset, so none can keep changing it
        /// afterwards; the text is set back to its starting message.
        /// </summary>
        public void reset() {
            mFadeIn.stop();
            mFadeOut.stop();
            mHideAfterSolved.stop();
            mText.Alpha = 0f;
            mProgress.Alpha = 0f;
            Background.Alpha = 0f;
            mText.Text = Properties.Resources.desk_msg_approachingSolution;
        }
    }
}
