/*
 * Drives the game through GameSession and the virtual controller to check freestyle: shuffling,
 * moving, turning, selecting and flipping pieces, the pause menu's save entries, keeping and
 * continuing a layout, and saving and deleting the player's own patterns. The helpers walk the
 * menu path (main menu, game choice, puzzle choice) and read private fields of the desk, the game
 * and dialogs by reflection through GameSession.field. Each test starts from a new data directory.
 * The pattern test plays two sessions on one directory, so the second sees what the first wrote.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameLib.IO;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Tangram.UI;
using Xunit;

namespace Tangram.Tests
{
    /// <summary>Freestyle, saving a layout as the player's own pattern, and deleting it again.</summary>
    public class FreestyleTests
    {
        /// <summary>
        /// These are the desk's own Tan objects, so a test can keep one and read its position or
        /// flip again after later input.
        /// </summary>
        private static Tan[] tans(GameSession s) { return GameSession.field<Tan[]>(s.TheGame.Desk, "mTans"); }

        /// <summary>
        /// Index into tans(s) of the piece the desk has selected.
        /// </summary>
        private static int selected(GameSession s) { return GameSession.field<int>(s.TheGame.Desk, "mSelectedIndex"); }

        /// <summary>The selected piece and every piece's position, rotation and flip.</summary>
        private static string layout(GameSession s) { return selected(s) + " " + string.Join(" ", tans(s).Select(t => t.getValuesAsString(0, 0))); }

        /// <summary>True when the top dialog's first line is the text of the resource key.</summary>
        private static bool shows(GameSession s, string key)
        {
            // Compares only the last text element of the first line with the game's resource text,
            // so the check follows the game's text data rather than a literal.
            return s.TopDialog?.Lines.getLine(0).getLastText()?.Text == s.TheGame.getResourceText(key);
        }

        /// <summary>A fresh start, "no" to the tutorial, freestyle, Tangram.</summary>
        private static void startFreestyle(GameSession s)
        {
            StartTests.toMainMenu(s);
            // Entry 1 of the main menu is freestyle.
            tangram(s, 1);
        }

        /// <summary>From the main menu: the entry (0 standard game, 1 freestyle), then Tangram.</summary>
        private static void tangram(GameSession s, int entry)
        {
            s.waitUntil(() => s.TopDialog is GameSelectDialog, "the main menu");
            // Moves the cursor down entry times before confirming, so entry 0 confirms the entry
            // already chosen.
            s.down(entry);
            s.press(Buttons.A);
            s.waitUntil(() => s.TopDialog is PuzzleSelectDialog, "the puzzle choice");
            s.press(Buttons.A);
        }

        /// <summary>Waits for play, and two frames more so the game's buttons see the next press.</summary>
        private static void play(GameSession s)
        {
            // All three must hold, so the next press is not taken by the pause state or by a
            // dialog still on top.
            s.waitUntil(() => s.TheGame.Phase == Phase.PLAY && !s.TheGame.isPaused() && s.TopDialog == null, "play");
            s.frames(2);
        }

        /// <summary>START in play opens the pause menu; returns its kind.</summary>
        private static string pause(GameSession s)
        {
            play(s);
            // START is pressed again until the pause menu is on top.
            s.pressUntil(Buttons.Start, () => s.TopDialog is PauseDialog, "the pause menu");
            // The menu's kind, compared as text with FREESTYLE_YES_SAVE or FREESTYLE_NO_SAVE; the
            // kind decides which entry leaves the puzzle.
            return GameSession.field<object>(s.TopDialog, "mType").ToString();
        }

        /// <summary>Chooses a pause menu entry that leaves the puzzle, and OK to "puzzle kept".</summary>
        private static void leave(GameSession s, int entry)
        {
            s.down(entry);
            s.press(Buttons.A);
            s.waitUntil(() => shows(s, "progressSavedDialog_title"), "puzzle kept");
            s.press(Buttons.A);
        }

        private static void continueTangram(GameSession s, bool yes)
        {
            // Entry 0 is yes (restore the kept layout), entry 1 is no; either way the helper waits
            // for play.
            s.waitUntil(() => shows(s, "continueSavedPuzzleDialog_title"), "continue saved puzzle?");
            s.down(yes ? 0 : 1);
            s.press(Buttons.A);
            play(s);
        }

        private static void sticks(GameSession s, Vector2 left, Vector2 right, int frames)
        {
            // Holds the sticks on controller 0 for the given frames, then centres them for 4
            // frames so the next input starts from rest.
            s.hold(0, left, right, frames);
            s.hold(0, Vector2.Zero, Vector2.Zero, 4);
        }

        [Fact]
        public void freestyleShufflesThePiecesForPlayWithoutPatternAndInTrialSavingOnlyShowsTheTeaser()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                startFreestyle(s);
                s.waitUntil(() => s.TheGame.Phase == Phase.SHUFFLE, "the shuffle");
                // During the shuffle phase the pieces still lie in the solved shape, so this
                // layout must differ from the one in play.
                string solvedLayout = layout(s);
                play(s);
                Assert.NotEqual(solvedLayout, layout(s));
                // Freestyle plays without a pattern.
                Assert.Null(GameSession.field<Pattern>(s.TheGame.Desk, "mPattern"));
                Tan square = tans(s)[selected(s)], rhomboid = tans(s)[6];
                float y = square.Pos.Y, turn = square.getRasterRotation();
                // Left stick up and right stick right for 10 frames must raise Pos.Y and change
                // the raster rotation.
                sticks(s, new Vector2(0, 1), new Vector2(1, 0), 10);
                Assert.True(square.Pos.Y > y && square.getRasterRotation() != turn, "the piece moved and turned");
                // Holding A, the stick picks the rhomboid; releasing A plays on with it, and it flips.
                VirtualController.setState(Buttons.A, Vector2.Zero, Vector2.Zero);
                s.waitUntil(() => s.TheGame.Phase == Phase.CROSSHAIR_WAIT_FOR_SELECTION, "the crosshair");
                Vector2 dir = new Vector2(rhomboid.Pos.X - square.Pos.X, rhomboid.Pos.Y - square.Pos.Y);
                // Dividing by the larger absolute component gives that axis full deflection and
                // keeps the direction; for example dir (30, -10) becomes (1, -0.333).
                VirtualController.setState(Buttons.A, dir / System.Math.Max(System.Math.Abs(dir.X), System.Math.Abs(dir.Y)), Vector2.Zero);
                s.waitUntil(() => selected(s) == 6, "the rhomboid selected");
                VirtualController.setState(0, Vector2.Zero, Vector2.Zero);
                play(s);
                sticks(s, new Vector2(0, -1), Vector2.Zero, 10);
                // The right shoulder flips the selected piece, here the rhomboid.
                s.press(Buttons.RightShoulder);
                Assert.True(rhomboid.Shape.Flipped, "the rhomboid flipped");

                Assert.Equal("FREESTYLE_YES_SAVE", pause(s));
                // In trial mode the save entry leads only to the teaser; B returns to the pause
                // menu with the five built-in patterns and nothing stored.
                s.press(Buttons.A);
                s.waitUntil(() => s.TopDialog is FullVersionTeaserDialog, "the full-version teaser");
                s.press(Buttons.B);
                s.waitUntil(() => s.TopDialog is PauseDialog, "back in the pause menu");
                Assert.Equal(5, s.TheGame.Patterns[PuzzleType.TANGRAM].Count);
                Assert.Empty(s.TheGame.GameData.getUserDefinedPatterns(PuzzleType.TANGRAM));
            });
        }

        [Fact]
        public void leavingFreestyleKeepsTheLayoutAndChoosingItAgainAsksToContinue()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                startFreestyle(s);
                play(s);
                sticks(s, new Vector2(0, 1), new Vector2(1, 0), 10);
                string kept = layout(s);
                Assert.Equal("FREESTYLE_YES_SAVE", pause(s));
                // With the save entry present, entry 1 leaves to the puzzle choice and entry 2 to
                // the main menu.
                leave(s, 1);
                s.waitUntil(() => s.TopDialog is PuzzleSelectDialog, "the puzzle choice");
                s.press(Buttons.A);
                continueTangram(s, true);
                Assert.Equal(kept, layout(s));
                Assert.Equal("FREESTYLE_YES_SAVE", pause(s));
                leave(s, 2);
                tangram(s, 1);
                // Answering no starts a fresh shuffle and clears the kept puzzle data.
                continueTangram(s, false);
                Assert.NotEqual(kept, layout(s));
                Assert.Null(s.TheGame.SaveGame.getCurrentlyActivePuzzleData(PuzzleType.TANGRAM, true));
            });
        }

        [Fact]
        public void savedPatternsAreListedWithTheirCreatorAfterARestartAndDeletedWithY()
        {
            string dir = GameSession.newDataDir();
            GameSession.play(dir, s =>
            {
                // Without this the save entry would show only the teaser, as the first test
                // checks.
                Guide.SimulateTrialMode = false;
                startFreestyle(s);
                List<Pattern> patterns = s.TheGame.Patterns[PuzzleType.TANGRAM];
                for (int i = 0; i < 2; i++)
                {
                    play(s);
                    sticks(s, new Vector2(0, 1), Vector2.Zero, 10);
                    Assert.Equal("FREESTYLE_YES_SAVE", pause(s));
                    s.press(Buttons.A);
                    s.waitUntil(() => shows(s, "confirmSaveDialog_title"), "save?");
                    s.press(Buttons.A);
                    // The list grows from the five built-in patterns: 6 after the first save, 7
                    // after the second.
                    s.waitUntil(() => shows(s, "patternSavedDialog_title") && patterns.Count == 6 + i, "pattern saved");
                    // Expects the default gamertag, that is TANGRAM_GAMERTAG unset.
                    Assert.Equal("Player", patterns[5 + i].CreatorName);
                    // The saved pattern is the layout on the desk, wherever that lies.
                    Assert.True(patterns[5 + i].getSolvedTargetPercentage(tans(s)) >= patterns[5 + i].TargetPercentage);
                    s.press(Buttons.A);
                }
            });
            // A second session on the same directory checks that both patterns were stored and are
            // loaded with their creator.
            GameSession.play(dir, s =>
            {
                Guide.SimulateTrialMode = false;
                s.pressUntil(Buttons.Start, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                List<Pattern> patterns = s.TheGame.Patterns[PuzzleType.TANGRAM];
                // The five built-in patterns come first, then the two saved ones.
                Assert.Equal(new[] { false, false, false, false, false, true, true }, patterns.Select(p => p.CreatorName == "Player"));
                // Kept to check that this pattern moves up when the one before it is deleted.
                string second = patterns[6].ID;
                tangram(s, 0);
                s.waitUntil(() => s.TopDialog is PatternSelectDialog, "the pattern choice");
                Dialog2DBase choice = s.TopDialog;
                // Y on the pattern shown first leaves the same dialog on top, so no deletion is
                // offered there.
                s.press(Buttons.Y);
                s.frames(10);
                Assert.Same(choice, s.TopDialog);
                s.press(Buttons.RightShoulder);
                s.frames(20);
                // The right shoulder and a stick move bring the choice to pattern 6, the first
                // saved one.
                sticks(s, new Vector2(1, 0), Vector2.Zero, 4);
                string text = string.Format(s.TheGame.getResourceText("patternSelectDialog_msg_patternUnsolvedUserDefined"), 6, "Player");
                s.waitUntil(() => GameSession.field<TextElem>(choice, "mCurrentPatternState").Text == text, "pattern 6 by Player");
                List<Frame> frames = GameSession.field<List<Frame>>(s.TheGame.Frames, "mFrames");
                // The frame showing the pattern to delete; it is in the frame list only while the
                // question is open.
                Frame toDelete = GameSession.field<Frame>(s.TheGame, "mPatternToDeleteDisplay");
                // Y shows the pattern and asks; no keeps it, yes deletes it and the next one moves up.
                s.press(Buttons.Y);
                s.waitUntil(() => shows(s, "reallyDeletePattern_title") && frames.Contains(toDelete), "delete?");
                s.press(Buttons.B);
                // B keeps the pattern and removes the preview frame; all 7 patterns remain.
                s.waitUntil(() => s.TopDialog == choice && !frames.Contains(toDelete), "kept");
                Assert.Equal(7, patterns.Count);
                // First pass deletes pattern 6, leaving 6 patterns and 1 stored with the second
                // saved one current; second pass leaves 5 and "Tangram/Game/5" current.
                for (int count = 6; count >= 5; count--)
                {
                    s.pressUntil(Buttons.Y, () => shows(s, "reallyDeletePattern_title"), "delete?");
                    s.press(Buttons.A);
                    s.waitUntil(() => s.TopDialog == choice, "the pattern choice");
                    Assert.Equal(count, patterns.Count);
                    Assert.Equal(count - 5, s.TheGame.GameData.getUserDefinedPatterns(PuzzleType.TANGRAM).Count);
                    Assert.Equal(count == 6 ? second : "Tangram/Game/5", patterns[PuzzleType.TANGRAM.CurrentPattern].ID);
                }
                // A new GameData reads what is stored, so the wait ends only once the deletion has
                // been written.
                s.waitUntil(() => new GameData(s.TheGame).getUserDefinedPatterns(PuzzleType.TANGRAM).Count == 0, "the game data written");
            });
        }

        [Fact]
        public void saveIsOfferedOnlyForADroppablePieceWithAStorageDevice()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                startFreestyle(s);
                play(s);
                // Clearing the chosen user device hides the save entry; the device is put back
                // afterwards.
                FieldInfo device = typeof(SaveWorker).GetField("mUserDevice", BindingFlags.Instance | BindingFlags.NonPublic);
                object chosen = device.GetValue(s.TheGame.SaveWorker);
                device.SetValue(s.TheGame.SaveWorker, null);
                Assert.Equal("FREESTYLE_NO_SAVE", pause(s));
                s.press(Buttons.B);
                device.SetValue(s.TheGame.SaveWorker, chosen);
                play(s);
                Tan square = tans(s)[selected(s)];
                // The stick is held right until the selected piece lies over another and cannot be
                // dropped, which also hides the save entry.
                VirtualController.setState(0, new Vector2(1, 0), Vector2.Zero);
                s.waitUntil(() => square.NoDrop, "the piece over another");
                VirtualController.setState(0, Vector2.Zero, Vector2.Zero);
                Assert.Equal("FREESTYLE_NO_SAVE", pause(s));
                // Without the save entry, the first entry selects a new puzzle.
                leave(s, 0);
                s.waitUntil(() => s.TopDialog is PuzzleSelectDialog, "the puzzle choice");
                s.press(Buttons.A);
                continueTangram(s, true);
                // Continuing restores the layout as kept, overlap included.
                Assert.True(tans(s)[selected(s)].NoDrop, "the restored piece is still over another");
            });
        }
    }
}
