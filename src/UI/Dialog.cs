/*
 * Gamepad-driven menu built on a text-line layout: subclasses add a title, a block of consecutive
 * choice lines and optional A/B button hints, then lay them out. mSelectedChoice is an offset into
 * that block, shown by colour and a looping scale animation. update sends A to dialogClosed with
 * that offset and B or START to BACK_CHOICE, and the left stick moves the highlight up or down
 * with wrap-around.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using GameLib.Animation.Predef;
using GameLib.GamePad;
using GameLib.UI;
#endregion

namespace Tangram.UI {
	public abstract class Dialog : Dialog2DBase {
		protected const int BACK_CHOICE = -1;

		/// <summary>
		/// Stays -1 until setChoices records where the choice lines start; showDialog and update
		/// need it set.
		/// </summary>
		private int mIndexOfFirstChoice = -1;
		private int mSelectedChoice;
		private int mIndexOfLastChoice;
		protected TangramGame mMyGame;
		private ButtonControl mAButton;
		private ButtonControl mBButton;
		private ButtonControl mBackButton;
		private StickControl mStick = StickControl.getControl(StickControl.St.LEFT);
		private UniformScaleLoop mSelectedItemAnim;

		public Dialog(TangramGame myGame) : base(null, myGame) {
			mMyGame = myGame;
			Background = myGame.createUIBackground();
		}

		protected void setTitle(string title) {
			mLines.setTextAttributes(mMyGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
			mLines.addText(new String[] {title});
			mLines.addVertPadding(20);
		}

		protected void setChoices(params string[] choices) {
			mLines.setTextAttributes(mMyGame.StandardFont, TangramGame.DIALOG_CHOICE_COLOR);
			// Choices start after whatever lines already exist, so setTitle must come first for
			// the title to sit above them; 3 choices added when 2 lines exist take indices 2 to 4.
			mIndexOfFirstChoice = mLines.Count;
			mIndexOfLastChoice = mIndexOfFirstChoice+choices.Length-1;
			mLines.addText(choices);
		}

		/// <summary>
		/// index is an offset into the choices; the selection is reset to the first choice, and the
		/// layout is recomputed because a line is gone.
		/// </summary>
		protected void removeChoice(int index) {
			mLines.deleteLine(mIndexOfFirstChoice+index);
			--mIndexOfLastChoice;
			setSelectedChoice(0);
			calcBoundsAndPositions();
		}

		protected void setAButtonOption(string aButtonText, float vertPaddingBeforeButtons) {
			setAandBButtonOptions(aButtonText, null, vertPaddingBeforeButtons, 0);
		}

		protected void setBButtonOption(string bButtonText, float vertPaddingBeforeButtons) {
			setAandBButtonOptions(null, bButtonText, vertPaddingBeforeButtons, 0);
		}

		protected void setAandBButtonOptions(string aButtonText, string bButtonText, float vertPaddingBeforeButtons, float horzPaddingBetweenChoices) {
			if (aButtonText != null) {
				mAButton = ButtonControl.getControl(ButtonControl.Bt.A);
				mLines.addVertPadding(vertPaddingBeforeButtons);
				// The button glyph is its own text element in the button font, followed by its
				// label in the standard font.
				mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
				mLines.addText("b");
				mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
				mLines.addText(" "+aButtonText);
			}
			if (bButtonText != null) {
				mBButton = ButtonControl.getControl(ButtonControl.Bt.B);
				mBackButton = ButtonControl.getControl(ButtonControl.Bt.START);
				// With both hints, the B hint follows the A hint after horizontal padding; on its
				// own it starts after the vertical padding.
				if (aButtonText != null) {
					mLines.addHorzPadding(horzPaddingBetweenChoices);
				} else {
					mLines.addVertPadding(vertPaddingBeforeButtons);
				}
				mLines.setTextAttributes(mMyGame.XBoxButtonsFont, 0.75f, Color.White);
				mLines.addText("d");
				mLines.setTextAttributes(mMyGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
				mLines.addText(" "+bButtonText);
			}
		}

		public override void showDialog() {
			base.showDialog();
			selectChoice(true);
		}

		public override void dialogWasHidden() {
			selectChoice(false);
		}

		protected abstract void dialogClosed(int selectedIndex);

		public override void update(GamePadState pad, float elapsedSeconds) {
			if (mSelectedItemAnim != null) {
				mSelectedItemAnim.update(elapsedSeconds);
			}
			// START is read only when a B option exists, since mBackButton is bound together with
			// mBButton.
			if (mAButton != null && mAButton.isTriggered(pad, elapsedSeconds)) {
				dialogClosed(mSelectedChoice);
				mMyGame.SoundBank.PlayCue("menuSelect");
			} else if (mBButton != null && (mBButton.isTriggered(pad, elapsedSeconds) || mBackButton.isTriggered(pad, elapsedSeconds))) {
				dialogClosed(BACK_CHOICE);
				mMyGame.SoundBank.PlayCue("menuSelect");
			} else {
				StickControl.Dir dir = mStick.getStickDirection2UpDown(pad, elapsedSeconds, 0.3f);
				if (dir == StickControl.Dir.UP) {
					selectChoice(false);
					--mSelectedChoice;
					if (mSelectedChoice < 0) {
						// Wraps from the first choice to the last: with 4 choices, moving up from
						// 0 gives 3.
						mSelectedChoice = mIndexOfLastChoice - mIndexOfFirstChoice;
					}
					selectChoice(true);
					mMyGame.SoundBank.PlayCue("menuChange");
				} else if (dir == StickControl.Dir.DOWN) {
					selectChoice(false);
					++mSelectedChoice;
					if (mSelectedChoice > mIndexOfLastChoice - mIndexOfFirstChoice) {
						mSelectedChoice = 0;
					}
					selectChoice(true);
					mMyGame.SoundBank.PlayCue("menuChange");
				}
			}
		}

		private void selectChoice(bool select) {
			// Takes the last text element of the choice line, which is the label itself.
			TextElem choice = mLines.getLine(mIndexOfFirstChoice+mSelectedChoice).getLastText();
			if (select) {
				choice.Color = TangramGame.DIALOG_SELECTED_CHOICE_COLOR;
				mSelectedItemAnim = new UniformScaleLoop(choice, 1.1f, 1, 1, 0.5f);
				mSelectedItemAnim.start();
			} else {
				mSelectedItemAnim = null;
				choice.Color = TangramGame.DIALOG_CHOICE_COLOR;
				choice.Scale = 1;
			}
		}

		public void setSelectedChoice(int index) {
			TextElem choice;
			for (int i = mIndexOfFirstChoice; i <= mIndexOfLastChoice; ++i) {
				choice = mLines.getLine(i).getLastText();
				choice.Color = TangramGame.DIALOG_CHOICE_COLOR;
				choice.Scale = 1;
			}
			// Every choice is cleared first so no earlier highlight survives, then index gets the
			// highlight and a fresh animation.
			mSelectedChoice = index;
			choice = mLines.getLine(mIndexOfFirstChoice+index).getLastText();
			choice.Color = TangramGame.DIALOG_SELECTED_CHOICE_COLOR;
			choice.Scale = 1;
			mSelectedItemAnim = new UniformScaleLoop(choice, 1.1f, 1, 1, 0.5f);
			mSelectedItemAnim.start();
		}
	}
}
