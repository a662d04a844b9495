/*
 * Plays the menus with the controller, each run in its own game process, and checks where each
 * entry leads. It does this by reading the top dialog and private fields of the game's objects
 * through GameSession.field. Each test starts on a fresh data folder from newDataDir, but the
 * options test plays twice on one folder to see its settings kept. The helpers chain together:
 * open moves the selection and presses A, back presses a button and waits for a dialog of the
 * expected type, and quit confirms back to arcade and lets the game end by itself. A dialog keeps
 * its selection when it is returned to, so each down count is relative to the entry chosen last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameLib;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Tangram.UI;
using Xunit;

namespace Tangram.Tests
{
    /// <summary>Main menu, puzzle choice, help & infos, options, and the background and music.</summary>
    public class MenuTests
    {
        /// <summary>Fresh start, "no" to the tutorial: the main menu.</summary>
        private static void toMainMenu(GameSession s)
        {
            StartTests.signInFirstTime(s);
            // In the tutorial question, one step down is "no", which leads to the main menu.
            open<GameSelectDialog>(s, 1);
        }

        /// <summary>Moves the selection down, presses A and waits for the dialog it opens.</summary>
        private static void open<T>(GameSession s, int down)
        {
            s.down(down);
            back<T>(s, Buttons.A);
        }

        private static void back<T>(GameSession s, Buttons button = Buttons.B)
        {
            s.press(button);
            // The wait checks the type only, so a dialog of the same type already on top satisfies
            // it at once.
            s.waitUntil(() => s.TopDialog is T, typeof(T).Name);
        }

        /// <summary>Back to arcade, "down" entries below the selection, confirmed: the game ends.</summary>
        private static void quit(GameSession s, int down)
        {
            open<YesNoDialog>(s, down);
            // This is marked before the press so that the session counts the game's own end as
            // success rather than failing with "the game ended before the script". The 600 frames
            // give the game time to close, and the run still passes if it ends during them.
            s.expectExit();
            s.press(Buttons.A);
            s.frames(600);
        }

        /// <summary>Pushes the left stick sideways (x = -1 or 1) the given number of times.</summary>
        private static void stick(GameSession s, float x, int times)
        {
            for (int i = 0; i < times; i++)
            {
                // Each push is four frames at full tilt followed by four at rest, as down does on
                // the vertical axis.
                s.hold(0, new Vector2(x, 0), Vector2.Zero, 4);
                s.hold(0, Vector2.Zero, Vector2.Zero, 4);
            }
        }

        private static T f<T>(object obj, string name) => GameSession.field<T>(obj, name);
        private static int top(GameSession s, string name) => f<int>(s.TopDialog, name);
        private static bool playerDisplayShown(GameSession s) => f<bool>(s.TheGame.GameInitComponent, "mPlayerDisplayShown");
        /// <summary>
        /// AudioCategory keeps its volume in a private array. Its first entry is read as the
        /// music's current level, which changes while the music fades.
        /// </summary>
        private static float musicVolume(GameSession s) => f<float[]>(f<AudioCategory>(s.TheGame.Background, "mMusicCategory"), "_volume")[0];
        /// <summary>
        /// Index 0 is the current background; during a cross-fade, index 1 is the incoming one.
        /// </summary>
        private static string backgroundImage(GameSession s, int i) => f<Texture2D>(s.TheGame.Background.getSprite(i), "mTexture").Name;
        /// <summary>
        /// Pos is the centre of the text, so the box's corner is Pos minus half of Bounds. For
        /// example, Pos (100, 50) with Bounds (40, 20) gives a 40 by 20 rectangle starting at (80,
        /// 40).
        /// </summary>
        private static Rectangle box(TextElem t) => new Rectangle((t.Pos - t.Bounds / 2).ToPoint(), t.Bounds.ToPoint());

        [Fact]
        public void mainMenuEntriesLeadToTheirScreensAndBackToArcadeEndsTheGame()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toMainMenu(s);
                Assert.True(playerDisplayShown(s));
                // Main menu entries from the top: standard puzzles (0), freestyle (1), help (2),
                // options (3), unlock (4) and back to arcade (5).
                open<PuzzleSelectDialog>(s, 0);
                Assert.Equal(GameType.STANDARD, s.TheGame.GameType);
                Assert.False(playerDisplayShown(s));
                back<GameSelectDialog>(s);
                Assert.True(playerDisplayShown(s));
                open<PuzzleSelectDialog>(s, 1);
                Assert.Equal(GameType.FREESTYLE, s.TheGame.GameType);
                back<GameSelectDialog>(s, Buttons.Start);
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                s.down(4);
                s.press(Buttons.A);
                Assert.Contains("Marketplace", output.ToString());
                Assert.True(Guide.IsTrialMode);
                // One down from unlock (4) is back to arcade (5). B keeps that selection, so quit
                // needs no further move.
                open<YesNoDialog>(s, 1);
                back<GameSelectDialog>(s);
                quit(s, 0);
            });
        }

        [Fact]
        public void helpPagesTurnWithoutWrapReopenOnPageOneAndEachHelpScreenClosesWithB()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toMainMenu(s);
                open<HelpDialog>(s, 2);
                open<HelpPage>(s, 0);
                s.press(Buttons.LeftShoulder);
                // LeftShoulder on the first page stays at 0, and seven RightShoulder presses stop
                // at the last page, 5, so the pages do not wrap.
                Assert.Equal(0, top(s, "mCurrentPage"));
                for (int i = 0; i < 7; i++)
                {
                    s.press(Buttons.RightShoulder);
                }
                Assert.Equal(5, top(s, "mCurrentPage"));
                stick(s, -1, 1);
                Assert.Equal(4, top(s, "mCurrentPage"));
                back<HelpDialog>(s);
                // Reopening starts again at page 0, although page 4 was showing when the help
                // closed.
                open<HelpPage>(s, 0);
                Assert.Equal(0, top(s, "mCurrentPage"));
                back<HelpDialog>(s);

                open<ControlsDialog>(s, 1);
                // Two pushes right across two pages stop at page 1.
                stick(s, 1, 2);
                Assert.Equal(1, top(s, "mCurrentPage"));
                List<LineContainer> pages = f<List<LineContainer>>(s.TopDialog, "mPages");
                Assert.Equal(2, pages.Count);
                List<TextElem> labels = null;
                // Scans every line of the second page; each ImageElem found replaces labels, so
                // the last one's labels are kept.
                for (int i = 0; i < pages[1].Count; i++)
                {
                    foreach (AtomicElem elem in f<List<AtomicElem>>(pages[1].getLine(i), "mElems"))
                    {
                        labels = elem is ImageElem ? f<List<TextElem>>(elem, "mLabels") : labels;
                    }
                }
                // Each label of the controller picture lies on its anchor's side of the point it
                // names, so none covers another.
                Assert.Equal(7, labels.Count);
                foreach (TextElem a in labels)
                {
                    labels.ForEach(b => Assert.True(a == b || !box(a).Intersects(box(b)), a.Text + " covers " + b.Text));
                }
                back<HelpDialog>(s);
                // The selection is still on controls (1), so two down is credits (3), and later
                // one more down is more games (4).
                open<CreditsDialog>(s, 2);
                back<HelpDialog>(s);
                open<MoreGamesDialog>(s, 1);
                back<HelpDialog>(s);
                back<GameSelectDialog>(s);

                // From the main menu, help offers the tutorial as its third entry.
                open<HelpDialog>(s, 0);
                s.down(2);
                s.press(Buttons.A);
                // Phases compare by order, so any phase from SHUFFLE on counts as the tutorial
                // having started.
                s.waitUntil(() => s.TheGame.Phase >= Phase.SHUFFLE, "the tutorial");
                Assert.True(s.TheGame.Desk.isTutorial());
            });
        }

        [Fact]
        public void optionsWorkAreKeptAfterARestartAndTheSensitivityMovesThePieces()
        {
            // Both runs use one folder, so the second run loads what the first saved.
            string dir = GameSession.newDataDir();
            GameSession.play(dir, s =>
            {
                toMainMenu(s);
                open<OptionsDialog>(s, 3);
                open<StickSensitivityDialog>(s, 0);
                // The sensitivity index wraps. Pushing right takes 2 to 3, shown as high, and then
                // to 1; pushing left from 1 wraps back to 3, which A stores as 1.9.
                Assert.Equal(2, top(s, "mSensitivity"));
                stick(s, 1, 1);
                Assert.Equal(s.TheGame.getResourceText("stickSensitivityDialog_msg_high"), f<TextElem>(s.TopDialog, "mSensitivityElem").Text);
                stick(s, 1, 1);
                Assert.Equal(1, top(s, "mSensitivity"));
                stick(s, -1, 1);
                Assert.Equal(3, top(s, "mSensitivity"));
                back<OptionsDialog>(s, Buttons.A);
                Assert.Equal(1.9f, s.TheGame.SaveGame.LStickSensitivity);

                open<VolumeDialog.SoundFX>(s, 1);
                // One push right gives index 10, and three pushes left give 7. The effects volume
                // is the index over ten, 0.7; it is applied at once and saved when A confirms.
                stick(s, 1, 1);
                Assert.Equal(10, top(s, "mVolumeIndex"));
                stick(s, -1, 3);
                Assert.Equal(0.7f, s.TheGame.Background.SoundFXVolume);
                back<OptionsDialog>(s, Buttons.A);
                Assert.Equal(0.7f, s.TheGame.SaveGame.SoundFXVolume);

                open<VolumeDialog.Music>(s, 1);
                // Eleven pushes left stop at index 0 with the music silent. Four pushes right then
                // give 0.4, read from the category while the dialog is still open.
                stick(s, -1, 11);
                Assert.Equal(0, top(s, "mVolumeIndex"));
                Assert.Equal(0f, musicVolume(s));
                stick(s, 1, 4);
                Assert.Equal(0.4f, musicVolume(s));
                back<OptionsDialog>(s, Buttons.A);

                s.down(1);
                s.press(Buttons.A); // define zoom: the stick narrows the shown area, A keeps it
                Assert.Equal(GameInitComponent.MainThreadAction.DEFINE_ZOOM, f<GameInitComponent.MainThreadAction>(s.TheGame.GameInitComponent, "mMainThreadAction"));
                // In the zoom definition, three pushes down leave the title-safe zoom at 0.97,
                // which A keeps.
                s.down(3);
                back<OptionsDialog>(s, Buttons.A);
                Assert.Equal(0.97f, f<float>(s.TheGame, "mTitleSafeZoom"), 0.001f);
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                // One more down reaches tell a friend (4), whose text is printed to the captured
                // console.
                s.down(1);
                s.press(Buttons.A);
                Assert.Contains(s.TheGame.getResourceText("optionsDialog_msg_tellAFriendText"), output.ToString());
                back<GameSelectDialog>(s);
                // B returns with the selection on options (3), so two down is back to arcade.
                quit(s, 2);
            });
            GameSession.play(dir, s =>
            {
                // The returning player reaches the main menu with Start alone, and the three
                // settings come back from the save.
                s.pressUntil(Buttons.Start, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                Assert.Equal(1.9f, s.TheGame.SaveGame.LStickSensitivity);
                Assert.Equal(0.7f, s.TheGame.Background.SoundFXVolume);
                Assert.Equal(0.4f, s.TheGame.Background.MusicVolume);
                // The stored music volume is 0.4 at once, while the category's live level fades
                // toward it.
                s.waitUntil(() => musicVolume(s) == 0.4f, "the music fades to its stored volume");
                open<PuzzleSelectDialog>(s, 1);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "play");
                // The piece under control is the desk's selected one, read through its private
                // array and index.
                Tan tan = f<Tan[]>(s.TheGame.Desk, "mTans")[f<int>(s.TheGame.Desk, "mSelectedIndex")];
                float x = tan.Pos.X, fastest = 0;
                // The stick is pushed toward x = 0, away from the side the piece starts on, and
                // held through all ten frames.
                VirtualController.setState(0, new Vector2(x > 0 ? -1 : 1, 0), Vector2.Zero);
                // The largest single-frame step is taken, so frames before the movement starts do
                // not lower it. At 60 frames a second, one step is 0.05 × 1.9 × 1000 / 60, about
                // 1.58.
                for (int i = 0; i < 10; i++)
                {
                    s.frames(1);
                    fastest = Math.Max(fastest, Math.Abs(tan.Pos.X - x));
                    x = tan.Pos.X;
                }
                // A full push moves the piece MOVE_SPEED (0.05) x sensitivity per millisecond.
                Assert.Equal(0.05f * 1.9f * 1000f / 60f, fastest, 0.01f);
            });
        }

        [Fact]
        public void backgroundAndMusicFollowThePhaseAndTheMusicIsHeardWhileAdjustedInAGame()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toMainMenu(s);
                Assert.Equal("Images/title", backgroundImage(s, 0));
                open<PuzzleSelectDialog>(s, 0);
                open<PatternSelectDialog>(s, 0);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.SHUFFLE, "the shuffle");
                // During the cross-fade the puzzle background is sprite 1, drawn over the title;
                // once the fade ends it is the only sprite.
                Assert.Equal("Images/goldenOak", backgroundImage(s, 1));
                s.waitUntil(() => s.TheGame.Background.getSpriteCount() == 1 && backgroundImage(s, 0) == "Images/goldenOak", "the cross-fade");
                s.waitUntil(() => s.TheGame.Background.MelodyCue.IsPaused, "the music fades out");
                Assert.Equal(0f, musicVolume(s));

                s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "play");
                s.pressUntil(Buttons.Start, () => s.TopDialog is PauseDialog, "the pause menu");
                // In a game, help has no tutorial entry: credits and more games move up.
                open<HelpDialog>(s, 2);
                open<CreditsDialog>(s, 2);
                back<HelpDialog>(s);
                open<MoreGamesDialog>(s, 1);
                back<HelpDialog>(s);
                back<PauseDialog>(s);
                open<OptionsDialog>(s, 1);
                open<VolumeDialog.Music>(s, 2);
                // Opening the music volume inside a game resumes the music at full volume so the
                // level can be heard. Confirming pauses it again.
                Assert.False(s.TheGame.Background.MelodyCue.IsPaused);
                Assert.Equal(1f, musicVolume(s));
                back<OptionsDialog>(s, Buttons.A);
                Assert.True(s.TheGame.Background.MelodyCue.IsPaused);
                back<PauseDialog>(s);

                open<ConfirmDialog>(s, 2); // wraps to "back to main menu": the puzzle is kept
                back<GameSelectDialog>(s, Buttons.A);
                // Leaving the puzzle for the main menu brings back the title as the only sprite
                // and the music at full volume, unpaused.
                s.waitUntil(() => s.TheGame.Background.getSpriteCount() == 1 && musicVolume(s) == 1f, "title and music back");
                Assert.Equal("Images/title", backgroundImage(s, 0));
                Assert.False(s.TheGame.Background.MelodyCue.IsPaused);
            });
        }

        [Fact]
        public void buyingTheGameWhileTheMainMenuIsUpDropsTheUnlockEntry()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toMainMenu(s);
                // The selection is moved off the first entry before the purchase, so its reset to
                // the first entry shows.
                s.down(2);
                Guide.SimulateTrialMode = false;
                // The choice indices run from first to last, so a difference of 4 means five
                // entries, one fewer than the six in trial mode.
                s.waitUntil(() => top(s, "mIndexOfLastChoice") - top(s, "mIndexOfFirstChoice") == 4, "the unlock entry dropped");
                // The selection went back to the first entry; the fifth is now back to arcade.
                open<YesNoDialog>(s, 4);
                back<GameSelectDialog>(s);
            });
        }
    }
}
