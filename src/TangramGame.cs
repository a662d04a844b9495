/*
 * Runs the tangram game: it builds the shared components and camera, loads designer patterns from
 * numbered files and then user patterns, and drives the flow from menus to play through a phase
 * state machine. switchPhase lets leavePhase tear down the old phase, then stores the new phase
 * before enterPhase sets it up, so each half sees the phase it needs. Dialogs and the desk call
 * back into it to change phase, report the solved percentage or show a pattern marked for
 * deletion.
 */
using System.Collections.Generic;
using Tangram.UI;
using GameLib;
using GameLib.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using GameLib.Scene;

namespace Tangram
{
	public class TangramGame : GameBase
	{
		public static readonly Color TEXT_COLOR = new Color(80, 43, 0);
		public static readonly Color DIALOG_TITLE_COLOR = new Color(240, 129, 0);
		public static readonly Color DIALOG_CHOICE_COLOR = TEXT_COLOR;
		public static readonly Color DIALOG_SELECTED_CHOICE_COLOR = new Color(228, 203, 0);
		private StatusDisplay mStatusDisplay;
		private FinishMessage mFinishMessage;
		private Frame mPatternToDeleteDisplay;
		private Desk mDesk;
		private GameBackground mBackground;
		private Phase mPhase;
		private GameData mGameData;
		private SaveGame mSaveGame;
		private GameType mGameType;
		private PuzzleType mPuzzleType;
		private FrameContainer mFrames;
		/// <summary>
		/// For each puzzle type, designer patterns come first and user patterns are appended after
		/// them; resetGameToDetectPlayerState relies on that order.
		/// </summary>
		private Dictionary<PuzzleType, List<Pattern>> mPatterns;


		public override string GameName
		{
			get
			{
				return "Golden Tangram";
			}
		}


		public Desk Desk
		{
			get
			{
				return mDesk;
			}
		}


		public GameBackground Background
		{
			get
			{
				return mBackground;
			}
		}


		public Phase Phase
		{
			get
			{
				return mPhase;
			}
		}


		public GameData GameData
		{
			get
			{
				return mGameData;
			}
		}


		public SaveGame SaveGame
		{
			get
			{
				return mSaveGame;
			}
		}


		public GameType GameType
		{
			get
			{
				return mGameType;
			}
			set
			{
				mGameType = value;
			}
		}


		public PuzzleType PuzzleType
		{
			get
			{
				return mPuzzleType;
			}
			set
			{
				mPuzzleType = value;
			}
		}


		public FrameContainer Frames
		{
			get
			{
				return mFrames;
			}
		}


		public Dictionary<PuzzleType, List<Pattern>> Patterns
		{
			get
			{
				return mPatterns;
			}
		}


		public TangramGame()
			: base(500,
				   "Fonts/Effloresce26BlackWhite",
				   "Tangram",
				   "Wave Bank",
				   "Sound Bank")
		{
		}


		protected override void LoadContent()
		{
			base.LoadContent();
		}


		public override void loadContentAsyncPart1()
		{
			base.loadContentAsyncPart1();

			mFrames = new FrameContainer(this);
			registerStandardComponent(mFrames);
			// A high draw order makes the frames draw after components with lower draw orders, so
			// they appear on top.
			mFrames.DrawOrder = 9000;

			mBackground = new GameBackground(this);
			registerStandardComponent(mBackground);

			mDesk = new Desk(this);
			mDesk.loadContent();
			registerStandardComponent(mDesk);

			mStatusDisplay = new StatusDisplay(this);
			mFinishMessage = new FinishMessage(this);

			mPatternToDeleteDisplay = new Frame(this, mFrames);
			mPatternToDeleteDisplay.Anchor = Anchor.BOTTOM_RIGHT;

			// The camera sits 110 units along +Z looking at the origin, and the frustum is rebuilt
			// from the new view and the existing projection.
			mCameraPos = new Vector3(0f, 0f, 110.0f);
			mLookAt = Vector3.Zero;
			mView = Matrix.CreateLookAt(mCameraPos, mLookAt, Vector3.Up);
			mBoundingFrustum = new BoundingFrustum(mView * mProjection);

			#region load LevelDesigner created patterns
			mPatterns = new Dictionary<PuzzleType, List<Pattern>>();
			List<Pattern> patternsOfType;
			foreach (PuzzleType type in PuzzleType.TYPES)
			{
				patternsOfType = new List<Pattern>();
				// Designer files are numbered from 1 and read until the first missing number, so a
				// gap ends the list for that type.
				int i = 1;
				while (File.Exists(type.getStoragePath(i)))
				{
					patternsOfType.Add(new Pattern(type, i++, Content));
				}
				mPatterns.Add(type, patternsOfType);
			}
			#endregion
		}


		/// <summary>
		/// Appends to the per-type lists that loadContentAsyncPart1 creates, so those lists must
		/// already exist.
		/// </summary>
		public override void loadContentAsyncPart2()
		{
			#region load user created patterns
			mGameData = new GameData(this);
			foreach (PuzzleType type in PuzzleType.TYPES)
			{
				foreach (GameData.PatternInfo pattern in mGameData.getUserDefinedPatterns(type))
				{
					mPatterns[type].Add(new Pattern(type, pattern, Content));
				}
			}
			#endregion
		}


		public override void loadPlayerData()
		{
			// Loading the save applies its audio volumes to the background right away.
			mSaveGame = new SaveGame(this);
			mBackground.SoundFXVolume = mSaveGame.SoundFXVolume;
			mBackground.setMusicVolumeAfterLoad(mSaveGame.MusicVolume);
		}


		public override void resetGameToDetectPlayerState()
		{
			base.resetGameToDetectPlayerState();
			mBackground.setBackground("title");
			mBackground.playMusicAfterGameStart();
			mPhase = Phase.START;
			// Trailing patterns with a creator name are the user-created ones, so removing them
			// leaves only the designer patterns loaded from files.
			mSaveGame = null;
			mDesk.setTutorial(Tutorial.Phase.COMPLETE);
			foreach (PuzzleType type in PuzzleType.TYPES)
			{
				type.CurrentPattern = 0;
				List<Pattern> patternsOfType = mPatterns[type];
				while (patternsOfType[patternsOfType.Count - 1].CreatorName != null)
				{
					patternsOfType.RemoveAt(patternsOfType.Count - 1);
				}
			}
		}


		protected override GameInitComponent createGameInitComponent()
		{
			return new TangramGameInitComponent(this);
		}


		public override string getResourceText(string key)
		{
			return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
		}


		public UIBackground createUIBackground()
		{
			return new UIBackground("Images/dialogBackground", Color.White, 1f, 35, 35, 35, 35, Content);
		}


		public void setSolvedPercentage(float percentage, float targetPercentage)
		{
			mStatusDisplay.setSolvedPercentage(percentage, targetPercentage);

			// Reaching the threshold, such as 98.6 against 98.5, shows the finish message; the
			// status display is updated either way.
			if (percentage >= targetPercentage)
			{
				mFinishMessage.show();
			}
		}


		/// <summary>
		/// Replaces the frame's content with the single given pattern and recomputes the layout
		/// before showing it.
		/// </summary>
		public void showPatternToDelete(PatternElem pattern)
		{
			mPatternToDeleteDisplay.Lines.clearLines();
			mPatternToDeleteDisplay.Lines.addElem(pattern);
			mPatternToDeleteDisplay.calcBoundsAndPositions();
			mFrames.showFrame(mPatternToDeleteDisplay);
		}


		public void hidePatternToDelete()
		{
			mFrames.hideFrame(mPatternToDeleteDisplay);
		}


		public void switchPhase(Phase nextPhase)
		{
			leavePhase(nextPhase);

			Phase previousPhase = mPhase;
			mPhase = nextPhase;

			enterPhase(previousPhase);
		}

		#region Phase Switch Methods
		private void leavePhase(Phase nextPhase)
		{
			switch (mPhase)
			{
				case Phase.SELECT_GAME:
					mDialogs.hideCurrentDialog();
					break;

				case Phase.SELECT_PUZZLE:
					mDialogs.hideCurrentDialog();
					break;

				case Phase.SELECT_PATTERN:
					mDialogs.hideCurrentDialog();
					break;

				case Phase.PLAY:
					mDialogs.hideCurrentDialog();

					// Relies on enum order: returning to SHUFFLE or any earlier phase resets the
					// play screen, while later phases keep it.
					if (nextPhase <= Phase.SHUFFLE)
					{
						mStatusDisplay.reset();
						mFinishMessage.hide();
						mBackground.changeBackgroundSmoothly("title", true);
						mDesk.resetBloomIntensity();
					}

					break;
			}
		}


		private void enterPhase(Phase previousPhase)
		{
			switch (mPhase)
			{
				// Each menu phase opens a new dialog instance for its selection.
				case Phase.SELECT_GAME:
					mGameInitComponent.setGamerPresence(GamerPresenceMode.AtMenu);
					mDialogs.showDialog(new GameSelectDialog(this));
					break;

				case Phase.SELECT_PUZZLE:
					mGameInitComponent.setGamerPresence(GamerPresenceMode.AtMenu);
					mDialogs.showDialog(new PuzzleSelectDialog(this));
					break;

				case Phase.SELECT_PATTERN:
					mGameInitComponent.setGamerPresence(GamerPresenceMode.AtMenu);
					mDialogs.showDialog(new PatternSelectDialog(this));
					break;

				// Presence prefers tutorial, then standard puzzle, then free play; the background
				// switches to the puzzle type's own before the tans are set up.
				case Phase.SHUFFLE:
					if (mDesk.isTutorial())
					{
						mGameInitComponent.setGamerPresence(GamerPresenceMode.TutorialMode);
					}
					else if (mGameType == GameType.STANDARD)
					{
						mGameInitComponent.setGamerPresence(GamerPresenceMode.PuzzleMode);
					}
					else
					{
						mGameInitComponent.setGamerPresence(GamerPresenceMode.FreePlay);
					}
					mBackground.changeBackgroundSmoothly(mPuzzleType.BackgroundName, false);
					mDesk.initTans();
					break;

				default:
					break;
			}
		}
		#endregion
	}
}
