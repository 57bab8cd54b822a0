/*
 * Holds the persistent game state (stage unlock and clear flags, score-attack hiscores, volumes,
 * tutorial flags) and serializes it as XML. Save stores a SHA-1 hash of the XML, computed with
 * Hash blank, and writes identical bytes to two files. Load tries each file in turn and otherwise
 * falls back to a fresh default instance. UnlockStage decodes unlock codes: plain indices,
 * puzzle-neighbour codes above 10000 and quest-run codes above 20000. GetStage maps indices of
 * 1000 and up to the puzzle array and lower ones to the story array.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;

using PSSCommon;

namespace Ingots
{
	/// <summary>
	/// Storage for game information that needs to be persistent - high scores etc
	/// </summary>
	public class GameData
	{
		public enum StageUnlockState
		{
			Locked,
			NewlyUnlocked,
			Unlocked
		}
		
		/// <summary>
		/// LoadInternal rejects a file with any other Version, so changing this makes existing
		/// saves load as defaults.
		/// </summary>
		public const int SaveDataVersion = 14;
		
		public int Version = SaveDataVersion;
		public int Language = 0;
		/// <summary>
		/// Hex SHA-1 of the serialized data taken with this field blank. It stays empty until Save
		/// sets it.
		/// </summary>
		public string Hash = "";
		
		public class StageData
		{
			public StageUnlockState unlockState;
			public StageUnlockState lastDisplayedUnlockState;
			public bool lastDisplayedClearedState;
			/// <summary>
			/// Stays -1 until a score is stored.
			/// </summary>
			public int highScore = -1;
			public bool primaryObjectiveCleared;
			public bool secondaryObjectiveCleared;
			
			/// <summary>
			/// A stage counts as cleared from the primary objective alone; the secondary flag plays
			/// no part.
			/// </summary>
			public bool IsCleared()
			{
				return primaryObjectiveCleared;
			}
		}
		
		/// <summary>
		/// Indices 0-29 are quest stages and 30-49 bonus vault stages; the clear checks hard-code
		/// the split at 30.
		/// </summary>
		public StageData[] storyStage = new StageData[Settings.NumStoryStages];
		public StageData[] puzzleStage = new StageData[Settings.NumPuzzleStages];	
		
		public int EffectVolume = 80; 
		public int MusicVolume = 80;
		
		public int lastScoreAttackScore;
		public string lastHiscoreName = "";
		
		public class HiscoreData
		{			
			public int score;
			public string name = "";
			
			public HiscoreData()
			{
			}
			
			public HiscoreData(int score, string name)
			{
				this.score = score;
				this.name = name;
			}
		}
		
		public HiscoreData[] scoreAttackHiscores = new HiscoreData[Settings.NumHiscores];
		
		public string language = "";
		public bool reverseOrientation = false;
		
		// Tutorial Help first time entering modes
		public bool[] shownBonusVaultEnding = new bool[7];
		public bool shownScoreAttackTutorial;
		public bool shownQuestTutorial;
		public bool shownPuzzleTutorial;
		public bool[] shownStageTutorial = new bool[16];
		public bool shownQuestEnding;
		public bool shownQuestFullEnding;
		public bool shownPuzzleEnding;
		
		public bool questUnlocked;
		public bool puzzleUnlocked;
		
		#region Save Data Access
				
		/// <summary>
		/// Creates the default state: every stage slot allocated and locked except the first story
		/// and puzzle stages, plus a descending table of ten placeholder hiscores.
		/// </summary>
		public GameData()
		{
			for( int s = 0; s < storyStage.Length; s++ )
			{
				storyStage[s] = new StageData();
			}
			for( int p = 0; p < puzzleStage.Length; p++ )
			{
				puzzleStage[p] = new StageData();
			}
			
			for( int s = 0; s < shownStageTutorial.Length; s++ )
			{
				shownStageTutorial[s] = false;
			}
			
			// Fills indices 0 to 9 directly, so Settings.NumHiscores must be at least 10.
			scoreAttackHiscores[0] = new HiscoreData( 250000, "-" );
			scoreAttackHiscores[1] = new HiscoreData( 150000, "-" );
			scoreAttackHiscores[2] = new HiscoreData( 100000, "-" );
			scoreAttackHiscores[3] = new HiscoreData( 80000, "-" );
			scoreAttackHiscores[4] = new HiscoreData( 70000, "-" );
			scoreAttackHiscores[5] = new HiscoreData( 50000, "-" );
			scoreAttackHiscores[6] = new HiscoreData( 40000, "-" );
			scoreAttackHiscores[7] = new HiscoreData( 30000, "-" );
			scoreAttackHiscores[8] = new HiscoreData( 20000, "-" );
			scoreAttackHiscores[9] = new HiscoreData( 10000, "-" );
			
			// unlock first quest level
			storyStage[0].unlockState = StageUnlockState.NewlyUnlocked;
			puzzleStage[0].unlockState = StageUnlockState.NewlyUnlocked;
			
			// Orientation defaults to reversed only when the device type is Psp2Refresh.
			reverseOrientation = HSSystem.Device == HSSystem.DeviceType.Psp2Refresh;
		}
		
		/// <summary>
		/// Indices 1000 and up address puzzleStage (1000 maps to puzzleStage[0]), and lower ones
		/// address storyStage. Returns null when the index lies beyond the matching array.
		/// </summary>
		public StageData GetStage( int index )
		{
			if( index >= 1000 )
			{
				int puzzleIndex = index - 1000;
				if( puzzleIndex < Settings.NumPuzzleStages )
				{
					return puzzleStage[puzzleIndex];
				}
			}
			else
			if( index < Settings.NumStoryStages )
			{
				return storyStage[index];
			}
			return null;
		}
		
		public bool AreAllQuestStagesClear()
		{
			// Checks quest stages 0 to 29 only; bonus stages are handled separately.
			for( int s = 0; s < 30; s++ )
			{
				if( !storyStage[s].IsCleared() )
				{
					return false;
				}
			}
			return true;
		}
		
		public bool AreAllBonusStagesClear()
		{
			for( int s = 30; s < Settings.NumStoryStages; s++ )
			{
				if( !storyStage[s].IsCleared() )
				{
					return false;
				}
			}
			return true;
		}
		
		public bool AreAllPuzzleStagesClear()
		{
			for( int s = 0; s < Settings.NumPuzzleStages; s++ )
			{
				if( !puzzleStage[s].IsCleared() )
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Gives inclusive story-stage ranges for vaults 0 to 6. An unknown vault number gets the
		/// empty range 0..-1.
		/// </summary>
		public void GetBonusVaultStageRange( int bonusVault, out int minStage, out int maxStage )
		{
			switch( bonusVault )
			{
			case 0:
				minStage = 30;
				maxStage = 33;
				break;
			case 1:
				minStage = 34;
				maxStage = 37;
				break;
			case 2:
				minStage = 38;
				maxStage = 40;
				break;
			case 3:
				minStage = 41;
				maxStage = 43;
				break;
			case 4:
				minStage = 44;
				maxStage = 46;
				break;
			case 5:
				minStage = 47;
				maxStage = 48;
				break;
			case 6:
				minStage = 49;
				maxStage = 49;
				break;
			default:
				minStage = 0;
				maxStage = -1;
				break;
			}
		}
		
		public bool AreAllBonusVaultStagesClear( int bonusVault )
		{
			int minStage, maxStage;
			GetBonusVaultStageRange( bonusVault, out minStage, out maxStage);
			// For an unknown vault number the range is empty, so the loop never runs and the
			// method returns true.
			for( int s = minStage; s <= maxStage; s++ )
			{
				if( !storyStage[s].IsCleared() )
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Returns true only when no story stage, quest or bonus, has its primary objective
		/// cleared.
		/// </summary>
		public bool IsFirstTimeInQuestMode()
		{
			for( int s = 0; s < Settings.NumStoryStages; s++ )
			{
				if( storyStage[s].IsCleared() )
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Only a Locked stage changes, to NewlyUnlocked, so unlocking a stage again leaves it as
		/// it is.
		/// </summary>
		public void UnlockStage( int index )
		{
			// vault?
			if( index > 20000 )
			{
				// Example: 20004 unlocks stages 4, 5 and 6; stages past the last quest stage (29)
				// are skipped.
				int firstStage = index - 20000;
				for( int s = 0; s < 3; s++ )
				{
					if( firstStage + s < 30 )
					{
						UnlockStage( firstStage + s );
					}
				}
			}
			else
			if( index > 10000 )
			{
				// Puzzle stages form a 6-column by 5-row grid numbered col*5+row. For example,
				// 11012 gives puzzleIndex 12 at column 2, row 2, which unlocks 1007 and 1017 (left
				// and right) and 1011 and 1013 (up and down); neighbours off the grid edge are
				// skipped. Each recursive index is below 10000 and reaches the direct branch.
				int puzzleStageOffset = 1000;
				int puzzleIndex = index - 10000 - puzzleStageOffset;
				int puzzleCol = puzzleIndex / 5;
				int puzzleRow = puzzleIndex % 5;
				int puzzleGridColumns = 6;
				int puzzleGridRows = 5;
				
				// horizontal
				
				if( puzzleCol > 0 )
				{
					UnlockStage( puzzleStageOffset + ( ( puzzleCol - 1 ) * 5 ) + puzzleRow );
				}
				if( puzzleCol < puzzleGridColumns - 1 )
				{
					UnlockStage( puzzleStageOffset + ( ( puzzleCol + 1 ) * 5 ) + puzzleRow );
				}
				
				// vertical
				if( puzzleRow > 0 )
				{
					UnlockStage( puzzleStageOffset + ( puzzleCol * 5 ) + ( puzzleRow - 1 ) );
				}
				if( puzzleRow < puzzleGridRows - 1 )
				{
					UnlockStage( puzzleStageOffset + ( puzzleCol * 5 ) + ( puzzleRow + 1 ) );
				}
			}
			else
			{
				StageData data = GetStage( index );
				// Indices that GetStage does not recognise return null and are ignored.
				if( data != null )
				{
					if( data.unlockState == StageUnlockState.Locked )
					{
						data.unlockState = StageUnlockState.NewlyUnlocked;
					}
				}
			}
		}
		
		/// <summary>
		/// Blanks Hash so the digest does not cover itself, serializes the object to memory and
		/// returns 40 lowercase hex characters. The previous Hash is restored before returning.
		/// </summary>
		public string CalculateHash()
		{
			string savedHash = Hash;
			Hash = "";
			
			StringBuilder sb = new StringBuilder();
				
			XmlSerializer serializer = new XmlSerializer( typeof(GameData) );
			using( MemoryStream stream = new MemoryStream() )
			{
				using( TextWriter w = new StreamWriter( stream ) )
				{
					serializer.Serialize( w, this );
					// Closing the writer flushes its buffered text into the stream before ToArray
					// reads it.
					w.Close();
				}
				
				byte[] dataBytes = stream.ToArray();
				SHA1Managed sha1 = new SHA1Managed();
				byte[] hash = sha1.ComputeHash( dataBytes );
				foreach( byte b in hash )
				{
					sb.Append( b.ToString( "x2" ) );
				}
			}
			
			Hash = savedHash;
			return sb.ToString();
		}
		
		public void Save( string filename )
		{
			// Sets Hash before serializing so the saved XML carries it. LoadInternal later
			// recomputes the digest over the same fields with Hash blank.
			Hash = CalculateHash();
			
			XmlSerializer serializer = new XmlSerializer( typeof(GameData) );
			using( MemoryStream stream = new MemoryStream() )
			{
				using( TextWriter w = new StreamWriter( stream ) )
				{
					serializer.Serialize( w, this );
					w.Close();
				}
				
				byte[] dataBytes = stream.ToArray();
				
				// Write the save twice, in case the first one gets corrupted.  When we load,
				// we'll try both saves.
				File.WriteAllBytes( filename + "1", dataBytes );
				File.WriteAllBytes( filename + "2", dataBytes );
			}
			Console.WriteLine( "Save data saved to "+filename );
		}
		
		public static GameData Load( string filename )
		{
			// A missing or rejected first file does not stop the second copy from being used.
			GameData gameData = LoadInternal( filename + "1" );
			if( gameData != null )
			{
				return gameData;
			}
			gameData = LoadInternal( filename + "2" );
			if( gameData != null )
			{
				return gameData;
			}
			
			// No save files available, or all were corrupt
			Console.WriteLine( "All save game files " + filename + " not found or corrupt - loading defaults" );
			
			return new GameData();
		}
		
		private static GameData LoadInternal( string filename )
		{
			if( !File.Exists( filename ) )
			{
				Console.WriteLine( "Save file " + filename + " not found" );
				return null;
			}
			
			try
			{
				XmlSerializer serializer = new XmlSerializer( typeof(GameData) );
				using( TextReader r = new StreamReader( filename ) )
				{
					GameData loadData = (GameData)serializer.Deserialize( r );
					r.Close();
					
					// Version is checked before the hash, and any rejection returns null so Load
					// moves on to the next file.
					if( loadData.Version != SaveDataVersion )
					{
						Console.WriteLine( "Save file " + filename + " is invalid version" );
						return null;
					}
					
					// calculate saved hash value
					if( loadData.Hash.Length > 0 )
					{
						// Recomputes on the loaded object, which blanks its Hash and reserializes,
						// so any change to other fields after saving makes the two digests differ.
						if( loadData.Hash != loadData.CalculateHash() )
						{
							Console.WriteLine( "Save file " + filename + " has invalid hash" );
							return null;
						}
					}
					
					Console.WriteLine( "Save data loaded from "+filename );
					
					return loadData;
				}
			}
			catch( Exception e )
			{
				// Perhaps a corrupt file (due to low memory during writing)
				Console.WriteLine( "Exception " + e + " reading save file" );
				return null;
			}
		}

		#endregion // Save Data Access
	}
}
