#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using GameLib.UI;
using Tangram.Properties;
#endregion

namespace Tangram.UI {
	/// <summary>
	/// Pause menu whose choice order depends on mType; dialogClosed maps each offset back per type,
	/// so the lists in the constructor and the switch must change together.
	/// </summary>
	public class PauseDialog : Dialog {
		private enum Type {
			FREESTYLE_NO_SAVE, FREESTYLE_YES_SAVE, STANDARD
		};
		private Type mType;
		private bool mCurrentPatternIsSolved;

		public PauseDialog(bool freestyle, bool allowSavePattern, bool currentPatternIsSolved, TangramGame myGame) : base(myGame) {
			mCurrentPatternIsSolved = currentPatternIsSolved;
			setTitle(freestyle ? Resources.pauseDialog_title_freestyle : Resources.pauseDialog_title_standard);
			if (freestyle) {
				// The save option is offered only when saving is allowed and a storage device has
				// been chosen; otherwise every later offset shifts up by one.
				if (allowSavePattern && mMyGame.SaveWorker.StorageDevice != null) {
					mType = Type.FREESTYLE_YES_SAVE;
					setChoices(Resources.pauseDialog_msg_savePattern, Resources.pauseDialog_msg_selectNewPuzzle, 
						Resources.pauseDialog_msg_backToMainMenu, Resources.pauseDialog_msg_helpAndInfos, Resources.pauseDialog_msg_options);
				} else {
					mType = Type.FREESTYLE_NO_SAVE;
					setChoices(Resources.pauseDialog_msg_selectNewPuzzle, Resources.pauseDialog_msg_backToMainMenu, 
						Resources.pauseDialog_msg_helpAndInfos, Resources.pauseDialog_msg_options);
				}
			} else {
				mType = Type.STANDARD;
				setChoices(Resources.pauseDialog_msg_selectNewShape, Resources.pauseDialog_msg_backToMainMenu, 
					Resources.pauseDialog_msg_helpAndInfos, Resources.pauseDialog_msg_options);
			}
			setAandBButtonOptions(Resources.msg_select, Resources.msg_back, 
				20, 50);
			calcBoundsAndPositions();
		}

		protected override void dialogClosed(int selectedIndex) {
			switch (selectedIndex) {
				// Unpausing waits until all buttons are released, so the B or START press that
				// closed the menu does not reach the game.
				case BACK_CHOICE: mMyGame.unpauseGameAfterAllButtonsReleased(); mMyGame.Dialogs.hideCurrentDialog(); break;
				case 0: switch (mType) {
					case Type.FREESTYLE_YES_SAVE: save(); break;
					case Type.FREESTYLE_NO_SAVE: quit(Phase.SELECT_PUZZLE); break;
					case Type.STANDARD: quit(Phase.SELECT_PATTERN); break;
				} break;
				case 1: switch (mType) {
					case Type.FREESTYLE_YES_SAVE: quit(Phase.SELECT_PUZZLE); break;
					case Type.FREESTYLE_NO_SAVE: quit(Phase.SELECT_GAME); break;
					case Type.STANDARD: quit(Phase.SELECT_GAME); break;
				} break;
				case 2: switch (mType) {
					case Type.FREESTYLE_YES_SAVE: quit(Phase.SELECT_GAME); break;
					case Type.FREESTYLE_NO_SAVE: help(); break;
					case Type.STANDARD: help(); break;
				} break;
				case 3: switch (mType) {
					case Type.FREESTYLE_YES_SAVE: help(); break;
					case Type.FREESTYLE_NO_SAVE: options(); break;
					case Type.STANDARD: options(); break;
				} break;
				case 4: switch (mType) {
					case Type.FREESTYLE_YES_SAVE: options(); break;
				} break;
			}
		}

		private void quit(Phase nextPhase) {
			if (mType == Type.STANDARD) {
				// A solved pattern leaves nothing to keep, so the stored puzzle data is reset to
				// null.
				if (mCurrentPatternIsSolved) {
					quitAfterSavingOrResettingData(nextPhase, null);
				} else {
					// Leaving to the main menu autosaves the unsolved puzzle. Choosing a new shape
					// drops it, so the player is asked to confirm first.
					if (nextPhase == Phase.SELECT_GAME) {
						quitAfterSavingOrResettingData(nextPhase, mMyGame.Desk.getCurrentlyActivePuzzleData());
					} else if (nextPhase == Phase.SELECT_PATTERN) {
						YesNoDialog dialog = new YesNoDialog(Resources.reallyQuitPuzzle_title, Resources.reallyQuitPuzzle_subTitle_noAutoSave, 0, Resources.msg_yes, Resources.msg_no, "menuSelect", TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR, mMyGame, delegate(bool yesChoice) {
							// A "no" answer only dismisses the question; the pause menu stays
							// open.
							if (yesChoice) quitAfterSavingOrResettingData(nextPhase, null);
						});
						dialog.Background = mMyGame.createUIBackground();
						mMyGame.Dialogs.showDialog(dialog);
					}
				}
			} else quitAfterSavingOrResettingData(nextPhase, mMyGame.Desk.getCurrentlyActivePuzzleData());
		}

		private void quitAfterSavingOrResettingData(Phase nextPhase, List<String> puzzleDataToSave) {
			if (!mMyGame.Desk.DoNotSave) {
				// The second argument is true for both freestyle types. When DoNotSave is set the
				// stored data is left untouched, and no save notice is shown.
				mMyGame.SaveGame.setCurrentlyActivePuzzleData(mMyGame.PuzzleType, mType != Type.STANDARD, puzzleDataToSave);
			}
			ConfirmDialogClosedDelegate closedDelegate = delegate() {
				mMyGame.unpauseGame();
				mMyGame.switchPhase(nextPhase);
			};
			// The phase switch happens straight away when nothing was saved; otherwise it waits
			// until the save notice is acknowledged.
			if (puzzleDataToSave == null || mMyGame.Desk.DoNotSave) {
				closedDelegate();
			} else {
				ConfirmDialog dialog = new ConfirmDialog(Resources.progressSavedDialog_title, Resources.progressSavedDialog_subtitle, 0, Resources.msg_ok, "menuSelect", TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR, mMyGame, closedDelegate);
				dialog.Background = mMyGame.createUIBackground();
				mMyGame.Dialogs.showDialog(dialog);
			}
		}

		private void save() {
			if (Guide.IsTrialMode) {
				mMyGame.Dialogs.showDialog(new FullVersionTeaserDialog(Resources.fullVersionTeaserDialog_msg_introSavePattern, Resources.msg_back, mMyGame, null));
			} else {
				YesNoDialog dialog = new YesNoDialog(Resources.confirmSaveDialog_title, Resources.msg_yes, Resources.msg_no, "menuSelect", TangramGame.DIALOG_TITLE_COLOR, TangramGame.DIALOG_CHOICE_COLOR, mMyGame, delegate(bool yesChoice) {
					if (yesChoice) {
						mMyGame.Dialogs.hideCurrentDialog();
						new System.Threading.Thread(delegate() {
							// Saving runs on its own thread pinned to hardware thread 4 so the
							// frame loop keeps running. The confirm dialog is hidden before the
							// thread starts.
#if XBOX
							System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
#endif
							mMyGame.Desk.savePattern();
						}).Start();
					}
				});
				dialog.Background = mMyGame.createUIBackground();
				mMyGame.Dialogs.showDialog(dialog);
			}
		}

		private void help() {
			mMyGame.Dialogs.showDialog(new HelpDialog(mMyGame));
		}

		private void options() {
			mMyGame.Dialogs.showDialog(new OptionsDialog(mMyGame));
		}
	}
}
