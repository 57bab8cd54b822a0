/*
 * Builds the options page and its submenus. The in-game variant omits the language, credits and
 * data-reset buttons along with the language and reset menus. The volume trackbars write straight
 * into GameState and apply it. TransitionIn loads the stored volumes into the trackbars through
 * Setup, and TransitionOut persists them through Save. Each navigation button plays a tap, slides
 * this page out, and opens its target only on the page's AnimationComplete. Under
 * Settings.OptionsMenuHasNoLogo, several handlers also transition the active MenuScene's common
 * elements.
 */
using Sce.PlayStation.Core;
using PSSCommon;

namespace Ingots
{	
	public class OptionsMenu : GameLauncherMenu
	{
		UIPage page;
		
		UIIngotsTrackbarButton soundVolume;
		UIIngotsTrackbarButton musicVolume;
		UIIngotsButton orientation;
		UIIngotsButton language;
		UIIngotsButton tutorials;
		UIIngotsButton credits;
		UIIngotsButton dataReset;
		UIIngotsButton cheats;
		UIIngotsButton backButton;
		
		/// <summary>
		/// languageMenu and dataResetMenu are created only outside the game, under the same
		/// condition as the language and dataReset buttons. Their handlers are therefore attached
		/// only when the target menu exists.
		/// </summary>
		LanguageMenu languageMenu;
		OrientationMenu orientationMenu;
		CheatMenu cheatMenu;
		ResetDataMenu dataResetMenu;
		public TutorialsMenu tutorialsMenu;
		
		/// <summary>
		/// Set once from the constructor's inGame argument and used only during construction to
		/// decide which buttons and submenus exist.
		/// </summary>
		bool inGameOptionsMenu;
		
		public OptionsMenu(EntityWorld forWorld, Menu parentMenu, bool inGame) : base(forWorld, parentMenu)
		{
			inGameOptionsMenu = inGame;
			if (!inGameOptionsMenu)
			{
				languageMenu = new LanguageMenu(world, this);
			}
			orientationMenu = new OrientationMenu(world, this);
			tutorialsMenu = new TutorialsMenu(world, this);
			if (!inGameOptionsMenu)
			{
				dataResetMenu = new ResetDataMenu(world, this);
			}
			cheatMenu = new CheatMenu(world, this, inGame);

			page = new UIPage();
			UIContainerVertical buttonVert = new UIContainerVertical(page);
			buttonVert.autoFillScale = new Vector2(1f, 0.5f);
			// The column sits at 0.45 of the page height when OptionsMenuHasNoLogo is set, and at
			// 0.52 otherwise.
			buttonVert.positionInContainer = new Vector2(0.5f, Settings.OptionsMenuHasNoLogo ? 0.45f : 0.52f);
			buttonVert.spaceEvenly = false;
			buttonVert.centreItems = true;
			buttonVert.itemPadding = new Vector4(0f, 4f, 0f, 4f);
			
			soundVolume = new UIIngotsTrackbarButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TrackbarUnlitTexture, Assets.Common.TrackbarLitTexture, Assets.Common.TitleFont, "%SOUND_VOLUME%");
			soundVolume.changed += ((sender, e) =>
			                        {
				// Converts the trackbar value to the 0-100 integer scale with truncation, so 0.5
				// gives 50 and 0.999 gives 99. The value is applied at once but saved to storage
				// only by Save.
				GameState.Current.EffectVolume = (int)(soundVolume.currentValue * 100f);
				GameState.ApplyGameData();
			});
			musicVolume = new UIIngotsTrackbarButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TrackbarUnlitTexture, Assets.Common.TrackbarLitTexture, Assets.Common.TitleFont, "%MUSIC_VOLUME%");
			musicVolume.changed += ((sender, e) =>
			                        {
				GameState.Current.MusicVolume = (int)(musicVolume.currentValue * 100f);
				GameState.ApplyGameData();
			});
			orientation = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%ORIENTATION%");
			// The button order here sets the column order and the left/right alternation in
			// TransitionIn and TransitionOut.
			if (!inGameOptionsMenu)
			{
				language = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%LANGUAGE%");
			}
			tutorials = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%TUTORIALS%");
			if (!inGameOptionsMenu)
			{
				credits = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%CREDITS%");
				dataReset = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%MENU_RESET_DATA%");
			}
			backButton = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.BackButtonIcon);
			backButton.positionInContainer = new Vector2(0.5f, 1f);
			backButton.padding = new Vector4(0f, 0f, 0f, 8f);
			backButton.glowTexture = Assets.Common.StageButtonGlowTexture;
			
			// Shrink these buttons to fit long strings
			if (LocalisationManager.currentLanguage == "French" || LocalisationManager.currentLanguage == "Spanish")
			{
				soundVolume.fontScale = 0.5f;
				musicVolume.fontScale = 0.5f;
			}
			else if (LocalisationManager.currentLanguage == "German")
			{
				soundVolume.fontScale = 0.75f;
				musicVolume.fontScale = 0.75f;
			}
			// The French data-reset label is shrunk only when that button exists, which is outside
			// the game.
			if (LocalisationManager.currentLanguage == "French" && dataReset != null)
			{
				dataReset.fontScale = 0.75f;
			}
			
			// Hook up buttons
			if (language != null)
			{
				language.activated += ((sender, e) =>
				{
					Assets.Common.MenuTap.PlayOneShot();
					TransitionOut();
					// Under OptionsMenuHasNoLogo, opening a submenu calls
					// TransitionInCommon(false) on the active MenuScene, skipped when the active
					// scene is not a MenuScene.
					if (Settings.OptionsMenuHasNoLogo)
					{
						MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
						if (activeScene != null)
							activeScene.TransitionInCommon(false);
					}
					page.AnimationComplete += (sender2, e2) =>
					{
						languageMenu.TransitionIn();
					};
				});
			}
			orientation.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				if (Settings.OptionsMenuHasNoLogo)
				{
					MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
					if (activeScene != null)
						activeScene.TransitionInCommon(false);
				}
				page.AnimationComplete += (sender2, e2) => 
				{
					orientationMenu.TransitionIn();
				};
			});
			
			// Tutorials is the only navigation button that does not touch the scene's common
			// elements.
			tutorials.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					tutorialsMenu.TransitionIn();
				};
			});
			
			if (credits != null)
			{
				credits.activated += ((sender, e) =>
				{
					Assets.Common.MenuTap.PlayOneShot();
					TransitionOut();
					// Unlike the other buttons, credits calls TransitionOutCommon whether or not
					// OptionsMenuHasNoLogo is set, before StartCredits runs after the slide-out.
					MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
					if (activeScene != null)
						activeScene.TransitionOutCommon();
					page.AnimationComplete += (sender2, e2) => 
					{
						StartCredits();
					};
				});
			}
			
			if (dataReset != null)
			{
				dataReset.activated += ((sender, e) =>
				{
					Assets.Common.MenuTap.PlayOneShot();
					TransitionOut();
					if (Settings.OptionsMenuHasNoLogo)
					{
						MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
						if (activeScene != null)
							activeScene.TransitionInCommon(false);
					}
					page.AnimationComplete += (sender2, e2) =>
					{
						dataResetMenu.TransitionIn();
					};
				});
			}

			if (cheats != null)
			{
				cheats.activated += ((sender, e) =>
				{
					Assets.Common.MenuTap.PlayOneShot();
					TransitionOut();
					if (Settings.OptionsMenuHasNoLogo)
					{
						MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
						if (activeScene != null)
							activeScene.TransitionInCommon(false);
					}
					page.AnimationComplete += (sender2, e2) => 
					{
						cheatMenu.TransitionIn();
					};
				});
			}

			// With OptionsMenuHasNoLogo set, the scene's common elements are transitioned in with
			// true only when the parent is the scene's mainMenu. Any other parent gets false.
			backButton.activated += ((sender, e) => 
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				if (Settings.OptionsMenuHasNoLogo)
				{
					MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
					if (activeScene != null)
					activeScene.TransitionInCommon(parent == activeScene.mainMenu);
				}
				page.AnimationComplete += (sender2, e2) =>
				{
					parent.TransitionIn();
				};
			});

			// The page is laid out once, hidden, and registered with the world. Buttons left null
			// in the in-game variant simply take no space in the column.
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			
			page.AddAllToWorld(world);
		}
		
		/// <summary>
		/// Maps the stored 0-100 volumes onto the trackbars, for example 75 becomes 0.75. It runs
		/// at the end of TransitionIn, so the trackbars reflect GameState each time the menu opens.
		/// </summary>
		void Setup()
		{
			soundVolume.currentValue = GameState.Current.EffectVolume / 100f;
			musicVolume.currentValue = GameState.Current.MusicVolume / 100f;
		}
		
		/// <summary>
		/// The inverse of Setup, with truncation, so 75 → 0.75 → 75 round-trips. It is the point
		/// where volume changes are written to storage.
		/// </summary>
		void Save()
		{
			GameState.Current.EffectVolume = (int)(soundVolume.currentValue * 100f);
			GameState.Current.MusicVolume = (int)(musicVolume.currentValue * 100f);
			GameState.SaveGameData();
		}
		
		/// <summary>
		/// Buttons alternate sliding in from right and left in creation order; fromLeft starts true and is
		/// flipped before each use, so the first button comes from the right. Skipped buttons don't
		/// take a slot, so the pattern stays alternating without gaps.
		/// </summary>
		public override void TransitionIn()
		{
			Assets.Common.FE_threegoldbars_in.PlayOneShot(false);
			float transitionTime = 0.5f;
			page.SetVisibleRecursively(true);
			bool fromLeft = true;
			if (soundVolume != null)
			{
				soundVolume.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(soundVolume, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (musicVolume != null)
			{
				musicVolume.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(musicVolume, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (orientation != null)
			{
				orientation.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(orientation, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (language != null)
			{
				language.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(language, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (tutorials != null)
			{
				tutorials.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(tutorials, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (credits != null)
			{
				credits.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(credits, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (dataReset != null)
			{
				dataReset.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(dataReset, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (cheats != null)
			{
				cheats.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(cheats, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (backButton != null)
			{
				backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, transitionTime);
			}
            StaggerAnimations(page, 0.5f);
			// Setup runs after the slide-in animations are assigned, so the trackbars are filled
			// in the same call that shows them.
			Setup();
		}
		
		public override void TransitionOut()
		{
			// Save runs first, so leaving by any button, including into a submenu, persists the
			// current volumes.
			Save();
			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot(false);
			float transitionTime = 0.5f;
			// The alternation toggles only when a button actually gets a new slide-out. If
			// soundVolume is still animating, musicVolume takes the first flip and exits Right
			// instead of Left.
			bool fromLeft = true;
			if (soundVolume != null && soundVolume.animation == null)
			{
				soundVolume.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(soundVolume, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (musicVolume != null && musicVolume.animation == null)
			{
				musicVolume.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(musicVolume, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (orientation != null && orientation.animation == null)
			{
				orientation.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(orientation, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (language != null && language.animation == null)
			{
				language.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(language, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (tutorials != null && tutorials.animation == null)
			{
				tutorials.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(tutorials, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (credits != null && credits.animation == null)
			{
				credits.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(credits, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (dataReset != null && dataReset.animation == null)
			{
				dataReset.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(dataReset, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (cheats != null && cheats.animation == null)
			{
				cheats.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(cheats, (fromLeft = !fromLeft) ? UIAnimationMoveCurve.ScreenEdge.Left : UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (backButton != null && backButton.animation == null)
			{
				backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, transitionTime);
			}
            StaggerAnimations(page, 0.5f);
			// After the slide-out, animations are cleared, buttons reset and the page hidden, the
			// same cleanup that LanguageMenu uses.
			page.AnimationComplete += (sender, e) =>
			{
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}

        /// <summary>
        /// Returns the page's own visible flag. The page is hidden after construction and after
        /// each completed slide-out, and is made visible at the start of TransitionIn.
        /// </summary>
        public bool IsVisible()
        {
            return page.visible;
        }
		
	}
}
