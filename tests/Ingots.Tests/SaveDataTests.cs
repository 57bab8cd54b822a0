/*
 * Checks GameData saving, loading and stage unlocking. Save writes two copies, at the path plus
 * "1" and plus "2". Fresh deletes both so that each test starts with no save. Load falls back to
 * the second copy when the first fails, and gives a new GameData's values when neither copy
 * passes.
 */
using System.IO;
using Xunit;

namespace Ingots.Tests
{
	public class SaveDataTests
	{
		static string Fresh()
		{
			Game.Load();
			string path = Path.Combine(Path.GetTempPath(), "IngotsTest.gamedata");
			File.Delete(path + "1");
			File.Delete(path + "2");
			return path;
		}

		[Fact]
		public void SavedDataLoadsBackAndACorruptFirstCopyFallsBackToTheSecond()
		{
			string path = Fresh();
			GameData data = new GameData();
			data.MusicVolume = 35;
			data.scoreAttackHiscores[0] = new GameData.HiscoreData(12345, "ABC");
			data.GetStage(1004).unlockState = GameData.StageUnlockState.Unlocked;
			data.Save(path);

			GameData loaded = GameData.Load(path);
			Assert.Equal(35, loaded.MusicVolume);
			Assert.Equal("ABC", loaded.scoreAttackHiscores[0].name);
			Assert.Equal(GameData.StageUnlockState.Unlocked, loaded.GetStage(1004).unlockState);

			// The first copy becomes unreadable XML, yet 35 still loads, from the second copy.
			File.WriteAllText(path + "1", "<GameData><broken");
			Assert.Equal(35, GameData.Load(path).MusicVolume);
		}

		[Fact]
		public void AWrongHashOrVersionGivesDefaults()
		{
			string path = Fresh();
			GameData data = new GameData();
			data.MusicVolume = 35;
			data.Save(path);
			string xml = File.ReadAllText(path + "1");
			File.WriteAllText(path + "1", xml.Replace("<MusicVolume>35<", "<MusicVolume>36<"));
			// Copy 2 is written from copy 1's text, which relies on both copies being saved
			// identically. Copy 1 fails its hash after the edited volume, copy 2 fails its
			// version, so neither loads.
			File.WriteAllText(path + "2", xml.Replace("<Version>" + GameData.SaveDataVersion + "<", "<Version>1<"));

			Assert.Equal(new GameData().MusicVolume, GameData.Load(path).MusicVolume);
		}

		[Fact]
		public void UnlockRulesOpenTheNextQuestStagesTheVaultAndThePuzzleNeighbours()
		{
			GameData data = new GameData();
			// Clearing quest stage 3 opens 4, 5, 6 and 30, but not 7.
			data.UnlockStage(Progression.GetStagePrimaryUnlock(3));
			data.UnlockStage(Progression.GetStageSecondaryUnlock(3));
			foreach (int stage in new[] { 4, 5, 6, 30 })
			{
				Assert.Equal(GameData.StageUnlockState.NewlyUnlocked, data.GetStage(stage).unlockState);
			}
			Assert.Equal(GameData.StageUnlockState.Locked, data.GetStage(7).unlockState);

			// Puzzle 1012 opens 1007 and 1017, five apart, and 1011 and 1013, one apart, but not
			// diagonal 1006.
			data.UnlockStage(Progression.GetStagePrimaryUnlock(1012));
			foreach (int stage in new[] { 1007, 1017, 1011, 1013 })
			{
				Assert.Equal(GameData.StageUnlockState.NewlyUnlocked, data.GetStage(stage).unlockState);
			}
			Assert.Equal(GameData.StageUnlockState.Locked, data.GetStage(1006).unlockState);
			// The last puzzle, 1029, has no next stage, so -1 is returned.
			Assert.Equal(-1, Progression.GetNextStageIndex(1029));
		}
	}
}
