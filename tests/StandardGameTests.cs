/*
 * Runs whole game sessions through controller input to check the standard Tangram game: browsing
 * patterns, shuffling, moving, turning and flipping pieces, solving, and the pause menu. Each test
 * starts in a new data directory and gets to the main menu through StartTests. It then chains
 * toTangram, play and pause to reach the state it needs. The private accessors read the desk's tan
 * array and selection by reflection, so they only mean something once a desk is in play. Tests
 * that check persistence run two sessions against one directory, so the second session sees what
 * the first one saved.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GameLib.Animation;
using GameLib.Scene;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Tangram.UI;
using Xunit;

namespace Tangram.Tests
{
    /// <summary>The standard game: choosing, playing, solving and pausing a Tangram pattern.</summary>
    public class StandardGameTests
    {
        /// <summary>
        /// Positions captured just before leaving to the main menu, then compared with the
        /// positions after the kept puzzle is restored.
        /// </summary>
        private static Vector3[] sKept;
        /// <summary>
        /// Desk bounds handed to the shape's bounds checks, both by inside() and by the edge test.
        /// </summary>
        private static readonly BoundingSquare DESK = new BoundingSquare(-84, 47.25f, 84, -47.25f);
        private static readonly Vector2 O = Vector2.Zero;

        /// <summary>
        /// Reads the desk's private tan array by reflection. An index is a tan's fixed slot: the
        /// tests use 0 for a large triangle, 3 for a small one and 6 for the rhomboid.
        /// </summary>
        private static Tan[] tans(GameSession s) { return GameSession.field<Tan[]>(s.TheGame.Desk, "mTans"); }
        /// <summary>
        /// The selected tan, found through the desk's private selected index.
        /// </summary>
        private static Tan sel(GameSession s) { return tans(s)[GameSession.field<int>(s.TheGame.Desk, "mSelectedIndex")]; }
        private static Vector3[] positions(GameSession s) { return tans(s).Select(t => t.Pos).ToArray(); }
        private static bool inside(Tan t) { return t.Shape.isInsideBoundsWithPosition(t.Pos.X, t.Pos.Y, DESK); }
        private static Vector2 stick(float x, float y) { return new Vector2(x, y); }
        private static string res(GameSession s, string key) { return s.TheGame.getResourceText(key); }
        private static bool patternShows(GameSession s, string key, int n)
        {
            // n is the number the dialog shows, which is 1 for the first pattern. The check holds
            // only while the pattern dialog is on top.
            return s.TopDialog is PatternSelectDialog && GameSession.field<TextElem>(s.TopDialog, "mCurrentPatternState").Text == string.Format(res(s, key), n);
        }

        /// <summary>Fresh start, "no" to the tutorial, standard game, Tangram: the pattern choice.</summary>
        private static void toPatternChoice(GameSession s)
        {
            // After this the pattern choice for pattern 1 is up.
            StartTests.toMainMenu(s);
            toTangram(s);
        }

        /// <summary>From the main menu: standard game, Tangram.</summary>
        private static void toTangram(GameSession s)
        {
            // A is pressed repeatedly: first until the puzzle choice appears, then until it is
            // left.
            s.pressUntil(Buttons.A, () => s.TheGame.Phase == Phase.SELECT_PUZZLE, "the puzzle choice");
            // The second wait also ends on a yes/no question, which appears instead of the pattern
            // choice when a puzzle was kept. Callers answer it themselves.
            s.pressUntil(Buttons.A, () => s.TheGame.Phase != Phase.SELECT_PUZZLE || s.TopDialog is YesNoDialog, "the puzzle is chosen");
        }

        private static void play(GameSession s)
        {
            // A on the pattern choice starts the shuffle. Play begins only after that, and ten
            // more frames pass in PLAY before a test reads or moves pieces.
            s.pressUntil(Buttons.A, () => s.TheGame.Phase == Phase.SHUFFLE, "the shuffle");
            s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "play");
            s.frames(10);
        }

        /// <summary>
        /// Waits until the top dialog is a T, and names the wait after the type.
        /// </summary>
        private static void waitFor<T>(GameSession s) { s.waitUntil(() => s.TopDialog is T, typeof(T).Name); }

        private static void pause(GameSession s, int entry)
        {
            // entry counts down from the top of a freshly opened menu: 0 is "select new shape", 1
            // is back to the main menu, 2 is help.
            s.pressUntil(Buttons.Start, () => s.TopDialog is PauseDialog, "the pause menu");
            s.down(entry);
            s.press(Buttons.A);
        }

        /// <summary>Puts the tans where the pattern file says (offTans moved right by offX), then a
        /// stick touch too small to move anything lets the desk's own solved check run.</summary>
        private static void placeAsPattern(GameSession s, float offX, params int[] offTans)
        {
            // Pattern files are numbered from 1, so the 0-based CurrentPattern gets one added. The
            // first line is skipped, and each of the next seven lines gives the tan of the same
            // array slot.
            string[] lines = File.ReadAllLines(s.TheGame.PuzzleType.getStoragePath(s.TheGame.PuzzleType.CurrentPattern + 1));
            for (int i = 0; i < 7; i++)
            {
                // The first three ';'-separated fields are x, y and a rotation in raster steps.
                // They are parsed with the invariant culture, so a decimal point reads the same on
                // any locale.
                float[] v = lines[i + 1].Split(';').Take(3).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();
                // A line ending in True marks a flipped tan. flip() toggles, so it runs only when
                // the current state differs.
                if (lines[i + 1].EndsWith("True") != tans(s)[i].Shape.Flipped) tans(s)[i].flip();
                tans(s)[i].setRotation(RotateAnimation3D.Axis.Z, v[2] * Tan.ROTATION_RASTER);
                // Every x gets the same shift of 10. Only the tans listed in offTans also move
                // offX further right, which spoils their match.
                tans(s)[i].setPos(v[0] + 10f + (offTans.Contains(i) ? offX : 0), v[1], 0f);
            }
            // The touch is one frame of a 0.3 stick. Forty idle frames follow before the caller
            // reads the status or the save.
            s.hold(0, stick(0.3f, 0), O, 1);
            s.hold(0, O, O, 40);
        }

        private static void holdUntil(GameSession s, Buttons buttons, Vector2 left, System.Func<bool> condition, string what)
        {
            // Each poll holds the input for one frame and then tests the condition, so the input
            // stays applied until the condition turns true.
            s.waitUntil(() => { s.hold(buttons, left, O, 1); return condition(); }, what);
        }

        private static void holdA(GameSession s, Vector2 dir, Phase until)
        {
            // The phase name labels the wait if it times out.
            holdUntil(s, Buttons.A, dir, () => s.TheGame.Phase == until, until.ToString());
        }

        [Fact]
        public void patternChoiceBrowsesByStickAndShouldersAndTheFifthIsLockedOnlyInTrial()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toPatternChoice(s);
                s.waitUntil(() => patternShows(s, "patternSelectDialog_msg_patternUnsolved", 1), "pattern 1, not solved");
                // Four frames left from the first pattern, then twenty right. The 0-based index
                // must end at exactly 1, one step past the first pattern.
                s.hold(0, stick(-1, 0), O, 4);
                s.hold(0, stick(1, 0), O, 20);
                s.hold(0, O, O, 4);
                Assert.Equal(1, s.TheGame.PuzzleType.CurrentPattern);
                // In trial mode the right shoulder goes to pattern 5, and starting it opens the
                // full-version teaser instead of play.
                s.press(Buttons.RightShoulder);
                s.waitUntil(() => patternShows(s, "patternSelectDialog_msg_patternUnsolved", 5), "pattern 5");
                s.press(Buttons.A);
                waitFor<FullVersionTeaserDialog>(s);
                // B closes the teaser back to the pattern choice, and the left shoulder then
                // returns to pattern 1.
                s.pressUntil(Buttons.B, () => s.TopDialog is PatternSelectDialog, "the teaser closes");
                s.press(Buttons.LeftShoulder);
                s.waitUntil(() => patternShows(s, "patternSelectDialog_msg_patternUnsolved", 1), "pattern 1");
                s.press(Buttons.B);
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_PUZZLE, "back to the puzzle choice");
                // bought: the fifth pattern starts
                toTangram(s);
                // Turning off the XNA Guide's simulated trial makes the game act as bought. The
                // same shoulder press then starts pattern 5.
                Guide.SimulateTrialMode = false;
                s.press(Buttons.RightShoulder);
                s.frames(20);
                play(s);
                // The desk's private pattern must be the fifth, so play really began on it.
                Assert.Equal("Tangram/Game/5", GameSession.field<Pattern>(s.TheGame.Desk, "mPattern").ID);
            });
        }

        [Fact]
        public void playShufflesThenMovesRotatesFlipsAndPicksPiecesWithTheCrosshair()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toPatternChoice(s);
                s.pressUntil(Buttons.A, () => s.TheGame.Phase == Phase.SHUFFLE, "the shuffle");
                s.frames(50);
                // Exact positions are compared mid-shuffle (-40/3 after fifty frames) and at play
                // (-65). The shuffle must therefore lay the first large triangle out the same way
                // on every run.
                Assert.Equal(new Vector3(-40f / 3f, 0f, 0f), tans(s)[0].Pos);
                s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "play");
                Assert.Equal(new Vector3(-65f, 0f, 0f), tans(s)[0].Pos);
                // Play begins with the pattern type's start tan selected.
                Assert.Same(tans(s)[PuzzleType.TANGRAM.StartTanIndex], sel(s));
                // The last background sprite is the desk wood, identified by the end of its
                // texture name.
                Sprite wood = s.TheGame.Background.getSprite(s.TheGame.Background.getSpriteCount() - 1);
                Assert.EndsWith("goldenOak", GameSession.field<Microsoft.Xna.Framework.Graphics.Texture2D>(wood, "mTexture").Name);

                // 20 frames at full stick move 20 * 0.05 * sensitivity * 1000/60 units, with B a tenth
                Vector3 p = sel(s).Pos;
                s.hold(0, stick(-1, 0), O, 20);
                // At sensitivity 1 the formula gives 20 * 0.05 * 1000/60 = 16.7 units, inside
                // 15.8..17.5.
                Assert.InRange(p.X - sel(s).Pos.X, 15.8f, 17.5f);
                s.TheGame.SaveGame.LStickSensitivity = 1.9f;
                p = sel(s).Pos;
                s.hold(0, stick(1, 0), O, 20);
                // At sensitivity 1.9 the same 20 frames give 31.7 units, inside 30.1..33.3.
                Assert.InRange(sel(s).Pos.X - p.X, 30.1f, 33.3f);
                p = sel(s).Pos;
                s.hold(Buttons.B, stick(0, 1), O, 20);
                // B slows movement to a tenth: 3.17 units up at 1.9, inside 3.01..3.33. The 20
                // idle frames that follow stop the piece.
                Assert.InRange(sel(s).Pos.Y - p.Y, 3.01f, 3.33f);
                s.hold(0, O, O, 20);

                // the square lies at 45 degrees: the right stick turns it in 5-degree steps; it can't flip
                s.hold(0, O, stick(1, 0), 4);
                // Four frames of right stick must leave the square exactly eight raster steps
                // round.
                Assert.Equal(8 * Tan.ROTATION_RASTER, sel(s).Shape.Rotation);
                s.press(Buttons.RightShoulder);
                Assert.False(sel(s).Shape.Flipped);

                // A and the stick towards the rhomboid at (30, 35) select it; releasing A plays on
                Vector2 dir = Vector2.Normalize(new Vector2(30f - sel(s).Pos.X, 35f - sel(s).Pos.Y));
                // A single frame of A, with no stick, already moves from PLAY into the crosshair
                // intro.
                s.hold(Buttons.A, O, O, 1);
                Assert.Equal(Phase.CROSSHAIR_INTRO, s.TheGame.Phase);
                // While A is held, the intro ends in waiting for a selection. The stick towards
                // the target starts the crosshair moving, and with the stick released it waits
                // again. Only then does letting go of A start the outro.
                holdA(s, O, Phase.CROSSHAIR_WAIT_FOR_SELECTION);
                holdA(s, dir, Phase.CROSSHAIR_MOVE);
                holdA(s, O, Phase.CROSSHAIR_WAIT_FOR_SELECTION);
                s.hold(0, O, O, 1);
                Assert.Equal(Phase.CROSSHAIR_OUTRO, s.TheGame.Phase);
                s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "the outro ends in play");
                s.frames(10);
                // After the outro the rhomboid in slot 6 is selected and, unlike the square, the
                // right shoulder flips it.
                Assert.Same(tans(s)[6], sel(s));
                s.press(Buttons.RightShoulder);
                Assert.True(sel(s).Shape.Flipped);

                // Y and the stick move all pieces together
                Vector3[] before = positions(s);
                s.hold(Buttons.Y, stick(-1, 0), O, 5);
                Vector3 delta = tans(s)[0].Pos - before[0];
                // The range fits 5 * 0.05 * 1000/60 = 4.17 units, not the 7.9 units the 1.9
                // sensitivity set above would give.
                Assert.InRange(delta.X, -4.4f, -3.9f);
                // Every tan, not only the first, must have moved by the same delta, to within
                // 0.001.
                Assert.All(Enumerable.Range(0, 7), i => Assert.True((tans(s)[i].Pos - before[i] - delta).Length() < 0.001f));
            });
        }

        [Fact]
        public void aPieceOverAnotherCantBeLeftWithBItStopsAtContactAndPiecesStayOnTheDesk()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toPatternChoice(s);
                play(s);
                Tan square = sel(s);
                // Pushes right until the square lies over a piece. NoDrop marks that it can't be
                // set down there.
                holdUntil(s, 0, stick(1, 0), () => square.NoDrop, "the square over the triangle");
                // Over another piece, ten frames of A leave the phase at PLAY instead of opening
                // the crosshair.
                s.hold(Buttons.A, O, O, 10);
                Assert.Equal(Phase.PLAY, s.TheGame.Phase);
                // Back left until the square is free, then one neutral frame.
                holdUntil(s, 0, stick(-1, 0), () => !square.NoDrop, "the square is free");
                s.hold(0, O, O, 1);
                float x = square.Pos.X;
                // Without a stop, 60 frames at a tenth of 0.05 * 1000/60 per frame would move 5
                // units. The 0.84 cap shows the square halts at contact without overlapping.
                s.hold(Buttons.B, stick(1, 0), O, 60);
                Assert.False(square.NoDrop);
                Assert.InRange(square.Pos.X, x, x + 0.84f);
                s.hold(0, O, O, 20);
                s.hold(Buttons.A, O, O, 1);
                // Once the square lies free, A opens the crosshair as usual.
                Assert.Equal(Phase.CROSSHAIR_INTRO, s.TheGame.Phase);
                s.hold(0, O, O, 30);

                // pieces stay inside the desk when moved, turned or moved all together
                s.hold(0, stick(1, 1), O, 150);
                Assert.True(inside(sel(s)));
                // A position half a unit further right and up must stick out, so the piece rests
                // against the edge rather than short of it.
                Assert.True(sel(s).Shape.getMaxDistanceFromBoundsWithPosition(sel(s).Pos.X + 0.5f, sel(s).Pos.Y + 0.5f, DESK).X > 0, "at the edge");
                // Turning the piece at the edge must also keep it inside.
                s.hold(0, O, stick(-1, 0), 60);
                Assert.True(inside(sel(s)));
                Vector3[] before = positions(s);
                s.hold(Buttons.Y, stick(-1, -1), O, 150);
                Assert.All(tans(s), t => Assert.True(inside(t)));
                // Even when the desk edge stops the group, tan 0 and the selected tan (slot 5
                // here) must have moved by the same delta.
                Assert.True((positions(s)[0] - before[0] - (sel(s).Pos - before[5])).Length() < 0.001f);

                // a large triangle moved onto a small one turned alike holds it whole (an overlap); moved
                // away from it, it holds nothing
                Tan large = tans(s)[0], small = tans(s)[3];
                // Both triangles get rotation 0 and are placed directly, without input, so the
                // intersection check runs on known poses.
                large.setRotation(RotateAnimation3D.Axis.Z, 0f);
                small.setRotation(RotateAnimation3D.Axis.Z, 0f);
                large.setPos(0f, 0f, 0f);
                small.setPos(30f, 0f, 0f);
                // Moving the large triangle onto the small one's spot at (30, 0) intersects;
                // moving it to (-30, 0), 60 units away, does not.
                Assert.True(large.Shape.intersectsShapeIfMovedToPos(small.Shape, 30f, 0f));
                Assert.False(large.Shape.intersectsShapeIfMovedToPos(small.Shape, -30f, 0f));
            });
        }

        [Fact]
        public void placingThePiecesAsThePatternSaysSolvesItAndItStaysSolvedAfterARestart()
        {
            // One data directory serves both sessions, so the second session sees the solved mark
            // that the first one saved.
            string dir = GameSession.newDataDir();
            GameSession.play(dir, s =>
            {
                toPatternChoice(s);
                play(s);
                // The status text element is reached through two private fields.
                TextElem status = GameSession.field<TextElem>(GameSession.field<StatusDisplay>(s.TheGame, "mStatusDisplay"), "mText");
                BloomEffect bloom = GameSession.field<BloomEffect>(s.TheGame.Desk, "mBloomEffect");
                // the status shows above 80% (95: the square 4 off) and hides only below 70
                placeAsPattern(s, 4f, 5);
                // With one square 4 units off the match stays above 80 percent, so the status is
                // fully shown with the approaching message.
                Assert.Equal(1f, status.Alpha);
                Assert.Equal(res(s, "desk_msg_approachingSolution"), status.Text);
                // With tan 0 sixty units off the status stays visible, so this match is still at
                // least 70 percent.
                placeAsPattern(s, 60f, 0);
                Assert.Equal(1f, status.Alpha);
                // With tans 0 and 1 both off the match falls below 70 and the status hides.
                placeAsPattern(s, 60f, 0, 1);
                Assert.Equal(0f, status.Alpha);
                // With only tan 0 off again the status stays hidden. This layout therefore lies
                // between 70 and 80 percent, where the status keeps its previous state.
                placeAsPattern(s, 60f, 0);
                Assert.Equal(0f, status.Alpha);
                Assert.False(s.TheGame.SaveGame.isSolved("Tangram/Game/1"));

                // With no offset the layout matches the file, and the save records pattern 1 as
                // solved at once.
                placeAsPattern(s, 0f);
                Assert.True(s.TheGame.SaveGame.isSolved("Tangram/Game/1"));
                Assert.True(bloom.BloomThreshold < 0.75f && bloom.BlurAmount > 2f, "the bloom glows");
                Assert.Equal(res(s, "desk_msg_solved"), status.Text);
                Assert.Contains(GameSession.field<FinishMessage>(s.TheGame, "mFinishMessage"), GameSession.field<List<Frame>>(s.TheGame.Frames, "mFrames"));
                // SOLVED_COLOR is a private static field read by reflection. Assert.Same requires
                // every tan to hold that very object.
                object solved = typeof(Tan).GetField("SOLVED_COLOR", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Assert.All(tans(s), t => Assert.Same(solved, t.Color));

                // "select new shape" leaves a solved puzzle without asking
                pause(s, 0);
                // Leaving also resets the bloom threshold back to 0.75.
                s.waitUntil(() => patternShows(s, "patternSelectDialog_msg_patternSolved", 1), "pattern 1 solved");
                Assert.Equal(0.75f, bloom.BloomThreshold);
                s.pressUntil(Buttons.B, () => s.TheGame.Phase == Phase.SELECT_PUZZLE, "the puzzle choice");
                s.pressUntil(Buttons.B, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                // Quitting to the arcade saves, which the second session depends on.
                StartTests.backToArcade(s);
            });
            GameSession.play(dir, s =>
            {
                // On a later start, START leads straight to the main menu with no tutorial
                // question.
                s.pressUntil(Buttons.Start, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                toTangram(s);
                s.waitUntil(() => patternShows(s, "patternSelectDialog_msg_patternSolved", 1), "pattern 1 still solved");
            });
        }

        [Fact]
        public void pauseResumesAsksBeforeANewShapeAndKeepsThePuzzleForLater()
        {
            GameSession.play(GameSession.newDataDir(), s =>
            {
                toPatternChoice(s);
                play(s);
                s.press(Buttons.Start);
                // The pause must both show its dialog and pause the game. B must then resume with
                // no dialog left.
                s.waitUntil(() => s.TopDialog is PauseDialog && s.TheGame.isPaused(), "the pause menu");
                s.press(Buttons.B);
                s.waitUntil(() => s.TopDialog == null && !s.TheGame.isPaused(), "play resumes");
                // Entry 2 is help. Back from help, the menu keeps its cursor there, so one down
                // reaches options and another down lands on "select new shape".
                pause(s, 2);
                waitFor<HelpDialog>(s);
                s.pressUntil(Buttons.B, () => s.TopDialog is PauseDialog, "the pause menu");
                s.down(1);
                s.press(Buttons.A);
                waitFor<OptionsDialog>(s);
                s.pressUntil(Buttons.B, () => s.TopDialog is PauseDialog, "the pause menu");

                // "select new shape": no keeps the pause menu, yes goes to the pattern choice
                s.down(1);
                s.press(Buttons.A);
                waitFor<YesNoDialog>(s);
                // B answers no. The pause menu returns with the cursor still on "select new
                // shape", so A asks again and A then answers yes.
                s.press(Buttons.B);
                waitFor<PauseDialog>(s);
                s.press(Buttons.A);
                waitFor<YesNoDialog>(s);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_PATTERN, "the pattern choice");

                // "back to main menu" keeps the puzzle, left with the square over a triangle;
                // yes to "continue saved puzzle?" restores it, the overlap included
                play(s);
                // Pushes right until the selected square overlaps a piece, so the kept puzzle
                // includes a piece that can't be dropped.
                holdUntil(s, 0, stick(1, 0), () => sel(s).NoDrop, "an overlap");
                sKept = positions(s);
                pause(s, 1);
                waitFor<ConfirmDialog>(s);
                // A in the confirm dialog goes back to the main menu and keeps the puzzle.
                s.pressUntil(Buttons.A, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                toTangram(s);
                // Choosing Tangram now asks whether to continue. A must restore every position
                // exactly, and the overlap flag with them.
                waitFor<YesNoDialog>(s);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.PLAY, "play");
                Assert.Equal(sKept, positions(s));
                Assert.True(sel(s).NoDrop);

                // no clears it
                pause(s, 1);
                s.pressUntil(Buttons.A, () => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                toTangram(s);
                waitFor<YesNoDialog>(s);
                // No is the second entry. After it the pattern choice opens and the kept data is
                // cleared.
                s.down(1);
                s.press(Buttons.A);
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_PATTERN, "the pattern choice");
                Assert.Null(s.TheGame.SaveGame.getCurrentlyActivePuzzleData(PuzzleType.TANGRAM, false));

                // a kept puzzle of a pattern that is no longer there is not offered
                s.TheGame.SaveGame.setCurrentlyActivePuzzleData(PuzzleType.TANGRAM, false, new List<string> { "Tangram/Game/99", "5" });
                s.pressUntil(Buttons.B, () => s.TheGame.Phase == Phase.SELECT_PUZZLE, "the puzzle choice");
                toTangram(s);
                s.frames(10);
                Assert.IsType<PatternSelectDialog>(s.TopDialog);
            });
        }
    }
}
