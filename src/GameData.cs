using System;
using System.Collections.Generic;

using GameLib.IO;

namespace Tangram
{
	/// <summary>
	/// Tracks game data that can change while the game is running.  It stores its data
	/// in a file and saves it at meaningful times.
	/// </summary>
	
	public class GameData : SavedDataBase
	{	
		private static readonly string FILE_NAME = "gamedata.sav";
		
		
		
		
		/// <summary>
		/// Indexed by PuzzleType.Name, then just a list of instances
		/// </summary>
		private Dictionary<string, List<PatternInfo>> mUserDefinedPatterns;
		
		
		
		public GameData(TangramGame myGame) : base(SaveWorker.StorageType.NORMAL, FILE_NAME, myGame) {}
		
		
		
		/// <summary>
		/// Gets the list of user-defined patterns for the provided PuzzleType.
		/// </summary>
		public List<PatternInfo> getUserDefinedPatterns(PuzzleType type)
		{
			// Throws KeyNotFoundException for a type name with no entry; fresh data has an entry
			// for every PuzzleType.TYPES, loaded data only for names in the file.
			return mUserDefinedPatterns[type.Name];
		}
		
		
		
		/// <summary>
		/// Saves a new user-defined pattern, returning the info that it was assigned.
		/// </summary>
		public PatternInfo saveNewPattern(PuzzleType type, string patternData)
		{
			PatternInfo info = new PatternInfo(Guid.NewGuid(), patternData);
			mUserDefinedPatterns[type.Name].Add(info);
			
			// Queues this object to be written rather than writing inline, so the caller doesn't
			// wait on file I/O.
			mMyGame.SaveWorker.addSaveClient(this);
			
			return info;
		}
		
		
		
		/// <summary>
		/// Deletes the pattern w/ the provided id.  The ID is the full string, including type/User/
		/// </summary>
		public void deletePattern(PuzzleType type, string id)
		{
			List<PatternInfo> allInfos = mUserDefinedPatterns[type.Name];
			for(int i = 0; i < allInfos.Count; i++)
			{
				// Compares the composed "Name/User/guid" string, so an id passed without the type
				// prefix never matches.
				if(allInfos[i].getFullID(type) == id)
				{
					allInfos.RemoveAt(i);
					
					mMyGame.SaveWorker.addSaveClient(this);					
					// Returns after the first match; ids come from Guid.NewGuid, so duplicates
					// aren't expected. An unmatched id changes nothing and queues no save.
					return;
				}
			}
		}
		
		
		
		#region Implemented methods from SavedDataBase
		
		protected override void saveData(System.IO.FileStream sout)
		{
		    // Field order here must mirror loadData: count, then per type its name, count and
		    // (guid bytes, data) pairs.
		    TypedWriter writer = new TypedWriter(sout, 0);
		    
			// write size
		    writer.write(mUserDefinedPatterns.Count);
		    
		    foreach(string name in mUserDefinedPatterns.Keys)
		    {
		    	writer.write(name);
		    	
		    	List<PatternInfo> infos = mUserDefinedPatterns[name];
		    	writer.write(infos.Count);
		    	
		    	foreach(PatternInfo info in infos)
		    	{
		    		writer.write(info.mID.ToByteArray());
		    		writer.write(info.mData);
		    	}
		    }
		}
		
		
		protected override void loadData(System.IO.FileStream sin)
		{		
			// Replaces any previous contents rather than merging with them.
			mUserDefinedPatterns = new Dictionary<string, List<PatternInfo>>();
			
			TypedReader reader = new TypedReader(sin);
			
			int allPatternsSize = reader.readInt();
			
			while(allPatternsSize-- > 0)
			{
				string name = reader.readString();
				
				List<PatternInfo> patternInfos = new List<PatternInfo>();
				
				int patternSize = reader.readInt();
				while(patternSize-- > 0)
				{
					byte[] bytes = reader.readBytes();
					string data = reader.readString();
					
					// Guid(byte[]) needs exactly 16 bytes, which ToByteArray always writes.
					patternInfos.Add(new PatternInfo(new Guid(bytes), data));
				}
				mUserDefinedPatterns[name] = patternInfos;
			}
		}
		
		
		protected override void initFreshData()
		{
			mUserDefinedPatterns = new Dictionary<string, List<PatternInfo>>();
			foreach(PuzzleType type in PuzzleType.TYPES)
			{
				mUserDefinedPatterns[type.Name] = new List<PatternInfo>();
			}
		}
		
		
		#endregion
		
		
		#region PatternInfo subclass
		
		/// <summary>
		/// Stores data about a specific pattern
		/// </summary>
		public struct PatternInfo
		{
			public Guid mID;
			public string mData;
			
			
			public PatternInfo(Guid id, string data)
			{
				mID = id;
				mData = data;
			}
			
			/// <summary>
			/// The Guid prints in its default hyphenated form.
			/// </summary>
			public string getFullID(PuzzleType type)
			{
				return type.Name + "/User/" + mID;
			}
		}
		
		#endregion
	}
}
