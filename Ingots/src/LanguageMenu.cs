/*
 * Builds a hidden full-screen page with six language buttons and a back button, and slides it in
 * and out through TransitionIn and TransitionOut. Each language button plays a tap, starts the
 * slide-out, and acts on the page's AnimationComplete, so the choice is applied only after the
 * buttons have left. ChangeLanguageAndLeave goes straight back to the parent menu when the
 * language is unchanged. Otherwise it fades a black overlay in, and when that fade completes it
 * stores the language, applies and saves the game data, and queues a new MenuScene in its
 * OptionsMenu state.
 */
using Sce.PlayStation.Core;
using PSSCommon;

namespace Ingots
{	
	public class LanguageMenu : Menu
	{
		/// <summary>
		/// Holds every element of this menu, so visibility, layout, animations and button resets
		/// are all driven through it as one unit.
		/// </summary>
		UIPage page;
		
		UIIngotsButton english;
		UIIngotsButton french;
		UIIngotsButton italian;
		UIIngotsButton german;
		UIIngotsButton spanish;
		UIIngotsButton japanese;
		UIIngotsButton backButton;
		
		/// <summary>
		/// Full-screen black overlay, used only when the chosen language differs from the current
		/// one, to cover the screen before the scene is rebuilt.
		/// </summary>
		UIImage blackout;
		
		public LanguageMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu)
		{
			page = new UIPage();
			UIContainerVertical buttonVert = new UIContainerVertical(page);
			buttonVert.autoFillScale = new Vector2(1f, 0.5f);
			buttonVert.positionInContainer = new Vector2(0.5f, 0.5f);
			buttonVert.spaceEvenly = false;
			buttonVert.centreItems = true;
			buttonVert.itemPadding = new Vector4(0f, 4f, 0f, 4f);
			
			blackout = new UIImage(page, Assets.Common.BlackTexture);
			blackout.autoFill = true;
			blackout.RenderSortKey = -100f;
			// Starts as 0x00000000. ChangeLanguageAndLeave switches it to 0xFF000000 just before
			// fading it in.
			blackout.colour = 0x00000000;
			
			english = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFontBasic, "%LANG_ENGLISH%");
			french = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFontBasic, "%LANG_FRENCH%");
			italian = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFontBasic, "%LANG_ITALIAN%");
			german = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFontBasic, "%LANG_GERMAN%");
			spanish = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFontBasic, "%LANG_SPANISH%");
			// Japanese is the only label drawn with TitleFontJP; the other five use
			// TitleFontBasic.
			japanese = new UIIngotsButton(buttonVert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFontJP, "%LANG_JAPANESE%");
			// The back button sits on the page rather than in the column, anchored at bottom
			// centre (0.5, 1) with 8 units of padding.
			backButton = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.BackButtonIcon);
			backButton.positionInContainer = new Vector2(0.5f, 1f);
			backButton.padding = new Vector4(0f, 0f, 0f, 8f);
			backButton.glowTexture = Assets.Common.StageButtonGlowTexture;
			
			// Every language handler follows the same order: sound, TransitionOut, then the change
			// inside AnimationComplete, so the slide-out finishes before anything else happens.
			english.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					// English has two accepted variants. A system language of "EnglishUS" is kept
					// as "EnglishUS", while any other value, for example "French", falls back to
					// "EnglishUK".
					string language = LocalisationManager.GetSystemLanguage("");
					if (language == "EnglishUK" || language == "EnglishUS")
					{
						ChangeLanguageAndLeave(language);
					}
					else
					{
						ChangeLanguageAndLeave("EnglishUK");
					}
				};
			});
			
			french.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					ChangeLanguageAndLeave("French");
				};
			});
			
			italian.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					ChangeLanguageAndLeave("Italian");
				};
			});

			german.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					ChangeLanguageAndLeave("German");
				};
			});

			spanish.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					ChangeLanguageAndLeave("Spanish");
				};
			});

			japanese.activated += ((sender, e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += (sender2, e2) => 
				{
					ChangeLanguageAndLeave("Japanese");
				};
			});

			// The back button returns to the parent without touching the language. With
			// OptionsMenuHasNoLogo set, it also runs TransitionOutCommon on the active scene, but
			// only when that scene is a MenuScene.
			backButton.activated += ((sender, e) => 
			{
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				if (Settings.OptionsMenuHasNoLogo)
				{
					MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
					if (activeScene != null)
					activeScene.TransitionOutCommon();
				}
				page.AnimationComplete += (sender2, e2) =>
				{
					parent.TransitionIn();
				};
			});

			// Layout is computed once here, then the page stays hidden until TransitionIn. Its
			// elements are registered with the world that was handed to the base constructor.
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			
			page.AddAllToWorld(world);
		}
		
		/// <summary>
		/// Runs after this menu has slid out, so it must either show another menu or replace the
		/// scene; otherwise the screen is left with no visible menu.
		/// </summary>
		void ChangeLanguageAndLeave(string newLanguage)
		{
			// Same language: nothing is saved and no overlay is shown. The method returns straight
			// to the parent, repeating the back button's OptionsMenuHasNoLogo step.
			if (GameState.Current.language == newLanguage)
			{
				if (Settings.OptionsMenuHasNoLogo)
				{
					MenuScene activeScene = HSScene.GetActiveScene() as MenuScene;
					if (activeScene != null)
						activeScene.TransitionOutCommon();
				}
				parent.TransitionIn();
				return;
			}
			blackout.visible = true;
			blackout.colour = 0xFF000000;
			// A 0.5-second fade. The language is committed only in its Completed handler below, so
			// the rebuild happens behind a fully drawn overlay.
			blackout.animation = UIAnimationFade.FadeIn(blackout, 0.5f);
			blackout.animation.Completed += (sender, e) =>
			{
				// Sets the language, applies it, persists it, and queues a fresh MenuScene opened
				// on the options menu.
				GameState.Current.language = newLanguage;
				GameState.ApplyGameData();
				GameState.SaveGameData();
				HSScene.QueueNewActiveScene(new MenuScene(MenuScene.MenuState.OptionsMenu));
			};
		}
		
		/// <summary>
		/// Shows the page, then gives each button a 0.5-second slide from offscreen. The language
		/// buttons alternate Left and Right from English down, the back button rises from the
		/// bottom, and StaggerAnimations is called on the page with 0.5.
		/// </summary>
		public override void TransitionIn()
		{
			Assets.Common.FE_threegoldbars_in.PlayOneShot(false);
			float transitionTime = 0.5f;
			page.SetVisibleRecursively(true);
			english.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(english, UIAnimationMoveCurve.ScreenEdge.Left, transitionTime);
			french.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(french, UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			italian.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(italian, UIAnimationMoveCurve.ScreenEdge.Left, transitionTime);
			german.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(german, UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			spanish.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(spanish, UIAnimationMoveCurve.ScreenEdge.Left, transitionTime);
			japanese.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(japanese, UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, transitionTime);
			StaggerAnimations(page, 0.5f);
		}
		
		/// <summary>
		/// Only buttons with no current animation get a slide-out; a button still holding one keeps
		/// it. The cleanup subscribed below runs when the page reports that its animations are
		/// complete.
		/// </summary>
		public override void TransitionOut()
		{
			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot(false);
			float transitionTime = 0.5f;
			if (english.animation == null)
			{
				english.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(english, UIAnimationMoveCurve.ScreenEdge.Left, transitionTime);
			}
			if (french.animation == null)
			{
				french.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(french, UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (italian.animation == null)
			{
				italian.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(italian, UIAnimationMoveCurve.ScreenEdge.Left, transitionTime);
			}
			if (german.animation == null)
			{
				german.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(german, UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (spanish.animation == null)
			{
				spanish.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(spanish, UIAnimationMoveCurve.ScreenEdge.Left, transitionTime);
			}
			if (japanese.animation == null)
			{
				japanese.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(japanese, UIAnimationMoveCurve.ScreenEdge.Right, transitionTime);
			}
			if (backButton != null && backButton.animation == null)
			{
				backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, transitionTime);
			}
			StaggerAnimations(page, 0.5f);
			page.AnimationComplete += (sender, e) =>
			{
				// Removes the animations, resets button states and hides the page, ready for the
				// next TransitionIn.
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}
		
	}
}
