/*
 * A two-page controls help dialog built entirely in its constructor. Each content call goes to
 * mLastPage: the first page lists stick and button glyphs with text from resources, and after
 * addPage the calls build the second page, a controller image with labels placed on it. The back,
 * next and close footer lines are built first, and calcBoundsAndPositions runs only after both
 * pages are filled. Paging does not wrap at either end. Reopening always starts at the first page,
 * and closing goes through the game's dialog manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.UI;

namespace Tangram.UI
{
	public class ControlsDialog : PagedDialog
	{
	    /// <summary>
	    /// Width of every instruction line on the first page; LEFT_PADDING indents each line from
	    /// the left.
	    /// </summary>
	    private static readonly int WIDTH = 900;
        private static readonly float LEFT_PADDING = 20f;

		public ControlsDialog(TangramGame myGame) : base("pageTurn", "menuSelect", myGame)
		{
		    // With both wrap flags off, paging left on the first page or right on the last does
		    // not go round to the other end.
		    mWrapEndToStart = false;
		    mWrapStartToEnd = false;

            // init
            mBackCtrl = new LineElem();
            mBackCtrl.addElems(myGame.XBoxStickArrowsLeftRightFont, 0.5f, Color.White, new string[] { "a" });
            mBackCtrl.addElems(myGame.XBoxSticksFont, 0.5f, Color.White, new string[] { "a" });
            // The back line puts the glyphs before its text and the next line puts them after, so
            // each hint points toward its own side.
            mBackCtrl.addElems(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, new string[] { " " + Properties.Resources.msg_previousPage });
            mNextCtrl = new LineElem();
            mNextCtrl.addElems(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, new string[] { Properties.Resources.msg_nextPage + " " });
            mNextCtrl.addElems(myGame.XBoxSticksFont, 0.5f, Color.White, new string[] { "a" });
            mNextCtrl.addElems(myGame.XBoxStickArrowsLeftRightFont, 0.5f, Color.White, new string[] { "b" });
            mQuitCtrl = new LineElem();
            mQuitCtrl.addElems(myGame.XBoxButtonsFont, 0.75f, Color.White, new string[] { "d" });
            mQuitCtrl.addElems(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, new string[] { " " + Properties.Resources.msg_close });

            // page 1
            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR, Align.CENTER);
            mLastPage.addText(Properties.Resources.controlsDialogPage1_title);
            mLastPage.addVertPadding(10f);

            // The title is centred; alignment goes back to left for the instruction lines.
            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.TEXT_COLOR, Align.LEFT);

		    // Every instruction row follows the same pattern: a new LineElem with the same left
		    // padding and width, then a glyph, then a " - " description.
		    LineElem lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
		    lineElem.addElems(new AtomicElem[] { new TextElem("a", myGame.XBoxSticksFont, 0.75f, Color.White), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_move, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);
            
            mLastPage.addVertPadding(4);
		    lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            lineElem.addElems(new AtomicElem[] { new TextElem("b", myGame.XBoxSticksFont, 0.75f, Color.White), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_rotate, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);
            
            mLastPage.addVertPadding(4);
            lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            // Combination rows show a stick glyph plus a button glyph, with the hold note at the
            // smaller 0.5 scale so it reads as a side note.
            lineElem.addElems(new AtomicElem[] { new TextElem("a", myGame.XBoxSticksFont, 0.75f, Color.White), new TextElem(" + ", myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR), new TextElem("b", myGame.XBoxButtonsFont, Color.White), new TextElem(" " + Properties.Resources.controlsDialogPage1_msg_hold, myGame.StandardFont, 0.5f, TangramGame.TEXT_COLOR), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_select, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);
            
            mLastPage.addVertPadding(4); 
            lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            lineElem.addElems(new AtomicElem[] { new TextElem("a", myGame.XBoxSticksFont, 0.75f, Color.White), new TextElem(" + ", myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR), new TextElem("d", myGame.XBoxButtonsFont, Color.White), new TextElem(" " + Properties.Resources.controlsDialogPage1_msg_hold, myGame.StandardFont, 0.5f, TangramGame.TEXT_COLOR), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_precisionMode, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);

            mLastPage.addVertPadding(4);
            lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            lineElem.addElems(new AtomicElem[] { new TextElem("a", myGame.XBoxSticksFont, 0.75f, Color.White), new TextElem(" + ", myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR), new TextElem("c", myGame.XBoxButtonsFont, Color.White), new TextElem(" " + Properties.Resources.controlsDialogPage1_msg_hold, myGame.StandardFont, 0.5f, TangramGame.TEXT_COLOR), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_moveAll, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);
           
			// The larger 8 gap sets the single-button rows apart from the stick rows above.
			mLastPage.addVertPadding(8);
            lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            lineElem.addElems(new AtomicElem[] { new TextElem("b", myGame.XBoxButtonsFont, Color.White), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_showCrosshair, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);

			mLastPage.addVertPadding(8);
            lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            lineElem.addElems(new AtomicElem[] { new TextElem("a", myGame.XBoxButtonsFont, Color.White), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_flip, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);
	    
			mLastPage.addVertPadding(8);
            lineElem = new LineElem(new PaddingElem(LEFT_PADDING, 0f), WIDTH);
            lineElem.addElems(new AtomicElem[] { new TextElem("b", myGame.XBoxSysButtonsFont, Color.White), new TextElem(" - " + Properties.Resources.controlsDialogPage1_msg_options, myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR) });
            mLastPage.addLine(lineElem);
    
		    // Ends the first page; from here the mLastPage calls fill the second page.
		    addPage();

            // page 2: controls diagram
            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR, Align.CENTER);
            mLastPage.addText(Properties.Resources.controlsDialogPage2_title);
            mLastPage.addVertPadding(10f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR);
            // Each label is given a position and an anchor on the controller image: four labels
            // along the top at y 47 and three along the bottom at y 415. The anchors align each
            // text to its point at the left, centre or right.
            ImageElem imgElem = new ImageElem("Images/controller", Color.White, myGame.Content);

            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_moveOrSelect, new Vector2(255, 47), myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Anchor.TOP_LEFT);
            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_flip, new Vector2(430, 47), myGame.StandardFont, 0.7f, TangramGame.TEXT_COLOR, Anchor.TOP_LEFT);
            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_moveAll, new Vector2(585, 47), myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Anchor.TOP_CENTER);
            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_precision, new Vector2(720, 47), myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Anchor.TOP_RIGHT);

            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_options, new Vector2(350, 415), myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Anchor.BOTTOM_CENTER);
            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_rotate, new Vector2(510, 415), myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Anchor.BOTTOM_LEFT);
            imgElem.addText(Properties.Resources.controlsDialogPage2_msg_select, new Vector2(620, 415), myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Anchor.BOTTOM_RIGHT);

            mLastPage.addElem(imgElem);

            // Runs once, after both pages have all their content, so the layout covers everything
            // added above.
            calcBoundsAndPositions();
            Background = myGame.createUIBackground();
		}

		public override void showDialog()
		{
            // Always reopens on the first page, whatever page was shown when the dialog last
            // closed.
            selectPage(0);
			base.showDialog();
        }
        
        /// <summary>
        /// Closing hands off to the game's dialog manager, which hides whichever dialog is current.
        /// </summary>
        protected override void dialogClosed()
        {
            mMyGame.Dialogs.hideCurrentDialog();
        } 
    }
}
