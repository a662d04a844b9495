/*
 * Takes a fresh game from its loading screen to the main menu and back out to the arcade; the
 * other test classes use these steps to set up and end sessions. Sign-in follows the init
 * component's private step up to the first-visit question, which toMainMenu answers with no. The
 * test runs two sessions on one data directory to check that the question comes only the first
 * time.
 */
using GameLib;
using GameLib.UI;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tangram.Tests
{
    public class StartTests
    {
        private static GameInitComponent.MainThreadAction startStep(GameSession s)
        {
            // Reads the init component's private step by reflection. Callers compare it with >, so
            // they depend on the enum's order.
            return GameSession.field<GameInitComponent.MainThreadAction>(s.TheGame.GameInitComponent, "mMainThreadAction");
        }

        /// <summary>Loading screen, START, sign-in, zoom definition, then the first-visit question.</summary>
        internal static void signInFirstTime(GameSession s)
        {
            s.waitUntil(() => startStep(s) == GameInitComponent.MainThreadAction.DETECT_PLAYER, "press START to begin");
            // START is pressed until the step moves past player detection.
            s.pressUntil(Buttons.Start, () => startStep(s) > GameInitComponent.MainThreadAction.DETECT_PLAYER, "the sign-in");
            s.waitUntil(() => startStep(s) == GameInitComponent.MainThreadAction.DEFINE_ZOOM, "the zoom definition");
            // The signed-in player's gamertag must be "Player".
            Assert.Equal("Player", s.TheGame.GameInitComponent.Gamertag);
            // A keeps the offered zoom and moves the step on.
            s.pressUntil(Buttons.A, () => startStep(s) > GameInitComponent.MainThreadAction.DEFINE_ZOOM, "the zoom is kept");
            s.waitUntil(() => s.TopDialog is YesNoDialog, "the first-visit question");
            Assert.Equal(Phase.START, s.TheGame.Phase);
        }

        /// <summary>A first start answered "no" to the tutorial: the main menu.</summary>
        internal static void toMainMenu(GameSession s)
        {
            signInFirstTime(s);
            // No is the second answer of the first-visit question.
            s.down(1);
            s.press(Buttons.A);
            s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
        }

        /// <summary>Back to arcade from the main menu, confirmed: the game ends once saved.</summary>
        internal static void backToArcade(GameSession s)
        {
            // Back to arcade is the sixth main-menu entry.
            s.down(5);
            s.press(Buttons.A);
            s.waitUntil(() => s.TopDialog is YesNoDialog, "the quit question");
            // The exit is announced before the confirming A, and 600 frames give the game time to
            // save and close.
            s.expectExit();
            s.press(Buttons.A);
            s.frames(600);
        }

        [Fact]
        public void firstStartAsksAboutTheTutorialAndLaterStartsGoStraightToTheMenu()
        {
            string dir = GameSession.newDataDir();
            GameSession.play(dir, s =>
            {
                toMainMenu(s);
                // Declining the tutorial stores it as complete, which is why a later start skips
                // the question.
                Assert.Equal(Tutorial.Phase.COMPLETE, s.TheGame.SaveGame.TutorialPhase);
                backToArcade(s);
            });
            GameSession.play(dir, s =>
            {
                s.waitUntil(() => startStep(s) == GameInitComponent.MainThreadAction.DETECT_PLAYER, "press START to begin");
                s.pressUntil(Buttons.Start, () => startStep(s) > GameInitComponent.MainThreadAction.DETECT_PLAYER, "the sign-in");
                // START alone reaches the main menu this time, with no zoom step or question to
                // answer.
                s.waitUntil(() => s.TheGame.Phase == Phase.SELECT_GAME, "the main menu");
                Assert.IsType<Tangram.UI.GameSelectDialog>(s.TopDialog);
            });
        }
    }
}
