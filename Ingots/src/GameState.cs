/*
 * Keeps one shared save-data object, copies its settings into the audio, display and localisation
 * managers and saves it; LoadGameData must run before the others.
 */
using Sce.PlayStation.Core;
using PSSCommon;

namespace Ingots
{
	public class GameState
	{
		public static GameData Current;
			
		public static void LoadGameData()
		{
			Current = GameData.Load ("/Documents/Ingots.gamedata");
		}
		
		public static void ApplyGameData()
		{
			// Volumes are stored as percentages: 50 gives 0.5f.
			AudioManager.EffectVolume = Current.EffectVolume / 100.0f;
			AudioManager.BGMVolume = Current.MusicVolume / 100.0f;
			if (Current.reverseOrientation) {
				DisplayManager.Orientation = DisplayManager.DeviceOrientation.Landscape_Left;
			} else {
				DisplayManager.Orientation = DisplayManager.DeviceOrientation.Landscape_Right;
			}
			
			// Null or empty keeps the current language.
			if (Current.language != null && Current.language != "") {
				LocalisationManager.currentLanguage = Current.language;
			}
		}
		
		public static void SaveGameData()
		{
			ApplyGameData ();
			Current.Save ("/Documents/Ingots.gamedata");
		}
	}
}
