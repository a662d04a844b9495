/*
 * Main menu dialog that lets the player start a standard or freestyle game, open help or options,
 * unlock the full game in trial mode, or leave. Its choice list depends on trial state, so the
 * same index can mean different items. draw removes the unlock item if the trial ends while the
 * menu is open.
 */
using GameLib;
using GameLib.UI;
using Microsoft.Xna.Framework.GamerServices;
using Tangram.Properties;

namespace Tangram.UI
{
	public class GameSelectDialog : Dialog
	{
		/// <summary>
		/// True while the unlock item sits at index 4, which pushes the back-to-arcade item to
		/// index 5.
		/// </summary>
		private bool mHasTrialModeMenuItem;


		public GameSelectDialog(TangramGame myGame)
			: base(myGame)
		{
			setTitle(Resources.mainDialog_title);
			if (Guide.IsTrialMode)
			{
				mHasTrialModeMenuItem = true;
				setChoices(new string[]
				{ 
					Resources.mainDialog_msg_standardGame, 
					Resources.mainDialog_msg_freestyle, 
					Resources.mainDialog_msg_helpAndInfos, 
					Resources.mainDialog_msg_options,
					Resources.mainDialog_msg_unlockFullGame,
					Resources.mainDialog_msg_backToArcade,
				});
			}
			else
			{
				setChoices(new string[]
				{ 
					Resources.mainDialog_msg_standardGame, 
					Resources.mainDialog_msg_freestyle, 
					Resources.mainDialog_msg_helpAndInfos, 
					Resources.mainDialog_msg_options,
					Resources.mainDialog_msg_backToArcade,
				});
			}

			setAButtonOption(Resources.msg_select, 20f);
			calcBoundsAndPositions();
		}


		public override void draw()
		{
			// Once the game is no longer in trial mode, the unlock item is removed and the exit
			// item shifts to index 4, which matches the checks in dialogClosed.
			if (mHasTrialModeMenuItem && !Guide.IsTrialMode)
			{
				mHasTrialModeMenuItem = false;
				removeChoice(4);
			}

			base.draw();
		}


		public override void showDialog()
		{
			base.showDialog();
			mMyGame.GameInitComponent.showPlayerDisplay(Anchor.BOTTOM_CENTER,
														mMyGame.StandardFont,
														0.5f,
														TangramGame.TEXT_COLOR,
														TangramGame.DIALOG_TITLE_COLOR,
														Align.CENTER,
														1f);
		}


		public override void dialogWasHidden()
		{
			mMyGame.GameInitComponent.hidePlayerDisplay();
		}


		protected override void dialogClosed(int selectedIndex)
		{
			switch (selectedIndex)
			{
				// Any unlisted index also starts a standard game.
				case 0:
				default:
					mMyGame.GameType = GameType.STANDARD;
					mMyGame.switchPhase(Phase.SELECT_PUZZLE);
					break;

				case 1:
					mMyGame.GameType = GameType.FREESTYLE;
					mMyGame.switchPhase(Phase.SELECT_PUZZLE);
					break;

				case 2:
					mMyGame.Dialogs.showDialog(new HelpDialog(mMyGame));
					break;

				case 3:
					mMyGame.Dialogs.showDialog(new OptionsDialog(mMyGame));
					break;

				// Index 4 is the unlock item only in trial mode; otherwise it is the exit item.
				case 4:
					if (mHasTrialModeMenuItem)
					{
						// Purchase goes through the marketplace when the player may buy online
						// content; otherwise a teaser dialog is shown.
						if (Util.canPurchaseOnlineContent(mMyGame.GameInitComponent.Player))
						{
							Guide.ShowMarketplace(mMyGame.PlayerIndex);
						}
						else
						{
							mMyGame.Dialogs.showDialog(new FullVersionTeaserDialog(Resources.fullVersionTeaserDialog_msg_introTrialGameOnly, Resources.msg_back, mMyGame, null));
						}
					}
					else
					{
						exitGame();
					}
					break;

				case 5:
					exitGame();
					break;
			}
		}


		/// <summary>
		/// Asks for confirmation and, on yes, lets the save worker finish before the game exits.
		/// </summary>
		private void exitGame()
		{
			YesNoDialog exitDialog = new YesNoDialog(Resources.reallyQuit_title, Resources.msg_yes,
													  Resources.msg_no, "menuSelect", TangramGame.DIALOG_TITLE_COLOR,
													   TangramGame.DIALOG_CHOICE_COLOR, mMyGame,
													   new YesNoDialogClosedDelegate(delegate(bool yesChoice)
													   {
														   if (yesChoice)
														   {
															   mMyGame.SaveWorker.exitGameAfterSaveComplete();
														   }
													   }));

			exitDialog.Background = mMyGame.createUIBackground();

			mMyGame.Dialogs.showDialog(exitDialog);
		}
	}
}
