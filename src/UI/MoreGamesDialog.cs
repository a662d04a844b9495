/*
 * Information dialog built on ConfirmDialog, set up with the B and START buttons, the menuSelect
 * cue and a null callback. It stacks text lines, one image and a close hint, then places a second
 * image.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.UI;
using GameLib.GamePad;
using Tangram.Properties;
#endregion

namespace Tangram.UI {
	public class MoreGamesDialog : ConfirmDialog {
		public MoreGamesDialog(TangramGame myGame) : base(ButtonControl.Bt.B, ButtonControl.Bt.START, "menuSelect", myGame, null) {
			mLines.addVertPadding(20);
			mLines.setTextAttributes(myGame.StandardFont, TangramGame.TEXT_COLOR);
			mLines.addText(Resources.moreGamesDialog_msg_more);
			mLines.addBreak();
			mLines.addElem(new ImageElem(mMyGame.Content.Load<Texture2D>("Images/dalriNoLogo"), Color.White));
			mLines.addBreak();
			mLines.addText(Resources.moreGamesDialog_msg_games);
			mLines.addBreak();
			mLines.addText(Resources.moreGamesDialog_msg_on);
			mLines.addBreak();
			mLines.addText(Resources.moreGamesDialog_msg_xboxLive);
			mLines.addBreak();
			mLines.addText(Resources.moreGamesDialog_msg_indieGames);
			mLines.addVertPadding(50);
			addButtonOption("d", Resources.msg_close, TangramGame.TEXT_COLOR, 0.75f, 0.75f);
			mLines.addVertPadding(20);
			// The negative padding moves the layout position back up by 420, so the final image
			// starts that much higher than it would after the close hint.
			mLines.addVertPadding(-420);
			mLines.addElem(new ImageElem("Images/moreDalriNoGames", Color.White, myGame.Content));
			Background = myGame.createUIBackground();
		}
	}
}
