/*
 * Shows the screen background as sprites and owns the music and sound-effect volumes, which it
 * applies through the audio engine's Music and Default categories. A smooth change keeps the old
 * sprite at index 0 and adds the new one after it, cross-fades the two with alpha animations, and
 * Update removes index 0 once they stop. Music fades run through one VolumeAnimation field that
 * Update advances each frame. A fade that ends at volume 0 pauses the melody cue, and
 * playMusic(true) resumes it.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using GameLib;
using GameLib.Scene;
using GameLib.Animation;
using GameLib.Animation.Predef;

namespace Tangram.UI
{
    public class GameBackground : Background
    {
        /// <summary>
        /// Target music level: fades started by playMusic end at it, and the MusicVolume setter
        /// sets it directly.
        /// </summary>
        private float mMusicVolume;
        private float mSoundFXVolume;
        private Cue mMelodyCue;
        /// <summary>
        /// The running music fade, or null when none runs; playMusic starts each new fade from its
        /// CurrentVolume, so a fade that interrupts another goes on without a jump.
        /// </summary>
        private VolumeAnimation mMusicFadeAnimation;

        private AudioCategory mMusicCategory;
        private AudioCategory mSoundFXCategory;

        public float MusicVolume
        {
            get { return mMusicVolume; }

            set
            {
                mMusicVolume = value;
                // Dropping the fade means Update no longer advances it, so it cannot later pause
                // the melody at volume 0.
                mMusicFadeAnimation = null;
                mMusicCategory.SetVolume(mMusicVolume);
            }
        }

        public float SoundFXVolume
        {
            get { return mSoundFXVolume; }

            set
            {
                mSoundFXVolume = value;
                mSoundFXCategory.SetVolume(mSoundFXVolume);
            }
        }

        public Cue MelodyCue
        {
            get { return mMelodyCue; }
        }

        public GameBackground(TangramGame myGame)
            : base(Color.White, myGame)
        {
            addSprite(new Sprite("Images/title", SCREEN_CENTER, Color.White, Game.Content));

            mSoundFXCategory = myGame.AudioEngine.GetCategory("Default");
            mMusicCategory = myGame.AudioEngine.GetCategory("Music");
            mMelodyCue = myGame.SoundBank.GetCue("melody");

            playMusicAfterGameStart();
        }

        public void playMusicAfterGameStart()
        {
            // Starts at full volume; setMusicVolumeAfterLoad later fades from this 1 to the saved
            // level.
            mMusicVolume = 1f;
            mMusicCategory.SetVolume(mMusicVolume);

            // Plays the cue if it is not playing, otherwise resumes it if paused; a cue that is
            // already playing is left alone.
            if (!mMelodyCue.IsPlaying)
            {
                mMelodyCue.Play();
            }
            else if (mMelodyCue.IsPaused)
            {
                mMelodyCue.Resume();
            }
        }

        public void setBackground(String name)
        {
            mAnimations.clear();

            removeSprite(0);
            addSprite(new Sprite("Images/" + name, SCREEN_CENTER, Color.White, Game.Content));
        }

        public void changeBackgroundSmoothly(String name, bool startMusic)
        {
            mAnimations.clear();

            // falls noch nicht erfolgt: alten Hintergrund entfernen
            if (getSpriteCount() > 1)
            {
                removeSprite(0);
            }

            Sprite newSprite = new Sprite("Images/" + name, SCREEN_CENTER, Color.White, Game.Content);
            newSprite.Alpha = 0f;
            // The new sprite goes after the existing one, so index 0 stays the old background that
            // Update removes later.
            addSprite(newSprite);

            AlphaAnimation anim = new AlphaAnimation();
            anim.changeAlpha(newSprite, 1f, 1f, 0f, 1f);
            mAnimations.add(anim);

            Sprite alreadyDisplayedSprite = getSprite(0);
            anim = new AlphaAnimation();
            // The fade starts from the old sprite's current alpha, so a change that interrupts an
            // earlier one goes on from where that fade stood.
            anim.changeAlpha(alreadyDisplayedSprite, 1f, 1f, alreadyDisplayedSprite.Alpha, 0f);
            mAnimations.add(anim);

            playMusic(startMusic);
        }

        public void setMusicVolumeAfterLoad(float volume)
        {
            mMusicVolume = volume;
            // At exactly 1 the category already matches the level set by playMusicAfterGameStart,
            // so no fade is started.
            if (mMusicVolume != 1f)
            {
                mMusicFadeAnimation = new VolumeFadeIn(mMusicCategory, 2f, 1f, mMusicVolume);
                mMusicFadeAnimation.start();
            }
        }

        public void playMusic(bool play)
        {
            if (play)
            {
                if (mMelodyCue.IsPaused)
                {
                    mMelodyCue.Resume();
                }

                // With no fade running, the fade starts from silence; for example, a MusicVolume
                // of 0.8 and no fade gives a fade-in from 0 to 0.8.
                mMusicFadeAnimation = new VolumeFadeIn(mMusicCategory, 2f, mMusicFadeAnimation == null ? 0f : mMusicFadeAnimation.CurrentVolume, mMusicVolume);
                mMusicFadeAnimation.start();
            }
            else
            {
                mMusicFadeAnimation = new VolumeFadeOut(mMusicCategory, 2f, mMusicFadeAnimation == null ? mMusicVolume : mMusicFadeAnimation.CurrentVolume);
                mMusicFadeAnimation.start();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // hasAnimations stops this from firing when no change was started; without it, every
            // frame would remove sprite 0.
            if (mAnimations.hasAnimations() && !mAnimations.isRunning())
            {
                mAnimations.clear();

                // Falls zwei Hintergründe existieren, das alte Sprite rausnehmen
                removeSprite(0);
            }

            if (mMusicFadeAnimation != null)
            {
                mMusicFadeAnimation.update((float)gameTime.ElapsedGameTime.TotalSeconds);
                if (!mMusicFadeAnimation.isRunning())
                {
                    // Only a fade that ends silent pauses the cue; a finished fade-in just clears
                    // the field.
                    if (mMusicFadeAnimation.CurrentVolume == 0f)
                    {
                        mMelodyCue.Pause();
                    }

                    mMusicFadeAnimation = null;
                }
            }
        }
    }
}
