/*
 * Looks up fixed progression data for each stage from a static table: what clearing the stage
 * unlocks, which stage follows it, and two further per-stage indices. Unlock values use the codes
 * that GameData.UnlockStage decodes, so the table and that decoder must agree. Each public getter
 * does a linear search and returns -1 for a stage not in the table, which is the same value the
 * table uses for an absent entry.
 */
using System.Xml.Serialization;

namespace Ingots
{
	public class Progression
	{
		/// <summary>
		/// One table row. A -1 in an unlock or next field means there is none.
		/// </summary>
		private class UnlockDetails
		{
			public int stageIndex;
			public int primaryUnlockStageIndex;
			public int secondaryUnlockStageIndex;
			public int vaultIndex;
			public int gemIndex;
			public int nextStage;
			
			public UnlockDetails( int index, int primaryUnlock, int secondaryUnlock, int next, int _vaultIndex, int _gemIndex )
			{
				stageIndex = index;
				primaryUnlockStageIndex = primaryUnlock;
				secondaryUnlockStageIndex = secondaryUnlock;
				nextStage = next;
				vaultIndex = _vaultIndex;
				gemIndex = _gemIndex;
			}
		}
		
		/// <summary>
		/// Quest stage n carries code 20000+n+1, which unlocks quest stages n+1 to n+3 (capped
		/// below 30), and leads to stage n+1. Seven quest stages also unlock the first stage of a
		/// bonus vault, matching the range starts in GetBonusVaultStageRange: 30, 34, 38, 41, 44,
		/// 47 and 49. Each vault stage unlocks and leads to the next stage of its vault, and the
		/// vault's last stage has neither. Puzzle stages 1000 to 1029 unlock their grid neighbours
		/// through 11000+k codes, and these 30 stages fill the 6x5 grid.
		/// </summary>
		private static UnlockDetails[] unlockDetails = new UnlockDetails[]
		{
			new UnlockDetails(  0, 20001, -1,  1, 3, 1 ),
			new UnlockDetails(  1, 20002, -1,  2, 3, 1 ),
			new UnlockDetails(  2, 20003, -1,  3, 3, 1 ),
			new UnlockDetails(  3, 20004, 30,  4, 3, 1 ),
			new UnlockDetails(  4, 20005, -1,  5, 3, 1 ),
			new UnlockDetails(  5, 20006, -1,  6, 3, 1 ),
			new UnlockDetails(  6, 20007, -1,  7, 3, 1 ),
			new UnlockDetails(  7, 20008, -1,  8, 3, 1 ),
			new UnlockDetails(  8, 20009, -1,  9, 3, 1 ),
			new UnlockDetails(  9, 20010, 34, 10, 3, 1 ),
			new UnlockDetails( 10, 20011, -1, 11, 3, 1 ),
			new UnlockDetails( 11, 20012, -1, 12, 3, 1 ),
			new UnlockDetails( 12, 20013, -1, 13, 3, 1 ),
			new UnlockDetails( 13, 20014, 38, 14, 3, 1 ),
			new UnlockDetails( 14, 20015, -1, 15, 3, 1 ),
			new UnlockDetails( 15, 20016, -1, 16, 3, 1 ),
			new UnlockDetails( 16, 20017, -1, 17, 3, 1 ),
			new UnlockDetails( 17, 20018, 41, 18, 3, 1 ),
			new UnlockDetails( 18, 20019, -1, 19, 3, 1 ),
			new UnlockDetails( 19, 20020, -1, 20, 3, 1 ),
			new UnlockDetails( 20, 20021, 44, 21, 3, 1 ),
			new UnlockDetails( 21, 20022, -1, 22, 3, 1 ),
			new UnlockDetails( 22, 20023, -1, 23, 3, 1 ),
			new UnlockDetails( 23, 20024, -1, 24, 3, 1 ),
			new UnlockDetails( 24, 20025, 47, 25, 3, 1 ),
			new UnlockDetails( 25, 20026, -1, 26, 3, 1 ),
			new UnlockDetails( 26, 20027, -1, 27, 3, 1 ),
			new UnlockDetails( 27, 20028, -1, 28, 3, 1 ),
			new UnlockDetails( 28, 20029, 49, 29, 3, 1 ),
			
			new UnlockDetails( 29, -1, -1, -1, 8, 8 ),
			
			new UnlockDetails( 30, 31, -1,                           31, 4, 2 ),
			new UnlockDetails( 31, 32, -1,                           32, 4, 2 ),
			new UnlockDetails( 32, 33, -1,                           33, 4, 2 ),
			new UnlockDetails( 33, -1, -1,                           -1, 4, 2 ),
			
			new UnlockDetails( 34, 35, -1,                           35, 5, 3 ),
			new UnlockDetails( 35, 36, -1,                           36, 5, 3 ),
			new UnlockDetails( 36, 37, -1,                           37, 5, 3 ),
			new UnlockDetails( 37, -1, -1,                           -1, 5, 3 ),
			
			new UnlockDetails( 38, 39, -1,                           39, 6, 4 ),
			new UnlockDetails( 39, 40, -1,                           40, 6, 4 ),
			new UnlockDetails( 40, -1, -1,                           -1, 6, 4 ),
			
			new UnlockDetails( 41, 42, -1,                           42, 7, 7 ),
			new UnlockDetails( 42, 43, -1,                           43, 7, 7 ),
			new UnlockDetails( 43, -1, -1,                           -1, 7, 7 ),
			
			new UnlockDetails( 44, 45, -1,                           45, 4, 8 ),
			new UnlockDetails( 45, 46, -1,                           46, 4, 8 ),
			new UnlockDetails( 46, -1, -1,                           -1, 4, 8 ),
			
			new UnlockDetails( 47, 48, -1,                           48, 5, 9 ),
			new UnlockDetails( 48, -1, -1,                           -1, 5, 9 ),
			
			new UnlockDetails( 49, -1, -1,                           -1, 6, 8 ),
			
			new UnlockDetails( 1000, 11000, -1, 1001, 4, 6 ),
			new UnlockDetails( 1001, 11001, -1, 1002, 4, 6 ),
			new UnlockDetails( 1002, 11002, -1, 1003, 4, 6 ),
			new UnlockDetails( 1003, 11003, -1, 1004, 4, 6 ),
			new UnlockDetails( 1004, 11004, -1, 1005, 4, 6 ),
			new UnlockDetails( 1005, 11005, -1, 1006, 5, 6 ),
			new UnlockDetails( 1006, 11006, -1, 1007, 5, 6 ),
			new UnlockDetails( 1007, 11007, -1, 1008, 5, 6 ),
			new UnlockDetails( 1008, 11008, -1, 1009, 5, 6 ),
			new UnlockDetails( 1009, 11009, -1, 1010, 5, 6 ),
			new UnlockDetails( 1010, 11010, -1, 1011, 6, 6 ),
			new UnlockDetails( 1011, 11011, -1, 1012, 6, 6 ),
			new UnlockDetails( 1012, 11012, -1, 1013, 6, 6 ),
			new UnlockDetails( 1013, 11013, -1, 1014, 6, 6 ),
			new UnlockDetails( 1014, 11014, -1, 1015, 6, 6 ),
			new UnlockDetails( 1015, 11015, -1, 1016, 7, 6 ),
			new UnlockDetails( 1016, 11016, -1, 1017, 7, 6 ),
			new UnlockDetails( 1017, 11017, -1, 1018, 7, 6 ),
			new UnlockDetails( 1018, 11018, -1, 1019, 7, 6 ),
			new UnlockDetails( 1019, 11019, -1, 1020, 7, 6 ),
			
			new UnlockDetails( 1020, 11020, -1, 1021, 4, 6 ),
			new UnlockDetails( 1021, 11021, -1, 1022, 4, 6 ),
			new UnlockDetails( 1022, 11022, -1, 1023, 4, 6 ),
			new UnlockDetails( 1023, 11023, -1, 1024, 4, 6 ),
			new UnlockDetails( 1024, 11024, -1, 1025, 4, 6 ),
			new UnlockDetails( 1025, 11025, -1, 1026, 5, 6 ),
			new UnlockDetails( 1026, 11026, -1, 1027, 5, 6 ),
			new UnlockDetails( 1027, 11027, -1, 1028, 5, 6 ),
			new UnlockDetails( 1028, 11028, -1, 1029, 5, 6 ),
			new UnlockDetails( 1029,    -1, -1,   -1, 5, 6 ),
		};
		
		/// <summary>
		/// Returns the first row whose stageIndex matches, or null. Each stage index appears once
		/// in the table.
		/// </summary>
		private static UnlockDetails LookupUnlockDetails( int stageIndex )
		{
			foreach( UnlockDetails details in unlockDetails )
			{
				if( details.stageIndex == stageIndex )
				{
					return details;
				}
			}
			return( null );
		}
		
		/// <summary>
		/// Returns the primary unlock in GameData.UnlockStage's code format, or -1.
		/// </summary>
		public static int GetStagePrimaryUnlock( int stageIndex )
		{
			UnlockDetails details = LookupUnlockDetails(stageIndex);
			if( details == null )
				return( -1 );
			else
				return( details.primaryUnlockStageIndex );
		}
		
		/// <summary>
		/// Only seven quest stages have a secondary unlock; every other row returns -1.
		/// </summary>
		public static int GetStageSecondaryUnlock( int stageIndex )
		{
			UnlockDetails details = LookupUnlockDetails(stageIndex);
			if( details == null )
				return( -1 );
			else
				return( details.secondaryUnlockStageIndex );
		}
		
		/// <summary>
		/// Returns -1 for quest stage 29, the last stage of each vault, puzzle stage 1029 and any
		/// index not in the table.
		/// </summary>
		public static int GetNextStageIndex( int stageIndex )
		{
			UnlockDetails details = LookupUnlockDetails(stageIndex);
			if( details == null )
				return( -1 );
			else
				return( details.nextStage );
		}
		
		/// <summary>
		/// Returns the stored value as is; quest stages 0 to 28 all hold 3 and stage 29 holds 8.
		/// </summary>
		public static int GetStageVaultIndex( int stageIndex )
		{
			UnlockDetails details = LookupUnlockDetails(stageIndex);
			if( details == null )
				return( -1 );
			else
				return( details.vaultIndex );
		}
		
		/// <summary>
		/// Returns the stored value as is; all puzzle stages hold 6.
		/// </summary>
		public static int GetStageGemIndex( int stageIndex )
		{
			UnlockDetails details = LookupUnlockDetails(stageIndex);
			if( details == null )
				return( -1 );
			else
				return( details.gemIndex );
		}
	}
}
