namespace Tangram.UI
{
    using GameLib;
    using GameLib.UI;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using GameLib.GamePad;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;

    public class FullVersionTeaserDialog : Dialog2DBase
    {
        private TangramGame mMyGame;
        /// <summary>
        /// Stays null unless the player can purchase online content, which is what keeps choice 0
        /// unreachable in update.
        /// </summary>
        private ButtonControl mXButton;
        private ButtonControl mBButton = ButtonControl.getControl(ButtonControl.Bt.B);
        private ButtonControl mBackButton = ButtonControl.getControl(ButtonControl.Bt.Back);
        /// <summary>
        /// May be null; update checks it before calling.
        /// </summary>
        private FullVersionTeaserDialogClosedDelegate mClosedDelegate;

        public FullVersionTeaserDialog(string intro, string bButtonChoice, TangramGame myGame,
            FullVersionTeaserDialogClosedDelegate closedDelegate)
            : base("menuSelect", myGame)
        {
            mMyGame = myGame;
            mClosedDelegate = closedDelegate;
            mLines.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR, Align.CENTER);
            mLines.addText(Properties.Resources.fullVersionTeaserDialog_title);
            mLines.addVertPadding(20.0f);
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(intro);
            mLines.addVertPadding(20.0f);
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);
            mLines.addText(Properties.Resources.fullVersionTeaserDialog_msg_teaser);
            mLines.addVertPadding(30.0f);
            // Players allowed to buy online content get the unlock line and an X control; others
            // get a 900-wide explanation paragraph instead.
            if (Util.canPurchaseOnlineContent(mMyGame.GameInitComponent.Player))
            {
                mXButton = ButtonControl.getControl(ButtonControl.Bt.X);
                mLines.setTextAttributes(myGame.XBoxButtonsFont, 0.75f, Color.White, Align.CENTER);
                mLines.addText("a");
                mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
                mLines.addText(" " + Properties.Resources.fullVersionTeaserDialog_msg_unlockFullGame);
                mLines.addHorzPadding(50);
            }
            else
            {
                mLines.addParagraph(900.0f, Properties.Resources.fullVersionTeaserDialog_msg_notPrivileged);
                mLines.addVertPadding(30.0f);
            }
            // The cancel line is always shown, labelled with bButtonChoice.
            mLines.setTextAttributes(myGame.XBoxButtonsFont, 0.75f, Color.White, Align.CENTER);
            mLines.addText("d");
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(" " + bButtonChoice);

            // The background is set first, then calcBoundsAndPositions lays out every line added
            // above.
            Background = myGame.createUIBackground();
            calcBoundsAndPositions();
        }

        public override void update(GamePadState pad, float elapsedSeconds)
        {
            // -1 means no choice this frame. X is tested first, so if X and B trigger in the same
            // frame, X wins.
            int choice = -1;
            if (mXButton != null && mXButton.isTriggered(pad, elapsedSeconds))
            {
                choice = 0;
            }
            else if (mBButton.isTriggered(pad, elapsedSeconds) || mBackButton.isTriggered(pad, elapsedSeconds))
            {
                choice = 1;
            }
            if (choice >= 0)
            {
                // The dialog is hidden and the select cue played before the delegate learns the
                // choice.
                mMyGame.Dialogs.hideCurrentDialog();
                mMyGame.SoundBank.PlayCue(mSelectSoundName);
                // there might not be an actual delgate and if there is then maybe it 
                // checks for the choice values and calls methods accordingly - so we 
                // call the delegate first then start the process of purchasing
                if (mClosedDelegate != null)
                {
                    mClosedDelegate(choice);
                }
                if (choice == 0) // X
                {
                    // Opened for the game's player index, only after the delegate has already run.
                    Guide.ShowMarketplace(mMyGame.PlayerIndex);
                }
            }
        }
    }

    public class CreditsDialog : ConfirmDialog
    {
        /// <summary>
        /// Wrap width for the credits paragraph.
        /// </summary>
        private const int WIDTH = 900;

        public CreditsDialog(TangramGame myGame)
            : base(ButtonControl.Bt.B, ButtonControl.Bt.Back, "menuSelect", myGame, null)
        {
            mLines.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR, Align.CENTER);
            mLines.addText(Properties.Resources.creditsDialog_title);
            mLines.addVertPadding(20.0f);
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(Properties.Resources.creditsDialog_msg_programming);
            // addBreak starts a new line, and the style set next applies to every following
            // addText until changed again.
            mLines.addBreak();
            mLines.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLines.addText("Privetia Bririnex");
            mLines.addVertPadding(20.0f);
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(Properties.Resources.creditsDialog_msg_contact);
            mLines.addVertPadding(20.0f);
            mLines.addParagraph(WIDTH, Properties.Resources.creditsDialog_msg_credits);
            mLines.addVertPadding(20.0f);
            mLines.addElem(new ImageElem("Images/braneviaDoctorLogo", Color.White, myGame.Content));
            mLines.addBreak();
            mLines.setTextAttributes(myGame.StandardFont, TangramGame.TEXT_COLOR);
            mLines.addText("©");
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText("2009 Branevia Doctor Games, ");
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.DIALOG_TITLE_COLOR);
            mLines.addText("www.branevia-doctor.example");
            mLines.addBreak();
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            mLines.addText(Properties.Resources.creditsDialog_msg_allRightsReserved);
            mLines.addVertPadding(20.0f);
            // Close option labelled with a button-font glyph and msg_close.
            addButtonOption("d",
                Properties.Resources.msg_close, TangramGame.TEXT_COLOR, 0.75f, 0.75f);
            Background = myGame.createUIBackground();
            // Layout is computed last, once all lines and the background are set.
            calcBoundsAndPositions();
        }
    }
}
