/*
 * Shows the help menu and opens the chosen sub-dialog. The main menu lists five choices, including
 * the tutorial, while in a game only four are listed. dialogClosed therefore reads the game phase
 * to map an index to its dialog, and indexes 2 and 3 mean different things in each case.
 * startTutorial sets up a standard tangram game on pattern 0, gives the tutorial phase to the
 * desk, switches the game to shuffling and hides the help dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib;
using GameLib.UI;


namespace Tangram.UI
{
    public class HelpDialog : Dialog
    {
        public HelpDialog(TangramGame myGame)
            : base(myGame)
        {
            setTitle(Properties.Resources.helpDialog_title);

            if (myGame.Phase == Phase.SELECT_GAME)  // in Main Menu
            {
                setChoices( new string[] { Properties.Resources.helpDialog_msg_howToPlay, 
                                           Properties.Resources.helpDialog_msg_controls, 
                                           Properties.Resources.helpDialog_msg_tutorial,
                                           Properties.Resources.helpDialog_msg_credits,
                                           Properties.Resources.helpDialog_msg_moreGames } );
            }
            else    // in Game
            {
                setChoices( new string[] { Properties.Resources.helpDialog_msg_howToPlay, 
                                           Properties.Resources.helpDialog_msg_controls, 
                                           Properties.Resources.helpDialog_msg_credits,
                                           Properties.Resources.helpDialog_msg_moreGames } );
            }

            setAandBButtonOptions(Properties.Resources.msg_select, Properties.Resources.msg_back, 20f, 50f);

            // calculate bounds and put controls into place:
            calcBoundsAndPositions();
        }   // Ctor



        /// <summary>
        /// Index 4 exists only in the main menu list; any other index outside 0 to 4 just hides the
        /// dialog.
        /// </summary>
        protected override void dialogClosed(int selectedIndex)
        {
            switch (selectedIndex)
            {
                case 0: // how to play
                    mMyGame.Dialogs.showDialog(new HelpPage(mMyGame));
                    break;

                case 1: // controls
                    mMyGame.Dialogs.showDialog(new ControlsDialog(mMyGame));
                    break;

                case 2: // tutorial or credits
                    if (mMyGame.Phase == Phase.SELECT_GAME)
                    {
                        // START is saved first, replacing any stored tutorial progress, so
                        // starting from the menu always begins at the start.
                        mMyGame.SaveGame.TutorialPhase = Tutorial.Phase.START;
                        startTutorial(Tutorial.Phase.START, mMyGame);
                    }
                    else
                    {
                        mMyGame.Dialogs.showDialog(new CreditsDialog(mMyGame));
                    }
                    break;

                case 3: // credits or more games
                    if (mMyGame.Phase == Phase.SELECT_GAME)
                    {
                        mMyGame.Dialogs.showDialog(new CreditsDialog(mMyGame));
                    }
                    else
                    {
                        mMyGame.Dialogs.showDialog(new MoreGamesDialog(mMyGame));
                    }
                    break;

                case 4: // more games in Main Menu
                    mMyGame.Dialogs.showDialog(new MoreGamesDialog(mMyGame));
                    break;

                default:
                    mMyGame.Dialogs.hideCurrentDialog();
                    break;
            }
        }   // dialogClosed



        // starts the Tutorial
        public static void startTutorial(Tutorial.Phase phase, TangramGame myGame)
        {
            // The tutorial always runs as the standard game on the first tangram pattern, set
            // before the desk receives the phase.
            myGame.GameType = GameType.STANDARD;
            myGame.PuzzleType = PuzzleType.TANGRAM;
            myGame.PuzzleType.CurrentPattern = 0;
            myGame.Desk.setTutorial(phase);
        
            myGame.switchPhase(Phase.SHUFFLE);
            // Hidden last, after the game has switched to SHUFFLE.
            myGame.Dialogs.hideCurrentDialog();
        }
    }   // HelpDialog
}
