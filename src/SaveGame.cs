/*
 * Keeps the player's persistent state: tutorial progress, volume and stick settings, the IDs of
 * solved patterns, and in-progress puzzle data per puzzle type and mode. Each setter that actually
 * changes something registers the object with the game's SaveWorker to be saved. loadData reads
 * fields back in exactly the order saveData writes them, and initFreshData supplies defaults when
 * there is nothing to load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLib;
using GameLib.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Tangram
{
	public class SaveGame : SavedDataBase
	{
		private static readonly String FILE_NAME = "savegame.sav";
		private List<String> mSolvedPatterns;
		private Dictionary<String, List<String>> mCurrentlyActivePuzzleData;
		private float mMusicVolume, mSoundFXVolume, mLStickSensitivity;
		private Tutorial.Phase mTutorialPhase;


		public SaveGame(TangramGame myGame)
			: base(SaveWorker.StorageType.USER, FILE_NAME, myGame)
		{
		}


		public float MusicVolume
		{
			get
			{
				return mMusicVolume;
			}
			set
			{
				// Only a real change queues a save, so setting the same value repeatedly causes no
				// writes.
				if (value != mMusicVolume)
				{
					mMusicVolume = value;
					mMyGame.SaveWorker.addSaveClient(this);
				}
			}
		}


		public float SoundFXVolume
		{
			get
			{
				return mSoundFXVolume;
			}
			set
			{
				if (value != mSoundFXVolume)
				{
					mSoundFXVolume = value;
					mMyGame.SaveWorker.addSaveClient(this);
				}
			}
		}


		public float LStickSensitivity
		{
			get
			{
				return mLStickSensitivity;
			}
			set
			{
				if (value != mLStickSensitivity)
				{
					mLStickSensitivity = value;
					mMyGame.SaveWorker.addSaveClient(this);
				}
			}
		}


		public Tutorial.Phase TutorialPhase
		{
			get
			{
				return mTutorialPhase;
			}
			set
			{
				if (value != mTutorialPhase)
				{
					mTutorialPhase = value;
					mMyGame.SaveWorker.addSaveClient(this);
				}
			}
		}


		public bool isSolved(String id)
		{
			return mSolvedPatterns.Contains(id);
		}


		/// <summary>
		/// Duplicates are ignored and do not trigger a save.
		/// </summary>
		public void setSolved(String id)
		{
			if (isSolved(id))
			{
				return;
			}

			mSolvedPatterns.Add(id);
			mMyGame.SaveWorker.addSaveClient(this);
		}


		public List<String> getCurrentlyActivePuzzleData(PuzzleType type, bool freestyle)
		{
			// Keys combine the mode flag and type name, such as "True/" followed by the name for
			// freestyle. The stored list itself is returned, or null when nothing is saved for
			// that key.
			String key = freestyle + "/" + type.Name;
			if (mCurrentlyActivePuzzleData.ContainsKey(key))
			{
				return mCurrentlyActivePuzzleData[key];
			}
			return null;
		}


		public void setCurrentlyActivePuzzleData(PuzzleType type, bool freestyle, List<String> puzzleData)
		{
			String key = freestyle + "/" + type.Name;
			// A null list clears the entry, and a save is queued in every branch, even when
			// nothing was removed.
			if (puzzleData == null)
			{
				mCurrentlyActivePuzzleData.Remove(key);
			}
			else if (mCurrentlyActivePuzzleData.ContainsKey(key))
			{
				mCurrentlyActivePuzzleData[key] = puzzleData;
			}
			else
			{
				mCurrentlyActivePuzzleData.Add(key, puzzleData);
			}

			mMyGame.SaveWorker.addSaveClient(this);
		}


		/// <summary>
		/// Field order here is the file format and must match loadData exactly; the dictionary is
		/// written as a count followed by key and list pairs.
		/// </summary>
		protected override void saveData(FileStream sout)
		{
			TypedWriter writer = new TypedWriter(sout);
			writer.write((int)mTutorialPhase);
			writer.write(mMusicVolume);
			writer.write(mSoundFXVolume);
			writer.write(mLStickSensitivity);
			writer.write(mSolvedPatterns);
			writer.write(mCurrentlyActivePuzzleData.Count);
			foreach (String key in mCurrentlyActivePuzzleData.Keys)
			{
				writer.write(key);
				writer.write(mCurrentlyActivePuzzleData[key]);
			}
		}


		protected override void loadData(FileStream sin)
		{
			TypedReader reader = new TypedReader(sin);
			mTutorialPhase = (Tutorial.Phase)reader.readInt();
			mMusicVolume = reader.readFloat();
			mSoundFXVolume = reader.readFloat();
			mLStickSensitivity = reader.readFloat();
			mSolvedPatterns = reader.readListOfString();
			mCurrentlyActivePuzzleData = new Dictionary<String, List<String>>();
			int count = reader.readInt();
			for (int i = 0; i < count; i++)
			{
				mCurrentlyActivePuzzleData.Add(reader.readString(), reader.readListOfString());
			}
		}


		/// <summary>
		/// Defaults are the first-visit tutorial phase and 1 for all three levels.
		/// </summary>
		protected override void initFreshData()
		{
			mSolvedPatterns = new List<String>();
			mCurrentlyActivePuzzleData = new Dictionary<String, List<String>>();
			mTutorialPhase = Tutorial.Phase.FIRST_VISIT;
			mMusicVolume = 1f;
			mSoundFXVolume = 1f;
			mLStickSensitivity = 1f;
		}
	}
}
