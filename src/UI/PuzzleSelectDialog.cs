using System.Collections.Generic;

using GameLib.UI;

namespace Tangram.UI {
    /// <summary>
    /// A dialog that is used to select one of the three puzzle types.
    /// </summary>
    public class PuzzleSelectDialog : Dialog {

        public PuzzleSelectDialog(TangramGame myGame)
            : base(myGame) {

            setTitle(Properties.Resources.puzzleSelectDialog_title);
            setChoices(new string[] {Properties.Resources.puzzleSelectDialog_msg_tangram,
                                     Properties.Resources.puzzleSelectDialog_msg_pythagoras,
                                     Properties.Resources.puzzleSelectDialog_msg_crossbreaker});
            setAandBButtonOptions(Properties.Resources.msg_select, Properties.Resources.msg_back, 20f, 50f);
            calcBoundsAndPositions();
        }

        /// <summary>
        /// Indices 0 to 2 follow the order of the choices set in the constructor; any other index,
        /// such as the B button, returns to game selection without changing the puzzle type.
        /// </summary>
        protected override void dialogClosed(int selectedIndex) {

            PuzzleType puzzleType = PuzzleType.TANGRAM;
            string subtitle;

            switch (selectedIndex) {
                case 0:
                    puzzleType = PuzzleType.TANGRAM;
                    subtitle = Properties.Resources.continueSavedPuzzleDialog_subTitle_tangram;
                    break;
                case 1:
                    puzzleType = PuzzleType.PYTHAGORAS;
                    subtitle = Properties.Resources.continueSavedPuzzleDialog_subTitle_pythagoras;
                    break;
                case 2:
                    puzzleType = PuzzleType.CROSSBREAKER;
                    subtitle = Properties.Resources.continueSavedPuzzleDialog_subTitle_crossbreaker;
                    break;
                default:
                    mMyGame.switchPhase(Phase.SELECT_GAME);
                    return;
            }
            // The puzzle type has to be set before the standard path runs, because getPatternIndex
            // looks patterns up under mMyGame.PuzzleType.
            mMyGame.PuzzleType = puzzleType;
            // Choosing a puzzle from this menu marks the tutorial as complete, so the tutorial is
            // not shown again afterwards.
            mMyGame.Desk.setTutorial(Tutorial.Phase.COMPLETE);

            if (mMyGame.GameType == GameType.STANDARD)
                selectionForStandardGame(puzzleType, subtitle);
            else
                selectionForFreestyleGame(puzzleType, subtitle);
        }

        /// <summary>
        /// Changes what is shown on the screen, depending on whether there is a saved puzzle
        /// of the selected type.
        /// If there is a currently active puzzle with a known pattern, a dialog asks whether to
        /// continue solving it; otherwise the select pattern screen is shown.
        /// </summary>
        /// <param name="puzzleType">the type of the now selected puzzle</param>
        /// <param name="subtitle">the name of the type</param>
        private void selectionForStandardGame(PuzzleType puzzleType, string subtitle) {
            string selectSoundName = "menuSelect";
            // The false flag asks for the standard saved puzzle, and true in the freestyle method
            // asks for the freestyle one, so the two kinds keep separate saves per puzzle type.
            List<string> activePuzzleData = mMyGame.SaveGame.getCurrentlyActivePuzzleData(puzzleType, false);

            int patternIndex = -1;
            if (activePuzzleData != null)
                patternIndex = getPatternIndex(activePuzzleData[0]);

            // A save whose pattern id no longer matches any loaded pattern is treated as no save
            // at all, and the stale data is left in place.
            if (activePuzzleData == null || patternIndex == -1) {
                mMyGame.switchPhase(Phase.SELECT_PATTERN);
                return;
            }

            YesNoDialogClosedDelegate closedDelegate = delegate(bool yesChoice) {
                if (yesChoice) {
                    // The current pattern has to be set before SHUFFLE and PLAY so that the
                    // restored pieces belong to the saved pattern.
                    mMyGame.PuzzleType.CurrentPattern = patternIndex;
                    mMyGame.switchPhase(Phase.SHUFFLE);
                    mMyGame.switchPhase(Phase.PLAY);
                    // Stored positions are applied only after switching to PLAY, so they overwrite
                    // the layout that SHUFFLE produced.
                    mMyGame.Desk.setupTansToStoredPositions(activePuzzleData);
                } else {
                    mMyGame.switchPhase(Phase.SELECT_PATTERN);
                    // Declining clears the saved standard puzzle of this type, so the next visit
                    // to this menu does not ask again.
                    mMyGame.SaveGame.setCurrentlyActivePuzzleData(puzzleType, false, null);
                }
            };

            YesNoDialog dialog = new YesNoDialog(Properties.Resources.continueSavedPuzzleDialog_title,
                                             subtitle, 0,
                                             Properties.Resources.msg_yes, Properties.Resources.msg_no,
                                             selectSoundName, TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR,
                                             mMyGame, closedDelegate);

            dialog.Background = mMyGame.createUIBackground();
            mMyGame.Dialogs.showDialog(dialog);
        }

        /// <summary>
        /// For freestyle games, a dialog asks whether to continue a saved puzzle of the selected type.
        /// If there is none, or the player declines, a new shuffled puzzle is started.
        /// </summary>
        /// <param name="puzzleType">the type of the now selected puzzle</param>
        /// <param name="subtitle">the name of the type</param>
        private void selectionForFreestyleGame(PuzzleType puzzleType, string subtitle) {
            string selectSoundName = "menuSelect";
            List<string> activePuzzleData = mMyGame.SaveGame.getCurrentlyActivePuzzleData(puzzleType, true);

            if (activePuzzleData == null) {
                mMyGame.switchPhase(Phase.SHUFFLE);
                return;
            }

            YesNoDialogClosedDelegate closedDelegate = delegate(bool yesChoice) {
                if (yesChoice) {
                    mMyGame.switchPhase(Phase.SHUFFLE);
                    mMyGame.switchPhase(Phase.PLAY);
                    // As in the standard case, positions are restored after PLAY so the shuffle
                    // does not overwrite them.
                    mMyGame.Desk.setupTansToStoredPositions(activePuzzleData);
                } else {
                    mMyGame.switchPhase(Phase.SHUFFLE);
                    // Declining clears the freestyle save of this type and keeps the new shuffle.
                    mMyGame.SaveGame.setCurrentlyActivePuzzleData(puzzleType, true, null);
                }
            };

            YesNoDialog dialog = new YesNoDialog(Properties.Resources.continueSavedPuzzleDialog_title,
                                             subtitle, 0,
                                             Properties.Resources.msg_yes, Properties.Resources.msg_no,
                                             selectSoundName, TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR,
                                             mMyGame, closedDelegate);

            dialog.Background = mMyGame.createUIBackground();
            mMyGame.Dialogs.showDialog(dialog);
        }

        /// <summary>
        /// Gets the index of a pattern by its id.
        /// </summary>
        /// <param name="patternID">the id of the pattern</param>
        /// <returns>the index. -1, if such a pattern does not exist</returns>
        private int getPatternIndex(string patternID) {

            // The search covers only the patterns of the currently selected puzzle type, so the
            // returned index is only valid within that list.
            List<Pattern> patterns = mMyGame.Patterns[mMyGame.PuzzleType];
            for (int i = 0; i < patterns.Count; i++) {
                if (patterns[i].ID == patternID)
                    return i;
            }
            return -1;
        }
    }
}
