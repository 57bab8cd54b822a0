using Xunit;

namespace Ingots.Tests
{
	/// <summary>Quest and Puzzle modes, the store, the endings and the editor link.</summary>
	public class ModesTests
	{
		[Fact]
		public void TheLastQuestStagesUnlockNoBonusStage()
		{
			GameData data = new GameData();
			data.UnlockStage(Progression.GetStagePrimaryUnlock(28));
			Assert.Equal(GameData.StageUnlockState.NewlyUnlocked, data.GetStage(29).unlockState);
			Assert.Equal(GameData.StageUnlockState.Locked, data.GetStage(30).unlockState);
		}
	}
}
