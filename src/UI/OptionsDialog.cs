/*
 * Options menu that opens sub-dialogs for stick sensitivity and the two volumes, and starts the
 * title-safe zoom setup. It offers a tell-a-friend message only when the player may send one.
 */
using Microsoft.Xna.Framework.Graphics;
using GameLib.UI;
using GameLib;
using Tangram.Properties;
using Microsoft.Xna.Framework.GamerServices;

namespace Tangram.UI
{
	public class OptionsDialog : Dialog
	{
		/// <summary>
		/// Decided once at construction; when false, choice 4 does not exist and its case cannot be
		/// reached.
		/// </summary>
		private bool mHasTellAFriendOption;


		public OptionsDialog(TangramGame myGame)
			: base(myGame)
		{
			mHasTellAFriendOption = Util.canSendFriendMessage(mMyGame.GameInitComponent.Player);
			setTitle(Resources.optionsDialog_title);
			if (mHasTellAFriendOption)
			{
				setChoices(new string[] 
				{ 
					Resources.optionsDialog_msg_stickSensitivity, 
					Resources.optionsDialog_msg_soundFXVolume, 
					Resources.optionsDialog_msg_musicVolume, 
					Resources.optionsDialog_msg_defineZoom,
					Resources.optionsDialog_msg_tellAFriend
				});
			}
			else
			{
				setChoices(new string[] 
				{ 
					Resources.optionsDialog_msg_stickSensitivity, 
					Resources.optionsDialog_msg_soundFXVolume, 
					Resources.optionsDialog_msg_musicVolume, 
					Resources.optionsDialog_msg_defineZoom
				});
			}

			setAandBButtonOptions(Resources.msg_select, Resources.msg_back, 20f, 50f);
			calcBoundsAndPositions();
		}


		protected override void dialogClosed(int selectedIndex)
		{
			switch (selectedIndex)
			{
				case 0:
					mMyGame.Dialogs.showDialog(new StickSensitivityDialog(mMyGame));
					break;

				case 1:
					mMyGame.Dialogs.showDialog(new VolumeDialog.SoundFX(mMyGame));
					break;
				
				case 2:
					mMyGame.Dialogs.showDialog(new VolumeDialog.Music(mMyGame));
					break;

				case 3:
					mMyGame.GameInitComponent.startTitleSafeZoomDefinition(true);
					break;

				case 4:
					// Opens the system compose-message screen for the player with the prepared
					// text.
					Guide.ShowComposeMessage(mMyGame.PlayerIndex, Resources.optionsDialog_msg_tellAFriendText, null);
					break;

				// Any other index closes the options menu.
				default:
					mMyGame.Dialogs.hideCurrentDialog();
					break;
			}
		}
	}
}
