/*
 * Builds a paged How to Play dialog with six pages, each a title and wrapped text, plus previous,
 * next and close hints assembled from icon fonts and label text. Each page is filled through
 * mLastPage, and addPage() is called after each of the first five, so the sixth, with no addPage
 * after it, stays last. Paging does not wrap at either end, and every showing starts at the first
 * page. Closing only hides the dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameLib;
using GameLib.GamePad;
using GameLib.UI;


namespace Tangram.UI
{
    public class HelpPage : PagedDialog
    {
        /// <summary>
        /// Paragraph wrap width shared by all six pages.
        /// </summary>
        private static readonly int WIDTH = 900;
       
        
        public HelpPage(TangramGame myGame)
            : base("pageTurn", "menuSelect", myGame)
        {
            // With wrapping off, next on the last page and previous on the first do not cycle
            // around.
            mWrapEndToStart = false;
            mWrapStartToEnd = false;

            // setup controls of dialog
            mBackCtrl = new LineElem();
            // The previous hint puts its glyphs before its text; the next hint reverses this so
            // each arrow sits on its own side.
            mBackCtrl.addElems(myGame.XBoxStickArrowsLeftRightFont, 0.5f, Color.White, "a");    // triangle
            mBackCtrl.addElems(myGame.XBoxSticksFont, 0.5f, Color.White, "a");     // shoulders
            mBackCtrl.addElems(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, " " + Properties.Resources.msg_previousPage);

            mNextCtrl = new LineElem();
            mNextCtrl.addElems(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Properties.Resources.msg_nextPage + " "); 
            mNextCtrl.addElems(myGame.XBoxSticksFont, 0.5f, Color.White, "a");     // shoulders
            mNextCtrl.addElems(myGame.XBoxStickArrowsLeftRightFont, 0.5f, Color.White, "b");    // triangle

            mQuitCtrl = new LineElem();
            // The close hint pairs a button glyph with the close label.
            mQuitCtrl.addElems(myGame.XBoxButtonsFont, 0.75f, Color.White, "d");     // X button
            mQuitCtrl.addElems(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, " " + Properties.Resources.msg_close);


            // help text for "How to Play"

            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            // Every page follows the same pattern: title in the title color, 20 of vertical
            // padding, then left-aligned body text at scale 0.75 wrapped to WIDTH.
            mLastPage.addText(Properties.Resources.howToPlayDialogPage1_title);
            mLastPage.addVertPadding(20f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);

            mLastPage.addParagraph(WIDTH, Properties.Resources.howToPlayDialogPage1_msg);

            // Called after each page except the sixth, so the content above ends up as its own
            // page.
            addPage();



            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLastPage.addText(Properties.Resources.howToPlayDialogPage2_title);
            mLastPage.addVertPadding(20f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);
           
            mLastPage.addParagraph(WIDTH, Properties.Resources.howToPlayDialogPage2_msg);

            addPage();



            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLastPage.addText(Properties.Resources.howToPlayDialogPage3_title);
            mLastPage.addVertPadding(20f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);

            mLastPage.addParagraph(WIDTH, Properties.Resources.howToPlayDialogPage3_msg);

            addPage();



            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLastPage.addText(Properties.Resources.howToPlayDialogPage4_title);
            mLastPage.addVertPadding(20f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);
 
            mLastPage.addParagraph(WIDTH, Properties.Resources.howToPlayDialogPage4_msg);
            
            addPage();

            
            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLastPage.addText(Properties.Resources.howToPlayDialogPage5_title);
            mLastPage.addVertPadding(20f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);

            mLastPage.addParagraph(WIDTH, Properties.Resources.howToPlayDialogPage5_msg);

            addPage();



            mLastPage.setTextAttributes(myGame.StandardFont, TangramGame.DIALOG_TITLE_COLOR);
            mLastPage.addText(Properties.Resources.howToPlayDialogPage6_title);
            mLastPage.addVertPadding(20f);

            mLastPage.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.LEFT);

            mLastPage.addParagraph(WIDTH, Properties.Resources.howToPlayDialogPage6_msg);
            

            // calculate bounds and put controls into place:
            calcBoundsAndPositions();

            this.Background = myGame.createUIBackground();
        }   // Ctor



        public override void showDialog()
        {
            // Each time the dialog is shown it returns to the first page rather than reopening
            // where it was left.
            selectPage(0);
            base.showDialog();
        }



        protected override void dialogClosed()
        {
            // Closing just hides this dialog and opens nothing else.
            mMyGame.Dialogs.hideCurrentDialog();
        }
    }   // HelpPage
}
