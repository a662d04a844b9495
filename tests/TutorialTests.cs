/*
 * Plays the first-visit tutorial through controller input. It checks that each step's dialog
 * pauses the game, that moves not yet taught are locked, that quitting and restarting work, and
 * that the saved step survives a restart. Progress is read from the tutorial's private phase by
 * reflection. closeDialog waits for the next tutorial dialog, checks its step and closes it with
 * B. holdUntil feeds input one frame at a time until a step changes. Steps must be driven in the
 * tutorial's order, because each wait targets the very next phase.
 */
using System;
using System.Collections.Generic;
using GameLib;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using TP = Tangram.Tutorial.Phase;

namespace Tangram.Tests
{
    public class TutorialTests
    {
        private static Tan[] tans(GameSession s) => GameSession.field<Tan[]>(s.TheGame.Desk, "mTans");
        private static int selected(GameSession s) => GameSession.field<int>(s.TheGame.Desk, "mSelectedIndex");
        private static Tutorial tutorial(GameSession s) => GameSession.field<Tutorial>(s.TheGame.Desk, "mTutorial");
        /// <summary>
        /// The current step. closeDialog checks for a null tutorial before calling this.
        /// </summary>
        private static TP step(GameSession s) => GameSession.field<TP>(tutorial(s), "mPhase");
        /// <summary>
        /// Matched by type name alone.
        /// </summary>
        private static bool tutorialDialogUp(GameSession s) => s.TopDialog?.GetType().Name == "TutorialDialog";

        private static string dialogText(GameSession s)
        {
            // Joins the text of every element on every line, each followed by a space. Elements
            // that aren't text add only the space.
            string text = "";
            for (int i = 0; i < s.TopDialog.Lines.Count; i++)
                foreach (AtomicElem e in GameSession.field<List<AtomicElem>>(s.TopDialog.Lines.getLine(i), "mElems"))
                    text += (e as TextElem)?.Text + " ";
            return text;
        }

        /// <summary>Stick direction from the selected tan to tan i.</summary>
        private static Vector2 toward(GameSession s, int i) =>
            Vector2.Normalize(new Vector2(tans(s)[i].Pos.X - tans(s)[selected(s)].Pos.X, tans(s)[i].Pos.Y - tans(s)[selected(s)].Pos.Y));

        /// <summary>Waits for the step's dialog (the game paused meanwhile) and closes it with B.</summary>
        private static void closeDialog(GameSession s, TP expected)
        {
            s.waitUntil(() => tutorialDialogUp(s), "the tutorial dialog of " + expected);
            // After the last step the desk no longer has a tutorial, so a null tutorial counts as
            // OUTRO2.
            Assert.Equal(expected, tutorial(s) == null ? TP.OUTRO2 : step(s));
            Assert.True(s.TheGame.isPaused());
            Dialog2DBase d = s.TopDialog;
            // Pressing B until the top dialog changes also accepts the next step's dialog taking
            // this one's place.
            s.pressUntil(Buttons.B, () => s.TopDialog != d, "the dialog of " + expected + " closes");
        }

        /// <summary>Holds buttons and sticks until done (swing: the left stick turns every 20 frames).</summary>
        private static void holdUntil(GameSession s, Buttons b, Vector2 left, Vector2 right, Func<bool> done, string what, bool swing = false)
        {
            int n = 0;
            while (!done())
            {
                // With swing on, frames 20-39, 60-79 and so on push the opposite way. For example,
                // n = 25 gives (25 / 20) % 2 = 1, so the stick is -left.
                s.hold(b, swing && (n / 20) % 2 == 1 ? -left : left, right, 1);
                // Gives up after 3600 held frames.
                Assert.True(++n < 3600, "timed out holding until " + what);
            }
            // Four neutral frames release every input before the next action.
            s.hold(0, Vector2.Zero, Vector2.Zero, 4);
        }

        /// <summary>First visit, yes: the tutorial shuffles Tangram's first pattern.</summary>
        private static void startTutorial(GameSession s)
        {
            StartTests.signInFirstTime(s);
            s.press(Buttons.A);
            // Yes to the first-visit question starts the tutorial on Tangram's first pattern,
            // index 0.
            s.waitUntil(() => s.TheGame.Desk.isTutorial() && s.TheGame.Phase == Phase.SHUFFLE, "the tutorial starts");
            Assert.Same(PuzzleType.TANGRAM, s.TheGame.PuzzleType);
            Assert.Equal(0, PuzzleType.TANGRAM.CurrentPattern);
        }

        [Fact]
        public void firstVisitYesPlaysEveryStepToAPlayablePuzzle()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                startTutorial(s);
                s.waitUntil(() => tutorialDialogUp(s), "the intro");
                Vector3 solved = tans(s)[0].Pos;
                s.frames(60);
                Assert.Equal(solved, tans(s)[0].Pos);   // paused: the shuffle waits for the dialog
                // the trial tip shows at the top until Back is pressed
                Assert.NotNull(GameSession.field<Frame>(tutorial(s), "mTrialGameComment"));
                // Back dismisses the trial tip and clears its frame.
                s.press(Buttons.Back);
                Assert.Null(GameSession.field<Frame>(tutorial(s), "mTrialGameComment"));
                closeDialog(s, TP.INTRO1);
                closeDialog(s, TP.INTRO2);
                closeDialog(s, TP.MOVE);
                // The reached step is saved while the tutorial is still running.
                Assert.Equal(TP.MOVE, s.TheGame.SaveGame.TutorialPhase);

                // moves not taught yet are locked: rotate, crosshair, move all
                Tan square = tans(s)[selected(s)];
                int rotation = square.getRasterRotation();
                Vector3 other = tans(s)[0].Pos;
                // Thirty frames each of A with right stick and of Y with left stick. No rotation,
                // crosshair or group move may happen yet.
                s.hold(Buttons.A, Vector2.Zero, Vector2.UnitX, 30);
                s.hold(Buttons.Y, Vector2.UnitY, Vector2.Zero, 30);
                Assert.Equal(rotation, square.getRasterRotation());
                Assert.Equal(Phase.PLAY, s.TheGame.Phase);
                Assert.Equal(other, tans(s)[0].Pos);

                // left idle, the step reminds; an overlap goes on
                closeDialog(s, TP.MOVE_OVERLAP_REMINDER);
                Vector2 right = toward(s, 2);
                holdUntil(s, 0, right, Vector2.Zero, () => step(s) == TP.OVERLAP, "an overlap");
                Assert.True(square.NoDrop);
                closeDialog(s, TP.OVERLAP);
                closeDialog(s, TP.ROTATE);
                // Back the other way until the square is free, then twenty more frames of
                // clearance before turning.
                holdUntil(s, 0, -right, Vector2.Zero, () => !square.NoDrop, "a free spot");
                s.hold(0, -right, Vector2.Zero, 20);
                // The right stick turns the square until the select step begins, and at least 17
                // raster steps of change are required.
                holdUntil(s, 0, Vector2.Zero, Vector2.UnitX, () => step(s) == TP.SELECT1, "a quarter turn");
                Assert.True(Math.Abs(square.getRasterRotation() - rotation) >= 17);
                closeDialog(s, TP.SELECT1);
                closeDialog(s, TP.SELECT2);

                // the crosshair picks the parallelogram, which is then flipped
                holdUntil(s, Buttons.A, Vector2.Zero, Vector2.Zero, () => s.TheGame.Phase == Phase.CROSSHAIR_WAIT_FOR_SELECTION, "the crosshair");
                // Holding A opens the crosshair. A with the stick towards tan 6 goes on until the
                // next dialog, by which time tan 6 is selected.
                holdUntil(s, Buttons.A, toward(s, 6), Vector2.Zero, () => tutorialDialogUp(s), "another piece");
                Assert.Equal(6, selected(s));
                closeDialog(s, TP.FLIP1);
                closeDialog(s, TP.FLIP2);
                s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "play after the crosshair");
                // After the crosshair ends, the right shoulder flips the parallelogram and moves
                // the step on.
                s.pressUntil(Buttons.RightShoulder, () => step(s) == TP.MOVE_ALL1, "a flip");
                Assert.True(tans(s)[6].Shape.Flipped);
                closeDialog(s, TP.MOVE_ALL1);
                closeDialog(s, TP.MOVE_ALL2);

                // The offset between tans 0 and 6, which moving all the pieces must keep.
                Vector3 apart = tans(s)[0].Pos - tans(s)[6].Pos;
                // Y with a swinging stick moves the whole layout back and forth until the
                // precision step. The offset must hold within 0.01.
                holdUntil(s, Buttons.Y, Vector2.UnitX, Vector2.Zero, () => step(s) == TP.PRECISION1, "moving all", true);
                Assert.True(Vector3.Distance(apart, tans(s)[0].Pos - tans(s)[6].Pos) < 0.01f);
                closeDialog(s, TP.PRECISION1);
                closeDialog(s, TP.PRECISION2);
                // B with the stick towards tan 1 brings the selected piece into contact without
                // overlap, which ends the precision step.
                holdUntil(s, Buttons.B, toward(s, 1), Vector2.Zero, () => step(s) == TP.OUTRO1, "a precise contact");
                Assert.False(tans(s)[6].NoDrop);
                closeDialog(s, TP.OUTRO1);
                closeDialog(s, TP.OUTRO2);

                // the layout is fixed and play goes on as a normal puzzle
                Assert.False(s.TheGame.Desk.isTutorial());
                Assert.True(s.TheGame.Desk.DoNotSave);
                Assert.Equal(new Vector3(30f, 0f, 0f), tans(s)[4].Pos);
                Assert.Equal(TP.COMPLETE, s.TheGame.SaveGame.TutorialPhase);
                Vector3 pos = tans(s)[selected(s)].Pos;
                s.hold(0, -Vector2.UnitY, Vector2.Zero, 30);
                Assert.NotEqual(pos, tans(s)[selected(s)].Pos);
                // START now opens the ordinary pause menu.
                s.pressUntil(Buttons.Start, () => s.TopDialog is Tangram.UI.PauseDialog, "the pause menu");
            });
        }

        /// <summary>Leaving at the rotate step and starting again asks to continue and resumes
        /// there after the intro; left idle, the step reminds.</summary>
        [Fact]
        public void aTutorialLeftMidwayResumesAtItsSavedStep()
        {
            // Both sessions share this directory, so the second session sees the step the first
            // one saved.
            string dir = GameSession.newDataDir();
            GameSession.play(dir, s =>
            {
                startTutorial(s);
                closeDialog(s, TP.INTRO1);
                closeDialog(s, TP.INTRO2);
                closeDialog(s, TP.MOVE);
                holdUntil(s, 0, toward(s, 2), Vector2.Zero, () => step(s) == TP.OVERLAP, "an overlap");
                closeDialog(s, TP.OVERLAP);
                closeDialog(s, TP.ROTATE);
            });
            GameSession.play(dir, s =>
            {
                // On the second run, START leads to the continue question, and the saved step is
                // ROTATE.
                s.pressUntil(Buttons.Start, () => s.TopDialog is YesNoDialog, "the continue question");
                Assert.Equal(TP.ROTATE, s.TheGame.SaveGame.TutorialPhase);
                s.press(Buttons.A);
                // Continuing shows only the first intro and then jumps to the rotate step,
                // skipping the steps already done.
                closeDialog(s, TP.INTRO1);
                closeDialog(s, TP.ROTATE);
                // Rotation is allowed at this step, while the crosshair is still locked.
                Assert.True(tutorial(s).allowRotate());
                Assert.False(tutorial(s).allowCrosshair());
                // left idle, the step is shown again as a reminder
                s.waitUntil(() => tutorialDialogUp(s), "the reminder");
                Assert.Equal(TP.ROTATE, step(s));
                // The repeated dialog's text must contain the reminder snippet resource.
                Assert.Contains(s.TheGame.getResourceText("tutorialDialog_msg_reminderSnippet"), dialogText(s));
            });
        }

        /// <summary>Help & infos starts the tutorial again (also after freestyle, on Tangram's first
        /// pattern); START asks to quit: no goes on, yes marks it complete and opens the main menu.</summary>
        [Fact]
        public void helpStartsItAgainAndStartQuitsIt()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                StartTests.toMainMenu(s);
                // The second main-menu entry opens freestyle's puzzle choice, and B comes back
                // from it.
                s.down(1);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_PUZZLE, "freestyle's puzzle choice");
                s.pressUntil(Buttons.B, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu again");
                // Two downs and A open help & infos; there, two downs and A start the tutorial.
                s.down(2);
                s.press(Buttons.A);
                s.waitUntil(() => s.TopDialog is Tangram.UI.HelpDialog, "help & infos");
                s.down(2);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Desk.isTutorial() && s.TheGame.Phase == Phase.SHUFFLE, "the tutorial starts");
                // Starting from help resets the saved step to START, although the tutorial was
                // stored as complete.
                Assert.Equal(TP.START, s.TheGame.SaveGame.TutorialPhase);
                closeDialog(s, TP.INTRO1);
                closeDialog(s, TP.INTRO2);
                closeDialog(s, TP.MOVE);
                // A pattern is loaded again, even though freestyle was visited first.
                Assert.NotNull(GameSession.field<Pattern>(s.TheGame.Desk, "mPattern"));
                // Each START opens the quit question with the tutorial paused. The first round
                // answers B and carries on; the second answers A and quits.
                for (int i = 0; i < 2; i++)
                {
                    s.pressUntil(Buttons.Start, () => s.TopDialog is YesNoDialog, "the quit question");
                    Assert.True(s.TheGame.Desk.isTutorial() && s.TheGame.isPaused());
                    s.press(i == 0 ? Buttons.B : Buttons.A);
                }
                s.waitUntil(() => s.TopDialog is Tangram.UI.GameSelectDialog, "the main menu after quitting");
                // Quitting leaves the tutorial and stores it as complete.
                Assert.False(s.TheGame.Desk.isTutorial());
                Assert.Equal(TP.COMPLETE, s.TheGame.SaveGame.TutorialPhase);
            });
        }
    }
}
