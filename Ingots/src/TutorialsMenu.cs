/*
 * A menu of seven tutorial topic buttons plus a back button, which owns the TutorialMenu it
 * creates with itself as parent. Each topic button plays a tap sound and starts this page's exit.
 * Unless Settings.OptionsMenuHasNoLogo is set, it also calls TransitionOutCommon on the active
 * MenuScene. When the page's AnimationComplete fires, the handler opens tutorialMenu at the
 * matching TutorialType and sets FromTutorials. The back button returns to the parent instead.
 * TransitionIn and TransitionOut slide the topic buttons to and from alternating left and right
 * screen edges, and the back button to and from the bottom.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;

using PSSCommon;

namespace Ingots
{
    public class TutorialsMenu : Menu
    {
        UIPage page;
        //---
        UIIngotsButton gameplay;
        UIIngotsButton quest;
        UIIngotsButton puzzle;
        UIIngotsButton magnets;
        UIIngotsButton bombs;
        UIIngotsButton stone;
        UIIngotsButton hallmarks;
        //---
        UIIngotsButton backButton;

        /// <summary>
        /// Public because other menus reach it through this menu;
        /// HiscoreDisplayMenu.GetTutorialMenu does so through mainMenu.optionsMenu.tutorialsMenu.
        /// </summary>
        public TutorialMenu tutorialMenu;

        public TutorialsMenu(EntityWorld forWorld, Menu parentMenu)
        : base(forWorld, parentMenu)
        {
            // Created with this menu as its parent.
            tutorialMenu = new TutorialMenu(forWorld, this);

            page = new UIPage();
            
            UIContainerVertical innerContainer = new UIContainerVertical(page);
            innerContainer.autoFillScale = new Vector2(1.0f, 0.5f);
            // The list sits at 0.45 of the page height when the menu has no logo, and at 0.5
            // otherwise.
            innerContainer.positionInContainer = new Vector2(0.5f, Settings.OptionsMenuHasNoLogo ? 0.45f : 0.5f);
            innerContainer.spaceEvenly = false;
            innerContainer.centreItems = true;
            innerContainer.itemPadding = new Vector4(0.0f, 4.0f, 0.0f, 4.0f);

            gameplay = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%TUTORIALS_GAME_PLAY%");
            // All seven topic handlers follow the same order: tap sound, this page's exit,
            // optional scene exit, and then opening the tutorial once the page animation
            // completes.
            gameplay.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                // The shared scene exit runs only when the menu has a logo. The null check skips
                // it when the active scene is not a MenuScene.
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.GamePlay);
                            // FromTutorials is set inside the completion handler, right after the
                            // tutorial opens.
                            tutorialMenu.FromTutorials = true;    
                        };
                } ;

            // Same pattern as the game-play button, opening TutorialType.QuestMode.
            quest = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%TUTORIALS_QUEST%");
            quest.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.QuestMode);
                            tutorialMenu.FromTutorials = true;
                        };
                } ;

            // Same pattern as the game-play button, opening TutorialType.PuzzleMode.
            puzzle = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%TUTORIALS_PUZZLE%");
            puzzle.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.PuzzleMode);
                            tutorialMenu.FromTutorials = true;
                        };
                } ;

            // This label is built from a bracketed prefix joined to an already translated string.
            // The first three buttons instead pass the %…% key to the button directly.
            string magTut = "[MAGNET] "+LocalisationManager.Translate("%TUTORIALS_MAGNETS%");
            magnets = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, magTut);
            magnets.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.Magnets);
                            tutorialMenu.FromTutorials = true;
                        };
                } ;

            // Same construction as the magnets button, with its own prefix, opening
            // TutorialType.Bombs.
            string bombTut = "[SHOCKWAVE] "+LocalisationManager.Translate("%TUTORIALS_BOMBS%");
            bombs = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, bombTut);
            bombs.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.Bombs);
                            tutorialMenu.FromTutorials = true;
                        };
                } ;

            // Same construction as the magnets button, opening TutorialType.PhilosophersStone.
            string stoneTut = "[EXCHANGER] "+LocalisationManager.Translate("%TUTORIALS_STONE%");
            stone = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, stoneTut);
            stone.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.PhilosophersStone);
                            tutorialMenu.FromTutorials = true;
                        };
                } ;

            // Same construction as the magnets button, opening TutorialType.Hallmarks.
            string hallmarkTut = "[HALLMARK] "+LocalisationManager.Translate("%TUTORIALS_HALLMARK%");
            hallmarks = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, hallmarkTut);
            hallmarks.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                if(!Settings.OptionsMenuHasNoLogo)
                {
                    MenuScene s = HSScene.GetActiveScene() as MenuScene;
                    if(s != null) s.TransitionOutCommon();
                }
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            tutorialMenu.TransitionIn(TutorialMenu.TutorialType.Hallmarks);
                            tutorialMenu.FromTutorials = true;
                        };
                } ;

            // The back button is a child of the page itself, not of the inner list, so it is
            // placed at the bottom centre of the whole page.
            backButton = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.BackButtonIcon);
            backButton.positionInContainer = new Vector2(0.5f, 1.0f);
            backButton.padding = new Vector4(0f, 0f, 0f, 8f);
            backButton.glowTexture = Assets.Common.StageButtonGlowTexture;
            // Unlike the topic buttons, back leaves the MenuScene alone and only brings the parent
            // back once this page's animation completes.
            backButton.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();
                    TransitionOut();
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                    {
                        parent.TransitionIn();
                    };
                } ;

            // hide the page and add to the scene
            page.DoLayoutFullscreen();
            page.SetVisibleRecursively(false);
            page.AddAllToWorld(world);
        }

        public override void TransitionIn()
        {
            Assets.Common.FE_threegoldbars_in.PlayOneShot(false);

            float timeSeconds = 0.5f;

            // Every button here gets an explicit slide: topics alternate left, right, left and so
            // on, starting from the left, and back comes from the bottom.
            page.SetVisibleRecursively(true);
            gameplay.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(gameplay, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            quest.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(quest, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
            puzzle.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(puzzle, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            magnets.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(magnets, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
            bombs.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(bombs, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            stone.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(stone, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
            hallmarks.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(hallmarks, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);

            // Called only after all eight animations are assigned.
            StaggerAnimations(page, 0.5f);
        }

        public override void TransitionOut()
        {
            Assets.Common.FE_Goldbar_buttonpress.PlayOneShot(false);
            
            float timeSeconds = 0.5f;

            // Topic buttons get an exit slide only when idle, so a pressed button keeps its
            // current animation. The back button is always reassigned.
            if (gameplay.animation == null) gameplay.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(gameplay, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            if (quest.animation == null) quest.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(quest, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
            if (puzzle.animation == null) puzzle.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(puzzle, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            if (magnets.animation == null) magnets.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(magnets, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
            if (bombs.animation == null) bombs.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(bombs, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            if (stone.animation == null) stone.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(stone, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
            if (hallmarks.animation == null) hallmarks.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(hallmarks, UIAnimationMoveCurve.ScreenEdge.Left, timeSeconds);
            backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);

            StaggerAnimations(page, 0.5f);

            // Cleanup after the exit: the page's animations are removed, its buttons are reset and
            // the page is hidden.
            page.AnimationComplete += delegate(object sender, EventArgs e)
                {
                    // this is necessary because AnimationComplete can be fired mutiple times on exit
                    page.RemoveAllAnimations();
                    page.ResetAllButtonStates();
                    page.SetVisibleRecursively(false);
                };
        }
    }
}
