/*
 * Runs one play session: it builds the world and grid for a stage, steps a per-frame state machine
 * through intro, play, round outro and game over, and draws the 2D overlay of score, banners and
 * objectives. Each layout and its objectives come from stage text parsed by LoadStage or from
 * random generation, and land in a primary and an optional secondary Target. The grid calls back
 * through VerifyCellTap, NotifyCellDestroyed and NotifyCellFall, so scoring and most objective
 * rules live here. Simulate checks the targets every frame and, once a round ends, saves progress,
 * unlocks stages and picks the menu to return to. The constructor must call CreateStage before any
 * frame runs, because later frames read the grid, menus and targets it builds.
 */
using Sce.PlayStation.Core;
using PSSCommon;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ingots {
	/// <summary>
	/// Owns the camera, scroll, score and the two targets of one session. World, FadeOut, IsFading
	/// and QueueNewActiveScene are not declared in this class and come from the base scene.
	/// </summary>
	public class GameScene : SceneWithFading {
		
		/// <summary>
		/// Lengths are in seconds. Entering a timed state sets StateTimer to one of them, and
		/// Simulate then subtracts Time.FrameTime from it each frame.
		/// </summary>
		private const float	IntroLength	= 2.5f;
		private const float	OutroLength	= 2.5f;
		/// <summary>
		/// The underscored lengths are only read through the GameOverLength property, which picks
		/// between them each time it is read.
		/// </summary>
		private const float _GameOverLength	= 2.5f;
		private const float RingOverlayLength = 2.0f;
		private const float _GameOverBonusVaultUnlockLength = 10.0f;
		
		/// <summary>
		/// States run by Simulate. IntroTutorial waits on the tutorial menu, RoundIntro and
		/// RoundOutro are timed, Playing lasts until the round ends, and GameOver waits for taps
		/// and then leaves the scene.
		/// </summary>
		public enum FlowState {
			IntroTutorial,
			RoundIntro,
			Playing,
			GameOver,
			RoundOutro,
		}
		
		/// <summary>
		/// Decides the music, the gem and vault assets, whether rounds chain into each other, which
		/// menu is returned to and which banner text is drawn.
		/// </summary>
		public enum GameType {
			ScoreAttack,
			Story,
			Puzzle,
			Credits,
		}
		
		/// <summary>
		/// Passed to the constructor, and also built for the next stage when a story or puzzle
		/// stage is cleared. A negative StageIndex makes StartNextRound generate every round at
		/// random.
		/// </summary>
		public class GameParameters {
			public int StageIndex;
			public bool variableGravityMode;
			public GameScene.GameType gameType;
		}
		
		/// <summary>
		/// Base of every objective kind. Simulate and the Notify callbacks set achieved and failed,
		/// the stage file sets optional and passive, and Render alone uses displayedState and
		/// stateAnim for its marker animation.
		/// </summary>
		public class Target {
			/// <summary>
			/// A failed flag wins over achieved, so a target that was met and later failed is not
			/// achieved.
			/// </summary>
			public bool IsAchieved() { return achieved && !failed; }
			/// <summary>
			/// Failure-only kinds never get achieved set. The objective checks count them as met
			/// once the grid is empty, and Render shows their tick only at the outro or game over.
			/// </summary>
			public virtual bool IsFailureOnly() { return false; }
			public bool achieved	= false;
			public bool failed	= false;
			public bool optional	= false;
			public bool passive = false;
			public string displayedState = "";
			public float stateAnim = 0;
		}
		
		/// <summary>
		/// Achieved in the Playing checks once currentScore reaches score. The flag is never
		/// cleared, so a later drop in score does not undo it.
		/// </summary>
		public class ScoreTarget : Target {
			public int score	= 0;
		}
		
		/// <summary>
		/// Achieved in NotifyCellDestroyed when one destroyed block covers at least width by
		/// height, in either orientation.
		/// </summary>
		public class BlockSizeTarget : Target {
			public int width	= 1;
			public int height	= 1;
		}
		
		/// <summary>
		/// Fails in NotifyCellFall when a multi-cell block falls downward more than maxDrop cells,
		/// and that block is then made to explode.
		/// </summary>
		public class MaxDropTarget : Target {
			public override bool IsFailureOnly() { return true; }
			public int maxDrop	= 2;
		}
		
		/// <summary>
		/// VerifyCellTap uses it to refuse taps on types above the lowest one left. The hallmark
		/// check fails it together with an OnlyRemoveHallmarksTarget.
		/// </summary>
		public class RemoveInOrderTarget : Target {
			public override bool IsFailureOnly() { return true; }
		}
		
		/// <summary>
		/// The need flags come from the letters B, S and G in the stage file. A have flag is set
		/// when that ring shape is found, and achieved once every needed ring has been seen.
		/// </summary>
		public class MakeRingsTarget : Target {
			public bool needBronzeRing	= false;
			public bool needSilverRing	= false;
			public bool needGoldRing	= false;
			public bool haveBronzeRing	= false;
			public bool haveSilverRing	= false;
			public bool haveGoldRing	= false;
		}
		
		/// <summary>
		/// VerifyCellTap refuses taps on ingot types whose flag is false. The Playing checks fail
		/// it when the grid has settled and no allowed move is left.
		/// </summary>
		public class RemovableBlocksTarget : Target {
			public override bool IsFailureOnly() { return true; }
			public bool bronzeRemovable = true;
			public bool silverRemovable = true;
			public bool goldRemovable	= true;
		}
		
		/// <summary>
		/// VerifyCellTap refuses blocks whose area is below minSize, except Single cells.
		/// </summary>
		public class MinRemovableSizeTarget : Target {
			public override bool IsFailureOnly() { return true; }
			public int minSize = 2;
		}
		
		/// <summary>
		/// VerifyCellTap refuses any non-Single block that carries no hallmark.
		/// </summary>
		public class OnlyRemoveHallmarksTarget : Target {
			public override bool IsFailureOnly() { return true; }
		}
		
		/// <summary>
		/// Fails when a listed ingot type falls onto row 0, and is achieved once no cell of a
		/// listed type is left.
		/// </summary>
		public class DontTouchBottomTarget : Target {
			public bool applyToBronze;
			public bool applyToSilver;
			public bool applyToGold;
		}
		
		/// <summary>
		/// Makes NotifyCellDestroyed use a negative bronze reward.
		/// </summary>
		public class BronzeCostsMoneyTarget : Target {
			public override bool IsFailureOnly() { return true; }
		}
		
		/// <summary>
		/// When true, Simulate uses a fixed camera distance of 25 instead of GetGameCameraDist.
		/// </summary>
		bool	useDebugCameraDist	= false;

		/// <summary>
		/// Smoothed camera position and look target, before scrollY is added. Each frame they move
		/// toward the state's desired values by that state's lerp factor.
		/// </summary>
		private Vector3		CameraPos;
		private Vector3		CameraTarget;
		private Camera		GameCamera			= new Camera();
		/// <summary>
		/// Vertical offset added to both the camera position and its target. Drag, momentum, focus
		/// scrolling and the play-area limits in Simulate all change it.
		/// </summary>
		private float		scrollY				= Settings.InitialYScroll;
		private float		scrollYVel			= 0;
		/// <summary>
		/// World-space Y that the view eases toward during the outro and game over. Ring completion
		/// and failing falls set it. The value -100000 means no focus is set.
		/// </summary>
		private float		focusY				= -100000;
		
		public GameScene.FlowState	State		= FlowState.RoundIntro;
		
		/// <summary>
		/// Real score. It changes in NotifyCellDestroyed and carries across score-attack rounds
		/// because StartNextRound does not reset it.
		/// </summary>
		private int				currentScore;
		/// <summary>
		/// HUD copy that Simulate counts toward currentScore a step at a time.
		/// </summary>
		private int				displayedScore;
		
		/// <summary>
		/// Score that currentScore must reach before a cascade roll may produce a bomb. It rises
		/// after a bomb spawns or is used, and drops back to currentScore when one is wasted.
		/// </summary>
		private int				bombAllowedScoreThreshold;
		
		/// <summary>
		/// Set to 0 by CreateStage and incremented at the start of StartNextRound, so the first
		/// round is 1.
		/// </summary>
		private int				currentRound;
		private System.Random	prng				= new System.Random();
		
		/// <summary>
		/// Session statistics sent with the GridCleared and GameOver telemetry events.
		/// </summary>
		private int				largestSingleScore	= 0;
		private int				totalBlocksDestroyed = 0;
		private int				totalIngotsDestroyed = 0;
		/// <summary>
		/// Highest CellType value destroyed so far, compared as integers. Single cells are left
		/// out.
		/// </summary>
		private GameGrid.CellType maxTypeDestroyed = GameGrid.CellType.Bronze;
		
		/// <summary>
		/// Longest downward fall of a multi-cell block since the stage was built. NotifyCellFall
		/// compares it with a MaxDropTarget's limit.
		/// </summary>
		private int				maxDropDist;
		
		/// <summary>
		/// Filled by LoadStage or GenerateScoreAttackTarget, and either can be null. GetAllTargets
		/// returns the non-null ones, primary first.
		/// </summary>
		private GameScene.Target	primaryTarget;
		private GameScene.Target	secondaryTarget;
		
		/// <summary>
		/// Popups and ring overlays made during a frame. They are added to World and the list
		/// cleared near the end of each unpaused Simulate.
		/// </summary>
		private List< Actor > NewPopups = new List< Actor >();
		
		/// <summary>
		/// Set by the second tap in game over. After that the game-over timer keeps running past
		/// its midpoint.
		/// </summary>
		private bool		failScreenTapped		= false;
		/// <summary>
		/// Seconds left in the current timed state.
		/// </summary>
		private float		StateTimer				= 0;
		/// <summary>
		/// Angle in radians for the starburst rotation, growing by 0.003 each simulated frame.
		/// </summary>
		private float 		starburstAnim			= 0;
		private float		pulseAnim				= 0;
		/// <summary>
		/// Seconds since the score first beat a stored high score. It is 0 while none is beaten,
		/// which lets the sound play only on the first such frame.
		/// </summary>
		private float		newHiscoreAnim			= 0;
		
		/// <summary>
		/// Visible height in grid space, measured each frame from the top and bottom screen edges.
		/// </summary>
		private float worldspaceScreenHeight;
		
		/// <summary>
		/// Alpha factor from 0 to 1 for the score and target text. It falls while paused and snaps
		/// to 1 during the round intro.
		/// </summary>
		private float		topOfScreenTextFade		= 1.0f;
		/// <summary>
		/// Pixel height of the dark band behind the top text. It eases toward lastScoreAreaHeight
		/// plus 16 while playing and toward 0 otherwise.
		/// </summary>
		private float		screenTopFadeY			= 0;
		private float		lastScoreAreaHeight		= 0;
		private float		pauseIconFade			= 0;
		/// <summary>
		/// Set when a story or puzzle round ends with the primary objective met. Game over passes
		/// it to ReturnToMainMenu to allow an ending screen.
		/// </summary>
		private bool		stageCleared			= false;
		
		public GameParameters	GameParams;
		public GameGrid			grid;
		public CoinCascade		cascade;
		/// <summary>
		/// Cached from grid.IsGridEmpty each Playing frame. The objective checks read it for
		/// failure-only targets.
		/// </summary>
		private bool			isGridClear = false;
		/// <summary>
		/// Stage text from the editor link. While it is set, every round loads it instead of stage
		/// files, and the save, unlock and telemetry code is skipped.
		/// </summary>
		private string			bufferedStage;
		/// <summary>
		/// Coin layer that NotifyCellDestroyed spawns coins into.
		/// </summary>
		private CoinLayer		coinLayer;
		private HSPrimitive		StarburstPrim;
		
		/// <summary>
		/// Set by the pause icon or the intro tutorial and cleared by Unpause or the tutorial's
		/// finish handler. While set, Playing stops grid touch and the objective checks.
		/// </summary>
		public bool				gamePaused;
		/// <summary>
		/// Set by Retry. The next unpaused Simulate restarts the stage and clears it.
		/// </summary>
		public bool				restartQueued;
		/// <summary>
		/// Set by the tutorial's finish handler, which moves IntroTutorial on to RoundIntro.
		/// </summary>
		private bool			tutorialDone;
		
		private PauseMenu		pauseMenu;
		private IngameMenu		ingameMenu;
		
		/// <summary>
		/// Unit quad with an alpha gradient, scaled at render time into the dark band at the top of
		/// the screen.
		/// </summary>
		private HSPrimitive		fadePrim;
		
		/// <summary>
		/// One particle system per ingot type, recreated by each CreateStage from the loaded gem
		/// assets.
		/// </summary>
		public ParticleSystem	bronzeExplosion;
		public ParticleSystem	silverExplosion;
		public ParticleSystem	goldExplosion;
		
		/// <summary>
		/// Faded out and released in Deactivate if set.
		/// </summary>
		public AudioInstance	Ambience;
		
		/// <summary>
		/// LoadGemSet runs before CreateStage because CreateStage reads its explosion particle
		/// settings from Assets.Gems. The fade and starburst primitives are built once here and
		/// survive stage restarts.
		/// </summary>
		public GameScene( GameParameters game_params )
		{
			GameParams	= game_params;
			
			GameCamera.NearClipPlane	= 0.5f;
			GameCamera.FarClipPlane		= 200.0f;
			GameCamera.FOV				= Settings.GameCameraFOV;
			
			// Starts with the full intro time. ShowIntroTutorial further down can switch the state
			// to IntroTutorial.
			State		= FlowState.RoundIntro;
			StateTimer	= IntroLength;
			
			LoadGemSet( GameParams );
			
			InitStarburst();
			
			// Corner positions run from 0 to 1. Render scales them by display width and
			// screenTopFadeY, and the colour comes from the shader uniform set there.
			fadePrim	= new HSPrimitive( VertexPCT.Format, HSPrimitive.PrimitiveType.TriangleStrip );
			
			var	fadeVerts	= new VertexPCT[4];
			
			fadeVerts[0].Position	= new Vector3( 0, 0, 0.1f );
			fadeVerts[0].Colour		= 0xFFFFFFFF;
			fadeVerts[0].TexCoords0	= new Vector2( 0, 1 );
			
			fadeVerts[1].Position	= new Vector3( 1, 0, 0.1f );
			fadeVerts[1].Colour		= 0xFFFFFFFF;
			fadeVerts[1].TexCoords0	= new Vector2( 1, 1 );
			
			// The top two corners are transparent, so the dark band fades out toward its bottom
			// edge.
			fadeVerts[2].Position	= new Vector3( 0, 1, 0.1f );
			fadeVerts[2].Colour		= 0x00FFFFFF;
			fadeVerts[2].TexCoords0	= new Vector2( 0, 0 );
			
			fadeVerts[3].Position	= new Vector3( 1, 1, 0.1f );
			fadeVerts[3].Colour		= 0x00FFFFFF;
			fadeVerts[3].TexCoords0	= new Vector2( 1, 0 );
			
			fadePrim.SetData( ref fadeVerts, 4 );
			
			// Builds the world and starts round 1 before the first frame, so Simulate always finds
			// a grid.
			CreateStage( false );
			
			// The credits start scrolled nearer the top.
			if( GameParams.gameType == GameType.Credits )
			{
				scrollY	= -8;
			}
			
			// Story stages 0 to 15 each open with their own tutorial, found by offsetting from
			// StageTutorial0.
			if( GameParams.gameType == GameType.Story && GameParams.StageIndex <= 15 )
			{
				ShowIntroTutorial();
			}
		}
		
		/// <summary>
		/// Static, so it can run for any parameters. Score attack and credits use gem set 5, and
		/// other modes ask Progression for the stage's gem set.
		/// </summary>
		public static void LoadGemSet( GameParameters forParams )
		{
			int gemIndex = 1;
			if( forParams.gameType == GameType.ScoreAttack )
			{
				gemIndex = 5;
			}
			else if( forParams.gameType == GameType.Credits )
			{
				gemIndex = 5;
			}
			else
			{
				gemIndex = Progression.GetStageGemIndex( forParams.StageIndex );
			}
			
			Assets.LoadGemAssets(gemIndex);
		}
		
		
		/// <summary>
		/// Picks and loops the mode's music. Puzzle alternates two tracks by even and odd vault
		/// index, and story stages below 30 use one track while later ones use the bonus track.
		/// Simulate also calls it before a queued restart.
		/// </summary>
		private void PlayBGMusic()
		{
			if (GameParams.gameType == GameType.ScoreAttack) {
				AudioManager.PlayBGM("/Application/Assets/Music/Quickplay_mono_loop.mp3", true );
			} else if (GameParams.gameType == GameType.Puzzle) {
				if (Progression.GetStageVaultIndex(GameParams.StageIndex) % 2 == 0) { 
					AudioManager.PlayBGM( "/Application/Assets/Music/puzzle1_mono_loop.mp3", true );
				} else {
					AudioManager.PlayBGM( "/Application/Assets/Music/Puzzle2_orig_loop.mp3", true );
				}
			} else if (GameParams.gameType == GameType.Credits) {
				
				AudioManager.PlayBGM("/Application/Assets/Music/Ingots_Theme_loop.mp3", true );
				
			} else {
				if (GameParams.StageIndex < 30) {
					AudioManager.PlayBGM( "/Application/Assets/Music/Quest_Mono_loop.mp3", true );
				} else {
					AudioManager.PlayBGM("/Application/Assets/Music/QuestBonus_mono_loop.mp3", true);
				}
			}
		}
		
		/// <summary>
		/// Runs when the scene becomes active. It turns the camera on, loads the vault background
		/// assets chosen from the mode and stage, and starts the music.
		/// </summary>
		protected override void Activate()
		{
			base.Activate();
			
			GameCamera.Activate();
			
			// Vault index 1 loads the same assets as 2, and a negative index loads 3.
			int vaultIndex = 0;
			if (GameParams.gameType == GameType.ScoreAttack) {
				vaultIndex = 2;
			} else if (GameParams.gameType == GameType.ScoreAttack) {
				vaultIndex = 2;
			} else  {
				vaultIndex = Progression.GetStageVaultIndex(GameParams.StageIndex);
			}
				
			if (vaultIndex == 1) {
				vaultIndex = 2;	
			}
			if (vaultIndex < 0) {
				vaultIndex = 3;	
			}
			Assets.LoadVaultAssets(vaultIndex);
			
			PlayBGMusic();
		}
		
		/// <summary>
		/// Frees the two primitives built in the constructor. Each is nulled after disposal, so a
		/// second call does nothing to them, and Deactivate does call it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			
			if( fadePrim != null )
			{
				fadePrim.Dispose();
				fadePrim	= null;
			}
			
			if( StarburstPrim != null )
			{
				StarburstPrim.Dispose();
				StarburstPrim	= null;
			}
		}
		
		/// <summary>
		/// Order here: camera off, ambience faded over 0.1 s and dropped, music stopped, then
		/// Dispose frees the scene's primitives.
		/// </summary>
		protected override void Deactivate()
		{
			base.Deactivate();
			
			GameCamera.Deactivate();
			
			if( Ambience != null )
			{
				Ambience.FadeOut(0.1f);
				Ambience	= null;
			}
			
			AudioManager.StopBGM();
			
			Dispose();
		}
		
		/// <summary>
		/// Builds a fresh attempt: menus, grid and its effect proxy, furniture, the score-attack
		/// cascade and particle systems. It then resets all session counters and starts round 1
		/// through StartNextRound.
		/// </summary>
		public void CreateStage( bool for_retry )
		{
			// Clears every entity, so the grid, cascade, popups and particles from an earlier
			// attempt are gone and the references below point to new objects.
			World.Reset();
			
			pauseMenu	= new PauseMenu( World, null );
			ingameMenu = new IngameMenu(World, null);
			
			grid	= new GameGrid();
			World.Add( grid );
			
			var gridEffect	= new GameGridEffectProxy( grid );
			// The effect proxy copies the grid's matrix so its effects line up with the cells.
			gridEffect.Matrix	= grid.Matrix;
			World.Add(gridEffect);
			
			coinLayer	= CreateFurniture(World, false);
			
			// The cascade exists only in score attack. Simulate uses cascade != null to decide
			// whether to roll prizes.
			if( GameParams.gameType == GameType.ScoreAttack )
			{
				cascade	= new CoinCascade(10.0f, 4);
				cascade.Matrix	= Matrix4.Translation( new Vector3(0,-43.0f,0) );
				World.Add(cascade);
			}
			
			bronzeExplosion = new ParticleSystem( Assets.Gems.BronzeExplosionPS, 500 );
			World.Add( bronzeExplosion );
			silverExplosion = new ParticleSystem( Assets.Gems.SilverExplosionPS, 500 );
			World.Add( silverExplosion );
			goldExplosion = new ParticleSystem( Assets.Gems.GoldExplosionPS, 500 );
			World.Add( goldExplosion );
			
			// Counters are reset before StartNextRound, so the first round becomes 1 and the bomb
			// threshold starts at 0, making bombs allowed at once.
			currentScore			= 0;
			bombAllowedScoreThreshold = 0;
			displayedScore			= 0;
			currentRound			= 0;
			largestSingleScore		= 0;
			totalBlocksDestroyed	= 0;
			totalIngotsDestroyed	= 0;
			maxTypeDestroyed		= GameGrid.CellType.Bronze;
			maxDropDist				= 0;
			gamePaused				= false;
			isGridClear				= false;
			focusY					= -100000;
			
			StartNextRound();
		}
		
		/// <summary>
		/// Static builder taking any EntityWorld: background, a 16 by 58 coin layer and its render
		/// proxy, both shifted down 15.5 but at depths -8 and 1.5, plus an ambient light and two
		/// directional lights. It returns the coin layer so callers can spawn coins into it.
		/// </summary>
		public static CoinLayer CreateFurniture(EntityWorld world, bool curvedCoinLayer) {
			float scrollOffset	= -15.5f;
			
			Background	bg	= new Background();
			world.Add( bg );
			
			float	width	= 16.0f;
			float	height	= 58;
			
			CoinLayer	coins	= new CoinLayer( width, height, curvedCoinLayer );
			coins.Matrix	= Matrix4.Translation( new Vector3( 0, scrollOffset, -8 ) );
			world.Add( coins );
			
			var coinsFX	= new CoinLayerRenderProxy(coins);
			coinsFX.Matrix	= Matrix4.Translation( new Vector3( 0, scrollOffset, 1.5f ) );
			world.Add( coinsFX );
			
			world.Add( Light.CreateAmbient( 	0xFF808080 ) );
			world.Add( Light.CreateDir(new Vector3(  1.0f,  1.0f,  1.0f ), 0xFFFFFFFF ) );
			world.Add( Light.CreateDir(new Vector3( -1.0f, -1.0f,  1.0f ), 0xFF802020) );
			
			return coins;
		}
		
		/// <summary>
		/// Only queues the restart, so it can be called from a menu at any time. Simulate does the
		/// rebuild on its next unpaused frame.
		/// </summary>
		public void Retry()
		{
			restartQueued	= true;
		}
		
		/// <summary>
		/// Rebuilds through CreateStage, then puts the flow back to the start of the intro and
		/// unpauses the World. Update also calls it when editor text arrives.
		/// </summary>
		private void RestartStage()
		{
			CreateStage( true );
			State		= FlowState.RoundIntro;
			StateTimer	= IntroLength;
			World.Paused = false;
			restartQueued = false;
		}
		
		/// <summary>
		/// Clears both targets and the grid, then fills the grid from editor text, a stage file or
		/// random generation. Targets come either from the loaded stage or from
		/// GenerateScoreAttackTarget.
		/// </summary>
		public void StartNextRound()
		{
			currentRound++;
			
			primaryTarget	= null;
			secondaryTarget	= null;
			
			grid.Clear( true );
			
			// Stage text sent by the editor replaces the stage files for every round until the
			// scene is rebuilt.
			if (bufferedStage != null) {
				var lines = bufferedStage.Split(new char[]{'\n'});
				
				// Every round reloads the same editor text, so the stage repeats until new text
				// arrives.
				LoadStage(lines, false);
			} else {
				if (GameParams.StageIndex >= 0) {
					// Stage files are named by a four-digit index, with "r" and the round number
					// added after round 1, as in Stage0003r2.isd.
					string path = "Stage" + GameParams.StageIndex.ToString("d4");
					if (currentRound != 1) {
						path += "r" + currentRound;
					}
					path = "/Application/Assets/Stages/" + path + ".isd";
					if (File.Exists(path)) {
						LoadStage(path, false);
					} else {
						Console.WriteLine("Warning: Stage " + path + " doesn't exist - generating randomly");
						// Random stages grow by two per round, from 12 in round 1.
						grid.GenerateStage(10 + currentRound * 2);
						// A credits page has no target (none is ever shown): clearing it moves on.
						if (GameParams.gameType == GameType.Credits) {
							grid.AssignCreditsTextIndices();
						} else {
							GenerateScoreAttackTarget();
						}
					}
				} else {
					// A negative StageIndex always generates a stage, with a score target for this
					// round.
					grid.GenerateStage(10 + currentRound * 2);
					GenerateScoreAttackTarget();
				}
			}
			
			// Set after the stage is built, so the combining done while loading stays silent.
			grid.muteCombineSounds = true;
		}
		
		/// <summary>
		/// Replaces the primary target with a score goal. The secondary target stays as
		/// StartNextRound left it, which is null.
		/// </summary>
		public void GenerateScoreAttackTarget() {
			int baseScore	= 7500;
			
			// The score target doubles each round: 7500, 15000, 30000 for rounds 1 to 3.
			for( int i = 0; i < currentRound - 1; i++ )
			{
				baseScore	*= 2;
			}
			
			var target	= new GameScene.ScoreTarget();
			target.score	= baseScore;
			primaryTarget = target;
		}
		
		/// <summary>
		/// Pauses play and opens this stage's tutorial page. Its finish handler unpauses and sets
		/// tutorialDone, which Simulate watches while in IntroTutorial.
		/// </summary>
		private void ShowIntroTutorial()
		{
			int stageIndex = GameParams.StageIndex;
			
			gamePaused	= true;
			tutorialDone = false;
			var tutorialMenu = pauseMenu.GetTutorialMenu();
			tutorialMenu.finishHandler = delegate {
				gamePaused	= false;
				tutorialDone = true;
			};
			tutorialMenu.TransitionIn( TutorialMenu.TutorialType.StageTutorial0 + stageIndex, GameParams );
			
			State		= FlowState.IntroTutorial;
		}
		
		/// <summary>
		/// Runs every frame, even while the World is paused. Editor text received here is kept in
		/// bufferedStage and the stage restarts at once.
		/// </summary>
		public override void Update()
		{
			base.Update();
			
			string pendingMessage	= DebugComms.GetPendingMessage();
			if( pendingMessage != null )
			{
				Console.WriteLine("Received stage data from editor");
				bufferedStage	= pendingMessage;
				RestartStage();
			}
		}
		
		/// <summary>
		/// Per-frame logic in three parts: a state switch that sets the desired camera values and
		/// may change State, then drag scrolling with clamping, then HUD counters, popups and the
		/// camera update. Nothing runs while World.Paused is set.
		/// </summary>
		public override void Simulate()
		{
			base.Simulate();
			
			if( World.Paused )
			{
				return;
			}
			
			// The restart happens before the state switch, so the rest of this frame already runs
			// on the new stage.
			if( restartQueued )
			{
				PlayBGMusic();
				RestartStage();
			}
			
			// Defaults used by Playing. Other states move the camera to a distance of 16 and use
			// their own lerp factors.
			var lookAt			= new Vector3( 0, 0, 0 );
			var cameraDist		= useDebugCameraDist ? 25.0f : GetGameCameraDist();
			var desiredCameraTarget	= lookAt;
			var desiredCameraPos= lookAt + new Vector3( 0, 0, cameraDist );
			var lerp			= 0.3f;
			
			// doGridTouch lets a finger drag the view and is only set while playing unpaused.
			// doFocusScroll eases the view toward focusY during the outro and game over.
			bool doGridTouch		= false;
			bool doFocusScroll		= false;
			
			switch( State )
			{
			case FlowState.IntroTutorial:
			{
				// The camera snaps to distance 16 and blocks are held still until the tutorial
				// finishes.
				desiredCameraPos			= lookAt + new Vector3( 0, 0, 16 );
				lerp						= 1.0f;
				doGridTouch					= false;
				grid.fallingAllowed			= false;
				
				if( tutorialDone )
				{
					State		= FlowState.RoundIntro;
				}
				
				break;
			}
			case FlowState.RoundIntro:
			{
				StateTimer	-= Time.FrameTime;
				
				// The first tap jumps to the middle of the intro and a later tap skips it.
				if( TouchManager.WasPointPressed(Vector2.Zero, new Vector2( DisplayManager.MainDisplayWidth, DisplayManager.MainDisplayHeight ) ) )
				{
					if( StateTimer > IntroLength*0.5f )
					{
						Assets.Common.MenuTap.PlayOneShot();
						StateTimer = IntroLength*0.5f;
					}
					else
					{
						Assets.Common.MenuTap.PlayOneShot();
						StateTimer = 0.0f;
					}
				}
				
				const float	anim_length	= IntroLength;
				// Runs from 0 at the start of the intro to 1 at its end.
				var t	= (anim_length - StateTimer)/anim_length;
				
				desiredCameraPos	= lookAt + new Vector3( 0, 0, 16 );
				lerp				= 1.0f;
				doGridTouch			= false;
				
				if( grid != null )
				{
					grid.gravityDirection	= GameGrid.Direction.Down;
					// Blocks only start falling in the second half of the intro.
					grid.fallingAllowed		= t > 0.5f;
				}
				
				if( StateTimer <= 0.0f )
				{
					State		= FlowState.Playing;
				}
				
				World.AllowTouch	= true;
				
				break;
			}
			case FlowState.Playing:
			{
				// The hit box is the top-right corner at the icon's scaled size, matching where
				// Render draws the icon.
				HSTexture	pauseIconTex	= Assets.Common.PauseIcon;
				bool		isPauseIconPressed = false;
				Vector2		pauseIconScaledSize = new Vector2(pauseIconTex.Width, pauseIconTex.Height) * GetPauseButtonScale();
				Vector2		pauseIconMin	= new Vector2( DisplayManager.MainDisplayWidth - pauseIconScaledSize.X, 0 );
				Vector2		pauseIconMax	= pauseIconMin + pauseIconScaledSize;
				if( TouchManager.WasPointPressed(pauseIconMin, pauseIconMax) )
				{
					isPauseIconPressed	= true;
				}
				
				if( gamePaused )
				{
					World.AllowTouch	= true;
					doGridTouch			= false;
				}
				else
				{
					World.AllowTouch	= true;
					doGridTouch			= true;
					
					if( grid != null )
					{
						grid.fallingAllowed			= true;
					}
					
					// The icon only pauses when play is not already paused, and the pause menu is
					// opened in the same frame.
					if( isPauseIconPressed )
					{
						gamePaused = true;
						pauseMenu.TransitionIn();
					}
					
					// Only score attack has a cascade. A new prize is rolled every frame while
					// fewer than three are held, and TrySpawnPrize decides whether it actually
					// appears.
					if( cascade != null && cascade.GetNumPrizes() < 3 ) {
						GameGrid.CellSpecial newSpecial	= GameGrid.CellSpecial.None;
						
						// Next(0, 4) returns 0 to 3, so each special is rolled with equal chance.
						switch( prng.Next( 0, 4 ) )
						{
						case 0:
							newSpecial	= GameGrid.CellSpecial.Bomb;
							break;
						case 1:
							newSpecial	= GameGrid.CellSpecial.PhilosophersStone;
							break;
						case 2:
							newSpecial	= GameGrid.CellSpecial.GravityLeft;
							break;
						case 3:
							newSpecial	= GameGrid.CellSpecial.GravityRight;
							break;
						}
						
						// Bombs are only offered once the score reaches the threshold; until then
						// that roll becomes a Philosopher's Stone.
						if( newSpecial == GameGrid.CellSpecial.Bomb && currentScore < bombAllowedScoreThreshold )
						{
							newSpecial	= GameGrid.CellSpecial.PhilosophersStone;
						}
						
						if( newSpecial != GameGrid.CellSpecial.None )
						{
							if( cascade.TrySpawnPrize( newSpecial ) )
							{
								if( newSpecial == GameGrid.CellSpecial.Bomb )
								{
									// After a bomb spawns, the threshold rises by a million so
									// further bomb rolls turn into Philosopher's Stones.
									// NotifyBombUsed and NotifyBombWasted reset the threshold.
									bombAllowedScoreThreshold	= currentScore + 1000000;
								}
							}
						}
					}
					
					{
						// Each kind of target is judged here. ScoreTarget,
						// OnlyRemoveHallmarksTarget, the two removable-move kinds,
						// DontTouchBottomTarget and MakeRingsTarget have checks; other kinds are
						// judged in the Notify callbacks or only through isGridClear.
						foreach (var target in GetAllTargets()) {
							if (target is GameScene.ScoreTarget ) {
								GameScene.ScoreTarget scoreTarget	= (GameScene.ScoreTarget)target;
								
								if( currentScore >= scoreTarget.score )
								{
									target.achieved	= true;
								}
							}
							else if( target is GameScene.OnlyRemoveHallmarksTarget )
							{
								// minType stays Empty unless a RemoveInOrderTarget is present. In
								// that case it holds the grid's lowest cell type.
								bool foundHallmark	= false;
								GameGrid.CellType minType = GameGrid.CellType.Empty;
								GameScene.Target removeInOrderTarget = null;
								
								foreach (var otherTarget in GetAllTargets()) {
									if (otherTarget is GameScene.RemoveInOrderTarget) {
										removeInOrderTarget	= otherTarget;
										minType	= grid.GetMinCellType();
										break;
									}
								}
								
								// Looks for a hallmark the player may still remove. With a
								// remove-in-order target as well, only hallmarks on the lowest
								// remaining ingot type count.
								for( int y = 0; y < GameGrid.gridHeight; y++ )
								{
									for( int x = 0; x < GameGrid.gridWidth; x++ )
									{
										if( grid.cells[x,y].type != GameGrid.CellType.Empty )
										{
											if( grid.cells[x,y].special == GameGrid.CellSpecial.Hallmark )
											{
												// With no order rule, any hallmark on a filled cell
												// is enough.
												if( minType == GameGrid.CellType.Empty )
												{
													foundHallmark	= true;
													break;
												}
												
												// A hallmark can sit on any cell of a block, so the
												// cell is resolved to its master to read the block's
												// type.
												int masterX	= x;
												int	masterY	= y;
												grid.ResolveToMaster( ref masterX, ref masterY );
												if( minType == grid.cells[masterX,masterY].type )
												{
													foundHallmark	= true;
													break;
												}
											}
										}
									}
								}
								
								// No reachable hallmark left while blocks remain means this target
								// fails, and any remove-in-order target fails with it.
								if( !foundHallmark )
								{
									if( !grid.IsGridEmpty() )
									{
										target.failed	= true;
										if( removeInOrderTarget != null )
										{
											removeInOrderTarget.failed	= true;
										}
									}
								}
							}
							else if (target is GameScene.MinRemovableSizeTarget || target is GameScene.RemovableBlocksTarget) {
								// Only judged once the grid is still, with nothing falling, no
								// bomb effect and no active stones, so the state isn't checked
								// midway.
								if( !grid.anyFalling && grid.bombEffectTime <= 0 && grid.activePhilosophersStones.Count == 0 )
								{
									// Becomes true as soon as any cell shows the grid can still
									// change.
									bool changeExists	= false;
									
									for( int y = 0; y < GameGrid.gridHeight; y++ )
									{
										for( int x = 0; x < GameGrid.gridWidth; x++ )
										{
											if( grid.cells[x,y].type != GameGrid.CellType.Empty )
											{
												// Only master cells of ingot or Single type are
												// judged; slave and solid cells are passed over.
												if( grid.cells[x,y].type != GameGrid.CellType.Slave &&
													grid.cells[x,y].type != GameGrid.CellType.SolidFixed &&
													grid.cells[x,y].type != GameGrid.CellType.Solid )
												{
													// A cell waiting to combine, or in any state other
													// than Ok, means the grid is still changing, so the
													// target is not judged yet.
													if( grid.cells[x,y].needsCombine ||
														grid.cells[x,y].state != GameGrid.CellState.Ok )
													{
														changeExists	= true;
														break;
													}
													
													// A Single cell with a non-hallmark special can
													// still change the grid, so it counts as a possible
													// move.
													if( grid.cells[x,y].type == GameGrid.CellType.Single &&
														grid.cells[x,y].special != GameGrid.CellSpecial.Hallmark &&
														grid.cells[x,y].special != GameGrid.CellSpecial.None )
													{
														changeExists	= true;
														break;
													}
											
													if( target is GameScene.RemovableBlocksTarget ) {
														GameScene.RemovableBlocksTarget removableBlocksTarget	= (GameScene.RemovableBlocksTarget)target;
														
														if( removableBlocksTarget.bronzeRemovable && grid.cells[x,y].type == GameGrid.CellType.Bronze )
														{
															changeExists	= true;
														}
														if( removableBlocksTarget.silverRemovable && grid.cells[x,y].type == GameGrid.CellType.Silver )
														{
															changeExists	= true;
														}
														if( removableBlocksTarget.goldRemovable && grid.cells[x,y].type == GameGrid.CellType.Gold )
														{
															changeExists	= true;
														}
														
														// Keeps scanning this row while no allowed type is
														// found yet. The break only leaves the x loop, so
														// later rows are still scanned.
														if( !changeExists )
														{
															continue;	// Don't expect to exit yet...
														}
														
														break;
													}
													
													// Reached only when the target is not a
													// RemovableBlocksTarget, so this cast yields the
													// MinRemovableSizeTarget.
													GameScene.MinRemovableSizeTarget minRemovableSizeTarget	= target as GameScene.MinRemovableSizeTarget;
													
													// Single cells are skipped here because
													// VerifyCellTap always allows them.
													if( grid.cells[x,y].type != GameGrid.CellType.Single && grid.cells[x,y].width*grid.cells[x,y].height >= minRemovableSizeTarget.minSize )
													{
														changeExists	= true;
														break;
													}
												}
											}
										}
									}
									
									// A target fails only when no move can change the grid and
									// blocks remain.
									if( !changeExists && !grid.IsGridEmpty() )
									{
										target.failed	= true;
									}
								}
							}
							else if( target is GameScene.DontTouchBottomTarget )
							{
								// Achieved as soon as no cell of a listed type is left. The
								// failing side is handled in NotifyCellFall.
								GameScene.DontTouchBottomTarget	dontTouchBottomTarget	= (GameScene.DontTouchBottomTarget)target;
								
								bool	foundOne	= false;
								
								for( int y = 0; y < GameGrid.gridHeight; y++ )
								{
									for( int x = 0; x < GameGrid.gridWidth; x++ )
									{
										if( ( grid.cells[x,y].type == GameGrid.CellType.Bronze && dontTouchBottomTarget.applyToBronze  )||
											( grid.cells[x,y].type == GameGrid.CellType.Silver && dontTouchBottomTarget.applyToSilver  )||
											( grid.cells[x,y].type == GameGrid.CellType.Gold   && dontTouchBottomTarget.applyToGold    ) )
										{
											foundOne	= true;
											break;
										}
									}
								}
								
								// Met as soon as no cell of a listed type is left anywhere in the
								// grid.
								if( !foundOne )
								{
									target.achieved	= true;
								}
							}
							else if( target is GameScene.MakeRingsTarget )
							{
								GameScene.MakeRingsTarget	makeRingsTarget	= (GameScene.MakeRingsTarget)target;
								
								// Once achieved, the ring search stops for the rest of the round.
								if( !makeRingsTarget.achieved )
								{
									for( int i = 0; i < 3; i++ )
									{
										GameGrid.CellType	type	= GameGrid.CellType.Bronze;
										bool	required	= true;
										
										switch( i )
										{
										case 0:
											required	= makeRingsTarget.needBronzeRing;
											type		= GameGrid.CellType.Bronze;
											break;
										case 1:
											required	= makeRingsTarget.needSilverRing;
											type		= GameGrid.CellType.Silver;
											break;
										case 2:
											required	= makeRingsTarget.needGoldRing;
											type		= GameGrid.CellType.Gold;
											break;
										}
										
										if( required )
										{
											// foundX and foundY end on the last ring found in scan
											// order, the highest row and then the rightmost
											// column.
											int	foundCount	= 0;
											int	foundX		= -1;
											int	foundY		= -1;
										
											// Looks at every empty interior cell whose eight
											// neighbours are all settled cells of the ring's type.
											// Borders are skipped so the neighbour checks stay
											// inside the 10x80 grid.
											for( int y = 1; y < GameGrid.gridHeight - 1; y++ )
											{
												for( int x = 1; x < GameGrid.gridWidth - 1; x++ )
												{
													if( grid.cells[x,y].type == GameGrid.CellType.Empty )
													{
														bool foundInner	= true;
														
														// Example: an empty cell at (4,5) is a ring centre
														// only if cells x 3 to 5, y 4 to 6, all but (4,5)
														// itself, are settled cells of this ring's type.
														for( int y2 = -1; y2 < 2; y2++ )
														{
															for( int x2 = -1; x2 < 2; x2++ )
															{
																if( x2 != 0 || y2 != 0 )
																{
																	if( grid.GetActualCellState(x+x2,y+y2) != GameGrid.CellState.Ok ||
																		grid.GetActualCellType(x+x2,y+y2) != type )
																	{
																		foundInner	= false;
																	}
																}
															}
														}
														
														if( foundInner )
														{
															foundX	= x;
															foundY	= y;
															foundCount++;
														}
													}
												}
											}
											
											// The have flag is kept once set, so rings found in
											// different frames add up.
											if( foundCount > 0 )
											{
												switch( i )
												{
												case 0:
													makeRingsTarget.haveBronzeRing	= true;
													break;
												case 1:
													makeRingsTarget.haveSilverRing	= true;
													break;
												case 2:
													makeRingsTarget.haveGoldRing	= true;
													break;
												}
												
												// The target is met when every required ring has
												// been found. The camera then focuses on the last
												// ring found and shows an overlay there.
												if( makeRingsTarget.haveBronzeRing || !makeRingsTarget.needBronzeRing  )
												{
													if( makeRingsTarget.haveSilverRing || !makeRingsTarget.needSilverRing  )
													{
														if( makeRingsTarget.haveGoldRing || !makeRingsTarget.needGoldRing  )
														{
															// foundX and foundY are valid here because this
															// branch needs foundCount above 0 for the current
															// type.
															var	gridPos	= grid.GetWorldSpaceCellPos(foundX,foundY);
															makeRingsTarget.achieved	= true;
									
															focusY	= gridPos.Y;
															
															var ringOverlay	= new RingOverlay();
															ringOverlay.Matrix = Matrix4.Translation( gridPos );
													
															NewPopups.Add( ringOverlay );
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					
					// Cached before the story checks because the objective methods below read it.
					isGridClear	= grid.IsGridEmpty();
					
					if( grid != null )
					{
						// Starts as a plain empty-grid test. Story mode may also end the round
						// early.
						bool gridClearEnough	= isGridClear;
						
						// In story mode the round also ends once the objectives are met or the
						// primary has failed, even with blocks left.
						if( GameParams.gameType == GameType.Story )
						{
							if( IsPrimaryObjectiveAchieved() )
							{
								if( IsSecondaryObjectiveAchieved() || secondaryTarget == null )
								{
									gridClearEnough	= true;
								}
							}
							
							if( IsPrimaryObjectiveFailed() )
							{
								gridClearEnough	= true;
							}
						}
						
						if( gridClearEnough )
						{
							
							// Editor stages send no telemetry.
							if( bufferedStage == null ) {
								var primaryScoreTarget	= primaryTarget as GameScene.ScoreTarget;
								TelemetryManager.PostEvent(
									"Event", "GridCleared",
									"Mode", GameParams.gameType.ToString(),
									"Score", currentScore.ToString(),
									"Target", "" + (primaryScoreTarget != null ? primaryScoreTarget.score : 0),
									"Round", currentRound.ToString(),
									"LargestScore", largestSingleScore.ToString(),
									"TotalBlocksDestroyed", totalBlocksDestroyed.ToString(),
									"TotalIngotsDestroyed", totalIngotsDestroyed.ToString(),
									"PlayTime", World.totalRuntime.ToString()
								);
							}
							
							// True leads to GameOver. False leads to RoundOutro and then another
							// round or the menu.
							bool doChaining = true;
							
							// A score-attack win plays the winning tune once, then queues the
							// previous music to resume. No game-over screen is shown; the round
							// outro leads to the next round.
							if (GameParams.gameType == GameType.ScoreAttack && IsPrimaryObjectiveAchieved()) {
								doChaining = false;
								string bgmName = AudioManager.GetCurrentBGM();
								AudioManager.PlayBGM("/Application/Assets/Music/Winning_long_edit.mp3", false);
								if (bgmName != "") {
									AudioManager.QueueBGM(bgmName);
								}
							}
							
							GameParameters loadParams = null;
							
							// A cleared credits page goes to the round outro, which shows the next
							// page.
							if (GameParams.gameType == GameType.Credits && IsPrimaryObjectiveAchieved()) {
								doChaining = false;
							}
							
							// Sent to the in-game menu. Story and puzzle clear it when the stage's
							// objectives are fully met.
							bool	showFailScreen	= true;	// Default
							
							if( doChaining )
							{
								stageCleared = false;
								if (bufferedStage == null) {
									switch( GameParams.gameType )
									{
									case GameType.ScoreAttack:
									{
										// Stored for other screens before the high-score
										// comparison.
										GameState.Current.lastScoreAttackScore	= currentScore;
										// Index 9 is the tenth and lowest high score entry, so
										// beating it skips the fail screen.
										if( currentScore > GameState.Current.scoreAttackHiscores[Settings.NumHiscores - 1].score )
										{
											showFailScreen	= false;
										}
										break;
									}
									case GameType.Credits:
									{
										showFailScreen	= false;
										break;
									}
									case GameType.Story:
									case GameType.Puzzle:
									{
										// GetStage can return null, so each write to the stage is
										// guarded.
										var stage	= GameState.Current.GetStage( GameParams.StageIndex );
										if( stage != null )
										{
											stage.highScore	= Math.Max( stage.highScore, currentScore );
										}
											
										if( IsPrimaryObjectiveAchieved() )
										{
											// A negative index means there is nothing to unlock.
											int primaryIndex	= Progression.GetStagePrimaryUnlock( GameParams.StageIndex );
											
											if( primaryIndex >= 0 )
											{
												GameState.Current.UnlockStage( primaryIndex );
											}
											
											// The next stage's parameters are given to the in-game
											// menu. A negative index gives no next stage.
											int nextIndex	= Progression.GetNextStageIndex( GameParams.StageIndex );
											
											if( nextIndex >= 0 )
											{
												loadParams	= new GameParameters();
												loadParams.gameType		= GameParams.gameType;
												loadParams.StageIndex	= nextIndex;
											}
											
											if( stage != null )
											{
												stage.primaryObjectiveCleared	= true;
											}
											
											if( IsSecondaryObjectiveAchieved() )
											{
												int	secondaryIndex	= Progression.GetStageSecondaryUnlock( GameParams.StageIndex );
												
												if( secondaryIndex >= 0 )
												{
													GameState.Current.UnlockStage( secondaryIndex );
												}
												
												if( stage != null )
												{
													stage.secondaryObjectiveCleared	= true;
												}
											}
											
											if( secondaryTarget == null || IsSecondaryObjectiveAchieved() )
											{
												showFailScreen = false;
											}
											
											// An ending screen takes priority: no fail screen and
											// no chained next stage.
											if( ShouldShowAnyEnding() )
											{
												showFailScreen	= false;
												loadParams		= null;
											}
											
											// The win music does not loop.
											AudioManager.PlayBGM("/Application/Assets/Music/Winning_long_edit.mp3", false);
											
											// Saves after the stage record and unlocks are
											// updated, so progress survives the scene being left.
											GameState.SaveGameData();
											
											stageCleared = true;
										}
										
										break;
									}
									}
								}
								
								if (bufferedStage == null) {
									TelemetryManager.PostEvent(
										"Event", "GameOver",
										"Mode", GameParams.gameType.ToString(),
										"Score", currentScore.ToString(),
										"Round", currentRound.ToString(),
										"LargestScore", largestSingleScore.ToString(),
										"TotalBlocksDestroyed", totalBlocksDestroyed.ToString(),
										"TotalIngotsDestroyed", totalIngotsDestroyed.ToString(),
										"PlayTime", World.totalRuntime.ToString()
									);
								}
						
								// Read through the GameOverLength property, so a story stage whose
								// bonus unlocks gets the long game over.
								StateTimer				= GameOverLength;
								State					= FlowState.GameOver;
								failScreenTapped		= false;
								
								// GetBeatenHiscore is above 0 only when a nonzero stored score was
								// passed.
								if( GameParams.gameType == GameType.ScoreAttack  && GetBeatenHiscore() > 0)
								{
									AudioManager.PlayBGM("/Application/Assets/Music/Winning_short_edit.mp3", false);
								}
								
								
								// showFailScreen and loadParams decide what the in-game menu
								// offers.
								ingameMenu.TransitionIn(showFailScreen, loadParams);
								
								// Closes a pause menu left open when the round ended, so it
								// doesn't cover the result.
								if (gamePaused) {
									pauseMenu.ForceTransitionOutNow();
									Unpause();	
								}

							} else {
								// Round outro; for score attack this leads to StartNextRound.
								StateTimer	= OutroLength;
								State		= FlowState.RoundOutro;
							}
						}
					}
				}
				break;
			}
			case FlowState.GameOver:
			{
				World.AllowTouch	= true;
				
				// The timer only runs through the first half of game over by itself; after that it
				// waits for a tap on the result screen.
				if( StateTimer > GameOverLength*0.5f || failScreenTapped )
				{
					StateTimer				-= Time.FrameTime;
				}
				
				if( StateTimer < 0 )
				{
					StateTimer				= 0;
				}
				
				bool isScreenTapped = false;
				
				// While the in-game menu is shown, only its own tapped flag counts. Otherwise any
				// press on the screen does.
				if (ingameMenu.IsVisible()) {
					isScreenTapped = ingameMenu.tapped;
				} else {
					isScreenTapped = TouchManager.WasPointPressed(Vector2.Zero, new Vector2( DisplayManager.MainDisplayWidth, DisplayManager.MainDisplayHeight ) );
				}
					
				// The first tap skips to the halfway point, the second dismisses the menu, and a
				// third ends the timer.
				if( isScreenTapped )
				{
					if( StateTimer > GameOverLength*0.5f )
					{
						Assets.Common.MenuTap.PlayOneShot();
						StateTimer = GameOverLength*0.5f;
					}
					else if (!failScreenTapped)
					{
						Assets.Common.MenuTap.PlayOneShot();
						if (ingameMenu.IsVisible()) {
							ingameMenu.TransitionOut();
						}
						failScreenTapped	= true;
					}
					else
					{
						StateTimer = 0.0f;
					}
				}
				
				// Runs from 0 to 1 over the game-over length. Render uses the same ratio for its
				// timings.
				var animLerp	= (GameOverLength-StateTimer)/GameOverLength;
				
				Lerp( GetGameCameraDist(),  16, GetSmoothedProgressSegment( animLerp, 0.0f, 0.2f ) );
				
				desiredCameraPos	= lookAt + new Vector3( 0, 0, 16 );
				lerp				= 1;
				// Game over lets the view ease toward focusY, such as a ring or a failing block.
				doFocusScroll		= true;
																
				if( grid != null )
				{
					grid.fallingAllowed	= true;
				}
				
				// Leaves once the timer reaches 0 and no fade is in progress. ReturnToMainMenu
				// starts a fade and queues the menu scene when it ends.
				if( StateTimer <= 0.0f && !IsFading())
				{
					ReturnToMainMenu(false, stageCleared);
				}
				
				break;
			}
			case FlowState.RoundOutro:
			{
				// Unlike game over, the outro timer always runs by itself. Taps only shorten it.
				StateTimer				-= Time.FrameTime;
				World.AllowTouch		= true;
				
				bool isScreenTapped = false;
				
				if (ingameMenu.IsVisible()) {
					isScreenTapped = ingameMenu.tapped;
				} else {
					isScreenTapped = TouchManager.WasPointPressed(Vector2.Zero, new Vector2( DisplayManager.MainDisplayWidth, DisplayManager.MainDisplayHeight ) );
				}
					
				if( isScreenTapped )
				{
					if( StateTimer > OutroLength*0.5f )
					{
						Assets.Common.MenuTap.PlayOneShot();
						StateTimer = OutroLength*0.5f;
					}
					else
					{
						Assets.Common.MenuTap.PlayOneShot();
						StateTimer = 0.0f;
					}
				}
				
				const float	anim_length	= OutroLength;
				var t	= (anim_length - StateTimer)/anim_length;
				
				Lerp( GetGameCameraDist(),  16, GetSmoothedProgressSegment( t, 0.0f, 0.2f ) );
			
				desiredCameraPos	= lookAt + new Vector3( 0, 0, 16 );
				lerp				= 0.1f;
				doGridTouch			= false;
				doFocusScroll		= true;
				
				if( grid != null )
				{
					grid.fallingAllowed	= true;
				}
				
				// Credits pages end with the view held near -25.
				if (GameParams.gameType == GameType.Credits) {
					focusY					= -25;
				}
				
				if( StateTimer <= 0.0f )
				{
					switch( GameParams.gameType )
					{
					case GameType.ScoreAttack:
					{
						// Score attack keeps currentScore, so the next round's doubled target is
						// measured against the running total.
						StartNextRound();
						State		= FlowState.RoundIntro;
						StateTimer	= IntroLength;
						break;
					}
					case GameType.Story:
					case GameType.Puzzle:
					{
						// IsPrimaryObjectiveAchieved decides whether ending screens may be shown.
						ReturnToMainMenu( false, IsPrimaryObjectiveAchieved() );
						break;
					}
					case GameType.Credits:
					{
						// Each credits round shows one page, and the last page returns to the
						// options menu.
						if( currentRound >= GameGrid.creditsStrings.Length )
						{
							ReturnToMainMenu( false, IsPrimaryObjectiveAchieved() );
						}
						else
						{
							StartNextRound();
							// Rounds count from 1, so credits pages are zero-based.
							grid.creditsPage	= currentRound-1;
							grid.AssignCreditsTextIndices();
							State		= FlowState.RoundIntro;
							StateTimer	= IntroLength;
						}
						break;
					}
					}
				}
				
				break;
			}
			}
			
			{
				bool gridTouched	= false;
				
				if(doGridTouch && grid != null )
				{
					// Each touch that resolves in both frames overwrites the speed, so with
					// several fingers the last one in the list wins.
					foreach( var touch in TouchManager.ActiveTouches )
					{
						if( !touch.New )
						{
							Vector2 previous;
							Vector2 current;
							
							if( grid.ResolveTouchPoint( touch.LastPosition, out previous, true ) )
							{
								if( grid.ResolveTouchPoint( touch.Position, out current, true ) )
								{
									// Scroll speed is the finger's movement in grid space between
									// frames. Touches that started this frame have no earlier
									// position and are skipped.
									scrollYVel	= previous.Y - current.Y;
									gridTouched	= true;
								}
							}
						}
					}
				}
				
				// The speed keeps applying after the finger lifts, which gives momentum.
				scrollY		+= scrollYVel;
				// Momentum decays by 10% per frame after release.
				scrollYVel	*= 0.9f;
				
				if( grid != null )
				{
					// Example: score attack with a play area height of 50 and a visible height of
					// 20 gives min -40-4+10 = -34 and max -40+50+2-10 = 2.
					float	minYScroll	= -40;
					float	maxYScroll	= minYScroll + grid.playareaHeight;
					
					if( GameParams.gameType == GameType.ScoreAttack )
					{
						minYScroll	-= 4;
					}
					else
					{
						minYScroll	-= 0.85f;
					}
					
					maxYScroll	+= 2;
				
					// While dragging, both limits widen by 1 so the finger can pull slightly past
					// the edge.
					if( gridTouched )
					{
						minYScroll	-= 1;
						maxYScroll	+= 1;
					}
					
					Vector2	topOfScreen;
					Vector2	bottomOfScreen;
					
					// Both edges must resolve into grid space. Otherwise the limits are not
					// narrowed and worldspaceScreenHeight keeps its previous value.
					if( grid.ResolveTouchPoint( new Vector2( 0, 0 ), out topOfScreen, true ) )
					{
						if( grid.ResolveTouchPoint( new Vector2( 0, DisplayManager.MainDisplayHeight ), out bottomOfScreen, true ) )
						{
							worldspaceScreenHeight	= topOfScreen.Y - bottomOfScreen.Y;
						
							// The scroll limits are pulled in by half the visible height, so the
							// screen edge stops at the play area edge.
							minYScroll	+= worldspaceScreenHeight*0.5f;
							maxYScroll	-= worldspaceScreenHeight*0.5f;
						}
					}
					
					if( doFocusScroll )
					{
						// A focusY below -10000 means no focus point is set (reset to -100000).
						if( focusY >= -10000 )
						{
							// The focus point is clamped into the limits first, so focusing never
							// scrolls past the play area.
							float	ideal_scroll	= focusY;
							ideal_scroll			= Math.Min( Math.Max( ideal_scroll, minYScroll ), maxYScroll );
							
							float	focus_lerp	= 0.1f;
							
							scrollY		= scrollY*(1.0f-focus_lerp) + ideal_scroll*focus_lerp;
						}
					}
					
					// While dragging, the view is held exactly at the limit. The speed is flipped
					// to point back inside and cut to a quarter, which makes a small bounce.
					if( scrollY < minYScroll )
					{
						if( gridTouched )
						{
							scrollY		= minYScroll;
						}
						else
						{
							// Without a finger down the view eases back inside the limit, 10% per
							// frame, and bounces at a quarter of its speed.
							scrollY		= minYScroll*0.1f + scrollY*0.9f;
						}
						scrollYVel	= Math.Abs(scrollYVel)*0.25f;
					}
					
					if( scrollY > maxYScroll )
					{
						if( gridTouched )
						{
							scrollY		= maxYScroll;
						}
						else
						{
							scrollY		= maxYScroll*0.1f + scrollY*0.9f;
						}
						scrollYVel	= -Math.Abs(scrollYVel)*0.25f;
					}
				}
				
				{
					if( displayedScore != currentScore )
					{
						// Counts the displayed score toward the real one at a sixtieth of the gap
						// per frame, never less than 50. A gap of 6000 moves 100 per frame; a gap
						// of 30 is closed in one step, since Min caps the step at the gap.
						int	scoreDeltaPerFrame	= Math.Max( Math.Abs(currentScore-displayedScore)/60, 50);
						
						if( currentScore > displayedScore )
						{
							displayedScore	+= Math.Min( currentScore-displayedScore, scoreDeltaPerFrame );
						}
						else
						{
							displayedScore	-= Math.Min( displayedScore-currentScore, scoreDeltaPerFrame );
						}
					}
					
					// Popups queued this frame enter the World here, then the list is emptied.
					foreach( Actor popup in NewPopups )
					{
						World.Add(popup);
					}
					NewPopups.Clear();
					
					pulseAnim	+= 0.05f;
					starburstAnim	+= 0.003f;
					
					// The sound plays only on the first frame a high score is beaten, while
					// newHiscoreAnim is still 0. If the score falls back below, the animation
					// resets.
					if( GameParams.gameType == GameType.ScoreAttack )
					{
						int beatenHiscore	= GetBeatenHiscore();
						if( beatenHiscore != 0 )
						{
							if( newHiscoreAnim == 0 )
							{
								Assets.Common.AchievedHiscore.PlayOneShot();
							}
							newHiscoreAnim	+= Time.FrameTime;
						}
						else
						{
							newHiscoreAnim	= 0;
						}
					}
					
					// The pause icon fades in at 2 per second while playing unpaused, and out
					// otherwise.
					if( State == FlowState.Playing && !gamePaused )
					{
						if( pauseIconFade < 1 )
						{
							pauseIconFade	+= Time.FrameTime*2.0f;
						}
					}
					else if( pauseIconFade > 0 )
					{
						pauseIconFade	-= Time.FrameTime*2.0f;
					}
					
					// The pause icon never gets above half opacity, even though the fade counts up
					// toward 1.
					pauseIconFade	= Math.Min( Math.Max( pauseIconFade, 0.0f ), 0.5f );
					
					// The intro forces full alpha. Unpaused frames fade the text in at 2 per
					// second, and paused frames fade it out.
					if( State == FlowState.RoundIntro )
					{
						topOfScreenTextFade	= 1.0f;
					}
					else if( !gamePaused )
					{
						if( topOfScreenTextFade < 1 )
						{
							topOfScreenTextFade	+= Time.FrameTime*2.0f;
						}
					}
					else if( topOfScreenTextFade > 0 )
					{
						topOfScreenTextFade	-= Time.FrameTime*2.0f;
					}
					
					topOfScreenTextFade	= Math.Min( Math.Max( topOfScreenTextFade, 0.0f ), 1.0f );
					
					// The band only shows while playing, sized by the text height Render measured
					// on the previous frame.
					var desiredFadeY	= 0.0f;
					
					if( State == FlowState.Playing )
					{
						desiredFadeY	= lastScoreAreaHeight + 16;
					}
					
					const float fadeLerp	= 0.1f;
					// The band height moves 10% of the way to its goal each frame.
					screenTopFadeY	= screenTopFadeY*(1.0f-fadeLerp) + desiredFadeY*fadeLerp;
					
					// A lerp of 1 snaps to the goal. Playing uses 0.3 and the outro 0.1.
					CameraPos			= CameraPos*(1.0f-lerp) + desiredCameraPos*lerp;
					CameraTarget		= CameraTarget*(1.0f-lerp) + desiredCameraTarget*lerp;
					
					// scrollY is added to both points, so the camera pans vertically without
					// tilting.
					GameCamera.SetLookAt( CameraPos + new Vector3(0,scrollY,0), CameraTarget + new Vector3(0,scrollY,0), new Vector3(0,1,0) );
				}
			}
		}
		
		private float GetSmoothedProgressSegment( float progress, float min, float max )
		{
			// Maps min to max onto 0 to 1. Example: 0.15 between 0.1 and 0.2 gives 0.5 before
			// clamping.
			progress	= (progress-min)/(max-min);
			
			progress	= Math.Min( Math.Max( progress, 0.0f ), 1.0f );
			
			// Cosine ease of the progress between min and max, giving 0 before min, 1 after max
			// and 0.5 halfway.
			progress	= ((float)(Math.Cos(progress*Math.PI)*0.5)+0.5f);
			
			return 1.0f-progress;
		}
		
		private float GetSmoothedProgressSegmentWithOvershoot( float progress, float min, float max, float overshoot )
		{
			progress	= (progress-min)/(max-min);
			
			progress	= Math.Min( Math.Max( progress, 0.0f ), 1.0f );
			// The angle runs past pi by the overshoot, so the curve rises above 1 before settling,
			// which gives a pop-in effect.
			float maxMult	= (float)(Math.Cos(Math.PI+overshoot))+1;
			
			// Example with overshoot 0.4: maxMult is about 0.079, the angle reaches pi (result 1)
			// at progress of about 0.82, and at progress 1 the angle is about 3.82 and the result
			// about 0.89.
			progress	= ((float)(Math.Cos(progress*(Math.PI+overshoot)*(1+maxMult))*0.5)+0.5f);
			
			return 1.0f-progress;
		}
		
		/// <summary>
		/// Linear blend: 0 gives a, 1 gives b, and 0.25 between 0 and 16 gives 4.
		/// </summary>
		private float Lerp( float a, float b, float lerp )
		{
			return a*(1.0f-lerp) + b*lerp;
		}
		
		public void Unpause()
		{
			gamePaused				= false;
		}
		
		/// <summary>
		/// Debug helpers that force grid or target state. The Playing checks read the change on the
		/// next frame.
		/// </summary>
		public void CheatClearGrid()
		{
			grid.Clear(false);
		}
		
		public void CheatPrimaryTargetOK()
		{
			if( primaryTarget != null )
			{
				primaryTarget.achieved	= true;
			}
		}
		
		public void CheatSecondaryTargetOK()
		{
			if( secondaryTarget != null )
			{
				secondaryTarget.achieved	= true;
			}
		}
		
		public void CheatPrimaryTargetFail()
		{
			if( primaryTarget != null )
			{
				primaryTarget.failed	= true;
			}
		}
		
		public void CheatSecondaryTargetFail()
		{
			if( secondaryTarget != null )
			{
				secondaryTarget.failed	= true;
			}
		}
		
		/// <summary>
		/// With no targets it returns true, so a credits page or a stage file with no target counts
		/// as achieved.
		/// </summary>
		public bool IsPrimaryObjectiveAchieved()
		{
			if( primaryTarget != null )
			{
				// Failure-only targets are never marked achieved. They count as met once the grid
				// is clear, and a failed one ends the round first through
				// IsPrimaryObjectiveFailed.
				if( primaryTarget.IsFailureOnly() )
				{
					if( !isGridClear )
					{
						return false;
					}
				}
				else
				{
					if( primaryTarget.failed || !primaryTarget.achieved )
					{
						return false;
					}
				}
			}
			
			// A required secondary target must be met as well for the primary objective to count.
			// An optional one is ignored here.
			if( secondaryTarget != null && !secondaryTarget.optional )
			{
				if( secondaryTarget.IsFailureOnly() )
				{
					if( !isGridClear )
					{
						return false;
					}
				}
				else
				{
					if( secondaryTarget.failed || !secondaryTarget.achieved )
					{
						return false;
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// True when the primary, or a required secondary, is flagged failed. An optional secondary
		/// never fails the stage.
		/// </summary>
		public bool IsPrimaryObjectiveFailed()
		{
			if( primaryTarget != null )
			{
				if( primaryTarget.failed )
				{
					return true;
				}
			}
			
			if( secondaryTarget != null && !secondaryTarget.optional )
			{
				if( secondaryTarget.failed )
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// The primary must be met first, by the same rules as IsPrimaryObjectiveAchieved. With no
		/// secondary target the result then is true.
		/// </summary>
		public bool IsSecondaryObjectiveAchieved()
		{
			if( primaryTarget != null )
			{
				if( primaryTarget.IsFailureOnly() )
				{
					if( !isGridClear )
					{
						return false;
					}
				}
				else
				{
					if( primaryTarget.failed || !primaryTarget.achieved )
					{
						return false;
					}
				}
			}
		
			if( secondaryTarget != null )
			{
				if( secondaryTarget.IsFailureOnly() )
				{
					// A passive failure-only secondary counts as met without clearing the grid.
					// The primary target is still checked above.
					if (secondaryTarget.passive) {
						return true;
					}
					if( !isGridClear )
					{
						return false;
					}
				}
				else
				{
					// Returns at once, so a non-failure-only secondary target decides the result.
					return !secondaryTarget.failed && secondaryTarget.achieved;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Picks the menu to return to, then fades out and queues a new MenuScene. The stageCleared
		/// parameter hides the field of the same name inside this method.
		/// </summary>
		public void ReturnToMainMenu( bool quitting, bool stageCleared )
		{
			MenuScene.MenuState	returnState	= MenuScene.MenuState.MainMenu;
			
			switch( GameParams.gameType )
			{
			case GameType.ScoreAttack:
			{
				if( quitting )
				{
					returnState	= MenuScene.MenuState.MainMenu;
				}
				else if( currentScore > GameState.Current.scoreAttackHiscores[Settings.NumHiscores - 1].score )
				{
					returnState	= MenuScene.MenuState.HiscoreEntry;
				}
				else
				{
					returnState	= GameState.Current.scoreAttackHiscores[0].score > 0
						? MenuScene.MenuState.ScoreAttackHiscores
						: MenuScene.MenuState.MainMenu;
				}
				break;
			}
			case GameType.Puzzle:
			{
				returnState	= MenuScene.MenuState.PuzzleSelect;
				
				if( stageCleared && ShouldShowPuzzleEnding() )
				{
					returnState	= MenuScene.MenuState.PuzzleClear;
				}
				break;
			}
			case GameType.Story:
			{
				returnState	= MenuScene.MenuState.StorySelect;
				
				if( stageCleared && ShouldShowAnyEnding() )
				{
					if( ShouldShowAnyVaultEnding() )
					{
						// The first vault in index order with a pending ending wins. Vault0Clear +
						// i relies on the vault clear states being consecutive in MenuState.
						for( int i = 0; i < 7; i++ )
						{
							if( ShouldShowVaultEnding( i ) )
							{
								returnState	= MenuScene.MenuState.Vault0Clear + i;
								break;
							}
						}
					}
					else if( ShouldShowQuestFullEnding() )
					{
						returnState	= MenuScene.MenuState.QuestFullClear;
					}
					else if( ShouldShowQuestEnding() )
					{
						returnState	= MenuScene.MenuState.QuestClear;
					}
				}
				break;
			}
			case GameType.Credits:
			{
				returnState	= MenuScene.MenuState.OptionsMenu;
				break;
			}
			}
				
			// The menu scene is only created once the fade-out ends.
			FadeOut(delegate {
				QueueNewActiveScene( new MenuScene( returnState ) );
			});
		}
		
		/// <summary>
		/// Gated on the shown flag in saved state, which this class only reads.
		/// </summary>
		public bool ShouldShowQuestEnding()
		{
			return GameParams.gameType == GameType.Story
				&& !GameState.Current.shownQuestEnding
				&& GameState.Current.AreAllQuestStagesClear();
		}
		
		/// <summary>
		/// Needs both the quest and bonus stages clear. ReturnToMainMenu checks it before the plain
		/// quest ending, so it takes priority.
		/// </summary>
		public bool ShouldShowQuestFullEnding()
		{
			return GameParams.gameType == GameType.Story
				&& !GameState.Current.shownQuestFullEnding
				&& GameState.Current.AreAllQuestStagesClear()
				&& GameState.Current.AreAllBonusStagesClear() ;
		}
		
		public bool ShouldShowPuzzleEnding()
		{
			return GameParams.gameType == GameType.Puzzle
				&& !GameState.Current.shownPuzzleEnding
				&& GameState.Current.AreAllPuzzleStagesClear();
		}
		
		/// <summary>
		/// Story only. It asks ShouldShowVaultEnding for each of the seven vault indices.
		/// </summary>
		public bool ShouldShowAnyVaultEnding()
		{
			if( GameParams.gameType != GameType.Story )
			{
				return false;
			}
			
			for( int i = 0; i < 7; i++ )
			{
				if( ShouldShowVaultEnding(i) )
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// True when the current stage lies in the vault's inclusive stage range, that vault's
		/// ending has not been shown, and all its stages are clear.
		/// </summary>
		public bool ShouldShowVaultEnding( int bonusVault )
		{
			if( GameParams.gameType != GameType.Story )
			{
				return false;
			}
			
			int	start;
			int	end;
			GameState.Current.GetBonusVaultStageRange( bonusVault, out start, out end );
			
			if( GameParams.StageIndex >= start && GameParams.StageIndex <= end )
			{
				if( !GameState.Current.shownBonusVaultEnding[bonusVault] )
				{
					if( GameState.Current.AreAllBonusVaultStagesClear(bonusVault) )
					{
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Used both to drop the fail screen and the chained next stage, and to pick an ending
		/// menu.
		/// </summary>
		public bool ShouldShowAnyEnding()
		{
			return ShouldShowQuestEnding() ||
				ShouldShowQuestFullEnding() ||
				ShouldShowPuzzleEnding() ||
				ShouldShowAnyVaultEnding();
		}
		
		/// <summary>
		/// Read every frame, so the length follows IsSecondaryObjectiveAchieved while game over
		/// runs.
		/// </summary>
		private float GameOverLength
		{
			get {
				// A story stage whose bonus vault unlocks keeps game over for 10 s instead of 2.5
				// s so the unlock message has time to show.
				if ((GameParams.gameType == GameScene.GameType.Story) && IsSecondaryObjectiveAchieved() && Progression.GetStageSecondaryUnlock(GameParams.StageIndex) >= 0) {
					return _GameOverBonusVaultUnlockLength;
				} else {
					return GameScene._GameOverLength;
				}
			}
		}
		
		/// <summary>
		/// Draws post-process passes for entities that implement IIngotsRenderPostProcess, then the
		/// 2D overlay with depth testing off: top band, pause icon, state banners with starbursts,
		/// score, high-score badge, intro values texture and target list, then the scene fade.
		/// </summary>
		public override void Render()
		{
			base.Render();
			
			foreach( Entity ent in World.AllEntities )
			{
				var renderedEnt	= ent as IIngotsRenderPostProcess;
				
				if( renderedEnt != null )
				{
					renderedEnt.RenderPostProcess();
				}
			}
			
			if( State		== FlowState.IntroTutorial )
			{
				DrawFade();
				// The tutorial draws its own UI.
				return;	// Tutorial renders its own UI
			}
			
			// Runs from 0 to 1 through each timed state and stays 0 while playing. The banner
			// timings below are fractions of it.
			float	stateAnimLerp	= 0;
			
			switch( State )
			{
			case FlowState.RoundIntro:
				stateAnimLerp	= (IntroLength - StateTimer)/IntroLength;
				break;
			case FlowState.RoundOutro:
				stateAnimLerp	= (OutroLength - StateTimer)/OutroLength;
				break;
			case FlowState.GameOver:
				stateAnimLerp	= (GameOverLength - StateTimer)/GameOverLength;
				break;
			}
			
			int	beatenHiscore = 0;
			if (GameParams.gameType == GameType.ScoreAttack) {
				beatenHiscore = GetBeatenHiscore();
			}
			
			const float aspect	= 1.0f;
			// Running Y for the text stacked at the top: score, then badge, then targets.
			float	textY		= 0.0f;
			
			
			RenderStateManager.DisableDepthTest();
			
			if( screenTopFadeY > 0 )
			{
				Shader.ActiveShader	= Shaders.Standard2DNoTex;
				
				Shader.ActiveShader.SetUniformCol( Shader.standardUniform_color, 0x80000000 );
				
				// Stretches the unit quad to the display width and the current band height.
				Matrix4	m	= Matrix4.Translation(new Vector3(0,0,0)) * Matrix4.Scale( new Vector3( DisplayManager.MainDisplayWidth, screenTopFadeY, 1 ) );
				RenderStateManager.SetWorldMatrix2D( ref m );
				
				fadePrim.Render();
			}
			
			if( pauseIconFade > 0 )
			{
			
				HSTexture	pauseIconTex	= Assets.Common.PauseIcon;
				
				float	iconScale		= GetPauseButtonScale();
				
				// pauseIconFade is capped at 0.5, so alpha peaks at 127.
				int		pauseAlpha		= (int)(255.0f*pauseIconFade);
				
				uint		pauseIconCol		= (uint)(0xFFFFFF|pauseAlpha<<24);
				
				DrawingTools.Draw2DQuad( new Vector3( DisplayManager.MainDisplayWidth-pauseIconTex.Width*iconScale, 0, 0.01f ), new Vector2(pauseIconTex.Width,pauseIconTex.Height)*iconScale, pauseIconTex, pauseIconCol );
			}
			
			Vector2			extents;
			var	titleFont	= Assets.Common.TitleFont;
			
			var	hugeFont	= Assets.Common.HugeTitleFont;
			
			if( State == FlowState.RoundIntro && GameParams.gameType != GameType.Credits )
			{
				var starsize = new Vector2(DisplayManager.MainDisplayWidth * 1.5f, DisplayManager.MainDisplayWidth * 0.5f);
				var starpos = new Vector3(DisplayManager.MainDisplayWidth * 0.5f, DisplayManager.MainDisplayHeight * 0.25f, 0.1f);
				// The first factor pops the starburst in over the first 30%. The second uses 1
				// minus the progress, so it shrinks away between 65% and 75%.
				starsize *= GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.0f, 0.3f, 0.4f ) *
							GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.25f, 0.35f, 0.5f );				
				RenderStarburst(starpos, starsize, starburstAnim);
				
				string message	= "";
				if (GameParams.gameType == GameType.ScoreAttack) {
					message	= string.Format( PSSCommon.LocalisationManager.Translate("%GAME_ROUND%"), currentRound.ToString("d2") );
				} else if (GameParams.gameType == GameType.Puzzle) {
					// Puzzle stages start at index 1000 and are shown counting from 01.
					message	= string.Format( PSSCommon.LocalisationManager.Translate("%GAME_PUZZLE%"), (GameParams.StageIndex - 1000 + 1).ToString("d2") );
				} else if (GameParams.gameType == GameType.Story) {
					message	= string.Format( PSSCommon.LocalisationManager.Translate("%GAME_STAGE%"), (GameParams.StageIndex + 1).ToString("d2") );
				}
				
				float	messageScale = GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.1f, 0.4f, 0.5f ) *
						GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.3f, 0.4f, 0.5f );
				
				// Fades in over the first 20% and out between 70% and 80%.
				int	alphaLite	= (int)(255.0f*GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.2f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.7f, 0.8f )));
				
				uint	colLite		= (uint)(alphaLite<<24|(0xFFFFFF));
				
				extents	= hugeFont.GetTextExtents( message, messageScale, aspect );
				
				hugeFont.DrawText(message, (DisplayManager.MainDisplayWidth-extents.X)*0.5f, starpos.Y-extents.Y*0.5f, 0.1f, colLite, messageScale, aspect);
			}
			
			
			if( State == FlowState.RoundOutro && GameParams.gameType != GameType.Credits )
			{
				var starsize = new Vector2(DisplayManager.MainDisplayWidth * 1.5f, DisplayManager.MainDisplayWidth * 0.5f);
				var starpos = new Vector3(DisplayManager.MainDisplayWidth * 0.5f, DisplayManager.MainDisplayHeight * 0.5f, 0.1f);
				starsize *= GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.0f, 0.3f, 0.4f ) *
							GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.25f, 0.35f, 0.5f );				
				RenderStarburst(starpos, starsize, starburstAnim);
				
				string[]	message	= PSSCommon.LocalisationManager.Translate("%GAME_TARGET_ACHIEVED%").Split('\n');
				
				float messageScale = GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.1f, 0.4f, 0.5f ) *
						GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.3f, 0.4f, 0.5f );
				
				int	alphaLite	= (int)(255.0f*GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.2f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.7f, 0.8f )));
				
				uint	colLite		= (uint)(alphaLite<<24|(0xFFFFFF));
				
				DrawCentredText(	message,
								new Vector2(DisplayManager.MainDisplayWidth*0.5f, DisplayManager.MainDisplayHeight*0.5f),
								hugeFont, colLite,
								messageScale, aspect );
			}
			
			if( State == FlowState.GameOver )
			{
				// Decides both the headline and the layout. Score attack counts only a beaten high
				// score, and story or puzzle count the primary objective.
				bool achievedSomething	= true;
				
				if( GameParams.gameType == GameType.ScoreAttack )
				{
					achievedSomething	= beatenHiscore != 0;
				}
				else if (GameParams.gameType == GameType.Credits) {
					achievedSomething = true;
				}
				else if( primaryTarget != null )
				{
					achievedSomething	= IsPrimaryObjectiveAchieved();
				}
				
				float	starSpotY;
				
				if( achievedSomething )
				{
					starSpotY	= DisplayManager.MainDisplayHeight*0.3f;
				}
				else
				{
					// A failed result starts mid-screen and slides up to 30% of the height between
					// 30% and 40% of the animation.
					starSpotY	= Lerp( DisplayManager.MainDisplayHeight*0.5f, DisplayManager.MainDisplayHeight*0.3f, GetSmoothedProgressSegment( stateAnimLerp, 0.3f, 0.4f ) );
				}
				
				var starsize = new Vector2(DisplayManager.MainDisplayWidth * 1.5f, DisplayManager.MainDisplayWidth * 0.5f);
				var starpos = new Vector3(DisplayManager.MainDisplayWidth * 0.5f, starSpotY, 0.1f);
				if( achievedSomething )
				{
					starsize *= GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.0f, 0.1f, 0.2f )*
					GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.15f, 0.25f, 0.5f );	
				}
				else
				{			
					starsize *= GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.0f, 0.1f, 0.2f )*
								GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.7f, 0.8f, 0.5f );
				}
				RenderStarburst(starpos, starsize, starburstAnim);
				
				string[]	headline	= PSSCommon.LocalisationManager.Translate("%GAME_OVER%").Split('\n');
				
				if( GameParams.gameType == GameType.ScoreAttack )
				{
					headline	= beatenHiscore != 0
						? PSSCommon.LocalisationManager.Translate("%GAME_NEW_HISCORE%").Split('\n') 
						: PSSCommon.LocalisationManager.Translate("%GAME_OVER%").Split('\n');
				}
				
				if( GameParams.gameType == GameType.Puzzle ) {
					headline	= achievedSomething
						? PSSCommon.LocalisationManager.Translate("%GAME_PUZZLE_CLEAR%").Split('\n') 
						: PSSCommon.LocalisationManager.Translate("%GAME_OVER_PUZZLE%").Split('\n');	
				}
				
				if( GameParams.gameType == GameType.Story )
				{
					headline	= achievedSomething
					? PSSCommon.LocalisationManager.Translate("%GAME_STAGE_COMPLETE%").Split('\n') 
					: PSSCommon.LocalisationManager.Translate("%GAME_OVER_QUEST%").Split('\n');
					if( achievedSomething && secondaryTarget != null && !IsSecondaryObjectiveAchieved() )
					{
						headline	= PSSCommon.LocalisationManager.Translate("%GAME_STAGE_CLEAR%").Split('\n');
					}
				}
				
				if( GameParams.gameType == GameType.Credits ) {
					headline = PSSCommon.LocalisationManager.Translate("%CREDITS_THANKS%").Split('\n');
				}
				
				float	titleScale	= 1.0f;
				
				foreach( var s in headline )
				{
					// Measured at scale one, so titleScale ends at the smallest fit over all
					// headline lines.
					extents	= Assets.Common.HugeTitleFont.GetTextExtents( s, Vector2.One );
					// The headline shrinks to fit the screen width with a 20 pixel margin, and
					// never grows above 1.
					titleScale	= Math.Min( titleScale, (DisplayManager.MainDisplayWidth-20)/extents.X );
				}
				
				float	titleDrawScale;
				int		titleAlphaFade;
				
				
				if( achievedSomething )
				{
					// A successful headline may grow past titleScale, up to titleScale divided by
					// 0.75. Example: a titleScale of 0.6 draws at up to 0.8.
					titleDrawScale		= GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.1f, 0.2f, 0.3f )*
										GetSmoothedProgressSegmentWithOvershoot( 1.0f-stateAnimLerp, 0.2f, 0.3f, 0.5f )*
										Math.Min( 1.0f, titleScale/0.75f );
					titleAlphaFade	= 0xFF;
				}
				else
				{
					titleDrawScale		= GetSmoothedProgressSegmentWithOvershoot( stateAnimLerp, 0.1f, 0.2f, 0.3f )*titleScale;
					titleAlphaFade	= (int)(0xFF*GetSmoothedProgressSegment( 1.0f-stateAnimLerp, 0.1f, 0.2f ));
				}
				
				uint	titleColFade		= (uint)(titleAlphaFade<<24|(0xFFFFFF));
				
				DrawCentredText(	headline, new Vector2(DisplayManager.MainDisplayWidth*0.5f, starSpotY),
								Assets.Common.HugeTitleFont, titleColFade,
								titleDrawScale, aspect );
				
				if (GameParams.gameType != GameType.Credits) {
					
					// Score text starts at 40% of the height. A failed result first shows a
					// your-score line there.
					float	yourScoreTextY	= DisplayManager.MainDisplayHeight*0.4f;
					if( !achievedSomething )
					{
						var	yourScoreText	= PSSCommon.LocalisationManager.Translate("%GAME_YOUR_SCORE%");
						
						float	yourScoreTextScale	= 1.0f;
						
						int	yourScoreAlpha			= (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.35f, 0.45f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
						
						uint	yourScoreColFade		= (uint)(yourScoreAlpha<<24|(0xFFFFFF));
						
						extents	= titleFont.GetTextExtents( yourScoreText, yourScoreTextScale, aspect );
						
						titleFont.DrawText(	yourScoreText, (DisplayManager.MainDisplayWidth-extents.X)*0.5f,
											yourScoreTextY, 0.1f, yourScoreColFade,
											yourScoreTextScale, aspect );
						
						yourScoreTextY	+= extents.Y;
					}
					
					var	score	= GameUtils.FormatCurrency( currentScore );
					
					// A successful result uses the huge font and a white colour, and a failed one
					// the title font and a grey colour.
					var	scoreFont	= achievedSomething ? hugeFont : titleFont;
					
					float	scoreScale	= 1.0f;
					
					int		scoreAlphaFade;
					
					if( achievedSomething )
					{
						scoreAlphaFade		= (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.25f, 0.35f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
					}
					else
					{
						scoreAlphaFade		= (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.35f, 0.45f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
					}
					
					uint	scoreColFade		= (uint)(scoreAlphaFade<<24|(achievedSomething ? (uint)(0xFFFFFF) : (uint)(0xC7C9C9)));
					
					extents	= scoreFont.GetTextExtents( score, scoreScale, aspect );
					
					// A wide score is shrunk to 98% of the screen width.
					if( extents.X > DisplayManager.MainDisplayWidth )
					{
						// Measured again after scaling, so the centring uses the shrunk width.
						scoreScale	= 0.98f * (DisplayManager.MainDisplayWidth/extents.X);
						
						extents	= scoreFont.GetTextExtents( score, scoreScale, aspect );
					}
					
					scoreFont.DrawText(score, (DisplayManager.MainDisplayWidth-extents.X)*0.5f, yourScoreTextY, 0.1f, scoreColFade, scoreScale, aspect);
					
					yourScoreTextY	+= extents.Y;
					yourScoreTextY	+= 8;
					
					// beatenHiscore is only set in score attack, so this block shows the beaten
					// score under the player's.
					if( beatenHiscore > 0 )
					{
						if( GameParams.gameType == GameType.ScoreAttack )
						{
							var	oldHiscoreHeadline	= achievedSomething
								? PSSCommon.LocalisationManager.Translate("%GAME_OLD_HISCORE%")
								: PSSCommon.LocalisationManager.Translate("%GAME_CURRENT_HISCORE%");
							
							float	oldHiscoreHeadlineScale	= 1.0f;
							
							int	oldHiscoreHeadlineAlpha			= (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.4f, 0.5f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
							
							uint	oldHiscoreHeadlineColFade		= (uint)(oldHiscoreHeadlineAlpha<<24|(0xFFFFFF));
							
							extents	= titleFont.GetTextExtents( oldHiscoreHeadline, oldHiscoreHeadlineScale, aspect );
					
							titleFont.DrawText(	oldHiscoreHeadline, (DisplayManager.MainDisplayWidth-extents.X)*0.5f,
												yourScoreTextY, 0.1f, oldHiscoreHeadlineColFade,
												oldHiscoreHeadlineScale, aspect );
							
							yourScoreTextY	+= extents.Y;
						}
						
						if( GameParams.gameType == GameType.ScoreAttack )
						{
							var	oldHiscoreScore	= GameUtils.FormatCurrency(beatenHiscore);
							
							float	oldHiscoreScoreScale	= 1.0f;

							int	oldHiscoreScoreAlpha			= (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.4f, 0.5f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
							
							uint	oldHiscoreScoreColFade		= (uint)((oldHiscoreScoreAlpha<<24)|(achievedSomething ? (uint)(0x0CA3E1) : (uint)(0x65D2DF)));
							
							extents	= titleFont.GetTextExtents( oldHiscoreScore, oldHiscoreScoreScale, aspect );
					
							titleFont.DrawText(	oldHiscoreScore, (DisplayManager.MainDisplayWidth-extents.X)*0.5f,
												yourScoreTextY, 0.1f, oldHiscoreScoreColFade,
												oldHiscoreScoreScale, aspect );
							
							yourScoreTextY	+= extents.Y;
						}
					}
					
					// Same condition as the long GameOverLength, so the unlock text has the extra
					// time to show.
					if( GameParams.gameType == GameType.Story && IsSecondaryObjectiveAchieved() && Progression.GetStageSecondaryUnlock( GameParams.StageIndex ) >= 0 ) {
								
						var unlockFont = Assets.Common.TitleFont;
						string[] unlockedMsg =  PSSCommon.LocalisationManager.Translate("%QUEST_BONUS_UNLOCKED%").Split('\n');
						int unlockAlpha = (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.43f, 0.5f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.5f, 0.6f )));
						uint unlockColFade		= (uint)(unlockAlpha<<24|(0xFFFFFF));
						Vector2[] unlockExtents = new Vector2[unlockedMsg.Length];
						float unlockExtentsY = 0.0f;
						float unlockScale = 2.0f;
						float unlockScaleMin = 1.0f;
						for (int i = 0; i < unlockedMsg.Length; i++) {
							if (unlockedMsg[i].Length > 0) {
								// Only non-empty lines are measured, each fitted into 95% of the
								// width. The fit never goes above 1.
								unlockScaleMin = Math.Min(unlockScaleMin, DisplayManager.MainDisplayWidth * 0.95f / unlockFont.GetTextExtents(unlockedMsg[i], 1.0f, aspect).X);
							} 
						}
						// The unlock text starts at the fitted scale plus 2 and shrinks down to
						// the fitted scale between 43% and 50% of the animation.
						unlockScale = unlockScaleMin + unlockScale - unlockScale * GetSmoothedProgressSegment( stateAnimLerp, 0.43f, 0.5f );
						for (int i = 0; i < unlockedMsg.Length; i++) {
							unlockExtents[i] = unlockFont.GetTextExtents(unlockedMsg[i], unlockScale, aspect);
							unlockExtentsY += unlockExtents[i].Y;
						}
						
						Vector2	startPos	= new Vector2(DisplayManager.MainDisplayWidth*0.5f, DisplayManager.MainDisplayHeight*0.7f);
						float curY = startPos.Y - unlockExtentsY * 0.5f;
						for (int i=0; i < unlockedMsg.Length; i++) {
							unlockFont.DrawText(unlockedMsg[i], (startPos.X) - unlockExtents[i].X * 0.5f, curY, 0.1f, unlockColFade, unlockScale, aspect);
							curY += unlockExtents[i].Y;
						}
					}
				}
			}
			
			{
				// The running score sits at the top of the screen on every frame.
				float	displayedScoreY		= textY;
				var		displayedScoreText	= GameUtils.FormatCurrency( displayedScore );
				float	displayedScoreScale	= 1.0f;
				
				extents	= titleFont.GetTextExtents( displayedScoreText, displayedScoreScale, aspect );
				
				float	maxScoreWidth	= DisplayManager.MainDisplayWidth*0.95f;
				
				// Both the scale and the measured extents shrink together, so the centring stays
				// right.
				if( extents.X > maxScoreWidth )
				{
					float	shrink	= maxScoreWidth/extents.X;
					displayedScoreScale	*= shrink;
					extents				*= shrink;
				}
				
				int		displayedScoreAlpha	= 255;
				
				if( State == FlowState.RoundIntro && displayedScore == 0 )
				{
					// On a fresh intro the score slides down from above the screen during the last
					// 20%.
					displayedScoreY	-= (1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.8f, 1.0f ))*(extents.Y*1.5f);
				}
				
				if( State == FlowState.GameOver )
				{
					// In game over the top score fades out in the first 10%, while the big score
					// below takes over.
					displayedScoreAlpha	= (int)(255.0f*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.1f )));
				}
				
				displayedScoreAlpha	= (int)(displayedScoreAlpha*topOfScreenTextFade);
				
				uint	displayedScoreCol	= (uint)(0xFFFFFF|displayedScoreAlpha<<24);
				
				titleFont.DrawText( displayedScoreText, (DisplayManager.MainDisplayWidth-extents.X)*0.5f, displayedScoreY, 0.1f, displayedScoreCol, displayedScoreScale, aspect );
				
				textY	+= extents.Y+4;
			}
			
			if( GameParams.gameType == GameType.ScoreAttack && beatenHiscore != 0 )
			{
				// The high score badge grows in over the first 4 seconds and shrinks back between
				// 4 and 8 seconds.
				float	hiscoreAnim	= newHiscoreAnim/2.0f;
				
				if( hiscoreAnim > 2.0f )
				{
					hiscoreAnim	= Math.Max( 4.0f-hiscoreAnim, 0.0f );
				}
				
				Vector2		hiscoreExtents	= Vector2.Zero;
				string[]	hiscoreLines	= PSSCommon.LocalisationManager.Translate("%GAME_NEW_HISCORE_SHORT%").Split('\n');
				
				foreach( var hiscoreLine in hiscoreLines )
				{
					Vector2	lineExtents	= titleFont.GetTextExtents( hiscoreLine, 1.0f, aspect );
					hiscoreExtents.X	= Math.Max( hiscoreExtents.X, lineExtents.X );
					hiscoreExtents.Y	= hiscoreExtents.Y + lineExtents.Y;
				}
				
				float	hiscoreHeight	= hiscoreExtents.Y*1.5f;
				
				var starsize	= new Vector2( hiscoreExtents.X*1.0f, hiscoreHeight*2.5f );
				var starpos		= new Vector3( DisplayManager.MainDisplayWidth*0.5f, textY+hiscoreHeight*0.5f, 0.1f );
				
				starsize	*= GetSmoothedProgressSegmentWithOvershoot( hiscoreAnim, 0.4f, 0.8f, 0.4f );
				
				if( State == FlowState.GameOver )
				{
					starsize	*= 1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.1f );
				}
				
				starsize	*= topOfScreenTextFade;
				
				RenderStarburst( starpos, starsize, starburstAnim );
				
				float	hiscoreScale	= GetSmoothedProgressSegmentWithOvershoot( hiscoreAnim, 0.5f, 0.8f, 0.4f );
				
				int		hiscoreAlpha	= 255;
				
				if( State == FlowState.GameOver )
				{
					hiscoreAlpha	= (int)(255.0f*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.1f )));
				}
				
				hiscoreAlpha	= (int)(hiscoreAlpha*topOfScreenTextFade);
				
				uint	hiscoreCol	= (uint)(0xFFFFFF|hiscoreAlpha<<24);
				
				DrawCentredText( hiscoreLines, new Vector2( DisplayManager.MainDisplayWidth*0.5f, textY+hiscoreHeight*0.5f ), titleFont, hiscoreCol, hiscoreScale, aspect );
				
				// Later text is pushed down by the badge height, and that push grows in as the
				// badge appears.
				textY	+= hiscoreHeight*GetSmoothedProgressSegment( hiscoreAnim, 0.0f, 0.4f );
			}
			
			if( State == FlowState.RoundIntro && GameParams.gameType != GameType.Credits )
			{
				var		valuesTex	= Assets.Gems.ValuesGSB;
				
				// Shown between 0% and 90% of the intro, fading at both ends.
				int		valuesAlpha	= (int)(255*GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.1f )*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.8f, 0.9f )));
				
				uint	valuesCol	= (uint)(0xFFFFFF|valuesAlpha<<24);
				
				DrawingTools.Draw2DQuadCentred( new Vector3( DisplayManager.MainDisplayWidth*0.5f, DisplayManager.MainDisplayHeight*0.75f, 0.1f ), new Vector2( valuesTex.Width, valuesTex.Height ), valuesTex, valuesCol );
			}
			
			if( GameParams.gameType != GameType.Credits )
			{
				float targetsOffsetY = 0;
				// Each target draws an optional bonus label, then its wrapped text with a state
				// marker in front.
				foreach (var target in GetAllTargets()) {
					float targetY = textY;
					
					// Displays narrower than 500 pixels draw target text at 70%.
					float targetScale = DisplayManager.MainDisplayWidth < 500 ? 0.7f : 1.0f;
					
					// During the intro, targets start at 30% of the height and slide up to their
					// normal place in the last 20%.
					if (State == GameScene.FlowState.RoundIntro) {
						float	targetYTop	= DisplayManager.MainDisplayHeight*0.30f;
						
						targetY	= Lerp( targetYTop, targetY, GetSmoothedProgressSegment( stateAnimLerp, 0.8f, 1.0f ) );

						targetY += targetsOffsetY;
						
					} else if (State == GameScene.FlowState.RoundOutro || State == GameScene.FlowState.GameOver) {
						// At the outro and game over, targets slide down to 62% of the height over
						// the first 20%.
						float	targetSpotY	= DisplayManager.MainDisplayHeight*0.62f;

						targetY	= Lerp( targetY, targetSpotY, GetSmoothedProgressSegment( stateAnimLerp, 0.0f, 0.2f ) );
						targetY += targetsOffsetY;
					}
					
					
					var targetStr	= "";
					// One colour for achieved targets and another for the rest. Its alpha byte is
					// filled in below.
					uint targetCol = target.IsAchieved() ? (uint)(0xFFFFFF) : (uint)(0x7CE1EC);
					if (target is GameScene.ScoreTarget) {
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_SCORE_SHORT%"), GameUtils.FormatCurrency( ((GameScene.ScoreTarget)target).score ) );
					} else if (target is GameScene.BlockSizeTarget) {
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_SIZE_SHORT%"), ((GameScene.BlockSizeTarget)target).width + "x" + ((GameScene.BlockSizeTarget)target).height);
					} else if (target is GameScene.MaxDropTarget) {
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_FALLDIST_SHORT%"), ((GameScene.MaxDropTarget)target).maxDrop);
					} else if (target is GameScene.RemoveInOrderTarget) {
						// Bracketed tokens are passed into the translated text as written.
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_SEQUENCE_SHORT%"), "[BRONZE] [SILVER] [GOLD]");
					} else if (target is GameScene.RemovableBlocksTarget) {
						var removableTarget	= (GameScene.RemovableBlocksTarget)target;
						string allowedBlocks	= "";
						
						// The list names the types that may not be removed. Example: an allowed
						// string of only B gives "[SILVER] [GOLD]".
						if( !removableTarget.bronzeRemovable )
						{
							allowedBlocks	+= "[BRONZE]";
						}
						if( !removableTarget.silverRemovable )
						{
							if( !removableTarget.bronzeRemovable )
							{
								allowedBlocks	+= " ";
							}
							allowedBlocks	+= "[SILVER]";
						}
						if( !removableTarget.goldRemovable )
						{
							if( !removableTarget.bronzeRemovable || !removableTarget.silverRemovable )
							{
								allowedBlocks	+= " ";
							}
							allowedBlocks	+= "[GOLD]";
						}
						
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_NOBLOCKS_SHORT%"), allowedBlocks);
					} else if (target is GameScene.DontTouchBottomTarget) {
						var dontTouchBottomTarget	= (GameScene.DontTouchBottomTarget)target;
						string appliedBlocks		= "";
						
						if( dontTouchBottomTarget.applyToBronze )
						{
							appliedBlocks	+= "[BRONZE]";
						}
						if( dontTouchBottomTarget.applyToSilver )
						{
							if( dontTouchBottomTarget.applyToBronze )
							{
								appliedBlocks	+= " ";
							}
							appliedBlocks	+= "[SILVER]";
						}
						if( dontTouchBottomTarget.applyToGold )
						{
							if( dontTouchBottomTarget.applyToBronze || dontTouchBottomTarget.applyToSilver )
							{
								appliedBlocks	+= " ";
							}
							appliedBlocks	+= "[GOLD]";
						}
					
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_NODROP_SHORT%"), appliedBlocks);
					} else if (target is GameScene.MakeRingsTarget) {
						var makeRingsTarget	= (GameScene.MakeRingsTarget)target;
						string ringsNeeded	= "";
						bool multipleRings	= false;
						if( makeRingsTarget.needBronzeRing )
						{
							ringsNeeded	+= "[BRONZE]";
						}
						if( makeRingsTarget.needSilverRing )
						{
							if( makeRingsTarget.needBronzeRing )
							{
								ringsNeeded	+= " ";
								multipleRings	= true;
							}
							ringsNeeded	+= "[SILVER]";
						}
						if( makeRingsTarget.needGoldRing )
						{
							if( makeRingsTarget.needBronzeRing || makeRingsTarget.needSilverRing )
							{
								ringsNeeded	+= " ";
								multipleRings	= true;
							}
							ringsNeeded	+= "[GOLD]";
						}
						
						// The plural text is chosen whenever two or more ring types are listed.
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate( multipleRings ? "%OBJECTIVE_RING2_SHORT%" : "%OBJECTIVE_RING1_SHORT%"), ringsNeeded);
					} else if (target is GameScene.MinRemovableSizeTarget) {
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_MINSIZE_SHORT%"), ((GameScene.MinRemovableSizeTarget)target).minSize);
					} else if (target is GameScene.OnlyRemoveHallmarksTarget) {
						targetStr	= PSSCommon.LocalisationManager.Translate("%OBJECTIVE_HALLMARK_SHORT%");
					} else if (target is GameScene.BronzeCostsMoneyTarget) {
						targetStr	= string.Format( PSSCommon.LocalisationManager.Translate("%OBJECTIVE_BRONZE_SHORT%"), "[BRONZE]");
					} else {
						targetStr	= "Unknown target type";
					}
					
					float textScale	= 1;
					
					int	alpha255	= 0xFF;
					
					if( State == FlowState.RoundIntro )
					{
						alpha255	= (int)(0xFF*GetSmoothedProgressSegment( stateAnimLerp, 0.3f, 0.4f ));
					}
					else if( State == FlowState.RoundOutro )
					{
						alpha255	= (int)(0xFF*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
					}
					else if( State == FlowState.GameOver )
					{
						alpha255	= (int)(0xFF*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.6f, 0.9f )));
						if( GameParams.gameType == GameType.Story && IsSecondaryObjectiveAchieved() && Progression.GetStageSecondaryUnlock( GameParams.StageIndex ) >= 0 )
						{
							// With a bonus unlock, targets fade out earlier, between 40% and 50%,
							// leaving room for the unlock message.
							alpha255	= (int)(0xFF*(1.0f-GetSmoothedProgressSegment( stateAnimLerp, 0.4f, 0.5f )));
						}
					}
					
					alpha255	= (int)(alpha255*topOfScreenTextFade);
					
					// The alpha goes into the top byte, keeping the RGB chosen above.
					targetCol		= (targetCol&0xFFFFFF)|((uint)(alpha255)<<24);
					
					string	achievedMarker	= "[BULLET]";
					
					// A failure-only target shows a cross once failed. Otherwise it shows a bullet
					// while playing and a tick at the outro and game over.
					if( target.IsFailureOnly() )
					{
						if( State == FlowState.RoundOutro || State == FlowState.GameOver )
						{
							if( target.failed )
							{
								achievedMarker	= "[CROSS]";
							}
							else
							{
								achievedMarker	= "[TICK]";
							}
						}
						else
						{
							if( target.failed )
							{
								achievedMarker	= "[CROSS]";
							}
							else
							{
								achievedMarker	= "[BULLET]";
							}
						}
					}
					else
					{
						// For other targets a tick means achieved, a cross means failed or unmet
						// by the end, and a bullet means still open.
						if( target.IsAchieved() )
						{
							achievedMarker	= "[TICK]";
						}
						else if( target.failed )
						{
							achievedMarker	= "[CROSS]";
						}
						else if( State == FlowState.RoundOutro || State == FlowState.GameOver )
						{
							achievedMarker	= "[CROSS]";
						}
						else
						{
							achievedMarker	= "[BULLET]";
						}
					}
					
					
					// A changed marker stays for half a second while the new one animates in from
					// four times its size.
					if( target.displayedState == "" || target.displayedState == achievedMarker )
					{
						target.displayedState	= achievedMarker;
						target.stateAnim		= 0;
					}
					else
					{
						target.stateAnim		+= Time.FrameTime;
						
						if( target.stateAnim >= 0.5f )
						{
							target.displayedState	= achievedMarker;
							target.stateAnim		= 0;
						}
					}
					
					targetStr	= target.displayedState + targetStr;
					
					
					if( target.optional )
					{
						uint	optionalBonusCol		= 0xFFFFFF;
						var	optionalBonus		= PSSCommon.LocalisationManager.Translate("%OBJECTIVE_BONUS%");
						
						const int	mul		= 75;
						const int	div		= 100;
						
						// The bonus label uses 75% of the target's alpha, so 255 becomes 191.
						int	optionalBonusAlpha	= (alpha255*mul)/div;
						
						optionalBonusCol	= (optionalBonusCol&0xFFFFFF)|((uint)(optionalBonusAlpha)<<24);
						
						var	optionalBonusExtents	= titleFont.GetTextExtents( optionalBonus, targetScale*textScale, aspect );
						titleFont.DrawText(optionalBonus, (DisplayManager.MainDisplayWidth-optionalBonusExtents.X)*0.5f, targetY, 0.1f, optionalBonusCol, targetScale*textScale, aspect);
						
						// During intro and outro, targets are laid out on their own offset and do
						// not push down the shared text position.
						if( State != FlowState.RoundIntro && State != FlowState.RoundOutro )
						{
							textY	+= optionalBonusExtents.Y+4;
						}
						// The label moves this target's text down. During the intro and outro it
						// also moves the later targets through targetsOffsetY.
						targetY	+= optionalBonusExtents.Y+4;
						targetsOffsetY += optionalBonusExtents.Y+4;
					}
					
					float	charOffsetX	= 0;
					float	charOffsetY	= 0;
					
					// Wraps to the display width minus 16 pixels.
					var	lines	= UILabel.WordWrapText( targetStr, titleFont, targetScale*textScale, DisplayManager.MainDisplayWidth-16);
					float	totalY	= 0;
					bool gotCharOffset = false;
					foreach( string line in lines )
					{
						Vector2	lineExtents	= titleFont.GetTextExtents(line, targetScale*textScale, aspect);
						titleFont.DrawText(line, (DisplayManager.MainDisplayWidth-lineExtents.X)*0.5f, targetY+totalY, 0.1f, targetCol, targetScale*textScale, aspect);
						// get the first char offset to draw a fake font item later
						if (!gotCharOffset) {
							charOffsetX = (DisplayManager.MainDisplayWidth-lineExtents.X)*0.5f;
							charOffsetY = targetY+totalY;
							gotCharOffset = true;
						}
						
						totalY	+= lineExtents.Y+4f;
					}
					
					if( State != FlowState.RoundIntro && State != FlowState.RoundOutro )
					{
						textY	+= totalY;
					}
					
					targetsOffsetY += totalY;
					
					// The new marker is drawn over the old one, centred on the first character.
					// Example: stateAnim 0.25 gives progress 0.5, eased to about 0.293, so the
					// scale is 1 + 0.707 * 3, about 3.12.
					if (target.stateAnim > 0) {
						float stateAnimProg = target.stateAnim / 0.5f;
						stateAnimProg = Math.Min(Math.Max(stateAnimProg, 0.0f), 1.0f);
						stateAnimProg = (float)(1 - Math.Cos(stateAnimProg * 3.14159f / 2.0f));
						float scale = 1 + (1 - stateAnimProg) * 3;
						Vector2	prevSize	= titleFont.GetTextExtents(achievedMarker, targetScale*textScale, aspect);
						Vector2 newSize	= titleFont.GetTextExtents(achievedMarker, targetScale*textScale*scale, aspect);
						titleFont.DrawText( achievedMarker, charOffsetX + (prevSize.X - newSize.X)*0.5f, charOffsetY + (prevSize.Y - newSize.Y)*0.5f, 0.1f, targetCol, targetScale*textScale*scale, aspect);
					}
						
					// Used next frame to size the dark band behind the top-of-screen text.
					lastScoreAreaHeight	= textY;
				}
			}
				
			RenderStateManager.EnableDepthTest();
			
			DrawFade();
			
		}
		
		/// <summary>
		/// Returns the first stored high score below the current score, going from the top entry
		/// down, or 0 if none is beaten. A stored score of 0 being beaten also returns 0.
		/// </summary>
		private int GetBeatenHiscore()
		{
			// Example: stored 5000, 3000 and 1000 with a current score of 4000 returns 3000.
			for (int i = 0; i < Settings.NumHiscores; i++) {
				if( GameState.Current.scoreAttackHiscores[i].score < currentScore )
				{
					return GameState.Current.scoreAttackHiscores[i].score;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Stacks the lines centred on pos both ways. Each line is centred on its own width, and
		/// the block on its total height.
		/// </summary>
		private void DrawCentredText( string[] messages, Vector2 pos, SimpleFont font, uint colour, float scale, float aspect )
		{
			var extents		= new Vector2[messages.Length];
			float totalExtentsY = 0.0f;
			for (int i = 0; i < messages.Length; i++) {
				extents[i] = font.GetTextExtents( messages[i], scale, aspect );
				totalExtentsY += extents[i].Y;
			}
			float curY = pos.Y - totalExtentsY * 0.5f;
			for (int i=0; i < messages.Length; i++) {
				font.DrawText( messages[i], pos.X - extents[i].X*0.5f,
								curY, 0.1f, colour,
								scale, aspect );
				curY += extents[i].Y;
			}
		}
		
		/// <summary>
		/// Builds a 64-vertex strip of 32 spokes for the starburst disc. Texture coordinates map
		/// positions from -0.5 to 0.5 onto 0 to 1.
		/// </summary>
		private void InitStarburst()
		{
			StarburstPrim	= new HSPrimitive( VertexPCT.Format, HSPrimitive.PrimitiveType.TriangleStrip );
			
			int	numPoints		= 32;
			var innerRadius	= 0.0f;
			var outerRadius	= 0.5f;
			uint col		= 0xFFFFFFFF;
			
			var	verts		= new VertexPCT[numPoints*2];
			
			int	currentVert	= 0;
			
			for( int i = 0; i < numPoints; i++ )
			{
				// Dividing by numPoints-1 makes the last point land on the first to close the
				// ring. With an inner radius of 0 the strip forms a filled disc of radius 0.5.
				float	t	= (float)i / (float)(numPoints-1);
				var dirX	= (float)Math.Sin( t*Math.PI*2 );
				var dirY	= (float)Math.Cos( t*Math.PI*2 );
				
				verts[currentVert].Position		= new Vector3( dirX*innerRadius, dirY*innerRadius, 0 );
				verts[currentVert].Colour		= col;
				verts[currentVert].TexCoords0	= new Vector2(verts[currentVert].Position.X + 0.5f, verts[currentVert].Position.Y + 0.5f);
				currentVert++;
				
				verts[currentVert].Position		= new Vector3( dirX*outerRadius, dirY*outerRadius, 0 );
				verts[currentVert].Colour		= col;
				verts[currentVert].TexCoords0	= new Vector2(verts[currentVert].Position.X + 0.5f, verts[currentVert].Position.Y + 0.5f);
				currentVert++;
			}
			
			StarburstPrim.SetData(ref verts, currentVert);
		}
		
		/// <summary>
		/// Draws the radial glow quad at half size, then renders the disc additively, scaled by
		/// size and rotated by the negated anim with the white linear texture. Blending and depth
		/// writing are restored afterward.
		/// </summary>
		private void RenderStarburst( Vector3 pos, Vector2 size, float anim )
		{
			Shader.ActiveShader	= Shaders.Standard2D;
			const uint	col = 0xFFFFFFFF;
			
			RenderStateManager.SetDepthWrite( false );
			
			DrawingTools.Draw2DQuadCentred(pos, size*0.5f, Assets.Common.StarburstRadialYellow, col);
			
				
			RenderStateManager.SetAdditiveBlending();
			Shader.ActiveShader.SetUniform(Shader.standardUniform_texture0, 0, Assets.Common.StarburstLinearYellow );
			Shader.ActiveShader.SetUniformCol( Shader.standardUniform_color, col );
			Shader.ActiveShader.SetUniform(Shader.standardUniform_textureCrop0, new Vector4( 0, 0, 1, 1 ) );
			Matrix4	m	= Matrix4.Translation( pos ) * Matrix4.Scale( new Vector3( size, 1 ) ) * Matrix4.RotationZ( anim );
			RenderStateManager.SetWorldMatrix2D( ref m );
			
			Shader.ActiveShader.SetUniform(Shader.standardUniform_texture0, 0, Assets.Common.StarburstLinearWhite );
			Shader.ActiveShader.SetUniformCol( Shader.standardUniform_color, col );
			Shader.ActiveShader.SetUniform(Shader.standardUniform_textureCrop0, new Vector4( 0, 0, 1, 1 ) );
			m	= Matrix4.Translation( pos ) * Matrix4.Scale( new Vector3( size, 1 ) ) * Matrix4.RotationZ( -anim );
			RenderStateManager.SetWorldMatrix2D( ref m );
			
			StarburstPrim.Render();
			
			RenderStateManager.SetNormalBlending();

			RenderStateManager.SetDepthWrite( true );
		}
		
		public float GetPauseButtonScale()
		{
			// Displays up to 600 perceptual pixels wide use a half-size pause icon. Simulate's hit
			// box uses the same scale.
			if( DisplayManager.PerceptualDisplayWidth > 600 )
			{
				return 1.0f;
			}
			else
			{
				return 0.5f;
			}
		}
		
		/// <summary>
		/// Each target can block a tap; Single cells pass all but the removable-types rule.
		/// </summary>
		public bool VerifyCellTap( GameGrid.CellType type, int blockWidth, int blockHeight, int numHallmarks )
		{
			// Taps are refused outside Playing, including during the intro and game over.
			if( State != FlowState.Playing )
			{
				return false;
			}
			
			bool	result	= true;
			
			foreach (var target in GetAllTargets()) {
				if (target is GameScene.RemovableBlocksTarget) {
					GameScene.RemovableBlocksTarget	removableBlocksTarget	= (GameScene.RemovableBlocksTarget)target;
					
					switch( type )
					{
					case GameGrid.CellType.Bronze:
					{
						// The and-assignment lets any disallowed type veto the tap, and nothing
						// later turns it back on.
						result	&= removableBlocksTarget.bronzeRemovable;
						break;
					}
					case GameGrid.CellType.Silver:
					{
						result	&= removableBlocksTarget.silverRemovable;
						break;
					}
					case GameGrid.CellType.Gold:
					{
						result	&= removableBlocksTarget.goldRemovable;
						break;
					}
					}
				}
				else if( target is GameScene.OnlyRemoveHallmarksTarget )
				{
					if( numHallmarks == 0 )
					{
						// A hallmark anywhere in the block lets it through. Single cells always
						// pass this rule.
						if( type != GameGrid.CellType.Single )
						{
							result	= false;
						}
					}
				}
				else if( target is GameScene.MinRemovableSizeTarget )
				{
					GameScene.MinRemovableSizeTarget	sizeTarget	= (GameScene.MinRemovableSizeTarget)target;
				
					if( blockWidth*blockHeight < sizeTarget.minSize )
					{
						if( type != GameGrid.CellType.Single )
						{
							result	= false;
						}
					}
				}
				else if( target is GameScene.RemoveInOrderTarget )
				{
					GameGrid.CellType	minType	= grid.GetMinCellType();
					
					// Only the lowest ingot type still in the grid may be removed, so bronze
					// before silver before gold.
					if( type > minType )
					if( type != GameGrid.CellType.Single )
					{
						result	= false;
					}
				}
			}
			
			return result;
		}
		
		public void NotifyBombUsed()
		{
			// After a bomb, another one is held back until the player scores four times the
			// current block total on top of today's score.
			bombAllowedScoreThreshold	= currentScore + grid.GetScoreTotalOfCurrentBlocks()*4;
		}
		
		public void NotifyBombWasted()
		{
			// A wasted bomb makes bombs eligible again right away.
			bombAllowedScoreThreshold	= currentScore;
		}
		
		/// <summary>
		/// Stops scroll momentum on any tap, so the view does not drift while the player taps, and
		/// plays a sound per ingot type.
		/// </summary>
		public void NotifyCellTapped( GameGrid.CellType type )
		{
			scrollYVel	= 0;
			
			switch( type )
			{
			case GameGrid.CellType.Bronze:
			{
				Assets.Common.TapColour1.PlayOneShot();
				break;
			}
			case GameGrid.CellType.Silver:
			{
				Assets.Common.TapColour2.PlayOneShot();
				break;
			}
			case GameGrid.CellType.Gold:
			{
				Assets.Common.TapColour3.PlayOneShot();
				break;
			}
			}
		}
		
		/// <summary>
		/// Called by the grid for each destroyed block, with its size, multiplier, world position
		/// and bounds. It adds score, spawns coins, a popup and a sound, and updates block-size
		/// targets.
		/// </summary>
		public void NotifyCellDestroyed( GameGrid.CellType type, int multiplier, int width, int height, Vector3 worldPos, Vector4 bounds )
		{
			// Types other than the three ingots, such as Single, give 0 and so add no score.
			int	reward	= 0;
			
			switch( type )
			{
			case GameGrid.CellType.Bronze:
			{
				reward	= 10;
				break;
			}
			case GameGrid.CellType.Silver:
			{
				reward	= 20;
				break;
			}
			case GameGrid.CellType.Gold:
			{
				reward	= 30;
				break;
			}
			}
			
			foreach (var target in GetAllTargets()) {
				// Overrides the bronze reward, so bronze removals subtract score while this target
				// is active. The negative score then skips coins, popups and the destruction stats
				// below.
				if (target is GameScene.BronzeCostsMoneyTarget && type == GameGrid.CellType.Bronze ) {
					reward	= -10;
				}
			}
			
			{
			
				// Score grows with the square of the block area: a 3x3 gold block is 9*9*30 =
				// 2430, then times the multiplier. A 1x1 bronze block is 1*1*10 = 10.
				int	score = width*height*(width*height)*reward;
				
				// Example: a 2x2 silver block at multiplier 3 is 4 * 4 * 20 * 3 = 960.
				score	*= multiplier;
				
				currentScore	+= score;
				
				// Zero or negative scores, from Single cells or costly bronze, spawn no coins or
				// popup and are not counted in the stats.
				if( score > 0 )
				{
					// One coin per three points, capped at 150, so a 2430 score still spawns only
					// 150 coins.
					int	numCoins	= score/3;
					numCoins	= Math.Min( numCoins, 150 );
					
					// Bounds hold the min corner in X and Y and the max corner in Z and W. Both
					// are turned into coin-layer space.
					Vector2	min	= coinLayer.WorldSpaceToLocalSpace( bounds.Xy );
					Vector2	max	= coinLayer.WorldSpaceToLocalSpace( bounds.Zw );
					Vector2	size	= max-min;
					
					for( int i = 0; i < numCoins; i++ )
					{
						var	pos	= min + new Vector2( (float)prng.NextDouble(), (float)prng.NextDouble() )*size;
						
						// Each coin gets a random spot inside the block's bounds and a kind of 0
						// or 1.
						coinLayer.SpawnCoin( pos, prng.Next( 0, 2 ) );
					}
					
					var numBlocksDestroyed = width * height;
					var popupElements = new List<string>();
					
					// Popup words by block area: 4 to 8 good, 9 great, 10 to 12 superb, 13 to 15
					// awesome, 16 to 19 incredible, 20 and up fantastic.
					if (numBlocksDestroyed >= 4) {
						if( numBlocksDestroyed < 9 )
						{
							popupElements.Add(PSSCommon.LocalisationManager.Translate("%GAME_POPUP_GOOD%"));
						}
						else if( numBlocksDestroyed < 10 )
						{
							popupElements.Add(PSSCommon.LocalisationManager.Translate("%GAME_POPUP_GREAT%"));
						}
						else if( numBlocksDestroyed < 13 )
						{
							popupElements.Add(PSSCommon.LocalisationManager.Translate("%GAME_POPUP_SUPERB%"));
						}
						else if( numBlocksDestroyed < 16 )
						{
							popupElements.Add(PSSCommon.LocalisationManager.Translate("%GAME_POPUP_AWESOME%"));
						}
						else if( numBlocksDestroyed < 20 )
						{
							popupElements.Add(PSSCommon.LocalisationManager.Translate("%GAME_POPUP_INCREDIBLE%"));
						}
						else
						{
							popupElements.Add(PSSCommon.LocalisationManager.Translate("%GAME_POPUP_FANTASTIC%"));
						}
					}
					
					popupElements.Add( GameUtils.FormatCurrency(score) );
					var	popup	= new RewardPopup( popupElements.ToArray() );
					
					popup.Colour	= 0xFFFFFFFF;
					// Popup scale grows 1/200 per point and is capped at 2.0, reached at a score
					// of 200. Fade speed drops from 6 to a floor of 4 at a score of 400.
					popup.Scale		= Math.Min( 1.0f + score/200.0f, 2.0f );
					popup.ScaleSpeed	= 0.02f;
					popup.MoveSpeed	= Vector3.Zero;
					// Integer division: a score of 250 gives 6 - 1 = 5.
					popup.FadeSpeed	= Math.Max( 6 - score/200, 4 );
					popup.Matrix	= Matrix4.Translation( worldPos );
					NewPopups.Add( popup );
					
					float	pitch	= 1.0f;
					AudioSample	audio;
					// Explosion sound by area: below 5 plays the first sample at pitch 0.3, then
					// steps at 10, 20 and 30.
					if( numBlocksDestroyed < 5 )
					{
						audio	= Assets.Common.BlockExplode1;
						pitch	= 0.3f;
					}
					else if( numBlocksDestroyed < 10 )
					{
						audio	= Assets.Common.BlockExplode2;
					}
					else if( numBlocksDestroyed < 20 )
					{
						audio	= Assets.Common.BlockExplode3;
					}
					else if( numBlocksDestroyed < 30 )
					{
						audio	= Assets.Common.BlockExplode4;
					}
					else
					{
						audio	= Assets.Common.BlockExplode5;
					}
					audio.PlayOneShot(pitch);
					largestSingleScore	= Math.Max(largestSingleScore, score);
					totalBlocksDestroyed += numBlocksDestroyed;
					totalIngotsDestroyed ++;
				}
				
				if( type != GameGrid.CellType.Single )
				{
					maxTypeDestroyed	= (GameGrid.CellType)Math.Max( (int)maxTypeDestroyed, (int)type );
				}
				
				foreach (var target in GetAllTargets()) {
					// Achieved targets are skipped, so a met block-size goal is not tested again.
					if( !target.achieved )
					{
						if( target is GameScene.BlockSizeTarget )
						{
							GameScene.BlockSizeTarget	blockSizeTarget	= (GameScene.BlockSizeTarget)target;
							
							// Either orientation counts, so a 2x3 target is met by a 3x2 block.
							if( ( width >= blockSizeTarget.width && height >= blockSizeTarget.height ) ||
								( width >= blockSizeTarget.height && height >= blockSizeTarget.width ) )
							{
								target.achieved	= true;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Records the longest downward fall of a multi-cell block and flags blocks that break a
		/// drop or bottom rule so they explode.
		/// </summary>
		public void NotifyCellFall( int x, int y, GameGrid.CellType type, int distance, out bool explodeBlock )
		{
			// Single and Solid cells, and falls under sideways gravity, are not recorded.
			if( type != GameGrid.CellType.Solid && type != GameGrid.CellType.Single && grid.gravityDirection == GameGrid.Direction.Down )
			{
				maxDropDist	= Math.Max( maxDropDist, distance );
			}
			
			explodeBlock	= false;
			
			foreach (var target in GetAllTargets()) {
				if( !target.achieved )
				{
					if( target is GameScene.MaxDropTarget )
					{
						GameScene.MaxDropTarget	maxDropTarget	= (GameScene.MaxDropTarget)target;
						
						// Uses the largest drop so far, so one long fall fails the target for the
						// rest of the round.
						if( maxDropDist > maxDropTarget.maxDrop )
						{
							target.failed	= true;
						}
						
						if( type != GameGrid.CellType.Solid && type != GameGrid.CellType.Single && grid.gravityDirection == GameGrid.Direction.Down )
						{
							// Only this fall's own distance makes the block explode, and the view
							// is focused on it.
							if( distance > maxDropTarget.maxDrop )
							{
								explodeBlock	= true;
								focusY			= grid.GetWorldSpaceCellPos( x, y ).Y;
							}
						}
					}
					else if( target is GameScene.DontTouchBottomTarget )
					{
						GameScene.DontTouchBottomTarget dontTouchBottomTarget	= (GameScene.DontTouchBottomTarget)target;
						
						bool	appliesToType	= false;
						
						switch( type )
						{
						case GameGrid.CellType.Bronze:
							appliesToType	= dontTouchBottomTarget.applyToBronze;
							break;
						case GameGrid.CellType.Silver:
							appliesToType	= dontTouchBottomTarget.applyToSilver;
							break;
						case GameGrid.CellType.Gold:
							appliesToType	= dontTouchBottomTarget.applyToGold;
							break;
						}
						
						// Row 0 is the bottom row of the grid.
						if( appliesToType && y == 0 )
						{
							explodeBlock	= true;
							target.failed	= true;
							focusY			= grid.GetWorldSpaceCellPos( x, y ).Y;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the file and hands its lines to the parser below. File.ReadAllLines throws if the
		/// file is missing.
		/// </summary>
		public void LoadStage( string filename, bool for_retry )
		{
			LoadStage(File.ReadAllLines(filename), for_retry);
		}
		
		/// <summary>
		/// Builds one round from stage text. Commands set the targets and flags; Data rows are kept
		/// and then written into the grid bottom to top. Afterward the grid is validated and
		/// shifted so the used columns are centred.
		/// </summary>
		public void LoadStage( string[] lines, bool for_retry )
		{
			// Rows fill upward from the top of the play area unless StartAtBottom resets this to
			// 0.
			int	offset	= grid.playareaHeight;
			grid.Clear(false);
			primaryTarget		= null;
			secondaryTarget		= null;
			
			bool	targetAsSecondaryRequired	= false;
			
			var	tileData	= new List< string >();
			
			foreach( var fullLine in lines )
			{
				if( fullLine.Trim().Length < 1 )
				{
					continue;
				}
				
				// Only a '#' in the very first column marks a comment. An indented '#' line is
				// read as a command.
				if( fullLine[0] == '#' )
				{
					continue;
				}
				
				var	bits	= fullLine.Split( new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries );
			
				// Every line that gets this far has at least one word, because empty, blank and '#'
				// lines are skipped above.
				if( bits[0] == "StartAtBottom" )
				{
					if( bits.Length != 1 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					offset	= 0;
				}
				else if( bits[0] == "TargetScore" || bits[0] == "SecondaryTargetScore" )
				{
					if( bits.Length != 2 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var score	= new GameScene.ScoreTarget();
					// int.Parse throws on a value that is not a number, which stops the load.
					score.score	= int.Parse( bits[1] );
					if (bits[0] == "SecondaryTargetScore") {
						secondaryTarget	= score;
					} else {
						primaryTarget	= score;
					}
				}
				else if( bits[0] == "TargetBlockSize" || bits[0] == "SecondaryTargetBlockSize" )
				{
					if( bits.Length != 3 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var size	= new GameScene.BlockSizeTarget();
					size.width		= int.Parse( bits[1] );
					size.height	= int.Parse( bits[2] );
					if (bits[0] == "SecondaryTargetBlockSize") {
						secondaryTarget	= size;
					} else {
						primaryTarget	= size;
					}
				}
				else if( bits[0] == "TargetMaxDrop" || bits[0] == "SecondaryTargetMaxDrop" )
				{
					if( bits.Length != 2 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var drop	= new GameScene.MaxDropTarget();
					drop.maxDrop	= int.Parse( bits[1] );
					if (bits[0] == "SecondaryTargetMaxDrop") {
						secondaryTarget	= drop;
					} else {
						primaryTarget	= drop;
					}
				}
				else if( bits[0] == "TargetRemoveInOrder" || bits[0] == "SecondaryTargetRemoveInOrder" )
				{
					if( bits.Length != 1 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var inOrder	= new GameScene.RemoveInOrderTarget();
					if (bits[0] == "SecondaryTargetRemoveInOrder") {
						secondaryTarget	= inOrder;
					} else {
						primaryTarget	= inOrder;
					}
				}
				else if( bits[0] == "TargetMakeRings" || bits[0] == "SecondaryTargetMakeRings" )
				{
					if( bits.Length != 2 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var	makeRings	= new GameScene.MakeRingsTarget();
					string	rings	= bits[1];
					
					// Letter checks are case-sensitive, so only capital B, S and G count.
					makeRings.needBronzeRing	= rings.Contains( "B" );
					makeRings.needSilverRing	= rings.Contains( "S" );
					makeRings.needGoldRing		= rings.Contains( "G" );
					
					if (bits[0] == "SecondaryTargetMakeRings") {
						secondaryTarget	= makeRings;
					} else {
						primaryTarget	= makeRings;
					}
				}
				else if( bits[0] == "TargetRemovableBlocks" || bits[0] == "SecondaryTargetRemovableBlocks" )
				{
					if( bits.Length != 2 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var	removableBlocks	= new GameScene.RemovableBlocksTarget();
					string	allowed	= bits[1];
					
					removableBlocks.bronzeRemovable	= allowed.Contains( "B" );
					removableBlocks.silverRemovable	= allowed.Contains( "S" );
					removableBlocks.goldRemovable	= allowed.Contains( "G" );
					
					if (bits[0] == "SecondaryTargetRemovableBlocks") {
						secondaryTarget	= removableBlocks;
					} else {
						primaryTarget	= removableBlocks;
					}
				}
				else if( bits[0] == "TargetMinRemovableSize" || bits[0] == "SecondaryTargetMinRemovableSize" )
				{
					if( bits.Length != 2 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var	minRemovableSize	= new GameScene.MinRemovableSizeTarget();
					minRemovableSize.minSize	= int.Parse( bits[1] );
					
					if (bits[0] == "SecondaryTargetMinRemovableSize") {
						secondaryTarget	= minRemovableSize;
					} else {
						primaryTarget	= minRemovableSize;
					}
				}
				else if( bits[0] == "TargetOnlyRemoveHallmarks" || bits[0] == "SecondaryTargetOnlyRemoveHallmarks" )
				{
					if( bits.Length != 1 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var	onlyRemoveHallmarks	= new GameScene.OnlyRemoveHallmarksTarget();

					if (bits[0] == "SecondaryTargetOnlyRemoveHallmarks") {
						secondaryTarget	= onlyRemoveHallmarks;
					} else {
						primaryTarget	= onlyRemoveHallmarks;
					}
				}
				else if( bits[0] == "TargetBronzeCostsMoney" || bits[0] == "SecondaryTargetBronzeCostsMoney" )
				{
					if( bits.Length != 1 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var	bronzeCostsMoney	= new GameScene.BronzeCostsMoneyTarget();

					if (bits[0] == "SecondaryTargetBronzeCostsMoney") {
						secondaryTarget	= bronzeCostsMoney;
					} else {
						primaryTarget	= bronzeCostsMoney;
					}
				}
				else if( bits[0] == "TargetDontTouchBottom" || bits[0] == "SecondaryTargetDontTouchBottom" )
				{
					if( bits.Length != 2 )
					{
						throw new Exception( "Malformed stage command " + fullLine + "!" );
					}
					
					var	dontTouchBottom	= new GameScene.DontTouchBottomTarget();
					string	blockTypes	= bits[1];
					
					dontTouchBottom.applyToBronze	= blockTypes.Contains( "B" );
					dontTouchBottom.applyToSilver	= blockTypes.Contains( "S" );
					dontTouchBottom.applyToGold	= blockTypes.Contains( "G" );

					if (bits[0] == "SecondaryTargetDontTouchBottom") {
						secondaryTarget	= dontTouchBottom;
					} else {
						primaryTarget	= dontTouchBottom;
					}
				}
				else if( bits[0] == "SecondaryObjectiveRequired" )
				{
					// Applied after the loop, so it may appear before or after the secondary
					// target.
					targetAsSecondaryRequired	= true;
				}
				else if( bits[0] == "SecondaryObjectivePassive" )
				{
					// Only applies to a secondary target defined earlier in the file; if it comes
					// before the target, it has no effect.
					if (secondaryTarget != null) {
						secondaryTarget.passive = true;
					}
				}
				else if( bits[0] == "Data" )
				{
					// Takes only the first word of the line, so a Data row cannot contain spaces.
					tileData.Add( bits[1] );
				}
				else if( bits[0] == "StageID" ) {
					//do nothing	
				}
				else
				{
					// Unknown commands are logged and skipped, so the rest of the file still
					// loads.
					System.Console.WriteLine( "Ignoring unknown stage command " + bits[0] );
				}
			}
			
			if( secondaryTarget != null )
			{
				// A secondary target is optional unless SecondaryObjectiveRequired appears
				// anywhere in the file.
				secondaryTarget.optional	= !targetAsSecondaryRequired;
			}
			
			// '*' cells give master rows relative to the first row written, so that row is
			// remembered.
			int	baseOffset	= offset;
			
			// Data lines are read last to first, so the final Data line becomes the lowest row.
			for( int i = tileData.Count-1; i >= 0; i-- )
			{
				var	line	= tileData[i];
				
				// Rows past the 80-row grid are skipped with a warning rather than written.
				if( offset >= GameGrid.gridHeight )
				{
					System.Console.WriteLine( "Warning: Stage layout is bigger than stage!" );
					continue;
				}
				
				int	pos	= 0;
				
				for( int x = 0; x < GameGrid.gridWidth; x++ )
				{
					// Missing characters at the end of a short line count as empty cells.
					char	c	= pos < line.Length ? line[pos++] : '.';
				
					// Letters are case-insensitive. Any character without a case, unexpected ones
					// included, uses up one position and leaves the cell as Clear left it.
					switch( c )
					{
					case 'B':
					case 'b':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Bronze );
						break;
					}
					case 'S':
					case 's':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Silver );
						break;
					}
					case 'G':
					case 'g':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Gold );
						break;
					}
					case '*':
					{
						// A '*' cell is followed by a three-digit X and a three-digit Y for its
						// master cell. Y is relative to the first loaded row, so the master must
						// already be in the grid, in a lower row or earlier in this row.
						int masterX	= int.Parse( "" + line[pos++] + line[pos++] + line[pos++] );
						int masterY	= int.Parse( "" + line[pos++] + line[pos++] + line[pos++] );
						masterY	+= baseOffset;
					
						// A slave of a fixed solid cell becomes fixed solid itself rather than a
						// slave.
						if( grid.cells[masterX,masterY].type == GameGrid.CellType.SolidFixed )
						{
							grid.SetupCell( x, offset, GameGrid.CellType.SolidFixed );
							break;
						}
					
						grid.SetupSlaveCell( x, offset, masterX, masterY );
						// Grows the master's size to reach this slave. A slave two columns right
						// and one row up of its master gives width 3 and height 2.
						int	deltaX	= x-masterX+1;
						int	deltaY	= offset-masterY+1;
						grid.cells[masterX,masterY].width		= Math.Max( grid.cells[masterX,masterY].width, deltaX );
						grid.cells[masterX,masterY].height	= Math.Max( grid.cells[masterX,masterY].height, deltaY );
						break;
					}
					case '!':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Single, GameGrid.CellSpecial.Bomb );
						break;
					}
					case '-':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Solid );
						break;
					}
					case '+':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.SolidFixed );
						break;
					}
					case '<':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Single, GameGrid.CellSpecial.GravityLeft );
						break;
					}
					case '>':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Single, GameGrid.CellSpecial.GravityRight );
						break;
					}
					case 'P':
					case 'p':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Single, GameGrid.CellSpecial.PhilosophersStone );
						break;
					}
					case '.':
					{
						grid.SetupCell( x, offset, GameGrid.CellType.Empty );
						break;
					}
					}
					
					// An optional 'H' after a cell's character marks a hallmark and uses up that
					// extra character.
					char	c2	= pos < line.Length ? line[pos] : '.';
					switch( c2 )
					{
					case 'H':
					case 'h':
					{
						grid.cells[x,offset].special	= GameGrid.CellSpecial.Hallmark;
						pos++;
					}
						break;
					}
				}
				
				offset++;
			}
			
			// Runs once every cell is placed, so masters and slaves are complete.
			grid.ValidateCells();
			
			// Credits stages loaded from a file also get their text indices here.
			if( GameParams.gameType == GameType.Credits ) {
				grid.AssignCreditsTextIndices();
			}
			
			{
				// Find stage extents
				int	minX		= GameGrid.gridWidth;
				int maxX		= 0;
				
				offset	= 0;
				
				for( ; offset < GameGrid.gridHeight; offset++ )
				{
					for( int x = 0; x < GameGrid.gridWidth; x++ )
					{
						if( grid.cells[x,offset].type != GameGrid.CellType.Empty )
						{
							minX	= Math.Min( minX, x );
							maxX	= Math.Max( maxX, x );
						}
						
						// Gravity cells can move blocks sideways, so the stage is then centred on
						// all ten columns.
						if( grid.cells[x,offset].special == GameGrid.CellSpecial.GravityLeft  ||
							grid.cells[x,offset].special == GameGrid.CellSpecial.GravityRight )
						{
							minX	= 0;
							maxX	= GameGrid.gridWidth - 1;
						}
					}
				}
				
				{
					// Centres the used columns on x = 5. Columns 2 to 5 give midX 4, so the grid
					// shifts by +1.
					float	midX	= ((float)minX + (float)(maxX+1))*0.5f;
				
					grid.SetBasePosOffset( new Vector3( 5.0f - midX, 0, 0 ) );
				}
			}
		}
		
		/// <summary>
		/// Builds a new array on each call, primary first. The targets inside are the live objects,
		/// so callers can change their flags.
		/// </summary>
		public GameScene.Target[] GetAllTargets()
		{
			List<GameScene.Target> targets = new List<GameScene.Target>();
			if (primaryTarget != null) {
				targets.Add(primaryTarget);
			}
			if (secondaryTarget != null) {
				targets.Add(secondaryTarget);
			}
			return targets.ToArray();
		}
		
		/// <summary>
		/// Settings provide both camera distances. Simulate and the state animations read this each
		/// frame.
		/// </summary>
		public float GetGameCameraDist()
		{
			// Screens narrower than 1:2 use a separate camera distance.
			if( DisplayManager.MainDisplayAspectRatio < 0.5f )
			{
				return Settings.GameCameraDistForInsaneWidescreenDevices;
			}
			return Settings.GameCameraDist;
		}
	}
}
