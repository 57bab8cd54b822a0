/*
 * Drives the Options screen from a fresh main menu and checks each setting both live and in the
 * save file read back by Saved. The helpers find visible buttons by icon or text and tap their
 * centres, drag a trackbar in eleven finger steps, and search the draw log for drawn text. Every
 * test starts through OpenOptions, which does a fresh start, so no test relies on an earlier one's
 * save.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PSSCommon;
using Sce.PlayStation.Core;
using Xunit;

namespace Ingots.Tests
{
	/// <summary>Options, opened from the main menu's options icon.</summary>
	public class OptionsTests
	{
		static void OpenOptions()
		{
			Game.StartMenu(MenuScene.MenuState.MainMenu);
			// The options entry is found by its icon texture rather than by text.
			TapIcon(Assets.Common.OptionsIconTexture);
		}

		static void TapIcon(HSTexture icon)
		{
			Game.Tap(HSScene.GetActiveScene().World.AllEntities.OfType<UIButton>().First(b => b.visible && b.icon == icon).centrePos);
			Game.Frames(90);
		}

		static void Drag(string trackbar, float dx)
		{
			Vector2 at = HSScene.GetActiveScene().World.AllEntities.OfType<UITrackbarButton>().First(t => t.visible && t.text == trackbar).centrePos;
			// i runs from 0 to 10, so the finger moves from the trackbar centre by tenths of dx,
			// one frame per step; e.g. dx = -100 passes -10, -20 and so on to -100.
			for (int i = 0; i <= 10; i++)
			{
				TouchManager.SetFinger(0, at + new Vector2(dx * i / 10, 0));
				Game.Frames(1);
			}
			TouchManager.ReleaseFinger(0);
			Game.Frames(2);
		}

		static GameData Saved()
		{
			return GameData.Load(Game.SavePath);
		}

		static bool Drawn(string text)
		{
			return DrawLog.Entries.Any(e => e.StartsWith("text \"" + text + "\""));
		}

		[Fact]
		public void VolumeDragsAreHeardAtOnceSavedOnLeavingAndAppliedAtTheNextStart()
		{
			OpenOptions();
			Drag("%SOUND_VOLUME%", -100);
			Drag("%MUSIC_VOLUME%", -20);
			// A -100 drag leaves the effects volume in 29 to 30 and a -20 drag leaves music in 69
			// to 70; the audio manager holds these divided by 100.
			Assert.InRange(GameState.Current.EffectVolume, 29, 30);
			Assert.InRange(GameState.Current.MusicVolume, 69, 70);
			Assert.Equal(GameState.Current.EffectVolume / 100f, AudioManager.EffectVolume);
			Assert.Equal(GameState.Current.MusicVolume / 100f, AudioManager.BGMVolume);
			// Dragging writes nothing to disk; only leaving with the back icon saves.
			Assert.False(File.Exists(Game.SavePath + "1"));

			TapIcon(Assets.Common.BackButtonIcon);
			Assert.Equal(GameState.Current.EffectVolume, Saved().EffectVolume);
			Assert.Equal(GameState.Current.MusicVolume, Saved().MusicVolume);

			float effects = AudioManager.EffectVolume, music = AudioManager.BGMVolume;
			// Both set to 1, so the checks after Boot prove the saved volumes were applied again
			// rather than left over.
			AudioManager.EffectVolume = AudioManager.BGMVolume = 1f;
			GameState.LoadGameData();
			Game.Boot();
			Assert.Equal(effects, AudioManager.EffectVolume);
			Assert.Equal(music, AudioManager.BGMVolume);
		}

		[Fact]
		public void TheReversedButtonFlipsTheOrientationAndSavesIt()
		{
			OpenOptions();
			Assert.Equal(DisplayManager.DeviceOrientation.Landscape_Right, DisplayManager.Orientation);
			foreach (var expected in new[] { DisplayManager.DeviceOrientation.Landscape_Left, DisplayManager.DeviceOrientation.Landscape_Right })
			{
				Game.Press("%ORIENTATION%");
				// The reverse choice is the visible THIS_WAY_UP button drawn at an angle, which
				// tells it apart from one with the same text and no rotation.
				UIButton reverse = HSScene.GetActiveScene().World.AllEntities.OfType<UIButton>().First(b => b.visible && b.text == "%THIS_WAY_UP%" && b.textAngle != 0);
				Game.Tap(reverse.centrePos);
				Game.Frames(150);
				Assert.Equal(expected, DisplayManager.Orientation);
				// The loop flips twice: Landscape_Left saves reverseOrientation true, and going
				// back to Landscape_Right saves false.
				Assert.Equal(expected == DisplayManager.DeviceOrientation.Landscape_Left, Saved().reverseOrientation);
				Assert.True(Game.Button("%ORIENTATION%").visible);
			}
		}

		[Fact]
		public void ALanguageIsSavedAndTheMenusAreRebuiltInItAndEnglishFollowsTheSystem()
		{
			OpenOptions();
			HSScene before = HSScene.GetActiveScene();
			Game.Press("%LANGUAGE%");
			Game.Press("%LANG_FRENCH%", 120);
			// Choosing a language rebuilds the menus, so the active scene is a new object.
			Assert.NotSame(before, HSScene.GetActiveScene());
			Assert.Equal("French", LocalisationManager.currentLanguage);
			Assert.Equal("French", Saved().language);
			Assert.True(Drawn("Langue"));

			CultureInfo system = CultureInfo.CurrentUICulture;
			try
			{
				foreach (var pick in new[] { Tuple.Create("en-US", "EnglishUS"), Tuple.Create("de-DE", "EnglishUK") })
				{
					// English follows the system UI culture: en-US gives EnglishUS and de-DE gives
					// EnglishUK.
					CultureInfo.CurrentUICulture = new CultureInfo(pick.Item1);
					Game.Press("%LANGUAGE%");
					Game.Press("%LANG_ENGLISH%", 120);
					Assert.Equal(pick.Item2, LocalisationManager.currentLanguage);
					Assert.Equal(pick.Item2, Saved().language);
					Assert.True(Drawn("Language"));
				}
			}
			finally
			{
				// The culture is restored even when an assertion fails, so later tests see the
				// system culture.
				CultureInfo.CurrentUICulture = system;
			}
		}

		[Fact]
		public void EachTutorialTopicOpensItsPageAndContinueReturns()
		{
			OpenOptions();
			Game.Press("%TUTORIALS%");
			string[][] topics =
			{
				new[] { "%TUTORIALS_GAME_PLAY%", "%TUTORIAL_SCORE1%" }, new[] { "%TUTORIALS_QUEST%", "%TUTORIAL_QUEST%" },
				new[] { "%TUTORIALS_PUZZLE%", "%TUTORIAL_PUZZLE%" }, new[] { "[MAGNET] %TUTORIALS_MAGNETS%", "%TUTORIAL_MAGNETS1%" },
				new[] { "[SHOCKWAVE] %TUTORIALS_BOMBS%", "%TUTORIAL_BOMB1%" }, new[] { "[EXCHANGER] %TUTORIALS_STONE%", "%TUTORIAL_STONE%" },
				new[] { "[HALLMARK] %TUTORIALS_HALLMARK%", "%TUTORIAL_HALLMARK%" },
			};
			foreach (string[] topic in topics)
			{
				// For a key with a bracketed prefix, the prefix is kept and the key translated,
				// joined by a space; a plain key is passed as it is, since Button translates it.
				string button = topic[0].Contains(' ') ? topic[0].Split(' ')[0] + " " + LocalisationManager.Translate(topic[0].Split(' ')[1]) : topic[0];
				Game.Press(button);
				// The first drawn text not starting with $ is taken as the page's first line;
				// splitting on quotes gives the text inside the first pair.
				string firstLine = DrawLog.Entries.First(e => e.StartsWith("text \"") && !e.StartsWith("text \"$")).Split('"')[1];
				// The translated page text must begin with that drawn line.
				Assert.StartsWith(firstLine, LocalisationManager.Translate(topic[1]));
				Assert.Contains(DrawLog.Entries, e => e.StartsWith("image TutorialFrame"));
				Game.Press("%CONTINUE%");
				Assert.True(Game.Button(button).visible);
			}
		}

		[Fact]
		public void ACreditsGameRunsEveryPageAndReturnsToTheOptions()
		{
			OpenOptions();
			Game.Press("%CREDITS%", 120);
			bool[] pagesShown = new bool[GameGrid.creditsStrings.Length];
			// Runs until the credits GameScene ends or 20000 iterations pass; each iteration marks
			// every page whose first string was drawn.
			for (int frame = 0; frame < 20000 && Game.Scene<GameScene>() != null; frame++)
			{
				GameScene scene = Game.Scene<GameScene>();
				for (int page = 0; page < pagesShown.Length; page++)
				{
					pagesShown[page] |= Drawn(GameGrid.creditsStrings[page][0]);
				}
				// A frame is run here only when no tap happened: the game is not playing, blocks
				// are falling, or TapTopBlock found nothing. A tap runs its own frames.
				if (scene.State != GameScene.FlowState.Playing || scene.grid.anyFalling || !TapTopBlock(scene))
				{
					Game.Frames(1);
				}
			}
			Game.Frames(120);
			Assert.All(pagesShown, Assert.True);
			Assert.NotNull(Game.Scene<MenuScene>());
			Assert.True(Game.Button("%CREDITS%").visible);
		}

		/// <summary>Taps the highest metal block on screen, or drags the view down when none is.</summary>
		static bool TapTopBlock(GameScene scene)
		{
			// Scans rows from the top down and each row from the left, so the first metal cell
			// found is the highest, leftmost one.
			for (int y = GameGrid.gridHeight - 1; y >= 0; y--)
			{
				for (int x = 0; x < GameGrid.gridWidth; x++)
				{
					GameGrid.CellType type = scene.grid.cells[x, y].type;
					// Only types from Bronze through Gold in enum order count as metal.
					if (type < GameGrid.CellType.Bronze || type > GameGrid.CellType.Gold) continue;
					Vector2 at = Camera.GetActiveCamera().Project(scene.grid.GetWorldSpaceCellPos(x, y)).Xy;
					// Cells projected above y 40 or below y 940 are skipped.
					if (at.Y < 40 || at.Y > 940) continue;
					Game.Tap(at);
					return true;
				}
			}
			for (int i = 0; i <= 10; i++)
			{
				// Drags the finger upward from y 800 to 200 in 60-pixel steps, one frame each.
				TouchManager.SetFinger(0, new Vector2(272, 800 - 60 * i));
				Game.Frames(1);
			}
			TouchManager.ReleaseFinger(0);
			return false;
		}

		[Fact]
		public void ResetDataNoKeepsAllYesClearsProgressButKeepsLanguageAndPurchases()
		{
			OpenOptions();
			GameState.Current.language = "EnglishUK";
			GameState.Current.questUnlocked = true;
			GameState.Current.scoreAttackHiscores[0] = new GameData.HiscoreData(999999, "ZED");
			GameState.Current.GetStage(0).primaryObjectiveCleared = true;
			GameState.Current.shownScoreAttackTutorial = true;
			// The seeded state is saved first, so the No answer can be checked against the file.
			GameState.SaveGameData();

			Game.Press("%MENU_RESET_DATA%");
			Game.Press("%DATA_CLEAR_NO%");
			Assert.Equal("ZED", Saved().scoreAttackHiscores[0].name);
			Assert.True(Saved().GetStage(0).primaryObjectiveCleared);

			Game.Press("%MENU_RESET_DATA%");
			Game.Press("%DATA_CLEAR_YES%");
			foreach (GameData data in new[] { GameState.Current, Saved() })
			{
				// Checked both in memory and in the reloaded file: the top hiscore name is back to
				// a new GameData's default.
				Assert.Equal(new GameData().scoreAttackHiscores[0].name, data.scoreAttackHiscores[0].name);
				Assert.False(data.GetStage(0).primaryObjectiveCleared);
				Assert.False(data.shownScoreAttackTutorial);
				// Language and questUnlocked survive the reset; puzzleUnlocked was never set here,
				// so it stays false.
				Assert.Equal("EnglishUK", data.language);
				Assert.True(data.questUnlocked);
				Assert.False(data.puzzleUnlocked);
			}
			Assert.True(Game.Button("%MENU_RESET_DATA%").visible);
		}
	}
}
