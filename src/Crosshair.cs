/*
 * Drives the 3D cursor through its intro, waiting, outro and play phases from the gamepad's A
 * button. Pressing A during play or an outro starts an intro that shrinks and fades the cursor in,
 * and releasing A starts an outro that grows and fades it out. update must run each frame: it
 * turns the cursor about Z in every crosshair phase, runs the intro/outro animations until they
 * stop and then switches the game phase, and pulses the cursor in the phases in between. A
 * tile-marker quad follows the cursor and is drawn only while it is being moved. The game object
 * holds the phase, and this class both reads and sets it.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameLib;
using GameLib.Scene;
using GameLib.Animation;

namespace Tangram
{
    /// <summary>
    /// Cursor in die Spielszene.
    /// </summary>
    public class Crosshair : Model3D
    {
        /// <summary>
        /// The intro starts and the outro ends at this scale; startIntro and startOutro scale the
        /// 0.3 s duration by the distance left to it, so an animation that reverses keeps the same
        /// speed.
        /// </summary>
        private static readonly float INTRO_OUTRO_MAX_SCALE = 25f;
        private static readonly float INTRO_OUTRO_DURATION = 0.3f;

        /// <summary>
        /// Seconds per full turn of the looping Z rotation, passed to setRotationDuration; the
        /// quick value is 0.5 s.
        /// </summary>
        public static readonly float ROTATE_DURATION_STANDARD = 10f;
        public static readonly float ROTATE_DURATION_QUICK = 500f / 1000f;

        private TangramGame mMyGame;
        /// <summary>
        /// Holds the scale and alpha animations of the current intro or outro; startIntro and
        /// startOutro empty and refill it, and it has finished once isRunning turns false.
        /// </summary>
        private AnimationContainer mIntroOutroAnimation = new AnimationContainer();
        private UniformScaleAnimation mPulseAnimation;
        private RotateAnimation3D mRotateAnimation;
        /// <summary>
        /// Lets the noDrop cue play once per A press instead of every frame the button is held; it
        /// is set again whenever A is up.
        /// </summary>
        private bool mAllowNoDropCue = true;
        private TexturedQuad mSelectedImage;

        public Crosshair(TangramGame myGame)
            : base(myGame.Content, "Models/Crosshair", myGame.Projection, myGame.GraphicsDevice)
        {
            mMyGame = myGame;
            mSelectedImage = new TexturedQuad(Vector3.Zero, 5f, 5f, "Images\\tileMarker");
            mSelectedImage.loadContent(myGame.GraphicsDevice, myGame.Content, myGame.Projection);
            setPreferPerPixelLighting(true);

            mPulseAnimation = new UniformScaleAnimation();
            mPulseAnimation.Loop = true;
            mPulseAnimation.scale(this, 1f, 1f, 1f, 1.2f, 1f);

            mRotateAnimation = new RotateAnimation3D(RotateAnimation3D.Axis.Z);
            mRotateAnimation.Loop = true;
            setRotationDuration(ROTATE_DURATION_STANDARD);
        }

        public override void draw(GraphicsDevice graphics, Matrix view, BoundingFrustum boundingFrustum)
        {
            base.draw(graphics, view, boundingFrustum);

            Phase phase = mMyGame.Phase;
            // The marker is drawn after the model, and only in the CROSSHAIR_MOVE phase.
            if (phase == Phase.CROSSHAIR_MOVE)
            {
                mSelectedImage.draw(graphics, view, boundingFrustum);
            }
        }

        public void update(float elapsedSeconds, GamePadState pad, bool nodrop)
        {
            // Read once per call, so the switch below acts on this value even after a phase change
            // earlier in the same call. Example: an intro ends this frame while A is released, so
            // the phase becomes CROSSHAIR_WAIT_FOR_SELECTION, the switch still takes the intro
            // case, and startOutro sees the new phase and runs a full 0.3 s outro from scale 1.
            Phase phase = mMyGame.Phase;

            // Relies on the enum order placing CROSSHAIR_INTRO through CROSSHAIR_OUTRO in one
            // range.
            if (phase >= Phase.CROSSHAIR_INTRO && phase <= Phase.CROSSHAIR_OUTRO)
            {
                mRotateAnimation.update(elapsedSeconds);

                if (phase == Phase.CROSSHAIR_INTRO || phase == Phase.CROSSHAIR_OUTRO)
                {
                    mIntroOutroAnimation.update(elapsedSeconds);
                    // Once both animations are done, an intro leads to waiting for selection and
                    // an outro leads back to play.
                    if (!mIntroOutroAnimation.isRunning())
                    {
                        if (phase == Phase.CROSSHAIR_INTRO)
                        {
                            mMyGame.switchPhase(Phase.CROSSHAIR_WAIT_FOR_SELECTION);
                        }
                        else
                        {
                            mMyGame.switchPhase(Phase.PLAY);
                        }
                    }
                }
                else
                {
                    // The phases between intro and outro only pulse; the intro/outro container is
                    // not advanced there.
                    mPulseAnimation.update(elapsedSeconds);
                }
            }

            switch (phase)
            {
                case Phase.CROSSHAIR_INTRO:
                case Phase.CROSSHAIR_WAIT_FOR_SELECTION:
                    // Letting go of A during the intro reverses it part-way, because startOutro
                    // starts from the current scale and alpha.
                    if (pad.Buttons.A == ButtonState.Released)
                    {
                        startOutro();
                    }
                    break;

                case Phase.CROSSHAIR_OUTRO:
                case Phase.PLAY:
                    // Pressing A during an outro turns it back into an intro from the current
                    // scale; during play it starts a full intro.
                    if (pad.Buttons.A == ButtonState.Pressed)
                    {
                        if (!nodrop)
                        {
                            startIntro();
                        }
                        else if (mAllowNoDropCue)
                        {
                            mMyGame.SoundBank.PlayCue("noDrop");
                            mAllowNoDropCue = false;
                        }
                    }
                    else
                    {
                        mAllowNoDropCue = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Shrinks the cursor from the max scale to 1 while fading it in. If an outro is running,
        /// it starts from the cursor's current scale and alpha and shortens the duration to match.
        /// Example: an outro from scale 1 at progress 0.5 gives scale 13, alpha 0.5 and duration
        /// 0.15 s.
        /// </summary>
        private void startIntro()
        {
            float duration = INTRO_OUTRO_DURATION;
            float startScale = INTRO_OUTRO_MAX_SCALE;
            float startAlpha = 0f;
            if (mMyGame.Phase == Phase.CROSSHAIR_OUTRO)
            {
                startScale = Scale;
                startAlpha = Alpha;

                duration *= (startScale - 1f) / (INTRO_OUTRO_MAX_SCALE - 1f);
            }

            // Clearing after reading the scale and alpha matters; clearing first would lose the
            // interrupted animation's state.
            mIntroOutroAnimation.clear();

            UniformScaleAnimation scaleAnim = new UniformScaleAnimation();
            scaleAnim.scale(this, duration, 1f, startScale, 1f);
            mIntroOutroAnimation.add(scaleAnim);

            AlphaAnimation alphaAnim = new AlphaAnimation();
            alphaAnim.changeAlpha(this, duration, 1f, startAlpha, 1f);
            mIntroOutroAnimation.add(alphaAnim);

            mMyGame.SoundBank.PlayCue("crosshairShow");

            mMyGame.switchPhase(Phase.CROSSHAIR_INTRO);
        }

        /// <summary>
        /// Mirror of startIntro: grows the cursor to the max scale while fading it out.
        /// Interrupting an intro from the max scale at progress 0.25 gives start scale 19, alpha
        /// 0.25 and duration 0.075 s.
        /// </summary>
        private void startOutro()
        {
            float duration = INTRO_OUTRO_DURATION;
            float startScale = 1f;
            float startAlpha = 1f;
            if (mMyGame.Phase == Phase.CROSSHAIR_INTRO)
            {
                startScale = Scale;
                startAlpha = Alpha;

                duration *= (INTRO_OUTRO_MAX_SCALE - startScale) / (INTRO_OUTRO_MAX_SCALE - 1f);
            }

            mIntroOutroAnimation.clear();

            UniformScaleAnimation scaleAnim = new UniformScaleAnimation();
            scaleAnim.scale(this, duration, 1f, startScale, INTRO_OUTRO_MAX_SCALE);
            mIntroOutroAnimation.add(scaleAnim);

            AlphaAnimation alphaAnim = new AlphaAnimation();
            alphaAnim.changeAlpha(this, duration, 1f, startAlpha, 0f);
            mIntroOutroAnimation.add(alphaAnim);

            mMyGame.SoundBank.PlayCue("crosshairShow");

            mMyGame.switchPhase(Phase.CROSSHAIR_OUTRO);
        }

	    /// <summary>
	    /// Restarts the looping rotation for one full turn (2π) per duration seconds, beginning at
	    /// the current Z angle, so a change of speed does not snap the cursor back to angle 0.
	    /// </summary>
	    public void setRotationDuration(float duration)
        {
            float curRot = getRotation(RotateAnimation3D.Axis.Z);
            mRotateAnimation.rotateBy(this, duration, 1f, curRot, MathHelper.TwoPi);
        }

        public override void setPos(float x, float y, float z)
        {
            base.setPos(x, y, z);
            // The marker follows x and y but keeps z at 1.01, whatever z is passed.
            mSelectedImage.Pos = new Vector3(x, y, 1.01f);
        }

        public override void setRotation(RotateAnimation3D.Axis axis, float rotation)
        {
            base.setRotation(axis, rotation);
            // The marker turns about Z by the same angle, whichever axis the model was rotated on.
            mSelectedImage.setRotation(GameLib.Animation.RotateAnimation3D.Axis.Z, rotation);
        }
    }
}
