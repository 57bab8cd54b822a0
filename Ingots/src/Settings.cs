/*
 * Holds game-wide tuning values: stage, hiscore and gem-set counts, camera distance and field of
 * view, starting scroll offsets and a tap radius.
 */
using System.Xml.Serialization;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Audio;

using PSSCommon;

namespace Ingots
{
	public class Settings
	{
		public const int NumStoryStages = 50;
		public const int NumPuzzleStages = 30;
		public const int NumHiscores = 10;
		public const int NumGemSets = 9;

		/// <summary>
		/// These camera values are static rather than const, so code can reassign them while the
		/// game runs.
		/// </summary>
		public static float GameCameraDist = 17.3f;
        public static float GameCameraDistForInsaneWidescreenDevices = 19.2f;
		public static float GameCameraFOV = 59.0f;
		public const float MenuCameraDist = 16.0f;

		public const float InitialYScroll = -32.47f;
		public const float InitialYScrollMenu = -25.47f;

		public const float TapRadius = 16.0f;
		
		public static bool OptionsMenuHasNoLogo
		{
			// Only displays 854 pixels tall or less report true.
			get { return DisplayManager.MainDisplayHeight <= 854; }
		}
		
	}
}
