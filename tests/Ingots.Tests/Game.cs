using System;
using System.IO;
using System.Linq;
using PSSCommon;
using Sce.PlayStation.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ingots.Tests
{
	/// <summary>
	/// The program's start-up steps (AppMain.Main up to its endless loop), and a finger and frames
	/// to drive it with, through the device stand-in.
	/// </summary>
	public static class Game
	{
		public const string SavePath = "/Documents/Ingots.gamedata";
		static bool loaded;

		public static void Load()
		{
			if (loaded) return;
			loaded = true;
			HSSystem.Init(false);
			foreach (string language in new[] { "EnglishUK", "EnglishUS", "French", "Italian", "Spanish", "German", "Japanese" })
			{
				LocalisationManager.AddAllowedLanguage(language);
			}
			Assets.Boot = new BootAssets();
			Assets.Boot.Load();
			Shaders.LoadOtherShaders(null);
			Assets.Common = new CommonAssets();
			Assets.Common.Load(null);
			Assets.LoadVaultAssets(2);
			Assets.LoadGemAssets(1);
			LocalisationManager.LoadTextDB("/Application/Assets/Localisation/IngotsTextDB.csv");
			Renderer.lockTo30FPS = true;
		}

		/// <summary>Starts as on a new device: no save files, so the defaults.</summary>
		public static void FreshStart()
		{
			Load();
			File.Delete(SavePath + "1");
			File.Delete(SavePath + "2");
			LocalisationManager.currentLanguage = "EnglishUK";
			GameState.LoadGameData();
			GameState.ApplyGameData();
		}

		/// <summary>A fresh start straight into a menu scene, with its intro animations played.</summary>
		public static MenuScene StartMenu(MenuScene.MenuState state)
		{
			FreshStart();
			HSScene.SetActiveScene(new MenuScene(state));
			Frames(90);
			return (MenuScene)HSScene.GetActiveScene();
		}

		/// <summary>The boot splash, as AppMain starts it, until it hands over to the menu; returns its seconds.</summary>
		public static double Boot()
		{
			HSScene.SetActiveScene(new BootSequenceScene());
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while (Scene<MenuScene>() == null && clock.Elapsed.TotalSeconds < 10)
			{
				Frames(1);
				System.Threading.Thread.Sleep(5);
			}
			return clock.Elapsed.TotalSeconds;
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++) HSSystem.RunFrame();
		}

		public static void Tap(Vector2 at)
		{
			TouchManager.SetFinger(0, at);
			Frames(2);
			TouchManager.ReleaseFinger(0);
			Frames(2);
		}

		/// <summary>The visible button of the active scene showing this text (a text key, translated).</summary>
		public static UIButton Button(string text)
		{
			return HSScene.GetActiveScene().World.AllEntities.OfType<UIButton>()
				.First(b => b.visible && LocalisationManager.Translate(b.text) == LocalisationManager.Translate(text));
		}

		/// <summary>Taps a button, then lets its animations and the next screen settle.</summary>
		public static void Press(string text, int settleFrames = 90)
		{
			Tap(Button(text).centrePos);
			Frames(settleFrames);
		}

		public static T Scene<T>() where T : HSScene
		{
			return HSScene.GetActiveScene() as T;
		}
	}
}
