/*
 * Loads the game's shared textures, fonts, shaders and sounds and keeps them in public fields for
 * the rest of the program to read. The work happens in HandleSteppedLoad, an iterator override.
 * Nearly every asset is followed by a yield return 0, so enumeration pauses after each load. The
 * yielded value carries no data; it only marks where the loader can be resumed. The three
 * title-font properties choose between the basic and Japanese fonts each time they are read. The
 * font icons are attached to both title fonts after the icon sheet loads, and the icon page
 * indices are read back only after that.
 */
using System.IO;
using System.Collections.Generic;
using PSSCommon;

namespace Ingots
{
	/// <summary>
	/// Holds shared assets as plain public fields. Each field is null, or -1 for the page indices,
	/// until the step in HandleSteppedLoad that sets it has run, so a reader must not touch a field
	/// before the loader has passed it.
	/// </summary>
	public class CommonAssets : AssetSet
	{
		/// <summary>
		/// Fixed at 15 slots. The loader fills slot i only when the numbered file for i exists, so
		/// any slot can stay null and callers must check before drawing it.
		/// </summary>
		public HSTexture[] QuestTutorials = new HSTexture[15];
		
		/// <summary>
		/// Loaded in the first step of HandleSteppedLoad, so it is the earliest asset available.
		/// </summary>
		public HSTexture Coins;
		public HSTexture Logo;
		public HSTexture DissolveTexture;
		public HSTexture BlackTexture;
		
		public HSTexture StarburstRadialYellow;
		public HSTexture StarburstLinearWhite;
		public HSTexture StarburstLinearYellow;

		public HSTexture ButtonTexture;
		public HSTexture ButtonPushedTexture;
		public HSTexture ButtonGlowTexture;
		
		public HSTexture StageButtonTexture;
		public HSTexture StageButtonPushedTexture;
		public HSTexture StageButtonDisabledTexture;
		public HSTexture StageButtonClearedTexture;
		public HSTexture StageButtonGlowTexture;

		/// <summary>
		/// The quest screen textures load in one run of steps, from QuestBackground to
		/// QuestStageButtonGlowTexture.
		/// </summary>
		public HSTexture QuestBackground;
		public HSTexture QuestUnlockStandard;
		public HSTexture QuestUnlockTall;
		public HSTexture QuestUnlockKnox;
		public HSTexture QuestStageButtonTexture;
		public HSTexture QuestStageButtonPushedTexture;
		public HSTexture QuestStageButtonDisabledTexture;
		public HSTexture QuestStageButtonClearedTexture;
		public HSTexture QuestStageButtonGlowTexture;

		public HSTexture BonusStageButtonTexture;
		public HSTexture BonusStageButtonPushedTexture;
		public HSTexture BonusStageButtonDisabledTexture;
		public HSTexture BonusStageButtonClearedTexture;
		public HSTexture BonusStageButtonGlowTexture;
		
		public HSTexture KeyboardButtonTexture;
		public HSTexture KeyboardButtonDisabledTexture;
		public HSTexture KeyboardButtonGlowTexture;

		public HSTexture TrackbarUnlitTexture;
		public HSTexture TrackbarLitTexture;

		public HSTexture QuestBackButtonTexture;
		public HSTexture QuestBackButtonGlowTexture;
		/// <summary>
		/// BackButtonIcon loads next to the pause and play textures, not with the quest back
		/// button.
		/// </summary>
		public HSTexture BackButtonIcon;

		public HSTexture NewStageIndicator;
		public HSTexture NewPuzzleStageIndicator;
		
		public HSTexture OptionsIconTexture;
		
		public HSTexture CoinCascadeTexture;
		public HSTexture CascadeBarTexture;
		
		public HSTexture PrizeBomb;
		public HSTexture PrizePhilosophersStone;
		public HSTexture PrizeGravityLeft;
		public HSTexture PrizeGravityRight;
		
		public HSTexture TutorialFrame;
		public HSTexture TutorialGameplay1;
		public HSTexture TutorialGameplay2;
		public HSTexture TutorialGameplay3;
		/// <summary>
		/// QuestTutorialIntro loads right after the numbered QuestTutorials images, from the same
		/// folder.
		/// </summary>
		public HSTexture QuestTutorialIntro;
		public HSTexture EndSequenceBackground;
		
		public HSTexture PauseIcon;
		public HSTexture PlayButtonTexture;
		public HSTexture PlayButtonGlowTexture;

		public HSTexture RingGlowTexture;
		public HSTexture GravityArc;

		public HSTexture StartArrow;
		public HSTexture StartBG;
		
		/// Fonts
		public SimpleFont TitleFontBasic;
		/// <summary>
		/// Each font field below is read through the language-switching properties TitleFont,
		/// HugeTitleFont and UnadornedTitleFont.
		/// </summary>
		public SimpleFont HugeTitleFontBasic;
		public SimpleFont UnadornedTitleFontBasic;
		public SimpleFont TitleFontJP;
		public SimpleFont HugeTitleFontJP;
		public SimpleFont UnadornedTitleFontJP;
		
		/// Shaders
		public Shader TileShader;
		public Shader ExplodingTileShader;
		public Shader HallmarkShader;
		public Shader ExplodingHallmarkShader;
		
		public Shader ButtonShader;
		public Shader ButtonGlowShader;

		/// Sounds
		public SoundEffect BlockLand;
		/// <summary>
		/// GravityPowerup and the other AudioSample fields are loaded with AudioSample.LoadFromWAV.
		/// The SoundEffect fields are built with the SoundEffect constructor.
		/// </summary>
		public AudioSample GravityPowerup;

		public AudioSample PhilosophersStonePowerup;
		
		/// <summary>
		/// The array is sized from a const declared just below. This is legal because consts are
		/// compile-time values, so CoinDropLow gets 9 slots, matching the loader loop.
		/// </summary>
		public AudioSample[] CoinDropLow = new AudioSample[numCoinDropLowSamples];
		public const int numCoinDropLowSamples = 9;

		/// <summary>
		/// Sized from the const below, so CoinDropHigh gets 11 slots, one per numbered CoinDropHigh
		/// file the loader reads.
		/// </summary>
		public AudioSample[] CoinDropHigh = new AudioSample[numCoinDropHighSamples];
		public const int numCoinDropHighSamples = 11;

		public AudioSample BlockExplode1;
		public AudioSample BlockExplode2;
		public AudioSample BlockExplode3;
		public AudioSample BlockExplode4;
		public AudioSample BlockExplode5;
		/// <summary>
		/// The field stays null until the loader allocates five entries. Each entry is capped at
		/// one playing instance.
		/// </summary>
		public SoundEffect[] BlockFormed;
		
		public AudioSample CoinDropLoopBase;
		public AudioSample CoinGlitterAmbient;

		public AudioSample AchievedHiscore;
		public AudioSample TargetAchieved;
		
		public AudioSample PressStart;
		public AudioSample MenuTap;

		public AudioSample TapColour1;
		public AudioSample TapColour2;
		public AudioSample TapColour3;

		public SoundEffect FE_Goldbar_buttonpress;
		public SoundEffect FE_Highscores_in;

		public SoundEffect FE_Highscores_out;
		public SoundEffect FE_Ingotslogo_onVaultLocks_in;

		public SoundEffect FE_LargeGreyMetalbox_in;
		public SoundEffect FE_LargeGreyMetalBox_out;
		public SoundEffect FE_QuestLogo_in;

		public SoundEffect FE_threegoldbars_in;
		public SoundEffect FE_VaultLocksLogo_out;

		public SoundEffect FE_Vaultsystem_locks_in;
		/// <summary>
		/// FountainSound loads after both coin-drop loops, so it becomes available later than the
		/// other AudioSamples.
		/// </summary>
		public AudioSample FountainSound;

		/// <summary>
		/// Shockwave_LastTileFall, SpecialBlockLand and SpecialBlockActivate load in separate steps
		/// near the end of the loader.
		/// </summary>
		public SoundEffect Shockwave_LastTileFall, SpecialBlockLand, SpecialBlockActivate;
		/// <summary>
		/// Allocated by the loader with three entries. From their file names, indices 0 and 1 are
		/// the "splitfew" variants and index 2 is "splitmany".
		/// </summary>
		public SoundEffect[] Shockwave_Split;
		public SoundEffect Shockwave_Start;
		public SoundEffect BlockLandSideways, BlockSlideSideways;
		
		/// <summary>
		/// Picks the font again on every read. Only the exact string "Japanese" selects
		/// TitleFontJP; any other value, including null, gives TitleFontBasic. Before the font
		/// steps of the loader have run, either branch returns null.
		/// </summary>
		public SimpleFont TitleFont
		{
			get
			{
				if (LocalisationManager.currentLanguage == "Japanese")
					return TitleFontJP;
				return TitleFontBasic;
			}
		}
		
		/// <summary>
		/// Same choice as TitleFont. The Japanese huge font has its spacing widened by 4 during
		/// loading, so switching language changes the layout as well as the glyphs.
		/// </summary>
		public SimpleFont HugeTitleFont
		{
			get
			{
				if (LocalisationManager.currentLanguage == "Japanese")
					return HugeTitleFontJP;
				return HugeTitleFontBasic;
			}
		}
		
		/// <summary>
		/// Same language test as the other two properties, here for the unadorned fonts. No icons
		/// are added to these fonts, so the icon names work only through TitleFont.
		/// </summary>
		public SimpleFont UnadornedTitleFont
		{
			get
			{
				if (LocalisationManager.currentLanguage == "Japanese")
					return UnadornedTitleFontJP;
				return UnadornedTitleFontBasic;
			}
		}
		
		/// <summary>
		/// Both start at -1 and are set only after the loader has attached the icons to both title
		/// fonts. A value of -1 therefore means that step has not run yet.
		/// </summary>
		public int TitleFontIconsPage = -1;
		public int TitleFontIconsPageJP = -1;
		
		/// <summary>
		/// Runs as an iterator, so nothing loads until a caller enumerates it. Each MoveNext runs
		/// up to the next yield, usually one asset. The order matters: the icon sheet must load
		/// before the AddIcon loop, and both title fonts must load before it too. The page indices
		/// are read only after the loop.
		/// </summary>
		protected override IEnumerable<int> HandleSteppedLoad()
		{
			// Every texture in this method is loaded with PixelFormat.None. Some paths, like this
			// one, have no .png extension and others do; the call receives each path exactly as
			// written.
			Coins = HSTexture.LoadFromPNG("/Application/Assets/Textures/Coins", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			CoinCascadeTexture = HSTexture.LoadFromPNG("/Application/Assets/Textures/CoinCascade", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			CascadeBarTexture = HSTexture.LoadFromPNG("/Application/Assets/Textures/CascadeBar", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			PrizeBomb = HSTexture.LoadFromPNG("/Application/Assets/Textures/PrizeBomb", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			PrizePhilosophersStone = HSTexture.LoadFromPNG("/Application/Assets/Textures/PrizePhilosophersStone", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			PrizeGravityLeft = HSTexture.LoadFromPNG("/Application/Assets/Textures/PrizeGravityLeft", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			PrizeGravityRight = HSTexture.LoadFromPNG("/Application/Assets/Textures/PrizeGravityRight", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			DissolveTexture = HSTexture.LoadFromPNG("/Application/Assets/Textures/DissolveTexture", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			BlackTexture = HSTexture.LoadFromPNG("/Application/Assets/Textures/Black", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			// The UI textures in the following steps all come from /Application/Assets/UI.
			Logo = HSTexture.LoadFromPNG("/Application/Assets/UI/Logo.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			StarburstRadialYellow = HSTexture.LoadFromPNG("/Application/Assets/UI/RadialYellow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			StarburstLinearYellow = HSTexture.LoadFromPNG("/Application/Assets/UI/LinearYellow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			StarburstLinearWhite = HSTexture.LoadFromPNG("/Application/Assets/UI/Starburst.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			ButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/Button.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			ButtonPushedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/ButtonPushed.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			ButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/ButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			StageButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/StageButton.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			StageButtonPushedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/StageButtonPushed.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			StageButtonDisabledTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/StageButtonDisabled.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			StageButtonClearedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/StageButtonCleared.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			StageButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/StageButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			OptionsIconTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/OptionsIcon.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			QuestBackground = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestBackground.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestUnlockStandard = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestUnlockStandard.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestUnlockTall = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestUnlockTall.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestUnlockKnox = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestUnlockKnox.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			QuestStageButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestStageButton.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestStageButtonPushedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestStageButtonPushed.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestStageButtonDisabledTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestStageButtonDisabled.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestStageButtonClearedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestStageButtonCleared.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestStageButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestStageButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			BonusStageButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/BonusStageButton.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			BonusStageButtonPushedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/BonusStageButtonPushed.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			BonusStageButtonDisabledTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/BonusStageButtonDisabled.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			BonusStageButtonClearedTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/BonusStageButtonCleared.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			BonusStageButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/BonusStageButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			NewStageIndicator = HSTexture.LoadFromPNG("/Application/Assets/UI/NewStageIndicator.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			NewPuzzleStageIndicator = HSTexture.LoadFromPNG("/Application/Assets/UI/NewPuzzleStageIndicator.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			TrackbarUnlitTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/TrackbarUnlit.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			TrackbarLitTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/TrackbarLit.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			QuestBackButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestBackButton.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			QuestBackButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/QuestBackButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			KeyboardButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/KeyboardButton.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			KeyboardButtonDisabledTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/KeyboardButtonDisabled.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			KeyboardButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/KeyboardButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			PauseIcon = HSTexture.LoadFromPNG("/Application/Assets/UI/PauseIcon.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			PlayButtonTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/PlayButton.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			PlayButtonGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/UI/PlayButtonGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			BackButtonIcon = HSTexture.LoadFromPNG("/Application/Assets/UI/BackButtonIcon.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			RingGlowTexture = HSTexture.LoadFromPNG("/Application/Assets/Textures/RingGlow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			GravityArc = HSTexture.LoadFromPNG("/Application/Assets/Textures/GravityArc.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			StartArrow = HSTexture.LoadFromPNG("/Application/Assets/UI/StartArrow.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			StartBG = HSTexture.LoadFromPNG("/Application/Assets/UI/StartBG.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			TitleFontBasic = SimpleFont.Load("/Application/Assets/Fonts/TitleFont", true);
			yield return 0;
			HugeTitleFontBasic = SimpleFont.Load("/Application/Assets/Fonts/HugeTitleFont", true);
			yield return 0;
			UnadornedTitleFontBasic = SimpleFont.Load("/Application/Assets/Fonts/UnadornedTitleFont", true);
			yield return 0;
			
			TitleFontJP = SimpleFont.Load("/Application/Assets/Fonts/TitleFontJP", true);
			yield return 0;
			HugeTitleFontJP = SimpleFont.Load("/Application/Assets/Fonts/HugeTitleFontJP", true);
			// Only the huge Japanese font gets extra spacing. It is applied in the same step as
			// its load, so the font is never visible without it.
			HugeTitleFontJP.IncreaseSpacing(4);
			yield return 0;
			UnadornedTitleFontJP = SimpleFont.Load("/Application/Assets/Fonts/UnadornedTitleFontJP", true);
			yield return 0;

			// The icon sheet is kept only in a local. After the loop below, the fonts reach it
			// through AddIcon and GetPageIndex. It must stay loaded before the loop, which needs
			// both title fonts, both loaded above.
			var icons = HSTexture.LoadFromPNG("/Application/Assets/Fonts/TitleFontIcons1", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			
			// Load quest tutorials
			for (int i = 0; i < QuestTutorials.Length; i++)
			{
				// The "d4" format pads the index to four digits. For example, i = 7 gives
				// "/Application/Assets/QuestTutorials/0007.png", and i = 14 gives ".../0014.png".
				string tutorialName = "/Application/Assets/QuestTutorials/" + i.ToString("d4") + ".png";
				
				// A missing file is skipped without a yield, so only tutorials that actually load
				// take a step. If no tutorial files exist, the whole loop finishes inside a single
				// step.
				if (!File.Exists(tutorialName))
					continue;
				
				QuestTutorials[i] = HSTexture.LoadFromPNG(tutorialName, Sce.PlayStation.Core.Graphics.PixelFormat.None);
				yield return 0;
			}

			QuestTutorialIntro = HSTexture.LoadFromPNG("/Application/Assets/QuestTutorials/KnoxVault.png", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			// One spacing value is shared by all eleven icons on both fonts.
			int charSpacing = 5;
			// Pass 0 adds the icons to TitleFontBasic and pass 1 to TitleFontJP, so both fonts
			// understand the same icon names from the same sheet.
			for (int f = 0; f < 2; f++)
			{
				SimpleFont font = (f == 0) ? TitleFontBasic : TitleFontJP;
				
				// The icons sit on a 32-unit grid in the sheet. The first row has BRONZE, SILVER,
				// GOLD and IMMOVABLE at 0, 32, 64 and 96, then TICK, CROSS and BULLET at 128, 160
				// and 192. The second row, at 32, holds HALLMARK, EXCHANGER, SHOCKWAVE and MAGNET.
				font.AddIcon(icons, "BRONZE", 0, 0, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "SILVER", 32, 0, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "GOLD", 64, 0, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "IMMOVABLE", 96, 0, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "HALLMARK", 0, 32, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "EXCHANGER", 32, 32, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "SHOCKWAVE", 64, 32, 32, 32, 0, charSpacing, 32);
				// MAGNET is the only icon with 64 where the others have 32, in both the width-like
				// argument and the last argument. Starting at 96 on the second row, it spans to
				// 160 there.
				font.AddIcon(icons, "MAGNET", 96, 32, 64, 32, 0, charSpacing, 64);
				font.AddIcon(icons, "TICK", 128, 0, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "CROSS", 160, 0, 32, 32, 0, charSpacing, 32);
				font.AddIcon(icons, "BULLET", 192, 0, 32, 32, 0, charSpacing, 32);
			}

			// This runs right after the loop with no yield in between, so the indices are ready as
			// soon as the icons are. Each font is asked separately because each may hold the sheet
			// under its own page number.
			TitleFontIconsPage = TitleFontBasic.GetPageIndex(icons);
			TitleFontIconsPageJP = TitleFontJP.GetPageIndex(icons);
			
			TutorialFrame = HSTexture.LoadFromPNG("/Application/Assets/UI/TutorialFrame", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			TutorialGameplay1 = HSTexture.LoadFromPNG("/Application/Assets/UI/TutorialGameplay1", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			TutorialGameplay2 = HSTexture.LoadFromPNG("/Application/Assets/UI/TutorialGameplay2", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;
			TutorialGameplay3 = HSTexture.LoadFromPNG("/Application/Assets/UI/TutorialGameplay3", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			EndSequenceBackground = HSTexture.LoadFromPNG("/Application/Assets/UI/EndSequenceBackground", Sce.PlayStation.Core.Graphics.PixelFormat.None);
			yield return 0;

			// Shader loading moves to relative paths under Shaders, unlike the absolute asset
			// paths used elsewhere in this method.
			TileShader = Shader.LoadFromFile("Shaders/TileShader");
			yield return 0;
			ExplodingTileShader = Shader.LoadFromFile("Shaders/ExplodingTileShader");
			yield return 0;
			
			HallmarkShader = Shader.LoadFromFile("Shaders/HallmarkShader");
			yield return 0;
			ExplodingHallmarkShader = Shader.LoadFromFile("Shaders/ExplodingHallmarkShader");
			yield return 0;
			
			ButtonShader = Shader.LoadFromFile("Shaders/ButtonShader");
			yield return 0;
			// No yield follows here, so this shader and BlockLand load in the same step.
			ButtonGlowShader = Shader.LoadFromFile("Shaders/ButtonGlowShader");
			
			// This effect, like BlockLandSideways and BlockSlideSideways, passes true as its last
			// argument and uses a path without a .wav extension. The other SoundEffects pass false
			// with .wav paths.
			BlockLand = new SoundEffect("/Application/Assets/Audio/blockland", 0.5f, 0.95f, 1.05f, true);
			yield return 0;
			GravityPowerup = AudioSample.LoadFromWAV("/Application/Assets/Audio/GravityPowerup.wav");
			yield return 0;
			PhilosophersStonePowerup = AudioSample.LoadFromWAV("/Application/Assets/Audio/PhilosophersStonePowerup.wav");
			yield return 0;
			
			CoinDropLoopBase = AudioSample.LoadFromWAV("/Application/Assets/Audio/CoinDropLoopBase.wav");
			yield return 0;
			
			CoinGlitterAmbient = AudioSample.LoadFromWAV("/Application/Assets/Audio/CoinGlitterAmbient.wav");
			yield return 0;
			
			BlockExplode1 = AudioSample.LoadFromWAV("/Application/Assets/Audio/BlockExplode1.wav");
			yield return 0;
			BlockExplode2 = AudioSample.LoadFromWAV("/Application/Assets/Audio/BlockExplode2.wav");
			yield return 0;
			BlockExplode3 = AudioSample.LoadFromWAV("/Application/Assets/Audio/BlockExplode3.wav");
			yield return 0;
			BlockExplode4 = AudioSample.LoadFromWAV("/Application/Assets/Audio/BlockExplode4.wav");
			yield return 0;
			BlockExplode5 = AudioSample.LoadFromWAV("/Application/Assets/Audio/BlockExplode5.wav");
			yield return 0;

			// Index i loads the file numbered i + 2. For example, BlockFormed[0] is blockformed_2
			// and BlockFormed[4] is blockformed_6. Each entry gets maxInstances = 1 before its
			// step ends.
			BlockFormed = new SoundEffect[5];
			BlockFormed[0] = new SoundEffect("/Application/Assets/Audio/blockformed_2.wav", 1.0f, 0.95f, 1.05f, false);
			BlockFormed[0].maxInstances = 1;
			yield return 0;
			BlockFormed[1] = new SoundEffect("/Application/Assets/Audio/blockformed_3.wav", 1.0f, 0.95f, 1.05f, false);
			BlockFormed[1].maxInstances = 1;
			yield return 0;
			BlockFormed[2] = new SoundEffect("/Application/Assets/Audio/blockformed_4.wav", 1.0f, 0.95f, 1.05f, false);
			BlockFormed[2].maxInstances = 1;
			yield return 0;
			BlockFormed[3] = new SoundEffect("/Application/Assets/Audio/blockformed_5.wav", 1.0f, 0.95f, 1.05f, false);
			BlockFormed[3].maxInstances = 1;
			yield return 0;
			BlockFormed[4] = new SoundEffect("/Application/Assets/Audio/blockformed_6.wav", 1.0f, 0.95f, 1.05f, false);
			BlockFormed[4].maxInstances = 1;
			yield return 0;

			AchievedHiscore = AudioSample.LoadFromWAV("/Application/Assets/Audio/HiscoreAchieved.wav");
			yield return 0;
			TargetAchieved = AudioSample.LoadFromWAV("/Application/Assets/Audio/TargetAchieved.wav");
			yield return 0;

			PressStart = AudioSample.LoadFromWAV("/Application/Assets/Audio/PressStartSound.wav");
			yield return 0;
			
			TapColour1 = AudioSample.LoadFromWAV("/Application/Assets/Audio/TapColour1.wav");
			yield return 0;
			TapColour2 = AudioSample.LoadFromWAV("/Application/Assets/Audio/TapColour2.wav");
			yield return 0;
			TapColour3 = AudioSample.LoadFromWAV("/Application/Assets/Audio/TapColour3.wav");
			yield return 0;
			// MenuTap is not loaded separately; it points to the same AudioSample object as
			// TapColour3. The following yield only adds a pause, since nothing loads in that step.
			MenuTap = TapColour3;
			yield return 0;

			// The front-end effects use fixed 1f for their third and fourth arguments, while
			// BlockLand and BlockFormed use 0.95f and 1.05f there. The volume-like first argument
			// ranges from 0.2f to 1f.
			FE_Goldbar_buttonpress = new SoundEffect("/Application/Assets/Audio/FE_Goldbar_buttonpress.wav", 0.5f, 1f, 1f, false);
			yield return 0;
			FE_Highscores_in = new SoundEffect("/Application/Assets/Audio/FE_Highscores_in.wav", 0.2f, 1f, 1f, false);
			yield return 0;
			FE_Highscores_out = new SoundEffect("/Application/Assets/Audio/FE_Highscores_out.wav", 0.2f, 1f, 1f, false);
			yield return 0;
			FE_Ingotslogo_onVaultLocks_in = new SoundEffect("/Application/Assets/Audio/FE_Ingotslogo_onVaultLocks_in.wav", 1f, 1f, 1f, false);
			yield return 0;
			FE_LargeGreyMetalbox_in = new SoundEffect("/Application/Assets/Audio/FE_LargeGreyMetalbox_in.wav", 0.2f, 1f, 1f, false);
			yield return 0;
			FE_LargeGreyMetalBox_out = new SoundEffect("/Application/Assets/Audio/FE_LargeGreyMetalBox_out.wav", 0.2f, 1f, 1f, false);
			yield return 0;
			FE_QuestLogo_in = new SoundEffect("/Application/Assets/Audio/FE_QuestLogo_in.wav", 0.5f, 1f, 1f, false);
			yield return 0;
			FE_threegoldbars_in = new SoundEffect("/Application/Assets/Audio/FE_threegoldbars_in.wav", 0.5f, 1f, 1f, false);
			yield return 0;
			FE_VaultLocksLogo_out = new SoundEffect("/Application/Assets/Audio/FE_VaultLocksLogo_out.wav", 0.5f, 1f, 1f, false);
			yield return 0;
			FE_Vaultsystem_locks_in = new SoundEffect("/Application/Assets/Audio/FE_Vaultsystem_locks_in.wav", 0.5f, 1f, 1f, false);
			yield return 0;
			
			// File numbers are one-based while array indices are zero-based. For example, i = 0
			// loads CoinDropLow1.wav and i = 8 loads CoinDropLow9.wav, filling all 9 slots.
			for (int i = 0; i < numCoinDropLowSamples; i++)
			{
				CoinDropLow[i] = AudioSample.LoadFromWAV("/Application/Assets/Audio/CoinDropLow" + (i + 1) + ".wav");
				yield return 0;
			}
				
			// Same one-based naming as the low set: i = 0 loads CoinDropHigh1.wav and i = 10 loads
			// CoinDropHigh11.wav, one step per file.
			for (int i = 0; i < numCoinDropHighSamples; i++)
			{
				CoinDropHigh[i] = AudioSample.LoadFromWAV("/Application/Assets/Audio/CoinDropHigh" + (i + 1) + ".wav");
				yield return 0;
			}
			
			FountainSound = AudioSample.LoadFromWAV("/Application/Assets/Audio/Fountain.wav");
			yield return 0;

			Shockwave_LastTileFall = new SoundEffect("/Application/Assets/Audio/shockwave_lasttilefalldown.wav", 1f, 1f, 1f, false);
			yield return 0;

			// The array is allocated in the same step as its first entry. A reader between steps
			// could see it only partly filled, with nulls in slots 1 and 2.
			Shockwave_Split = new SoundEffect[3];
			Shockwave_Split[0] = new SoundEffect("/Application/Assets/Audio/shockwave_splitfew1.wav", 1f, 1f, 1f, false);
			yield return 0;
			Shockwave_Split[1] = new SoundEffect("/Application/Assets/Audio/shockwave_splitfew2.wav", 1f, 1f, 1f, false);
			yield return 0;
			Shockwave_Split[2] = new SoundEffect("/Application/Assets/Audio/shockwave_splitmany.wav", 1f, 1f, 1f, false);
			yield return 0;
			
			Shockwave_Start = new SoundEffect("/Application/Assets/Audio/shockwave_start.wav", 1f, 1f, 1f, false);
			yield return 0;
			
			// The two special-block effects share the 0.5f first argument, half that of the
			// shockwave effects above.
			SpecialBlockLand = new SoundEffect("/Application/Assets/Audio/special_blockland.wav", 0.5f, 1f, 1f, false);
			yield return 0;
			SpecialBlockActivate = new SoundEffect("/Application/Assets/Audio/special_blockactivate.wav", 0.5f, 1f, 1f, false);
			yield return 0;

			// The last two steps load the sideways block sounds. When the final yield resumes, the
			// iterator ends and every field in this class has been assigned.
			BlockLandSideways = new SoundEffect("/Application/Assets/Audio/side_slide_hit", 1f, 1f, 1f, true);
			yield return 0;
			BlockSlideSideways = new SoundEffect("/Application/Assets/Audio/slideblock", 1f, 1f, 1f, true);
			yield return 0;
		}
	}
}
