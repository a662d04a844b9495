/*
 * Checks what the save worker writes and reads back across one or two game processes that share a
 * data folder. The data covered is settings, solved puzzles, a kept puzzle, the player's own
 * patterns, and per-profile saves after a sign-out. Other tests damage the files on purpose and
 * expect error dialogs, after which the game goes on with fresh data. The damage is a text file
 * and a cut-short save written before the start, or a directory placed in the way of a write.
 * Helpers read private state through GameSession.field: GameInitComponent's start-up step, an
 * audio category's volume, and the words of a dialog frame. Changes are made directly on SaveGame
 * and GameData between frames, while the game thread waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GameLib;
using GameLib.IO;
using GameLib.UI;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Tangram.UI;
using Xunit;

namespace Tangram.Tests
{
    /// <summary>Saves, sign-out and quitting; the sign-in and marketplace stand-ins as the game meets them.</summary>
    public class SaveTests
    {
        /// <summary>
        /// This is the step of the start-up sequence. pressStart relies on the enum's order, in
        /// which later steps compare greater.
        /// </summary>
        private static GameInitComponent.MainThreadAction step(GameSession s) =>
            GameSession.field<GameInitComponent.MainThreadAction>(s.TheGame.GameInitComponent, "mMainThreadAction");

        private static float volume(GameSession s, string category) =>
            GameSession.field<float[]>(s.TheGame.AudioEngine.GetCategory(category), "_volume")[0];

        /// <summary>
        /// Joins the text elements of each line without spaces and the lines with one space, which
        /// is enough for Contains checks against resource texts.
        /// </summary>
        private static string text(Frame frame) => string.Join(" ", Enumerable.Range(0, frame.Lines.Count).Select(i => string.Concat(
            GameSession.field<List<AtomicElem>>(frame.Lines.getLine(i), "mElems").OfType<TextElem>().Select(t => t.Text))));

        private static void pressStart(GameSession s)
        {
            s.waitUntil(() => step(s) == GameInitComponent.MainThreadAction.DETECT_PLAYER, "press START to begin");
            // Start is pressed again and again until the step moves past DETECT_PLAYER, that is,
            // until the sign-in has begun.
            s.pressUntil(Buttons.Start, () => step(s) > GameInitComponent.MainThreadAction.DETECT_PLAYER, "the sign-in");
        }

        /// <summary>A pattern of the player's own (the layout of the first built-in Tangram pattern), as Desk.savePattern adds it.</summary>
        private static void addOwnPattern(GameSession s)
        {
            // The layout is the seven lines after the first line of built-in pattern 1, joined
            // with "/". The "Player/" prefix names the creator, which is read back as CreatorName.
            string layout = string.Join("/", File.ReadAllLines(PuzzleType.TANGRAM.getStoragePath(1)).Skip(1).Take(7));
            GameData.PatternInfo info = s.TheGame.GameData.saveNewPattern(PuzzleType.TANGRAM, "Player/" + layout);
            // The pattern is also added to the game's live list, which the tests count, so the
            // five built-in Tangram patterns become six.
            s.TheGame.Patterns[PuzzleType.TANGRAM].Add(new Pattern(PuzzleType.TANGRAM, info, s.TheGame.Content));
        }

        /// <summary>
        /// Waits at most ten seconds, with a tolerance of 0.001 because the level is reached by
        /// fading.
        /// </summary>
        private static void waitForMusicVolume(GameSession s, float expected) =>
            s.waitUntil(() => Math.Abs(volume(s, "Music") - expected) < 0.001f, "the music at volume " + expected, 10);

        /// <summary>Data that takes a second to write, as on a slow storage device.</summary>
        private class SlowSave : SavedDataBase
        {
            /// <summary>
            /// A client of user storage with its own file name. The one-second sleep in saveData
            /// keeps the worker busy, so saves queued after it have to wait.
            /// </summary>
            public SlowSave(GameBase game) : base(SaveWorker.StorageType.USER, "slow.sav", game) { }
            protected override void saveData(FileStream sout) { Thread.Sleep(1000); new TypedWriter(sout).write(1); }
            protected override void loadData(FileStream sin) { new TypedReader(sin).readInt(); }
            protected override void initFreshData() { }
        }

        [Fact]
        public void progressAndSettingsSurviveQuittingAndStartingAgain()
        {
            string dir = GameSession.newDataDir();
            GameSession.play(dir, s =>
            {
                StartTests.toMainMenu(s);
                // After the tutorial's "no" the selection is on the first entry, so five down is
                // back to arcade.
                s.down(5);
                s.press(Buttons.A);
                s.waitUntil(() => s.TopDialog is YesNoDialog, "the quit question");
                // Queued behind a slow write just before "yes": back to arcade must wait for them.
                s.TheGame.SaveWorker.addSaveClient(new SlowSave(s.TheGame));
                // These changes are made after the slow client is added, so they reach the worker
                // behind its one-second write.
                SaveGame save = s.TheGame.SaveGame;
                save.MusicVolume = 0.3f;
                save.SoundFXVolume = 0.6f;
                save.LStickSensitivity = 1.9f;
                save.setSolved("Tangram/Game/2");
                save.setCurrentlyActivePuzzleData(PuzzleType.PYTHAGORAS, false, new List<string> { "kept", "pieces" });
                addOwnPattern(s);
                s.expectExit();
                s.press(Buttons.A);
                // The game has to close by itself within these frames for its saves to count as
                // written before the exit.
                s.frames(600);
            });
            GameSession.play(dir, s =>
            {
                pressStart(s);
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                SaveGame save = s.TheGame.SaveGame;
                Assert.Equal(new[] { 0.3f, 0.6f, 1.9f }, new[] { save.MusicVolume, save.SoundFXVolume, save.LStickSensitivity });
                Assert.True(save.isSolved("Tangram/Game/2"));
                Assert.Equal(new[] { "kept", "pieces" }, save.getCurrentlyActivePuzzleData(PuzzleType.PYTHAGORAS, false));
                // Six patterns: the five built-in Tangram patterns plus the one created by
                // "Player".
                Assert.Equal(6, s.TheGame.Patterns[PuzzleType.TANGRAM].Count);
                Assert.Equal("Player", s.TheGame.Patterns[PuzzleType.TANGRAM].Last().CreatorName);
                // The stored volumes are applied: effects at once, the music fading down to it.
                Assert.Equal(0.6f, volume(s, "Default"));
                Assert.True(volume(s, "Music") > 0.3f, "the music starts above the stored volume");
                waitForMusicVolume(s, 0.3f);
            });
        }

        [Fact]
        public void signingOutReturnsToPressStartAndSigningInAgainShowsThatPlayersState()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                StartTests.signInFirstTime(s);
                // A on the first-visit question means "yes" and starts the tutorial.
                s.pressUntil(Buttons.A, () => s.TheGame.Desk.isTutorial(), "yes: the tutorial");
                s.waitUntil(() => s.TheGame.Background.MelodyCue.IsPaused && s.TopDialog != null, "a tutorial dialog, the music faded out");
                // These changes belong to the default profile and are checked again after it signs
                // back in.
                s.TheGame.SaveGame.MusicVolume = 0.5f;
                s.TheGame.SaveGame.setSolved("Tangram/Game/1");
                addOwnPattern(s);

                // BigButton signs the player out. The checks after two frames show that everything
                // tied to the player has been reset.
                s.press(Buttons.BigButton);
                s.waitUntil(() => step(s) == GameInitComponent.MainThreadAction.DETECT_PLAYER, "press START after the sign-out");
                s.frames(2);
                Assert.Equal(0, s.TheGame.Dialogs.Count);
                Assert.Equal(Phase.START, s.TheGame.Phase);
                Assert.Null(s.TheGame.SaveGame);
                Assert.False(s.TheGame.Desk.isTutorial());
                Assert.Equal("Images/title", GameSession.field<Texture2D>(s.TheGame.Background.getSprite(0), "mTexture").Name);
                Assert.False(s.TheGame.Background.MelodyCue.IsPaused);
                Assert.Equal(1f, volume(s, "Music"));
                // Each puzzle type is back to its five built-in patterns, so the player's own
                // pattern is not loaded without a profile.
                Assert.All(PuzzleType.TYPES, t => Assert.Equal(5, s.TheGame.Patterns[t].Count));

                // Another profile: its own fresh save, the shared game data read again.
                Environment.SetEnvironmentVariable("TANGRAM_GAMERTAG", "Bob");
                pressStart(s);
                TextElem message = GameSession.field<TextElem>(s.TheGame.GameInitComponent, "mMessage");
                // The loading message names the profile taken from TANGRAM_GAMERTAG, which shows
                // that the new name was used.
                string loading = string.Format(s.TheGame.getResourceText("gameInit_msg_loadingPlayerData"), "Bob");
                s.waitUntil(() => message.Text == loading, "loading player data of Bob");
                s.waitUntil(() => s.TopDialog is YesNoDialog, "Bob's first-visit question");
                Assert.Equal(1f, s.TheGame.SaveGame.MusicVolume);
                Assert.False(s.TheGame.SaveGame.isSolved("Tangram/Game/1"));
                Assert.Equal(6, s.TheGame.Patterns[PuzzleType.TANGRAM].Count);
                s.press(Buttons.BigButton);

                // Clearing the variable returns to the default profile, whose save holds the music
                // volume and the solved puzzle set before the sign-out.
                Environment.SetEnvironmentVariable("TANGRAM_GAMERTAG", null);
                pressStart(s);
                s.waitUntil(() => s.TopDialog is YesNoDialog, "the first-visit question again");
                // Only the first-visit question is open; nothing from Bob's session remains.
                Assert.Equal(1, s.TheGame.Dialogs.Count);
                Assert.Equal(0.5f, s.TheGame.SaveGame.MusicVolume);
                Assert.True(s.TheGame.SaveGame.isSolved("Tangram/Game/1"));
                Assert.Equal(6, s.TheGame.Patterns[PuzzleType.TANGRAM].Count);
                waitForMusicVolume(s, 0.5f);
            });
        }

        [Fact]
        public void damagedSavesStartFreshAndThePlayerIsTold()
        {
            // Saves live under "Golden Tangram" in the data folder: the shared game data in
            // AllPlayers and the default profile's save in Player.
            string dir = GameSession.newDataDir(), saves = Path.Combine(dir, "Golden Tangram");
            Directory.CreateDirectory(Path.Combine(saves, "AllPlayers"));
            Directory.CreateDirectory(Path.Combine(saves, "Player"));
            File.WriteAllText(Path.Combine(saves, "AllPlayers", "gamedata.sav"), "not a save file");
            using (FileStream file = File.Create(Path.Combine(saves, "Player", "savegame.sav")))
            {
                new TypedWriter(file).write((int)Tutorial.Phase.COMPLETE);   // a save cut short after its first value
            }
            GameSession.play(dir, s =>
            {
                // The game data is read at start, before any sign-in, so its error comes first;
                // the player data error comes only after pressStart.
                s.waitUntil(() => s.TopDialog is ConfirmDialog, "the message about the game data");
                Assert.Contains(s.TheGame.getResourceText("saveWorker_errorLoadingDialog_title"), text(s.TopDialog));
                Assert.Contains(s.TheGame.getResourceText("saveWorker_errorLoadingDialog_msg_GameData"), text(s.TopDialog));
                s.pressUntil(Buttons.A, () => s.TopDialog == null, "the message is closed");
                pressStart(s);
                s.waitUntil(() => s.TopDialog is ConfirmDialog, "the message about the player's data");
                Assert.Contains(s.TheGame.getResourceText("saveWorker_errorLoadingDialog_msg_PlayerData"), text(s.TopDialog));
                s.pressUntil(Buttons.A, () => s.TopDialog == null, "the message is closed");
                // Fresh player data goes through the zoom definition and then the first-visit
                // question, as on a first start.
                s.waitUntil(() => step(s) == GameInitComponent.MainThreadAction.DEFINE_ZOOM, "the zoom definition");
                s.pressUntil(Buttons.A, () => s.TopDialog is YesNoDialog, "the first-visit question of fresh data");
                Assert.Equal(1f, s.TheGame.SaveGame.MusicVolume);
                Assert.All(PuzzleType.TYPES, t => Assert.Empty(s.TheGame.GameData.getUserDefinedPatterns(t)));
                // One down is "no", which leads to the main menu.
                s.down(1);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
            });
        }

        [Fact]
        public void aSaveThatCannotBeWrittenTellsThePlayerAndTheGameGoesOn()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                StartTests.toMainMenu(s);
                s.frames(30);
                // A directory at the save's .tmp path blocks the write. Changing MusicVolume then
                // leads to a save that fails, as the message checked below shows.
                Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("TANGRAM_DATA_DIR"), "Golden Tangram", "Player", "savegame.sav.tmp"));
                s.TheGame.SaveGame.MusicVolume = 0.2f;
                s.waitUntil(() => s.TopDialog is ConfirmDialog, "the message about the failed save");
                Assert.Contains(s.TheGame.getResourceText("saveWorker_errorSavingDialog_msg_PlayerData"), text(s.TopDialog));
                // Once the message is closed the main menu is still there, so the failed save does
                // not end the game.
                s.pressUntil(Buttons.A, () => s.TopDialog is GameSelectDialog, "back in the main menu");
            });
        }

        [Fact]
        public void unlockFullGameLeavesTheGameInTrialMode()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                StartTests.toMainMenu(s);
                s.down(4);
                s.press(Buttons.A);
                s.frames(10);
                Assert.True(Guide.IsTrialMode);
                Assert.IsType<GameSelectDialog>(s.TopDialog);
                Assert.True(GameSession.field<bool>(s.TopDialog, "mHasTrialModeMenuItem"), "the unlock entry is still offered");
            });
        }
    }
}
