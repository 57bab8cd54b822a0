/*
 * Builds game parameters for score attack or credits, or uses parameters already set on
 * gameParams, then fades the active menu scene out and queues a GameScene with them. During the
 * fade callback, before the scene switch, a newly unlocked stage is marked unlocked and the game
 * data saved.
 */
using PSSCommon;

namespace Ingots
{
	public class GameLauncherMenu : Menu
	{
		public GameScene.GameParameters gameParams = null;
		
		public GameLauncherMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu)
		{
		}

		public void StartGame()
		{
			// Fade out then switch to the new screen.
			MenuScene active = HSScene.GetActiveScene() as MenuScene;
			active.FadeOut(delegate
			{
				// Score attack passes -1 and skips the unlock bookkeeping. Only a NewlyUnlocked
				// stage is changed, so the save runs once per stage rather than on every launch.
				if (gameParams.StageIndex >= 0)
				{
					GameData.StageData stage = GameState.Current.GetStage(gameParams.StageIndex);
					if (stage != null)
					{
						if (stage.unlockState == GameData.StageUnlockState.NewlyUnlocked)
						{
							stage.unlockState = GameData.StageUnlockState.Unlocked;
							GameState.SaveGameData();
						}
					}
				}

				HSScene.QueueNewActiveScene(new GameScene(gameParams));
			});
		}

		public void StartScoreAttack()
		{
			gameParams = new GameScene.GameParameters();
			gameParams.StageIndex = -1;
			gameParams.gameType = GameScene.GameType.ScoreAttack;

			StartGame();
		}

		public void StartCredits()
		{
			gameParams = new GameScene.GameParameters();
			gameParams.StageIndex = 2000;
			gameParams.gameType = GameScene.GameType.Credits;

			StartGame();
		}

		public virtual TutorialMenu GetTutorialMenu()
		{
			return null;
		}
	}
}
