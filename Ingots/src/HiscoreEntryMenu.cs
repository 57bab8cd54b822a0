/*
 * Lets the player enter a name of up to three characters on an on-screen key grid, then inserts
 * GameState.Current.lastScoreAttackScore into the score-attack table and saves it. The constructor
 * lays out the name slots, the keys and the OK button. Each key press edits the shared name string
 * and calls UpdateState, which refreshes the slots and enables or disables keys based on the
 * name's length. TransitionIn seeds the name from the last name entered. OK ranks the score,
 * saves, and after the exit animation hands control back to the parent, passing the rank when the
 * parent is a HiscoreDisplayMenu.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;

using PSSCommon;

namespace Ingots
{
    public class HiscoreEntryMenu : Menu
    {
        UIPage page;
        UIIngotsButton okButton;

        //---

        string name = "";
        /// <summary>
        /// The length of this array (3) is the name length limit that UpdateState enforces.
        /// </summary>
        UIIngotsButton[] nameDisplay = new UIIngotsButton[3];
        List<UIIngotsButton> keyButtons = new List<UIIngotsButton>();

        public HiscoreEntryMenu(EntityWorld forWorld, Menu parentMenu)
        : base(forWorld, parentMenu)
        {
            page = new UIPage();

            UIContainerFree innerContainer = new UIContainerFree(page);
            innerContainer.autoFillScale = new Vector2(1.0f, 0.8f);
            innerContainer.positionInContainer = new Vector2(0.5f, 0.58f);

            UILabel newHiscoreLabel = new UILabel(innerContainer, Assets.Common.TitleFont, "%GAME_NEW_HISCORE_SHORT%");
            newHiscoreLabel.positionInContainer = new Vector2(0.5f, 0.0f);

            UIContainerHorizontal nameContainer = new UIContainerHorizontal(innerContainer);
            nameContainer.autoFillScale = new Vector2(1.0f, 0.1f);
            nameContainer.positionInContainer = new Vector2(0.5f, 0.15f);
            nameContainer.spaceEvenly = true;
            nameContainer.centreItems = true;
            for(int i=0; i<nameDisplay.Length; i++)
            {
                nameDisplay[i] = new UIIngotsButton(nameContainer, Assets.Common.StageButtonTexture, Assets.Common.StageButtonTexture, Assets.Common.TitleFont, "?");
                nameDisplay[i].disabled = true;
            }

            // '<' acts as backspace. The space creates no button but still takes up a grid cell.
            // The string is 30 characters long.
            string keysString = "ABCDEFGHIJKLMNOPQRSTUVWXYZ!. <";
            int keysPerRow = 6;
            // Ceiling division: (30 + 5) / 6 = 5 rows.
            int totalRows = (keysString.Length + (keysPerRow - 1)) / keysPerRow;
            int keyCount = 0;

            float keyLayoutExtentX = 0.9f;
            float keyLayoutExtentY = 0.7f;
            // keysBoxMinX = 0.05 and keysBoxMinY = 0.05 + 0.15 = 0.2, which centres the 0.9 × 0.7
            // key box and then shifts it down by 0.05.
            float keysBoxMinX = (1f - keyLayoutExtentX) * 0.5f;
            float keysBoxMinY = 0.05f + ((1f - keyLayoutExtentY) * 0.5f);

            foreach(char c in keysString)
            {
                if(c == ' ')
                {
                    ++keyCount;
                    continue;
                }

                UIIngotsButton button = new UIIngotsButton(innerContainer, Assets.Common.KeyboardButtonTexture, Assets.Common.KeyboardButtonTexture, Assets.Common.TitleFont, c.ToString());
                button.disabledBackground = Assets.Common.KeyboardButtonDisabledTexture;
                button.glowTexture = Assets.Common.KeyboardButtonGlowTexture;
                int row = keyCount / keysPerRow;
                int col = keyCount % keysPerRow;
                // Each key sits at the centre of its cell. For 'A' (keyCount 0, row 0, col 0): x =
                // 0.05 + 0.5 × 0.15 = 0.125, y = 0.2 + 0.5 × 0.14 = 0.27. For '<' (keyCount 29,
                // row 4, col 5): x = 0.875, y = 0.83.
                button.positionInContainer = new Vector2(keysBoxMinX + ((col + 0.5f) * (keyLayoutExtentX / keysPerRow)), keysBoxMinY + ((row + 0.5f) * (keyLayoutExtentY / totalRows)));
                // The sort key falls by 0.1 per grid cell, from -20 for 'A' down to -22.9 for '<'.
                button.RenderSortKey = -20f - (((float)keyCount) * 0.1f);
                button.userData = c;
                button.activated += delegate(object sender, EventArgs e)
                    {
                        char chr = (char) button.userData;
                        // Subscribes to whatever animation is on the button after the press. When
                        // it ends, the key is re-armed and faded back in over 0.25 s.
                        button.animation.Completed += delegate(object sender2, EventArgs e2)
                            {
                                button.fullyActivated = false;
                                button.animation = UIAnimationFade.FadeIn(button, 0.25f);
                            };
                        
                        // Backspace removes the last character and leaves an empty name unchanged.
                        if(chr == '<')
                        {
                            if(name.Length > 0) name = name.Substring(0, name.Length - 1);
                        }
                        else
                        {
                            // Nothing here limits the length. Instead, UpdateState disables the
                            // letter keys once the name reaches three characters.
                            name += chr;
                        }
                        UpdateState();
                    } ;

                keyButtons.Add(button);
                ++keyCount;
            }

            okButton = new UIIngotsButton(innerContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, LocalisationManager.currentLanguage == "German" ? "O.K." : "OK");
            okButton.positionInContainer = new Vector2(0.5f, 1.0f);

            if(okButton.text == "[TICK]") okButton.fontScale = 2.0f;
            
            okButton.activated += delegate(object sender, EventArgs e)
                {
                    Assets.Common.MenuTap.PlayOneShot();

                    TransitionOut();
                    
                	// The name is stored before ranking so that TransitionIn can offer it again
                	// next time.
                	GameState.Current.lastHiscoreName = name;
                    int score = GameState.Current.lastScoreAttackScore;
                    int rank = -1;
					// Finds the first slot holding a strictly lower score, so a tie is placed
					// below the existing entry. For example, with scores 500, 300, 100, a new
					// score of 300 gets rank 2. If no slot is lower, rank stays -1, the table is
					// left as it is, and the game data is still saved.
					for(int i=0; i<Settings.NumHiscores; i++)
					{
						if(GameState.Current.scoreAttackHiscores[i].score < score)
						{
							rank = i;
							break;
						}
					}
                    if(rank >= 0)
                    {
                        // Shifts entries from index 8 down to rank one place towards the end,
                        // writing up to index 9, so the old entry at 9 is dropped. For rank 2, the
                        // copies run 8→9, 7→8, … 2→3.
                        for(int i=8; i>=rank; i--)
                        {
                            GameState.Current.scoreAttackHiscores[i+1] = GameState.Current.scoreAttackHiscores[i];
                        }
                        GameState.Current.scoreAttackHiscores[rank] = new GameData.HiscoreData();
                        GameState.Current.scoreAttackHiscores[rank].name = name;
                        GameState.Current.scoreAttackHiscores[rank].score = score;
                    }
        			
                    GameState.SaveGameData();
                    // The closure captures rank, so the display menu can highlight the new row. A
                    // rank of -1 highlights nothing.
                    page.AnimationComplete += delegate(object sender2, EventArgs e2)
                        {
							if(parent is HiscoreDisplayMenu)
							{
								((HiscoreDisplayMenu)parent).TransitionIn(rank);
							}
							else
							{
								parent.TransitionIn();
							}
                        };
                };

            // hide the page and add to the scene
            page.DoLayoutFullscreen();
            page.SetVisibleRecursively(false);
            page.AddAllToWorld(world);
        }

        void UpdateState()
        {
            // enable or disable buttons based on name length
            foreach(UIIngotsButton ib in keyButtons)
            {
                // userData holds the key's character, set in the constructor.
                char c = (char)ib.userData;
                if(c == '<')
                {
                    // Backspace is disabled when the name is empty. Every other key is disabled
                    // once the name fills all three slots.
                    ib.disabled = name.Length == 0;
                }
                else
                {
                    ib.disabled = name.Length >= nameDisplay.Length;
                }
            }

            for(int i=0; i<nameDisplay.Length; i++)
            {
                if(i < name.Length)
                {
                    // Filled slots show the character in white. Empty slots show '?' in a
                    // translucent grey.
                    nameDisplay[i].text = name[i].ToString();
                    nameDisplay[i].fontColour = 0xFFFFFFFF;
                }
                else
                {
                    nameDisplay[i].text = "?";
                    nameDisplay[i].fontColour = 0x80404040;
                }
            }
        }

        public override void TransitionIn()
        {
            float timeSeconds = 0.5f;

            // The OK button slides in from the bottom. Every other actor that has no animation
            // slides in from the right.
            okButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(okButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);

            List<UIActor> allActors = new List<UIActor>();
            page.GetListOfNonContainers(allActors);
            foreach(UIActor a in allActors)
            {
                if(a.animation == null)
                {
                    a.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(a, UIAnimationMoveCurve.ScreenEdge.Right, timeSeconds);
                }
            }
            StaggerAnimations(page, 0.5f); 
            
            page.SetVisibleRecursively(true);
            
            // The name is set after the animations are assigned but before UpdateState, so the
            // slots and key states match the restored name.
            name = GameState.Current.lastHiscoreName;
            
            UpdateState();
        }

        public override void TransitionOut()
        {
            float timeSeconds = 0.5f;

            // An exit slide is assigned only when the button is idle, so a pressed OK button keeps
            // its current animation.
            if (okButton.animation == null) okButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(okButton, UIAnimationMoveCurve.ScreenEdge.Bottom, timeSeconds);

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

            // Same cleanup as the display menu: animations are removed, buttons are reset, and the
            // page is hidden.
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
    }
}
