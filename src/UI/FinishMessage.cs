/*
 * Shows a message anchored to the bottom of the screen, built from a resource string whose "{0}"
 * placeholder is replaced by one character drawn in the button font. The two text pieces around it
 * use the standard font. show resets the text's alpha and hands the frame to the game's frame
 * manager, which hide also uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.UI;
using GameLib.Animation.Predef;

namespace Tangram.UI {
    public class FinishMessage : Frame {
        
        private TextElem mText;

        private AlphaFadeIn mFadeIn;

        private TangramGame mMyGame;

        public FinishMessage(TangramGame myGame)
            : base(myGame, myGame.Frames) {
            mMyGame = myGame;
            Anchor = Anchor.BOTTOM;

            string message = Properties.Resources.desk_msg_pressStartForMenu;
            // The message must contain "{0}": otherwise IndexOf returns -1 and Substring(0, -1)
            // throws. The text after the placeholder starts at glyphIndex + 3, which skips its
            // three characters.
            int glyphIndex = message.IndexOf("{0}");

            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.CENTER);
            mText = mLines.addText(message.Substring(0, glyphIndex));
            mLines.setTextAttributes(myGame.XBoxSysButtonsFont, 1f, Color.White, Align.CENTER);
            mLines.addText("b");
            mLines.setTextAttributes(myGame.StandardFont, 0.75f, TangramGame.TEXT_COLOR, Align.CENTER);
            // mText is reassigned here, so the fade-in and the alpha reset in show act only on the
            // text after the glyph.
            mText = mLines.addText(message.Substring(glyphIndex + 3));

            calcBoundsAndPositions();

            mFadeIn = new AlphaFadeIn(mText, 0.5f);
            addAnimation(mFadeIn, true);
            
        }

        public void show() {
            // Alpha is set to zero before the frame is shown, so this text starts transparent.
            mText.Alpha = 0;
            mMyGame.Frames.showFrame(this);
        }

        public void hide() {
            mMyGame.Frames.hideFrame(this);
        }

    }


}
