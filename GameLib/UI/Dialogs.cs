using System;
using System.Collections.Generic;
using GameLib.Animation.Predef;
using GameLib.GamePad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLib.UI
{
    /// <summary>
    /// A frame shown as a dialog by the DialogManager; only the top dialog is shown and updated.
    /// </summary>
    public abstract class Dialog2DBase : Frame
    {
        private const float TITLE_WIDTH = 900f;
        private const float SUBTITLE_WIDTH = 800f;
        /// <summary>Panel of the message dialogs until the game assigns its own.</summary>
        private static readonly Color DEFAULT_PANEL_COLOR = new Color(255, 255, 255, 230);

        protected string mSelectSoundName;

        protected Dialog2DBase(string selectSoundName, GameBase myGame)
            : base(myGame)
        {
            mSelectSoundName = selectSoundName;
        }

        /// <summary>
        /// Called each time the dialog becomes the top dialog.
        /// </summary>
        public virtual void showDialog()
        {
        }

        /// <summary>
        /// Called when the dialog is closed or covered by another dialog.
        /// </summary>
        public virtual void dialogWasHidden()
        {
        }

        /// <summary>
        /// Reads the controller while the dialog is the top dialog.
        /// </summary>
        public virtual void update(GamePadState pad, float elapsedSeconds)
        {
        }

        private protected void playSound(string cueName)
        {
            if (cueName != null)
            {
                mOwnerGame.SoundBank.PlayCue(cueName);
            }
        }

        /// <summary>
        /// Adds a centred title and an optional wrapped subtitle, and gives the dialog a plain
        /// panel.
        /// </summary>
        private protected void addTitle(string title, string subtitle, Color titleColor, Color textColor)
        {
            mLines.setTextAttributes(mOwnerGame.StandardFont, titleColor, Align.CENTER);
            mLines.addParagraph(TITLE_WIDTH, title);
            if (subtitle != null)
            {
                mLines.addVertPadding(10f);
                mLines.setTextAttributes(mOwnerGame.StandardFont, 0.75f, textColor);
                mLines.addParagraph(SUBTITLE_WIDTH, subtitle);
            }
            mLines.addVertPadding(20f);
            Background = new UIBackground(DEFAULT_PANEL_COLOR, 30, mOwnerGame.Content);
        }
    }

    /// <summary>
    /// The stack of dialogs (GameBase.Dialogs). Show and hide requests may come from any thread;
    /// they are applied in order during update. The dialog on top is drawn and reads the
    /// controller; the animations of all dialogs on the stack are advanced.
    /// </summary>
    public class DialogManager
    {
        private readonly GameBase mMyGame;
        private readonly List<Dialog2DBase> mStack = new List<Dialog2DBase>();
        /// <summary>Pending requests: a dialog to show, or null to hide the top dialog.</summary>
        private readonly Queue<Dialog2DBase> mRequests = new Queue<Dialog2DBase>();

        public DialogManager(GameBase myGame)
        {
            mMyGame = myGame;
        }

        /// <summary>
        /// Number of dialogs on the stack once the pending requests are applied.
        /// </summary>
        public int Count
        {
            get
            {
                lock (mRequests)
                {
                    int count = mStack.Count;
                    foreach (Dialog2DBase request in mRequests)
                    {
                        count = request != null ? count + 1 : Math.Max(0, count - 1);
                    }
                    return count;
                }
            }
        }

        /// <summary>
        /// Puts the dialog on top of the stack.
        /// </summary>
        public void showDialog(Dialog2DBase dialog)
        {
            lock (mRequests)
            {
                mRequests.Enqueue(dialog);
            }
        }

        /// <summary>
        /// Removes the top dialog; the one below it is shown again.
        /// </summary>
        public void hideCurrentDialog()
        {
            lock (mRequests)
            {
                mRequests.Enqueue(null);
            }
        }

        public void update(GamePadState pad, float elapsedSeconds)
        {
            applyRequests();
            if (mStack.Count > 0)
            {
                mStack[mStack.Count - 1].update(pad, elapsedSeconds);
                applyRequests();
            }
            foreach (Dialog2DBase dialog in mStack.ToArray())
            {
                dialog.updateAnimations(elapsedSeconds);
            }
        }

        /// <summary>
        /// Draws the top dialog.
        /// </summary>
        public void draw()
        {
            if (mStack.Count == 0)
            {
                return;
            }
            SpriteBatch spriteBatch = mMyGame.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            mStack[mStack.Count - 1].draw();
            spriteBatch.End();
        }

        private void applyRequests()
        {
            while (true)
            {
                Dialog2DBase hidden, shown;
                lock (mRequests)
                {
                    if (mRequests.Count == 0)
                    {
                        return;
                    }
                    Dialog2DBase request = mRequests.Dequeue();
                    hidden = mStack.Count > 0 ? mStack[mStack.Count - 1] : null;
                    if (request != null)
                    {
                        mStack.Add(request);
                    }
                    else if (hidden != null)
                    {
                        mStack.RemoveAt(mStack.Count - 1);
                    }
                    shown = mStack.Count > 0 ? mStack[mStack.Count - 1] : null;
                }
                if (hidden != null && hidden != shown)
                {
                    hidden.dialogWasHidden();
                }
                if (shown != null && shown != hidden)
                {
                    shown.prepareShow();
                    shown.showDialog();
                }
            }
        }
    }

    public delegate void ConfirmDialogClosedDelegate();

    /// <summary>
    /// A dialog closed by one or two buttons; it leaves the stack before the delegate (if any)
    /// is called.
    /// </summary>
    public class ConfirmDialog : Dialog2DBase
    {
        protected GameBase mMyGame;
        private readonly ButtonControl mCloseButton;
        private readonly ButtonControl mCloseButton2;
        private readonly ConfirmDialogClosedDelegate mClosedDelegate;

        /// <summary>
        /// An empty dialog for subclasses to fill; closeButton2 may be null.
        /// </summary>
        public ConfirmDialog(ButtonControl.Bt closeButton, ButtonControl.Bt? closeButton2, string selectSoundName,
                             GameBase myGame, ConfirmDialogClosedDelegate closedDelegate)
            : base(selectSoundName, myGame)
        {
            mMyGame = myGame;
            mCloseButton = ButtonControl.getControl(closeButton);
            if (closeButton2.HasValue)
            {
                mCloseButton2 = ButtonControl.getControl(closeButton2.Value);
            }
            mClosedDelegate = closedDelegate;
        }

        /// <summary>
        /// A message with an OK choice, closed with A (or B).
        /// </summary>
        public ConfirmDialog(string title, string okText, string selectSoundName, Color titleColor, Color choiceColor,
                             GameBase myGame, ConfirmDialogClosedDelegate closedDelegate)
            : this(title, null, 0, okText, selectSoundName, titleColor, choiceColor, myGame, closedDelegate)
        {
        }

        /// <summary>
        /// A message with a subtitle and an OK choice, closed with A (or B). defaultChoice is the
        /// selected choice, which can only be 0 (OK).
        /// </summary>
        public ConfirmDialog(string title, string subtitle, int defaultChoice, string okText, string selectSoundName,
                             Color titleColor, Color choiceColor, GameBase myGame,
                             ConfirmDialogClosedDelegate closedDelegate)
            : this(ButtonControl.Bt.A, ButtonControl.Bt.B, selectSoundName, myGame, closedDelegate)
        {
            addTitle(title, subtitle, titleColor, choiceColor);
            addButtonOption("b", okText, choiceColor, 0.75f, 1f);
            calcBoundsAndPositions();
        }

        /// <summary>
        /// Adds a line with a controller glyph (XBoxButtonsFont) and its text.
        /// </summary>
        public void addButtonOption(string glyph, string text, Color textColor, float glyphScale, float textScale)
        {
            mLines.addBreak();
            mLines.setTextAttributes(mMyGame.XBoxButtonsFont, glyphScale, Color.White);
            mLines.addText(glyph);
            mLines.setTextAttributes(mMyGame.StandardFont, textScale, textColor);
            mLines.addText(" " + text);
            mLines.addBreak();
        }

        public override void update(GamePadState pad, float elapsedSeconds)
        {
            bool first = mCloseButton.isTriggered(pad, elapsedSeconds);
            bool second = mCloseButton2 != null && mCloseButton2.isTriggered(pad, elapsedSeconds);
            if (first || second)
            {
                mMyGame.Dialogs.hideCurrentDialog();
                playSound(mSelectSoundName);
                if (mClosedDelegate != null)
                {
                    mClosedDelegate();
                }
            }
        }
    }

    public delegate void YesNoDialogClosedDelegate(bool yesChoice);

    /// <summary>
    /// A question with the choices yes and no (stick up/down, A picks, B answers no); it leaves
    /// the stack before the delegate (if any) is called.
    /// </summary>
    public class YesNoDialog : Dialog2DBase
    {
        public enum Choice
        {
            YES,
            NO
        }

        private const float STICK_THRESHOLD = 0.3f;
        private const string CHANGE_SOUND = "menuChange";

        private readonly TextElem[] mChoices = new TextElem[2];
        private readonly UniformScaleLoop[] mPulses = new UniformScaleLoop[2];
        private readonly Color mSelectedColor;
        private readonly Color mChoiceColor;
        private readonly YesNoDialogClosedDelegate mClosedDelegate;
        private readonly ButtonControl mAButton = ButtonControl.getControl(ButtonControl.Bt.A);
        private readonly ButtonControl mBButton = ButtonControl.getControl(ButtonControl.Bt.B);
        private readonly StickControl mStick = StickControl.getControl(StickControl.St.LEFT);
        private Choice mChoice;

        public YesNoDialog(string title, string yesText, string noText, string selectSoundName, Color titleColor,
                           Color choiceColor, GameBase myGame, YesNoDialogClosedDelegate closedDelegate)
            : this(title, null, Choice.YES, yesText, noText, selectSoundName, titleColor, choiceColor, myGame,
                   closedDelegate)
        {
        }

        /// <summary>
        /// The selected choice is drawn in the title colour and pulses.
        /// </summary>
        public YesNoDialog(string title, string subtitle, Choice defaultChoice, string yesText, string noText,
                           string selectSoundName, Color titleColor, Color choiceColor, GameBase myGame,
                           YesNoDialogClosedDelegate closedDelegate)
            : base(selectSoundName, myGame)
        {
            mSelectedColor = titleColor;
            mChoiceColor = choiceColor;
            mClosedDelegate = closedDelegate;
            addTitle(title, subtitle, titleColor, choiceColor);
            mLines.setTextAttributes(myGame.StandardFont, choiceColor);
            mChoices[0] = mLines.addText(yesText);
            mLines.addBreak();
            mChoices[1] = mLines.addText(noText);
            for (int i = 0; i < 2; i++)
            {
                mPulses[i] = new UniformScaleLoop(mChoices[i], 1.1f, 1f, 1f, 0.5f);
                addAnimation(mPulses[i]);
            }
            select(defaultChoice);
            calcBoundsAndPositions();
        }

        public override void update(GamePadState pad, float elapsedSeconds)
        {
            bool a = mAButton.isTriggered(pad, elapsedSeconds);
            bool b = mBButton.isTriggered(pad, elapsedSeconds);
            StickControl.Dir dir = mStick.getStickDirection2UpDown(pad, elapsedSeconds, STICK_THRESHOLD);
            if (a || b)
            {
                mOwnerGame.Dialogs.hideCurrentDialog();
                playSound(mSelectSoundName);
                if (mClosedDelegate != null)
                {
                    mClosedDelegate(a && mChoice == Choice.YES);
                }
            }
            else if (dir == StickControl.Dir.UP || dir == StickControl.Dir.DOWN)
            {
                select(mChoice == Choice.YES ? Choice.NO : Choice.YES);
                playSound(CHANGE_SOUND);
            }
        }

        private void select(Choice choice)
        {
            mChoice = choice;
            for (int i = 0; i < 2; i++)
            {
                bool selected = i == (int)choice;
                mChoices[i].Color = selected ? mSelectedColor : mChoiceColor;
                if (selected)
                {
                    mPulses[i].start();
                }
                else
                {
                    mPulses[i].stop();
                    mChoices[i].Scale = 1f;
                }
            }
        }
    }

    /// <summary>
    /// A dialog of several pages of the same size, turned with the shoulders or the stick
    /// (left/right), with back/next/close hints at the bottom; B closes it (dialogClosed).
    /// </summary>
    public abstract class PagedDialog : Dialog2DBase
    {
        private const float CONTROLS_GAP = 20f;

        protected GameBase mMyGame;
        /// <summary>Turning on from the last page goes to the first.</summary>
        protected bool mWrapEndToStart = true;
        /// <summary>Turning back from the first page goes to the last.</summary>
        protected bool mWrapStartToEnd = true;
        /// <summary>Hints shown left (back), right (next) and in the middle (close).</summary>
        protected LineElem mBackCtrl, mNextCtrl, mQuitCtrl;
        /// <summary>The page being filled.</summary>
        protected LineContainer mLastPage;
        private readonly List<LineContainer> mPages = new List<LineContainer>();
        private int mCurrentPage;
        private readonly string mPageTurnSoundName;
        private readonly ButtonControl mBButton = ButtonControl.getControl(ButtonControl.Bt.B);
        private readonly ButtonControl mLeftShoulder = ButtonControl.getControl(ButtonControl.Bt.LeftShoulder);
        private readonly ButtonControl mRightShoulder = ButtonControl.getControl(ButtonControl.Bt.RightShoulder);
        private readonly StickControl mStick = StickControl.getControl(StickControl.St.LEFT);

        protected PagedDialog(string pageTurnSoundName, string selectSoundName, GameBase myGame)
            : base(selectSoundName, myGame)
        {
            mMyGame = myGame;
            mPageTurnSoundName = pageTurnSoundName;
            mLastPage = mLines;
            mPages.Add(mLastPage);
        }

        /// <summary>
        /// Starts a new page; mLastPage refers to it.
        /// </summary>
        public void addPage()
        {
            mLastPage = new LineContainer();
            mPages.Add(mLastPage);
        }

        public void selectPage(int index)
        {
            mCurrentPage = index;
            mLines = mPages[index];
        }

        /// <summary>
        /// Called when B closes the dialog.
        /// </summary>
        protected abstract void dialogClosed();

        /// <summary>
        /// Sizes the dialog to its largest page plus the row of hints and lays out every page.
        /// </summary>
        public override void calcBoundsAndPositions()
        {
            Vector2 size = Vector2.Zero;
            foreach (LineContainer page in mPages)
            {
                size = Vector2.Max(size, page.measure());
            }
            LineElem[] controls = { mBackCtrl, mQuitCtrl, mNextCtrl };
            Align[] aligns = { Align.LEFT, Align.CENTER, Align.RIGHT };
            float rowWidth = 0f, rowHeight = 0f;
            foreach (LineElem control in controls)
            {
                if (control != null)
                {
                    rowWidth += control.Bounds.X + CONTROLS_GAP;
                    rowHeight = Math.Max(rowHeight, control.Bounds.Y);
                }
            }
            size.X = Math.Max(size.X, rowWidth);
            Vector2 topLeft = placeFrame(new Vector2(size.X, size.Y + CONTROLS_GAP + rowHeight));
            foreach (LineContainer page in mPages)
            {
                page.layout(topLeft, size.X);
            }
            for (int i = 0; i < controls.Length; i++)
            {
                if (controls[i] != null)
                {
                    controls[i].mAlign = aligns[i];
                    float y = topLeft.Y + size.Y + CONTROLS_GAP + (rowHeight - controls[i].Bounds.Y) / 2f;
                    controls[i].layout(new Vector2(topLeft.X, y), size.X);
                }
            }
        }

        public override void draw()
        {
            base.draw();
            int last = mPages.Count - 1;
            if (mBackCtrl != null && last > 0 && (mCurrentPage > 0 || mWrapStartToEnd))
            {
                mBackCtrl.draw(mSpriteBatch);
            }
            if (mNextCtrl != null && last > 0 && (mCurrentPage < last || mWrapEndToStart))
            {
                mNextCtrl.draw(mSpriteBatch);
            }
            if (mQuitCtrl != null)
            {
                mQuitCtrl.draw(mSpriteBatch);
            }
        }

        public override void update(GamePadState pad, float elapsedSeconds)
        {
            bool close = mBButton.isTriggered(pad, elapsedSeconds);
            bool back = mLeftShoulder.isTriggered(pad, elapsedSeconds);
            bool next = mRightShoulder.isTriggered(pad, elapsedSeconds);
            StickControl.Dir dir = mStick.getStickDirection2LeftRight(pad, elapsedSeconds);
            if (close)
            {
                playSound(mSelectSoundName);
                dialogClosed();
            }
            else if (back || dir == StickControl.Dir.Left)
            {
                turnPage(-1);
            }
            else if (next || dir == StickControl.Dir.Right)
            {
                turnPage(1);
            }
        }

        private void turnPage(int step)
        {
            int last = mPages.Count - 1;
            int page = mCurrentPage + step;
            if (page < 0)
            {
                page = mWrapStartToEnd ? last : 0;
            }
            else if (page > last)
            {
                page = mWrapEndToStart ? 0 : last;
            }
            if (page != mCurrentPage)
            {
                selectPage(page);
                playSound(mPageTurnSoundName);
            }
        }
    }
}
