/*
 * Runs the menu scene: a shared page holding the logo, the menu tree, a falling-coin backdrop and
 * a camera, with the submenu that opens chosen by the state passed to the constructor. The
 * constructor only builds objects, and Activate later sets up the camera and music and brings in
 * the logo page plus one submenu. Each frame, Simulate spawns coins, eases the logo scale toward
 * its target and eases the camera toward its goal. A touch that no handler takes skips every
 * running UI animation. Deactivate disposes the scene, so a fresh MenuScene is needed to show the
 * menu again.
 */
using System;
using System.Collections.Generic;
using PSSCommon;
using Sce.PlayStation.Core;

namespace Ingots
{
	public class MenuScene : SceneWithFading
	{
		/// <summary>
		/// Activate switches on this value to pick the submenu, and CreateUI uses it to pick the
		/// logo's starting scale.
		/// </summary>
		public enum MenuState
		{
			MainMenu = 0,
			
			HiscoreEntry,
			ScoreAttackHiscores,
			PuzzleSelect,
			StorySelect,
			QuestClear,
			PuzzleClear,
			QuestFullClear,
			Vault0Clear,
			Vault1Clear,
			Vault2Clear,
			Vault3Clear,
			Vault4Clear,
			Vault5Clear,
			Vault6Clear,

			OptionsMenu,
		}

		/// <summary>
		/// logoScale holds the current scale, and UpdateLogoSize eases it toward 1.0 while the main
		/// menu shows and toward smallLogoScale otherwise.
		/// </summary>
		private float smallLogoScale = 0.5f;
		private float logoScale = 1.0f;

		private MenuState stateOnArrival;

		private bool commonVisible = false;
		private UIPage commonPage;
		private UIImage logo;

		/// <summary>
		/// The page is built hidden and shown by TransitionInCommon. logoDefaultSize is captured
		/// before the first resize because every later size is derived from it. With a display 960
		/// wide and a 600-wide logo at scale 0.5, the left edge is (960 - 300) * 0.5 = 330, which
		/// centres it.
		/// </summary>
		private void CreateCommonUI(bool startingFromMainMenu)
		{
			commonPage = new UIPage();

			logo = new UIImage(commonPage, Assets.Common.Logo);
			logo.positionInContainer = new Vector2(0.5f, 0.0f);
			logo.RenderSortKey = -25.0f;

			commonPage.DoLayoutFullscreen();
			commonPage.AddAllToWorld(this.World);

			// The standoff is multiplied by the scale, so the gap above the logo shrinks with it;
			// at zero the logo stays flush with the top edge.
			logoStandoff = 0;
			logoDefaultSize = logo.size;
			logoScale = startingFromMainMenu ? 1.0f : smallLogoScale;
			logo.size = logoDefaultSize * logoScale;
			logo.topLeftPos = new Vector2((DisplayManager.MainDisplayWidth - logo.size.X) * 0.5f, logoStandoff*logoScale);

			commonPage.SetVisibleRecursively(false);
		}

		private Vector2 logoDefaultSize;
		private int settleCounter = 0;
		private float logoStandoff;

		/// <summary>
		/// Moves the scale 10% of the way to the target each frame, so from 1.0 toward 0.5 it goes
		/// 0.95, then 0.905. While the logo animates, resizing is held off and settleCounter is
		/// reset to 10, so resizing resumes on the eleventh still frame after the animation.
		/// </summary>
		void UpdateLogoSize()
		{
			// A hidden logo keeps its scale; TransitionInCommon snaps it to the right value when
			// the logo is shown again.
			if (!logo.visible) return;
			float desiredScale = GetDesiredLogoScale();
			if (!logo.IsAnimating())
			{
				if (settleCounter > 0)
				{
					settleCounter--;
				}
				else
				{
					logoScale = logoScale * 0.9f + desiredScale * 0.1f;
					logo.size = logoDefaultSize * logoScale;
					logo.topLeftPos = new Vector2((DisplayManager.MainDisplayWidth - logo.size.X) * 0.5f, logoStandoff*logoScale);
				}
			}
			else
			{
				settleCounter = 10;
			}
		}

		/// <summary>
		/// The logo is full size only while the main menu is visible, and any other submenu shrinks
		/// it.
		/// </summary>
		float GetDesiredLogoScale()
		{
			float desiredScale = 1.0f;
			if(!mainMenu.IsVisible())
			{
				desiredScale = smallLogoScale;
			}
			return desiredScale;
		}
		
		/// <summary>
		/// The size and position are set before the slide-in is built because the animation stores
		/// the actor's current centre as its end point. Resizing afterwards would end the slide at
		/// a stale spot.
		/// </summary>
		public void TransitionInCommon(bool forMainMenu)
		{
			logoScale = forMainMenu ? 1.0f : smallLogoScale;
			logo.size = logoDefaultSize * logoScale;
			logo.topLeftPos = new Vector2((DisplayManager.MainDisplayWidth - logo.size.X) * 0.5f, logoStandoff*logoScale);

			float duration = 1.0f;
			logo.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(logo, UIAnimationMoveCurve.ScreenEdge.Top, duration);

			commonPage.SetVisibleRecursively(true);
			commonVisible = true;
		}
		
		/// <summary>
		/// If the logo is still sliding in, the page is hidden at once. Otherwise it slides off the
		/// top and is hidden when the page's AnimationComplete fires. commonVisible drops at once
		/// in both cases, so IsCommonVisible reports the target state rather than what is still on
		/// screen.
		/// </summary>
		public void TransitionOutCommon()
		{
			float moveDuration = 1.0f;

			//cancel animation if necessary
			if(logo.IsAnimating())
			{
				//this can leave dangling buttons, force them to reset
				commonPage.RemoveAllAnimations();
				commonPage.ResetAllButtonStates();
				commonPage.SetVisibleRecursively(false);
			}
			else
			{
				logo.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(logo, UIAnimationMoveCurve.ScreenEdge.Top, moveDuration);
				commonPage.AnimationComplete += delegate(object sender, EventArgs e) {
					commonPage.RemoveAllAnimations();
					commonPage.ResetAllButtonStates();
					commonPage.SetVisibleRecursively(false);
				};
			}

			commonVisible = false;
		}

		public bool IsCommonVisible()
		{
			return commonVisible;
		}

		Vector3 cameraPos = Vector3.Zero;
		Vector3 cameraTarget = Vector3.Zero;
		PSSCommon.Camera menuCamera = new PSSCommon.Camera();

		private CoinLayer coinLayer;

		System.Random prng = new System.Random();

		public MenuScene(MenuState initialState) : base()
		{
			this.stateOnArrival = initialState;
			coinLayer = GameScene.CreateFurniture(World, true);

			CreateUI();
		}

		private void CreateUI()
		{
			// These arrival states start with the full-size logo, and every other state starts at
			// smallLogoScale.
			bool startingFromMainMenu = (stateOnArrival == MenuState.MainMenu) 
				|| (stateOnArrival == MenuState.QuestClear) 
				|| (stateOnArrival == MenuState.QuestFullClear)
				|| (stateOnArrival == MenuState.PuzzleClear);
			CreateCommonUI(startingFromMainMenu);
			
			mainMenu = new MainMenu(World, null);

			// Repeats full passes over all pages until one finds nothing animating, so animations
			// started while earlier ones were being skipped are skipped too.
			World.UnhandledTouch += delegate(TouchManager.Touch touch) {
				bool nothingAnimating;
				do
				{
					nothingAnimating = true;
					foreach (Entity entity in World.AllEntities)
					{
						if (entity is UIPage)
						{
							UIPage page = (UIPage)entity;
							if (page.IsAnythingAnimatingRecursive())
							{
								page.SkipAllAnimations();
								nothingAnimating = false;
							}
						}
					}
				}
				while (!nothingAnimating);
			};
		}

		protected override void Activate()
		{
			base.Activate();
			menuCamera.Activate();
			menuCamera.NearClipPlane = 0.5f;
			menuCamera.FarClipPlane = 200.0f;
			menuCamera.FOV = Settings.GameCameraFOV;

			//music is only changed if this menu isn't the results screen for an in-game hiscore
			if (this.stateOnArrival != MenuState.HiscoreEntry)
			{
				// The hiscore case below plays its own track once and queues this theme after it.
				AudioManager.PlayBGM("/Application/Assets/Music/Ingots_Theme_loop.mp3", true);
			}

			switch(stateOnArrival)
			{
			case MenuState.MainMenu:
			default:
				this.TransitionInCommon(true);
				mainMenu.TransitionIn();
				break;

			case MenuState.HiscoreEntry:
				AudioManager.PlayBGM("/Application/Assets/Music/Winning_long_edit.mp3", false);
				AudioManager.QueueBGM("/Application/Assets/Music/Ingots_Theme_loop.mp3");
				this.TransitionInCommon(false);
				mainMenu.hiscoreEntryMenu.TransitionIn();
				break;

			case MenuState.ScoreAttackHiscores:
				this.TransitionInCommon(false);
				mainMenu.hiscoreDisplayMenu.TransitionIn(-1);
				break;

			case MenuState.PuzzleSelect:
				this.TransitionInCommon(false);
				mainMenu.puzzleSelectMenu.TransitionIn();
				break;

			case MenuState.StorySelect:
				this.TransitionInCommon(false);
				mainMenu.storySelectMenu.TransitionIn();
				break;
				
			case MenuState.OptionsMenu:
				// When Settings.OptionsMenuHasNoLogo is set, the logo page stays hidden for the
				// options menu.
				if(!Settings.OptionsMenuHasNoLogo)
					this.TransitionInCommon(false);
				mainMenu.optionsMenu.TransitionIn();
				break;

			// The end-sequence states never call TransitionInCommon, so the logo page stays hidden
			// as CreateCommonUI left it.
			case MenuState.QuestClear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.QuestClear, null);
				break;
			case MenuState.PuzzleClear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.PuzzleClear, null);
				break;
			case MenuState.QuestFullClear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.FullClear, null);
				break;
			case MenuState.Vault0Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault0Clear, null);
				break;
			case MenuState.Vault1Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault1Clear, null);
				break;
			case MenuState.Vault2Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault2Clear, null);
				break;
			case MenuState.Vault3Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault3Clear, null);
				break;
			case MenuState.Vault4Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault4Clear, null);
				break;
			case MenuState.Vault5Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault5Clear, null);
				break;
			case MenuState.Vault6Clear:
				mainMenu.endSequenceMenu.TransitionIn(EndSequenceMenu.EndSequenceType.Vault6Clear, null);
				break;
			}
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			menuCamera.Deactivate();
			Dispose();
		}

		public override void Simulate()
		{
			base.Simulate();
			
			// While paused, coins, logo and camera all freeze, because everything after
			// base.Simulate is skipped.
			if (World.Paused)
			{
				return;
			}
			
			bool coinWaterfall = mainMenu.endSequenceMenu.WantCoinWaterfall();
			if (coinWaterfall)
			{
				// During the waterfall each frame spawns 0 to 14 coins at random X in [-5, 5) and
				// height 5. Otherwise there is a 5-in-100 chance per frame of one coin at X = 0.
				int numCoins = prng.Next(15);
				float bounds = 5.0f;
				for (int i=0; i<numCoins;i++)
				{
					coinLayer.SpawnCoin(new Vector2(((float)prng.NextDouble()*2.0f-1.0f)*bounds, 5.0f), 0);
				}
			}
			else
			{
				if (prng.Next(100) < 5)
				{
					coinLayer.SpawnCoin(new Vector2(0.0f, 5.0f), 0);
				}
			}

			UpdateLogoSize();

			// The IAP menu is driven from here, and only while it is visible.
			if (mainMenu.iapMenu.IsVisible())
			{
				mainMenu.iapMenu.Simulate();
			}

			Vector3 targetOffset = new Vector3(0.0f, 0.0f, 0.0f);
			if (coinWaterfall)
			{
				targetOffset = new Vector3(0.0f, -5.0f, 0.0f);
			}

			Vector3 goalCameraTarget = targetOffset;
			Vector3 goalCameraPos = targetOffset + new Vector3(0.0f, 0.0f, Settings.MenuCameraDist);
			float lagFactor = 0.3f;
			// Each frame closes 30% of the remaining gap, so when the waterfall starts the target
			// Y goes 0, -1.5, -2.55 toward -5.
			cameraPos = cameraPos * (1.0f - lagFactor) + goalCameraPos * lagFactor;
			cameraTarget = cameraTarget * (1.0f - lagFactor) + goalCameraTarget * lagFactor;
			menuCamera.SetLookAt(
								 cameraPos    		+ new Vector3(0.0f, Settings.InitialYScrollMenu, 0.0f),
								 cameraTarget 		+ new Vector3(0.0f, Settings.InitialYScrollMenu, 0.0f),
								 new Vector3(0.0f, 1.0f, 0.0f));
		}

		/// <summary>
		/// Post-process rendering runs after the normal scene pass, and the fade is drawn last so
		/// it covers everything.
		/// </summary>
		public override void Render()
		{
			base.Render();

			foreach (Entity entity in World.AllEntities)
			{
				if (entity is IIngotsRenderPostProcess)
				{
					((IIngotsRenderPostProcess)entity).RenderPostProcess();
				}
			}
			
			DrawFade();
		}

		public MainMenu mainMenu;

		public TutorialMenu GetTutorialMenu()
		{
			return mainMenu.optionsMenu.tutorialsMenu.tutorialMenu;
		}

		/// <summary>
		/// Delays each animated actor by its height on screen. With stagger 0.4, an actor centred
		/// at half the display height gets start delay 0.2 and end delay 0.2. Start and end delays
		/// always sum to stagger, so actors with equal durations all finish together.
		/// </summary>
		private void StaggerAnimations(UIPage page, float stagger)
		{
			List<UIActor> actors = new List<UIActor>();
			page.GetListOfNonContainers(actors);
			foreach (var actor in actors)
			{
				if (actor.animation != null)
				{
					actor.animation.startDelay = actor.centrePos.Y / DisplayManager.MainDisplayHeight * stagger;
					actor.animation.endDelay = stagger - actor.animation.startDelay;
				}
			}
		}
	}
}
