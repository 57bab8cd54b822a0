/*
 * Builds the title screen's four buttons and two "tap to purchase" labels, and creates once, in
 * the constructor, every submenu it can open. Each button handler plays a tap, calls
 * TransitionOut, and then waits on the page's AnimationComplete before choosing where to go, so
 * the next menu only appears after the slide-out finishes. The quest and puzzle buttons go through
 * the tutorial menu to a sell screen when GameState says that mode is locked. The first visit to
 * any mode shows a tutorial whose finishHandler then continues to the real destination.
 */
using System;
using Sce.PlayStation.Core;
using PSSCommon;
namespace Ingots
{
	// The main menu, shown when we first start the game
	public class MainMenu : GameLauncherMenu
	{
		/// <summary>
		/// Hides each purchase label whose mode is already unlocked and strips the slide-in
		/// animation that TransitionIn has just given it, which is why TransitionIn calls this
		/// after assigning animations.
		/// </summary>
		void Setup()
		{
			if (GameState.Current.questUnlocked)
			{
				storyPurchaseLabel.visible = false;
				storyPurchaseLabel.RemoveAllAnimations();
			}
			if (GameState.Current.puzzleUnlocked)
			{
				puzzlePurchaseLabel.visible = false;
				puzzlePurchaseLabel.RemoveAllAnimations();
			}
		}
		
		/// <summary>
		/// Root of every widget this menu creates; showing, hiding and the shared AnimationComplete
		/// event all go through it.
		/// </summary>
		UIPage page;
		
		UIIngotsButton scoreAttack;
		UIIngotsButton story;
		UIIngotsButton puzzle;
		UIIngotsButton options;
		
		UIGlowingLabel storyPurchaseLabel;
		UIGlowingLabel puzzlePurchaseLabel;
		
		public OptionsMenu optionsMenu;
		public PuzzleSelectMenu puzzleSelectMenu;
		public StorySelectMenu storySelectMenu;
		public HiscoreEntryMenu hiscoreEntryMenu;
		public HiscoreDisplayMenu hiscoreDisplayMenu;
		public EndSequenceMenu endSequenceMenu;
		
		public IAPMenu iapMenu;

		/// <summary>
		/// The submenus are built before the buttons because the button handlers and
		/// GetTutorialMenu reach them through these fields. The high-score entry menu takes
		/// hiscoreDisplayMenu as its parent, not this menu.
		/// </summary>
		public MainMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu)
		{
			optionsMenu = new OptionsMenu(world, this, false);
			puzzleSelectMenu = new PuzzleSelectMenu(world, this);
			storySelectMenu = new StorySelectMenu(world, this);
			hiscoreDisplayMenu = new HiscoreDisplayMenu(world, this);
			hiscoreEntryMenu = new HiscoreEntryMenu(world, hiscoreDisplayMenu);
			endSequenceMenu = new EndSequenceMenu(world, this);
			iapMenu = new IAPMenu(world, this);
			
			page = new UIPage();
			
			// Holds the three mode buttons centred and not spread evenly, so they sit together as
			// one block.
			var vert = new UIContainerVertical(page);
			vert.autoFillScale = new Vector2(1.0f, 0.5f);
			vert.spaceEvenly = false;
			vert.centreItems = true;
			vert.itemPadding = new Vector4(0.0f, 4.0f, 0.0f, 4.0f);
			
			scoreAttack = new UIIngotsButton(vert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%QUICK_PLAY%");
			story = new UIIngotsButton(vert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%QUEST_MODE%");
			puzzle = new UIIngotsButton(vert, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%PUZZLE_MODE%");
			// The purchase labels are added to the page rather than the vertical container, so
			// they take no slot in the button stack and are placed by hand after layout.
			storyPurchaseLabel = new UIGlowingLabel(page, Assets.Common.TitleFont, "%IAP_TAP_TO_PURCHASE%");
			storyPurchaseLabel.fontScale = 0.75f;
			// Packs four bytes into one colour value, with three bytes at 255 and the top byte at
			// 128. Shifting 128 into the top byte makes the int constant negative, and unchecked
			// lets it convert to uint without a compile error.
			storyPurchaseLabel.fontColour = unchecked((uint)(255 | (255 << 8) | (255 << 16) | (128 << 24)));
			storyPurchaseLabel.RenderSortKey = -100.0f;
			puzzlePurchaseLabel = new UIGlowingLabel(page, Assets.Common.TitleFont, "%IAP_TAP_TO_PURCHASE%");
			puzzlePurchaseLabel.fontScale = 0.75f;
			puzzlePurchaseLabel.fontColour = unchecked((uint)(255 | (255 << 8) | (255 << 16) | (128 << 24)));
			puzzlePurchaseLabel.RenderSortKey = -100.0f;
			
			// Smaller text for French
			if (LocalisationManager.currentLanguage == "French")
			{
				storyPurchaseLabel.fontScale = 0.5f;
				puzzlePurchaseLabel.fontScale = 0.5f;
			}
			
			// Options is an icon button attached to the page itself and pinned to the horizontal
			// centre of the bottom edge (0.5, 1.0).
			options = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.OptionsIconTexture);
			options.glowTexture = Assets.Common.StageButtonGlowTexture;
			options.positionInContainer = new Vector2(0.5f, 1.0f);
			options.padding = new Vector4(0.0f, 0.0f, 0.0f, 8.0f);
			
			// First play shows the gameplay tutorial and then continues. After that, a non-zero
			// top score in slot 0 opens the high-score table, while a zero score starts a game
			// directly. Example: on a fresh save with score 0, the tutorial shows and then
			// StartScoreAttack runs.
			scoreAttack.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					if (!GameState.Current.shownScoreAttackTutorial) {
						GetTutorialMenu().finishHandler = delegate {
							if (GameState.Current.scoreAttackHiscores[0].score != 0) {
								hiscoreDisplayMenu.TransitionIn(-1);
							} else {
								StartScoreAttack();
							}
						};
						// The shared scene is transitioned out only when the active scene is a
						// MenuScene; for any other scene type the cast gives null and the call is
						// skipped.
						var scene = HSScene.GetActiveScene() as MenuScene;
						if (scene != null) {
							scene.TransitionOutCommon();
						}
						GetTutorialMenu().TransitionIn(TutorialMenu.TutorialType.GamePlay);
						// The flag is set and saved as soon as the tutorial opens, so it is shown
						// once per save even if the tutorial is never finished.
						GameState.Current.shownScoreAttackTutorial = true;
						GameState.SaveGameData();
					} else {
						if (GameState.Current.scoreAttackHiscores[0].score != 0) {
							hiscoreDisplayMenu.TransitionIn(-1);
						} else {
							StartScoreAttack();
						}
					}
				};
			};
			
			// Locked quest mode leads to the sell-screen tutorial and then iapMenu. Unlocked quest
			// mode shows the quest tutorial on the first visit and then opens storySelectMenu.
			story.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					// Check if quest mode is unlocked, if not show sell screen
					if (!GameState.Current.questUnlocked)
					{
						GetTutorialMenu().finishHandler = delegate {
							// show IAP screen
							iapMenu.TransitionIn();
						};
						var scene = HSScene.GetActiveScene() as MenuScene;
						if (scene != null) {
							scene.TransitionOutCommon();
						}
						GetTutorialMenu().TransitionIn(TutorialMenu.TutorialType.SellScreen);
					}
					else
					{
						if (!GameState.Current.shownQuestTutorial) {
							GetTutorialMenu().finishHandler = delegate {
								storySelectMenu.TransitionIn();
							};
							var scene = HSScene.GetActiveScene() as MenuScene;
							if (scene != null) {
								scene.TransitionOutCommon();
							}
							GetTutorialMenu().TransitionIn(TutorialMenu.TutorialType.QuestMode);
							// Marks the tutorial as shown, so later taps go straight to
							// storySelectMenu.
							GameState.Current.shownQuestTutorial = true;
						} else {
							storySelectMenu.TransitionIn();
						}
					}
				};
			};
			
			// Same routing as the story button, keyed on puzzleUnlocked and shownPuzzleTutorial
			// and ending in puzzleSelectMenu.
			puzzle.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					// Check if puzzles are unlocked, if not show sell screen
					if (!GameState.Current.puzzleUnlocked) {
						GetTutorialMenu().finishHandler = delegate {
							iapMenu.TransitionIn();
						};
						var scene = HSScene.GetActiveScene() as MenuScene;
						if (scene != null) {
							scene.TransitionOutCommon();
						}
						GetTutorialMenu().TransitionIn(TutorialMenu.TutorialType.SellScreen);
					}
					else
					{
						if (!GameState.Current.shownPuzzleTutorial) {
							GetTutorialMenu().finishHandler = delegate {
								puzzleSelectMenu.TransitionIn();
							};
							var scene = HSScene.GetActiveScene() as MenuScene;
							if (scene != null) {
								scene.TransitionOutCommon();
							}
							GetTutorialMenu().TransitionIn(TutorialMenu.TutorialType.PuzzleMode);
							GameState.Current.shownPuzzleTutorial = true;
						} else {
							puzzleSelectMenu.TransitionIn();
						}
					}
				};
			};
			
			options.activated += delegate(object sender, EventArgs e) {
				Assets.Common.MenuTap.PlayOneShot();
				TransitionOut();
				// With this setting on, the shared scene starts its own transition out at the same
				// time as the menu's slide-out, not after it.
				if (Ingots.Settings.OptionsMenuHasNoLogo)
				{
					var scene = HSScene.GetActiveScene() as Ingots.MenuScene;
					if (scene != null) {
						scene.TransitionOutCommon();
					}
				}
				
				page.AnimationComplete += delegate(object sender2, EventArgs e2) {
					optionsMenu.TransitionIn();
				};
			};

			// Layout is done once; the page then starts hidden and is registered with the world,
			// and TransitionIn later makes it visible.
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			page.AddAllToWorld(world);

			// Set after layout so the buttons' bottom-right corners are final; each label is
			// offset by 8 on the Y axis from its button.
			storyPurchaseLabel.bottomRightPos = story.bottomRightPos + new Vector2(0.0f, 8.0f);
			puzzlePurchaseLabel.bottomRightPos = puzzle.bottomRightPos + new Vector2(0.0f, 8.0f);
		}
		
		/// <summary>
		/// Every tutorial route here uses this one instance, which belongs to the options menu's
		/// tutorials submenu.
		/// </summary>
		public override TutorialMenu GetTutorialMenu()
		{
			return optionsMenu.tutorialsMenu.tutorialMenu;
		}
		
		/// <summary>
		/// Each item slides in from a screen edge over 0.5 s. Score attack and puzzle come from the
		/// left, story from the right and options from the bottom, and each purchase label enters
		/// from the same side as its button.
		/// </summary>
		public override void TransitionIn()
		{
			float length = 0.5f;
			
			Assets.Common.FE_threegoldbars_in.PlayOneShot();

			page.SetVisibleRecursively(true);
			
			// Animate in from the edge of the page
			scoreAttack.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(scoreAttack, UIAnimationMoveCurve.ScreenEdge.Left, length);
			story.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(story, UIAnimationMoveCurve.ScreenEdge.Right, length);
			puzzle.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(puzzle, UIAnimationMoveCurve.ScreenEdge.Left, length);
			options.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(options, UIAnimationMoveCurve.ScreenEdge.Bottom, length);
			storyPurchaseLabel.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(storyPurchaseLabel, UIAnimationMoveCurve.ScreenEdge.Right, length);
			puzzlePurchaseLabel.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(puzzlePurchaseLabel, UIAnimationMoveCurve.ScreenEdge.Left, length);
			
			StaggerAnimations(page, 0.5f, false);
			Setup();
		}
		
		/// <summary>
		/// Only items without an animation get an exit animation, so any animation already set on
		/// an item is kept. When the page finishes, its handler strips animations, resets button
		/// states and hides the page, leaving it ready for the next TransitionIn.
		/// </summary>
		public override void TransitionOut()
		{
			float length = 0.5f;
			
			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot();
			
			// Animate out to the edge of the page
			if (scoreAttack.animation == null)
				scoreAttack.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(scoreAttack, UIAnimationMoveCurve.ScreenEdge.Left, length);
			if (story.animation == null)
				story.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(story, UIAnimationMoveCurve.ScreenEdge.Right, length);
			if (puzzle.animation == null)
				puzzle.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(puzzle, UIAnimationMoveCurve.ScreenEdge.Left, length);
			if (options.animation == null)
				options.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(options, UIAnimationMoveCurve.ScreenEdge.Bottom, length);
			if (storyPurchaseLabel.animation == null)
				storyPurchaseLabel.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(storyPurchaseLabel, UIAnimationMoveCurve.ScreenEdge.Right, length);
			if (puzzlePurchaseLabel.animation == null)
				puzzlePurchaseLabel.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(puzzlePurchaseLabel, UIAnimationMoveCurve.ScreenEdge.Left, length);
			
			StaggerAnimations(page, 0.5f, false);
			
			page.AnimationComplete += delegate(object sender, EventArgs e) {
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);
			};
		}
		
		/// <summary>
		/// Reports the root page's visible flag, which TransitionIn sets and the TransitionOut
		/// completion handler clears.
		/// </summary>
		public bool IsVisible()
		{
			return page.visible;
		}
	}
}
