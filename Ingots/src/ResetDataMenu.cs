/*
 * Shows a page that asks the player to confirm clearing saved data, with yes and no buttons. The
 * constructor lays out the page, hides it and adds it to the world. TransitionIn shows the page
 * and slides its elements in. Either button plays a tap and slides the page out, then hands
 * control back to the parent menu once the page's animation completes. Yes first replaces the save
 * with a fresh GameData and writes it.
 */
using System;
using PSSCommon;
using Sce.PlayStation.Core;
using static Ingots.Assets;


namespace Ingots
{
	public class ResetDataMenu : Menu
	{
		public ResetDataMenu(EntityWorld forWorld, Menu parentMenu):base(forWorld, parentMenu)
		{
			page = new UIPage();
			
			UIContainerVertical container = new UIContainerVertical(page);
			container.autoFillScale = new Vector2(1f, 0.5f);
			container.positionInContainer = new Vector2(0.5f, 0.5f);
			container.spaceEvenly = false;
			container.centreItems = true;
			container.itemPadding = new Vector4(0,4,0,4);
									
			caption = new UILabel(container, Common.TitleFont, "%NOTIFY_DATA_CLEAR_CONFIRM%");
			caption.wordWrap = true;
			// The wrap width is 80% of the display width, so a display 960 wide wraps the caption
			// at 768.
			caption.wrapWidth = (float)DisplayManager.MainDisplayWidth*0.8f;
			caption.padding = new Vector4(0f, 0f, 0f, 32f);
			
			confirm = new UIIngotsButton(container, Common.ButtonTexture, Common.ButtonPushedTexture, Common.TitleFont, "%DATA_CLEAR_YES%");
			cancel = new UIIngotsButton(container, Common.ButtonTexture, Common.ButtonPushedTexture, Common.TitleFont, "%DATA_CLEAR_NO%");
	
			confirm.activated += (object sender, EventArgs e) => {
				Common.MenuTap.PlayOneShot();
				
				TransitionOut();
				
				// Only the language and the two unlock flags carry over from the old save. Every
				// other field keeps the default of a new GameData before the save is written.
				GameData currentSave = GameState.Current;
				GameState.Current = new GameData();
				GameState.Current.language = currentSave.language;
				GameState.Current.questUnlocked = currentSave.questUnlocked;
				GameState.Current.puzzleUnlocked = currentSave.puzzleUnlocked;
				GameState.SaveGameData();
				
				
				// When the options menu is shown without a logo, the active MenuScene's shared
				// elements also transition out. If the active scene isn't a MenuScene, this step
				// is skipped.
				if (Settings.OptionsMenuHasNoLogo) {
					MenuScene mscene = HSScene.GetActiveScene() as MenuScene;
					if (mscene != null) {
						mscene.TransitionOutCommon();
					}
				}
				
				
				// This handler is added after the one TransitionOut registers a few lines above,
				// so both are attached when the page's animation completes.
				page.AnimationComplete += ( object sender2, EventArgs e2) => {
					this.parent.TransitionIn();
				};
			};
			
			cancel.activated += (object sender, EventArgs e) => {
				Common.MenuTap.PlayOneShot();
				TransitionOut();
				if (Settings.OptionsMenuHasNoLogo) {
					MenuScene mscene = HSScene.GetActiveScene() as MenuScene;
					if (mscene != null) {
						mscene.TransitionOutCommon();
					}
				}
				
				page.AnimationComplete += (object sender2, EventArgs e2) => {
					this.parent.TransitionIn();
				};
			};
			
			// Layout runs once here, which gives every element the default position the transition
			// animations move to and from. The page then stays hidden until TransitionIn.
			page.DoLayoutFullscreen();
			
			page.SetVisibleRecursively(false);
			page.AddAllToWorld(world);
		}
		
		UIPage page;
		
		UILabel caption;
		UIIngotsButton confirm;
		UIIngotsButton cancel;
		
		public override void TransitionIn()
		{
			Common.FE_threegoldbars_in.PlayOneShot(false);
			
			const float anim_time = 0.5f;
			
			// The page must be visible before the slide-in animations start, or they would play
			// unseen.
			page.SetVisibleRecursively(true);
			
			
			caption.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(caption, UIAnimationMoveCurve.ScreenEdge.Top, anim_time);
			confirm.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(confirm, UIAnimationMoveCurve.ScreenEdge.Left, anim_time);
			cancel.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(cancel, UIAnimationMoveCurve.ScreenEdge.Right, anim_time);
			
			StaggerAnimations(page, 0.5f, false);
		}
		
		public override void TransitionOut ()
		{
			Common.FE_Goldbar_buttonpress.PlayOneShot(false);
			
			const float anim_time = 0.5f;

			// An element gets a slide-out animation only when it has none already, so an animation
			// still set is kept.
			if (caption.animation == null) {
				caption.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(caption, UIAnimationMoveCurve.ScreenEdge.Top, anim_time);
			}
			if (confirm.animation == null) {
				confirm.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(confirm, UIAnimationMoveCurve.ScreenEdge.Left, anim_time);
			}
			if (cancel.animation == null) {
				cancel.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(cancel, UIAnimationMoveCurve.ScreenEdge.Right, anim_time);
			}

			StaggerAnimations(page, 0.5f, false);
			
			// On completion the handler clears the animations and button states and hides the
			// page, so the page starts at rest the next time it is shown.
			page.AnimationComplete += (object sender, EventArgs e) => {
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}
	}
}
