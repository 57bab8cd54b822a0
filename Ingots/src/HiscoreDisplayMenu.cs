/*
 * Shows the score-attack high-score table as rows of name and score labels. The constructor builds
 * these rows once, hides the page and adds it to the world. TransitionIn makes the page visible,
 * slides its actors in from screen edges, and calls UpdateState to fill the labels from
 * GameState.Current.scoreAttackHiscores, pulsing the row that matches the given rank. The back and
 * play buttons call TransitionOut and then wait for the page's AnimationComplete event before
 * returning to the parent menu or calling StartScoreAttack. TransitionOut hides the page again
 * once its exit animations finish.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;

using PSSCommon;

namespace Ingots
{
    public class HiscoreDisplayMenu : GameLauncherMenu
    {
        UIPage page;
        UIIngotsButton backButton;
        UIIngotsButton playButton;

		/// <summary>
		/// Row to pulse in UpdateState. The value -1 matches no row because ranks start at 0. Only
		/// TransitionIn sets it.
		/// </summary>
		int highlightRank = -1;
        List<UIGlowingLabel> nameLabels = new List<UIGlowingLabel>();
        List<UIGlowingLabel> scoreLabels = new List<UIGlowingLabel>();

        public HiscoreDisplayMenu(EntityWorld forWorld, Menu parentMenu)
        : base(forWorld, parentMenu)
        {
            page = new UIPage();
            
            UIContainerVertical innerContainer = new UIContainerVertical(page);
            innerContainer.autoFillScale = new Vector2(1.0f, 0.7f);
            innerContainer.positionInContainer = new Vector2(0.5f, 0.52f);

            UILabel title = new UILabel(innerContainer, Assets.Common.TitleFont, "%HISCORE_TITLE%");
            title.padding = new Vector4(0f, 0f, 0f, 16f);
            title.RenderSortKey = -50f;
            
            // Builds one row per Settings.NumHiscores. Each label's userData holds its row index
            // i, which UpdateState casts back to an int and uses as the rank into the hiscore
            // array.
            for(int i=0; i<Settings.NumHiscores; i++)
            {
                UIContainerHorizontal rowContainer = new UIContainerHorizontal(innerContainer);
                rowContainer.spaceEvenly = true;

                UIGlowingLabel nameLabel = new UIGlowingLabel(rowContainer, Assets.Common.TitleFont, "--");
                nameLabel.autoFill = true;
                nameLabel.userData = i;
                nameLabels.Add(nameLabel);

                UIGlowingLabel scoreLabel = new UIGlowingLabel(rowContainer, Assets.Common.TitleFont, "--");
                scoreLabel.autoFill = true;
                scoreLabel.userData = i;
                scoreLabel.justification = UILabel.TextJustification.Left;
                scoreLabels.Add(scoreLabel);
            }

            backButton = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.BackButtonIcon);
            backButton.positionInContainer = new Vector2(0.0f, 1.0f);
            backButton.padding = new Vector4(8f, 0f, 0f, 8f);
            backButton.glowTexture = Assets.Common.StageButtonGlowTexture;
            // TransitionOut starts the exit animations first. The handler added afterwards to
            // AnimationComplete brings the parent menu back only once those animations have
            // finished.
            backButton.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();

                    TransitionOut();
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            parent.TransitionIn();
                        };
                } ;

            playButton = new UIIngotsButton(page, Assets.Common.PlayButtonTexture, Assets.Common.PlayButtonTexture, Assets.Common.TitleFont, "%HISCORE_PLAY%");
            playButton.positionInContainer = new Vector2(1.0f, 1.0f);
            playButton.padding = new Vector4(0f, 0f, 8f, 8f);
            playButton.glowTexture = Assets.Common.PlayButtonGlowTexture;
            // Same sequence as the back button, except that the completion handler starts a score
            // attack instead of returning to the parent.
            playButton.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();

                    TransitionOut();
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
                            StartScoreAttack();
                        };
                } ;

            // hide the page and add to the scene
            page.DoLayoutFullscreen();
            // The page stays hidden until TransitionIn makes it visible.
            page.SetVisibleRecursively(false);
            page.AddAllToWorld(world);
        }

        void UpdateState()
        {
            foreach(UIGlowingLabel l in nameLabels)
            {
                // userData was stored as a boxed int in the constructor, so this cast must stay
                // (int).
                int rank = (int)l.userData;
                // If a rank lies past the end of the hiscore array, the row shows an empty name
                // instead of indexing out of range.
                if(rank < GameState.Current.scoreAttackHiscores.Length)
                {
                    l.text = GameState.Current.scoreAttackHiscores[rank].name;
                }
                else
                {
                    l.text = "";
                }

				// The highlighted row gets two different colours and a pulse speed of 4. Every
				// other row gets white for both colours.
				if(highlightRank == rank)
				{
					l.colourA = 0xFFFFFFFF;
					l.colourB = 0xFF65D2DF;
					l.pulseSpeed = 4f;
				}
				else
				{
					l.colourA = 0xFFFFFFFF;
					l.colourB = 0xFFFFFFFF;
				}
            }

            foreach(UIGlowingLabel l in scoreLabels)
            {
                int rank = (int)l.userData;
                if(rank < GameState.Current.scoreAttackHiscores.Length)
                {
                    GameData.HiscoreData hs = GameState.Current.scoreAttackHiscores[rank];
                    // A score of zero or less shows a blank score cell. For example, an unused
                    // slot with score 0 still shows its name but no score.
                    if(hs.score > 0)
                    {
                        l.text = GameUtils.FormatCurrency(hs.score);
                    }
                    else
                    {
                        l.text = "";
                    }
                }
                else
                {
                    l.text = "";
                }  

				if(highlightRank == rank)
				{
					l.colourA = 0xFFFFFFFF;
					l.colourB = 0xFF65D2DF;
					l.pulseSpeed = 4f;
				}
				else
				{
					l.colourA = 0xFFFFFFFF;
					l.colourB = 0xFFFFFFFF;
				}
            }
        }

        /// <summary>
        /// The default of -1 highlights nothing. HiscoreEntryMenu passes the rank at which it has
        /// just inserted the new score, or -1 if the score did not place.
        /// </summary>
        public void TransitionIn(int rankToHighlight = -1)
        {
            Assets.Common.FE_Highscores_in.PlayOneShot(false);

			highlightRank = rankToHighlight;
            float timeSeconds = 0.5f;

            // The buttons get their bottom-edge slides first. The loop below only fills actors
            // whose animation is still null, so it leaves the buttons alone and slides every other
            // actor in from the right.
            if(backButton != null) backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);
            if(playButton != null) playButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(playButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);

            List<UIActor> allActors = new List<UIActor>();
            page.GetListOfNonContainers(allActors);
            foreach(UIActor a in allActors)
            {
                if(a.animation == null)
                {
                    a.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(a, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
                }
            }
            // Called only after every actor has an animation assigned.
            StaggerAnimations(page, 0.5f); 

            page.SetVisibleRecursively(true);

            // Runs on every entry, so the labels always reflect the current table and the newly
            // set highlightRank.
            UpdateState();
        }

        public override void TransitionOut()
        {
            Assets.Common.FE_Highscores_out.PlayOneShot(false);

            float timeSeconds = 0.5f;

            // An exit slide is assigned only when the button has no animation running, so a button
            // that is still mid-animation (for example, just pressed) keeps its current one.
            if(backButton != null) if (backButton.animation == null) backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);
            if(playButton != null) if (playButton.animation == null) playButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(playButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);

            List<UIActor> allActors = new List<UIActor>();
            page.GetListOfNonContainers(allActors);
            foreach(UIActor a in allActors)
            {
                if(a.animation == null)
                {
                    a.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(a, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
                }
            }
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

        public bool IsVisible()
        {
            return page.visible;
        }

        /// <summary>
        /// The tutorial menu is reached through the parent MainMenu's options menu. The method
        /// returns null when the parent is not a MainMenu.
        /// </summary>
        public override TutorialMenu GetTutorialMenu()
        {
            MainMenu mainMenu = parent as MainMenu;
            if(mainMenu != null)
            {
                return mainMenu.optionsMenu.tutorialsMenu.tutorialMenu;
            }
            else
            {
                return null;
            }
        }
    }
}
