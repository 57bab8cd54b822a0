/*
 * Builds the story-mode quest map: a page of stage buttons, "new stage" markers, location labels,
 * vault panels, a first-visit "start here" hint and a back button, all placed from pixel
 * coordinates on a fixed map template. The constructor creates every widget, lays out the page,
 * adds it to the world and only then rescales sizes from the laid-out container. SetupState runs
 * on every TransitionIn and reads GameState.Current to set each widget's visibility and look,
 * queueing a delayed animation for any stage whose state changed since last shown and saving once
 * if so. Stage buttons and the back button call TransitionOut, and act only once the page's
 * AnimationComplete event fires.
 */
using System;
using System.Collections.Generic;
using PSSCommon;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Ingots;

namespace Ingots
{
    /// <summary>
    /// A GameLauncherMenu whose stage buttons fill in gameParams and call StartGame, and whose back
    /// button hands control back to the parent menu.
    /// </summary>
    public class StorySelectMenu : GameLauncherMenu
    {
        // Configure this to the distance your buttons are 
        // spaced apart from each other on your template.
        const float buttonSnapDist = 90;
        /// <summary>
        /// Pixel gap between a vault panel's anchor and its map coordinate; added or subtracted on
        /// the axis the panel faces.
        /// </summary>
        const float panelStandoff = 24;

        /// <summary>
        /// Root of every widget here; TransitionIn and TransitionOut show, hide and animate the
        /// whole menu through it.
        /// </summary>
        UIPage page;
        UILabel storySelectTitle;
        UILabel startHereLabel;
        UIImage startHereBG;

        /// <summary>
        /// Quest buttons in stage order 0 to 28, then the stage-29 button, then bonus buttons 30 to
        /// 49, in the order the constructor calls AddQuestButton and AddBonusButton. Element 0 is
        /// stage 0's button, which the constructor relies on. Each button's userData holds its
        /// stage index as a boxed int.
        /// </summary>
        List<UIIngotsButton> buttons = new List<UIIngotsButton>();
        /// <summary>
        /// One indicator per button, added in the same calls and order as buttons, with the same
        /// stage index in userData.
        /// </summary>
        List<UIGlowingImage> newStageIndicators = new List<UIGlowingImage>();
        /// <summary>
        /// Location labels; userData holds the stage whose unlock state controls each label's
        /// visibility.
        /// </summary>
        List<UILabel> stageLabels = new List<UILabel>();
        /// <summary>
        /// An array of one, so the sort key, visibility and scale loops over it cover however many
        /// arrows are created.
        /// </summary>
        UIBouncingImage[] startHereArrow = new UIBouncingImage[1];
        /// <summary>
        /// Filled by index 0 to 7 in the constructor. Each slot must be set before the resize loop,
        /// which reads every entry without a null check.
        /// </summary>
        UIImage[] vaultPanels = new UIImage[8];
		/// <summary>
		/// Parallel to vaultPanels: slot i tells the resize loop which way to shift panel i.
		/// </summary>
		PanelDirection[] vaultPanelDirection = new PanelDirection[8];
        private UIIngotsButton backButton;

        private enum PanelDirection {
            Left, Right, Bottom
        };

        /// <summary>
        /// Set by TransitionIn when it hid the common scene elements on a first visit, so the
        /// TransitionOut completion handler puts them back only in that case.
        /// </summary>
        bool hidLogoOnEntry;

        public StorySelectMenu(EntityWorld forWorld, Menu parentMenu)
            : base(forWorld, parentMenu)
        {
            // Setup our layout
            page = new UIPage();
            // Placed near the top centre; SetupState hides it while the "start here" hint is
            // shown.
            storySelectTitle = new UILabel(page, Assets.Common.TitleFont, "%QUEST_QUEST%");
            storySelectTitle.positionInContainer = new Vector2(0.5f, 0.15f);
            storySelectTitle.RenderSortKey = -50.0f;

            // Inset from background by the alpha extents of the texture
            Vector2 baseDimensions = new Vector2(720.0f, 1280.0f);
            // The same 90-pixel margin on all four sides. It shrinks the aspect ratio of the
            // usable map area, and every template coordinate below is shifted by its X and Y
            // before being normalised.
            Vector4 baseOverscan = new Vector4(buttonSnapDist, buttonSnapDist, buttonSnapDist, buttonSnapDist);
            UIContainerFree backgroundContainer = new UIContainerFree(page);
            backgroundContainer.autoFillScale = new Vector2(1, 1);
            backgroundContainer.positionInContainer = new Vector2(0.5f, 0.5f);
            // Aspect ratio of the background texture once the margin is removed from both sides of
            // each axis. The container fills the page at this ratio, and the image's overScan
            // below draws the margin back out past the container's edges.
            backgroundContainer.autoFillAspect = (Assets.Common.QuestBackground.Width - (baseOverscan.X + baseOverscan.Z)) / (Assets.Common.QuestBackground.Height - (baseOverscan.Y + baseOverscan.W));
            UIImage worldmapBG = new UIImage(backgroundContainer, Assets.Common.QuestBackground);
            worldmapBG.autoFill = true;
            worldmapBG.RenderSortKey = -10.0f;
            worldmapBG.overScan = baseOverscan; // Pad the rendering out by the amount we negative overscanned the container by

            // These measurements are taken in the QuestMapTemplate resolution
            const int toronto = 30;
            const int hongKong = 34;
            const int cleveland = 38;
            const int diamond = 47;
            const int switzerland = 41;
            const int england = 49;
            const int newYork = 44;
            const int knox = 29;

            // Arguments are stage index and template pixel X and Y. For stage 0: X 715-90=625,
            // 625/90+0.5=7.44, floor 7, so 630, and 630/720=0.875; Y 266-90=176 snaps to 180, and
            // 180/1280=0.140625.
            AddQuestButton(backgroundContainer, 0, 715, 266, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 1, 715, 359, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 2, 630, 359, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 3, 542, 358, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 4, 543, 443, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 5, 448, 443, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 6, 358, 443, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 7, 265, 443, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 8, 182, 443, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 9, 182, 536, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 10, 182, 626, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 11, 265, 626, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 12, 358, 626, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 13, 448, 626, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 14, 543, 626, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 15, 630, 626, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 16, 630, 716, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 17, 630, 805, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 18, 543, 805, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 19, 448, 805, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 20, 448, 900, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 21, 358, 900, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 22, 265, 900, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 23, 182, 900, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 24, 182, 982, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 25, 265, 982, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 26, 358, 982, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 27, 448, 982, baseDimensions, baseOverscan);
            AddQuestButton(backgroundContainer, 28, 448, 1080, baseDimensions, baseOverscan);
            // Stage 29 uses the knox constant so the doubling pass at the end of the constructor
            // can find this button and its indicator by userData.
            AddQuestButton(backgroundContainer, knox, 448, 1300, baseDimensions, baseOverscan);

            // Bonus stages 30 to 49 with an empty label. They share the grid snapping and the
            // start-game handler of quest buttons but use bonus textures.
            AddBonusButton(backgroundContainer, 30, 448, 359, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 31, 358, 359, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 32, 265, 359, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 33, 182, 359, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 34, 265, 536, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 35, 358, 536, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 36, 448, 536, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 37, 543, 536, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 38, 358, 716, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 39, 265, 716, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 40, 182, 716, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 41, 715, 805, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 42, 715, 716, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 43, 715, 626, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 44, 543, 900, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 45, 630, 900, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 46, 715, 900, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 47, 182, 1080, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 48, 265, 1080, "", baseDimensions, baseOverscan);
            AddBonusButton(backgroundContainer, 49, 715, 1080, "", baseDimensions, baseOverscan);

            // The Hong Kong label sits further right in Spanish, Italian and French.
            int hongKongLabelX = PSSCommon.LocalisationManager.currentLanguage == "Spanish" || PSSCommon.LocalisationManager.currentLanguage == "Italian" || PSSCommon.LocalisationManager.currentLanguage == "French" ? 695 : 652;

            // The last argument is a stage index: each label stays hidden until that stage is
            // unlocked. The named constants above are used only as these indices, passed to labels
            // and vault panels. The label at 452,1350 passes 0, so its visibility follows stage 0.
            AddLabel(backgroundContainer, 179, 294, "%QUEST_TORONTO%", toronto, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, hongKongLabelX, 540, "%QUEST_HM%", hongKong, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, 227, 793, "%QUEST_CLEVELAND%", cleveland, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, 229, 1167, "%QUEST_DIAMOND%", diamond, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, 510, 726, "%QUEST_SWISS%", switzerland, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, 700, 1156, "%QUEST_ENGLAND%", england, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, 586, 972, "%QUEST_NEW_YORK%", newYork, baseDimensions, baseOverscan);
            AddLabel(backgroundContainer, 452, 1350, "%QUEST_KNOX%", 0, baseDimensions, baseOverscan);
            // Index is the vaultPanels slot; the direction chosen here decides both the standoff
            // offset and the later half-size shift.
            AddVaultPanelRight(backgroundContainer, 0, 492, 360, Assets.Common.QuestUnlockStandard, toronto, baseDimensions, baseOverscan);
            AddVaultPanelLeft(backgroundContainer, 1, 224, 539, Assets.Common.QuestUnlockStandard, hongKong, baseDimensions, baseOverscan);
            AddVaultPanelRight(backgroundContainer, 2, 403, 720, Assets.Common.QuestUnlockStandard, cleveland, baseDimensions, baseOverscan);
            AddVaultPanelRight(backgroundContainer, 3, 313, 1080, Assets.Common.QuestUnlockStandard, diamond, baseDimensions, baseOverscan);
            AddVaultPanelLeft(backgroundContainer, 4, 676, 718, Assets.Common.QuestUnlockTall, switzerland, baseDimensions, baseOverscan);
            AddVaultPanelLeft(backgroundContainer, 5, 676, 1080, Assets.Common.QuestUnlockStandard, england, baseDimensions, baseOverscan);
            AddVaultPanelLeft(backgroundContainer, 6, 495, 900, Assets.Common.QuestUnlockStandard, newYork, baseDimensions, baseOverscan);
            AddVaultPanelBottom(backgroundContainer, 7, 450, 1213, Assets.Common.QuestUnlockKnox, knox, baseDimensions, baseOverscan);

            // Back button
            backButton = new UIIngotsButton(page, Assets.Common.QuestBackButtonTexture, Assets.Common.QuestBackButtonTexture, Assets.Common.BackButtonIcon);
            backButton.positionInContainer = new Vector2(1.0f, 1.0f);
            backButton.padding = new Vector4(0.0f, 0.0f, 8.0f, 8.0f);
            backButton.glowTexture = Assets.Common.QuestBackButtonGlowTexture;
            backButton.RenderSortKey = -50.0f;
            // Each activation adds a new AnimationComplete handler. TransitionOut registers its
            // own hide-and-reset handler first, so with ordinary event ordering the page is reset
            // and hidden before the parent menu comes in.
            backButton.activated += (sender, e) =>
            {
                TransitionOut();
                page.AnimationComplete += (sender2, e2) =>
                {
                    parent.TransitionIn();
                };
            };

            // "Start here!" instructions
            startHereLabel = new UILabel(backgroundContainer, Assets.Common.TitleFont, "%QUEST_START%");
            // Same snapping as the buttons: 255-90=165 snaps to 180, and 180/1280=0.140625, the
            // row of stage 0's button.
            startHereLabel.positionInContainer = new Vector2(0.3f, SnapButtonPos(255.0f - baseOverscan.Y) / baseDimensions.Y);
            startHereLabel.fontScale = 1.0f;
            // The text is localised and may hold several lines; each is measured separately so the
            // widest line sets the scale.
            string[] lines = PSSCommon.LocalisationManager.Translate(startHereLabel.text).Split('\n');
            foreach (string line in lines)
            {
                Vector2 extents = startHereLabel.font.GetTextExtents(line, Vector2.One);
                // Takes the smallest scale over all lines, never above 1.0. A 548-pixel-wide line
                // gives 274/548=0.5.
                startHereLabel.fontScale = Math.Min(startHereLabel.fontScale, 274 / extents.X); // font is 274 pixels wide in the template
            }
            startHereLabel.RenderSortKey = -80.0f;

            startHereBG = new UIImage(backgroundContainer, Assets.Common.StartBG);
            startHereBG.positionInContainer = new Vector2(0.5f, SnapButtonPos(255.0f - baseOverscan.Y) / baseDimensions.Y);
            startHereBG.keepInsideContainer = false;
            startHereBG.autoFill = true;
			// Extends the banner by the grid margin on the left and right only, to match the
			// background's horizontal overscan.
			startHereBG.overScan = new Vector4(buttonSnapDist, 0, buttonSnapDist, 0);
            startHereBG.autoFillAspect = Assets.Common.StartBG.Width / Assets.Common.StartBG.Height;
            startHereBG.RenderSortKey = -30.0f;

            // Gives stage 0's button and marker their own sort keys alongside the "start here"
            // banner's -30. This depends on buttons[0] being stage 0.
            buttons[0].RenderSortKey = -40.0f;
            newStageIndicators[0].RenderSortKey = -41.0f;

            startHereArrow[0] = new UIBouncingImage(backgroundContainer, Assets.Common.StartArrow);
            // (660-90)/720 is about 0.79 and (320-90)/1280 is about 0.18. Unlike buttons, this
            // position is not snapped to the grid.
            startHereArrow[0].positionInContainer = new Vector2((660 - baseOverscan.X) / baseDimensions.X, (320 - baseOverscan.Y) / baseDimensions.Y);
            startHereArrow[0].direction.X = 1.0f;

            foreach (var x in startHereArrow)
            {
                x.RenderSortKey = -75.0f;
                x.scale = 0.8f;
                x.keepInsideContainer = false;
            }

            // Layout must run before the block below reads backgroundContainer.size. The page
            // starts hidden and is shown only by TransitionIn.
            page.DoLayoutFullscreen(); page.SetVisibleRecursively(false);
            page.AddAllToWorld(world);

            {
                // Adjust the size of the "new stage" icons from the native texture size, 
                // using the same mechanism as we use with button states in common.hsres.
                Vector2 sizeAdjust = backgroundContainer.size / baseDimensions;
                foreach (var x in buttons)
                {
                    x.sizeToFitContent = false;
                    // sizeToFitContent is turned off first so layout keeps this explicit size
                    // instead of recomputing it from content.
                    x.size = x.CalculateContentSize() * sizeAdjust;

                }
                foreach (var x in newStageIndicators)
                {
                    x.sizeToFitContent = false;
                    x.size = x.CalculateContentSize() * sizeAdjust;
                }
                // Adjust the vault panels too in the same way
                for (int i = 0; i < vaultPanels.Length; ++i)
                {
                    var image = vaultPanels[i];
                    image.sizeToFitContent = false;
                    image.size = image.CalculateContentSize() * sizeAdjust;
                    // Panels were anchored at their map point minus or plus the standoff. Moving
                    // the centre by half the scaled size on the facing axis puts the panel's edge,
                    // rather than its middle, next to that point. Left shifts right, Right shifts
                    // left, Bottom shifts down in Y.
                    switch (vaultPanelDirection[i])
                    {
                        case PanelDirection.Left:
                            image.centrePos.X += image.size.X * 0.5f;
                            break;
                        case PanelDirection.Right:
                            image.centrePos.X -= image.size.X * 0.5f;
                            break;
                        case PanelDirection.Bottom:
                            image.centrePos.Y += image.size.Y * 0.5f;
                            break;
                        default:
                            continue;
                    }
                }

                // Double size for the knox button
                float knoxMultiplier = 2.0f;
                // Runs after the sizeAdjust pass, so the stage-29 button ends at twice its
                // adjusted size. No other button or indicator has userData 29.
                foreach(var x in buttons) { if ((int)x.userData == knox) x.size *= knoxMultiplier; }
                foreach(var x in newStageIndicators) { if ((int)x.userData == knox) x.size *= knoxMultiplier; }
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of buttonSnapDist, with halves rounding up: 176 gives
        /// 176/90+0.5=2.46, floor 2, so 180; 625 gives 630.
        /// </summary>
        float SnapButtonPos(float pos)
        {
            return ((float)Math.Floor(pos / buttonSnapDist + 0.5f)) * buttonSnapDist;
        }

        /// <summary>
        /// Creates one quest button and its indicator at the same snapped, normalised position and
        /// appends them to buttons and newStageIndicators. Callers pass template pixels,
        /// bitmapPadding is subtracted before snapping, and bitmapDimensions normalises the result
        /// to 0 to 1.
        /// </summary>
        void AddQuestButton(UIContainerFree container, int stage, float bitmapX, float bitmapY, Vector2 bitmapDimensions, Vector4 bitmapPadding)
        {
            UIIngotsButton buttonDefault = new UIIngotsButton(container, Assets.Common.QuestStageButtonTexture, Assets.Common.QuestStageButtonPushedTexture, Assets.Common.TitleFont, "");
            buttonDefault.disabledBackground = Assets.Common.QuestStageButtonDisabledTexture;
            buttonDefault.positionInContainer = new Vector2(SnapButtonPos(bitmapX - bitmapPadding.X) / bitmapDimensions.X, SnapButtonPos(bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            // A small per-stage offset gives each button a distinct sort key; stage 5 gives
            // -20.05.
            buttonDefault.RenderSortKey = -20.0f - stage * 0.01f;
            buttonDefault.userData = stage;
            buttonDefault.glowTexture = Assets.Common.QuestStageButtonGlowTexture;
            // The stage parameter is captured by the lambda, so every button starts its own stage.
            // The game parameters are built only after the page has finished animating out.
            buttonDefault.activated += (sender, e) =>
            {
                Assets.Common.MenuTap.PlayOneShot();
                TransitionOut();
                page.AnimationComplete += (sender2, e2) =>
                {
                    gameParams = new GameScene.GameParameters();
                    gameParams.StageIndex = stage;
                    gameParams.gameType = GameScene.GameType.Story;

                    StartGame();
                };
            };
            buttons.Add(buttonDefault);

            UIGlowingImage newIndicator = new UIGlowingImage(container, Assets.Common.NewStageIndicator);
            newIndicator.positionInContainer = new Vector2(SnapButtonPos(bitmapX - bitmapPadding.X) / bitmapDimensions.X, SnapButtonPos(bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            // Quest indicators use -30 minus the stage offset, while bonus indicators use -60, so
            // the two kinds sort differently relative to their buttons.
            newIndicator.RenderSortKey = -30.0f - stage * 0.01f;
            newIndicator.userData = stage;
            newStageIndicators.Add(newIndicator);
        }

        /// <summary>
        /// Like AddQuestButton, but with bonus textures, half-size text that is hidden while
        /// disabled, and a different indicator sort key. The game parameters are still
        /// GameType.Story with this stage index.
        /// </summary>
        void AddBonusButton(UIContainerFree container, int stage, float bitmapX, float bitmapY, string label, Vector2 bitmapDimensions, Vector4 bitmapPadding)
        {
            UIIngotsButton buttonDefault = new UIIngotsButton(container, Assets.Common.BonusStageButtonTexture, Assets.Common.BonusStageButtonPushedTexture, Assets.Common.TitleFont, label);
            buttonDefault.disabledBackground = Assets.Common.BonusStageButtonDisabledTexture;
            buttonDefault.positionInContainer = new Vector2(SnapButtonPos(bitmapX - bitmapPadding.X) / bitmapDimensions.X, SnapButtonPos(bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            buttonDefault.RenderSortKey = -20.0f - stage * 0.01f;
            buttonDefault.fontScale = 0.5f;
            buttonDefault.noTextWhenDisabled = true;
            buttonDefault.userData = stage;
            buttonDefault.glowTexture = Assets.Common.BonusStageButtonGlowTexture;
            buttonDefault.activated += (sender, e) =>
            {
                Assets.Common.MenuTap.PlayOneShot();
                TransitionOut();
                page.AnimationComplete += (sender2, e2) =>
                {
                    gameParams = new GameScene.GameParameters();
                    gameParams.StageIndex = stage;
                    gameParams.gameType = GameScene.GameType.Story;

                    StartGame();
                };
            };
            buttons.Add(buttonDefault);

            UIGlowingImage newIndicator = new UIGlowingImage(container, Assets.Common.NewStageIndicator);
            newIndicator.positionInContainer = new Vector2(SnapButtonPos(bitmapX - bitmapPadding.X) / bitmapDimensions.X, SnapButtonPos(bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            newIndicator.RenderSortKey = -60.0f - stage * 0.01f;
            newIndicator.userData = stage;
            newStageIndicators.Add(newIndicator);
        }

        /// <summary>
        /// Unlike buttons, labels are not grid-snapped: the position is the padded template point
        /// divided by the template size.
        /// </summary>
        void AddLabel(UIContainerFree container, float bitmapX, float bitmapY, string text, int stage, Vector2 bitmapDimensions, Vector4 bitmapPadding)
        {
            UILabel label = new UILabel(container, Assets.Common.TitleFont, text);
            label.positionInContainer = new Vector2((bitmapX - bitmapPadding.X) / bitmapDimensions.X, (bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            label.fontScale = 0.5f;
            if (LocalisationManager.currentLanguage == "Spanish")
            {
                // Spanish text gets a smaller scale, 0.4 instead of 0.5.
                label.fontScale = 0.4f;
            }
            label.RenderSortKey = -80.0f;
            label.userData = stage;
            stageLabels.Add(label);
        }

        /// <summary>
        /// Anchors the panel panelStandoff pixels left of the map point, records it in slot index,
        /// and marks it Left so the constructor's resize pass shifts it back by half its width.
        /// </summary>
        void AddVaultPanelLeft(UIContainerFree container, int index, float bitmapX, float bitmapY, HSTexture bitmap, int stage, Vector2 bitmapDimensions, Vector4 bitmapPadding)
        {
            UIImage image = new UIImage(container, bitmap);
            // Sort keys step by 0.1 per index, so panel 7 gets -55.7.
            image.positionInContainer = new Vector2((bitmapX - panelStandoff - bitmapPadding.X) / bitmapDimensions.X, (bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            image.RenderSortKey = -55.0f - index * 0.1f;
            image.userData = stage;
            image.keepInsideContainer = false;
            vaultPanels[index] = image;
            vaultPanelDirection[index] = StorySelectMenu.PanelDirection.Left;
        }

        /// <summary>
        /// Mirror of AddVaultPanelLeft: the anchor is panelStandoff pixels to the right, and the
        /// resize pass shifts it left by half its width.
        /// </summary>
        void AddVaultPanelRight(UIContainerFree container, int index, float bitmapX, float bitmapY, HSTexture bitmap, int stage, Vector2 bitmapDimensions, Vector4 bitmapPadding)
        {
            UIImage image = new UIImage(container, bitmap);
            image.positionInContainer = new Vector2((bitmapX + panelStandoff - bitmapPadding.X) / bitmapDimensions.X, (bitmapY - bitmapPadding.Y) / bitmapDimensions.Y);
            image.RenderSortKey = -55.0f - index * 0.1f;
            image.userData = stage;
            image.keepInsideContainer = false;
            vaultPanels[index] = image;
            vaultPanelDirection[index] = StorySelectMenu.PanelDirection.Right;
        }

        /// <summary>
        /// The standoff is applied in Y, moving the anchor up by panelStandoff in template pixels,
        /// and the resize pass shifts it down by half its height.
        /// </summary>
        void AddVaultPanelBottom(UIContainerFree container, int index, float bitmapX, float bitmapY, HSTexture bitmap, int stage, Vector2 bitmapDimensions, Vector4 bitmapPadding)
        {
            UIImage image = new UIImage(container, bitmap);
            image.positionInContainer = new Vector2((bitmapX - bitmapPadding.X) / bitmapDimensions.X, (bitmapY - panelStandoff - bitmapPadding.Y) / bitmapDimensions.Y);
            image.RenderSortKey = -55.0f - index * 0.1f;
            image.userData = stage;
            image.keepInsideContainer = false;
            vaultPanels[index] = image;
            vaultPanelDirection[index] = StorySelectMenu.PanelDirection.Bottom;
        }

        /// <summary>
        /// Syncs every widget with GameState.Current. A button first shows its last displayed
        /// state; any difference is applied later by StateChangeAnimTrigger, and the new state is
        /// recorded as displayed straight away. Because of that, GameData is saved at the end only
        /// if some stage changed.
        /// </summary>
        void SetupState()
        {

            // Set buttons to current states and initiate button animations.
            int buttonIndex = 0;
            bool stateDirty = false;
            foreach (var button in buttons)
            {
                // Get the associated stage.
                int stageIndex = (int)button.userData;
                // A stage GetStage returns as null hides its button entirely, in the else branch
                // below.
                var stage = GameState.Current.GetStage(stageIndex);
                if (stage != null)
                {
                    button.visible = true;

                    // Only front buttons are visible depending on the bonus stage they preceede.
                    if (stageIndex == 30 || stageIndex == 31 || stageIndex == 32 || stageIndex == 33)
                        button.visible = (GameState.Current.GetStage(30).unlockState != GameData.StageUnlockState.Locked);
                    else if (stageIndex == 34 || stageIndex == 35 || stageIndex == 36 || stageIndex == 37)
                        button.visible = (GameState.Current.GetStage(34).unlockState != GameData.StageUnlockState.Locked);
                    else if (stageIndex == 38 || stageIndex == 39 || stageIndex == 40)
                        button.visible = (GameState.Current.GetStage(38).unlockState != GameData.StageUnlockState.Locked);
                    else if (stageIndex == 41 || stageIndex == 42 || stageIndex == 43)
                        button.visible = (GameState.Current.GetStage(41).unlockState != GameData.StageUnlockState.Locked);
                    else if (stageIndex == 44 || stageIndex == 45 || stageIndex == 46)
                        button.visible = (GameState.Current.GetStage(44).unlockState != GameData.StageUnlockState.Locked);
                    else if (stageIndex == 47 || stageIndex == 48)
                        button.visible = (GameState.Current.GetStage(47).unlockState != GameData.StageUnlockState.Locked);
                    else if (stageIndex == 49)
                        button.visible = (GameState.Current.GetStage(49).unlockState != GameData.StageUnlockState.Locked);

                    bool animate = false;
                    // The button starts from the state that was last shown. The new state is
                    // applied by StateChangeAnimTrigger when the animation fires, so the player
                    // sees the change happen.
                    button.disabled = stage.lastDisplayedUnlockState == GameData.StageUnlockState.Locked;
                    if (stage.lastDisplayedUnlockState != stage.unlockState)
                    {
                        var actualButton = button;
                        // The lambda reads stage.unlockState when the trigger fires, not at
                        // registration.
                        button.StateChangeAnimTrigger += () => { actualButton.disabled = (stage.unlockState == GameData.StageUnlockState.Locked); };

                        // Recorded now, before the animation plays, so the next SetupState sees no
                        // change even if the menu is left early.
                        stage.lastDisplayedUnlockState = stage.unlockState;
                        stateDirty = true;
                        animate = true;
                    }

                    // Stage indices 30 and above use bonus textures; this matches the indices
                    // AddBonusButton is called with.
                    bool bonusStage = stageIndex >= 30;

                    if (stage.lastDisplayedClearedState)
                        button.background = bonusStage ? Assets.Common.BonusStageButtonClearedTexture : Assets.Common.QuestStageButtonClearedTexture;
                    else
                        button.background = bonusStage ? Assets.Common.BonusStageButtonTexture : Assets.Common.QuestStageButtonTexture;

                    // The same deferred scheme for the cleared look: the old background is set now
                    // and the trigger swaps it for the current one.
                    if (stage.IsCleared() != stage.lastDisplayedClearedState)
                    {
                        var actualButton = button;
                        button.StateChangeAnimTrigger += () =>
                        {
                            if (stage.IsCleared())
                                actualButton.background = bonusStage ? Assets.Common.BonusStageButtonClearedTexture : Assets.Common.QuestStageButtonClearedTexture;
                            else
                                actualButton.background = bonusStage ? Assets.Common.BonusStageButtonTexture : Assets.Common.QuestStageButtonTexture;
                        };
                        animate = true;
                        stage.lastDisplayedClearedState = stage.IsCleared();
                        stateDirty = true;
                    }

                    if (animate)
                    {
                        button.stateChangeAnimLength = 0.5f;
                        // Each animating button starts with its full 0.5 s time and a staggered
                        // delay: the third animating button gets 0.2 s.
                        button.stateChangeAnimTime = button.stateChangeAnimLength;
                        button.stateChangeAnimDelay = buttonIndex * 0.1f;
                        buttonIndex++;
                    }
                }
                else
                {
                    button.visible = false;
                }
            }

            // Set indicators
            foreach (var indicator in newStageIndicators)
            {
                // Shown only for unlocked or newly unlocked stages that are not yet cleared;
                // Locked or missing stages hide it.
                var stage = GameState.Current.GetStage((int)indicator.userData);
                if (stage != null)
                {
                    switch (stage.unlockState)
                    {
                        case GameData.StageUnlockState.Locked:
                            indicator.visible = false;
                            break;
                        case GameData.StageUnlockState.NewlyUnlocked:
                        case GameData.StageUnlockState.Unlocked:
                            indicator.visible = !stage.IsCleared();
                            break;
                    }
                }
                else
                    indicator.visible = false;
            }

            // Set location name labels
            foreach (var label in stageLabels)
            {
                // Labels appear as soon as their stage is unlocked or newly unlocked, cleared or
                // not.
                var stage = GameState.Current.GetStage((int)label.userData);
                if (stage != null)
                {
                    switch (stage.unlockState)
                    {
                        case GameData.StageUnlockState.Locked:
                            label.visible = false;
                            break;
                        case GameData.StageUnlockState.NewlyUnlocked:
                        case GameData.StageUnlockState.Unlocked:
                            label.visible = true;
                            break;
                    }
                }
                else
                    label.visible = false;
            }

            // Update vault panels
            foreach (var panel in vaultPanels)
            {
                // Every branch here, including the unlocked ones, sets the panel invisible.
                var stage = GameState.Current.GetStage((int)panel.userData);
                if (stage != null)
                {
                    switch (stage.unlockState)
                    {
                        case GameData.StageUnlockState.Locked:
                            panel.visible = false;
                            break;
                        case GameData.StageUnlockState.NewlyUnlocked:
                        case GameData.StageUnlockState.Unlocked:
                            // Vault panels disabled for now
                            panel.visible = false;
                            break;
                    }
                }
                else
                    panel.visible = false;
            }

            // Set up our "Start here!" sprites.
            if (GameState.Current.IsFirstTimeInQuestMode())
            {
                startHereLabel.visible = true;
                foreach (var x in startHereArrow) x.visible = true;
                startHereBG.visible = true;
                storySelectTitle.visible = false;
            }
            else
            {
                startHereLabel.visible = false;
                foreach (var x in startHereArrow) x.visible = false;
                startHereBG.visible = false;
                storySelectTitle.visible = true;
            }


            if (stateDirty)
                GameState.SaveGameData();
        }

        /// <summary>
        /// Gives every widget that has no animation a slide-in from the top edge over 0.5 s, may
        /// hide the common scene elements on a first visit, then makes the page visible and runs
        /// SetupState. SetupState runs after SetVisibleRecursively, so its per-widget visibility
        /// choices are the ones that remain.
        /// </summary>
        public override void TransitionIn()
        {
            Assets.Common.FE_Ingotslogo_onVaultLocks_in.PlayOneShot(false);
            float transitionTime = 0.5f;
            // Assigned before the loop; if GetListOfNonContainers returns the back button, the
            // null check below leaves this animation as it is.
            backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Top, transitionTime);

            List<UIActor> actors = new List<UIActor>();
            page.GetListOfNonContainers(actors);
            foreach (var actor in actors)
            {
                if (actor.animation == null)
                    actor.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(actor, UIAnimationMoveCurve.ScreenEdge.Top, transitionTime);
            }

            // Reset on every entry so a logo hidden on an earlier visit is not restored again
            // unless it is hidden this time.
            hidLogoOnEntry = false;
            if (GameState.Current.IsFirstTimeInQuestMode())
            {
                var scene = HSScene.GetActiveScene() as MenuScene;
                if (scene != null && scene.IsCommonVisible())
                {
                    scene.TransitionOutCommon();
                    hidLogoOnEntry = true;
                }
            }

            page.SetVisibleRecursively(true);
            SetupState();
        }

        /// <summary>
        /// Gives every widget that has no animation a slide-out to the top edge, then registers a
        /// handler that clears animations, resets button states and hides the page once the
        /// animation completes. Callers that need to act afterwards add their own AnimationComplete
        /// handler after calling this, so it runs after the reset.
        /// </summary>
        public override void TransitionOut()
        {
            Assets.Common.FE_VaultLocksLogo_out.PlayOneShot(false);
            float transitionTime = 0.5f;

            // Unlike TransitionIn, the back button's animation is set only if it has none.
            if (backButton.animation == null)
                backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Top, transitionTime);

            List<UIActor> actors = new List<UIActor>();
            page.GetListOfNonContainers(actors);
            foreach (var actor in actors)
            {
                if (actor.animation == null)
                    actor.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(actor, UIAnimationMoveCurve.ScreenEdge.Top, transitionTime);
            }

            page.AnimationComplete += (sender, e) =>
            {
                // Clearing animations here lets the next TransitionIn's null checks assign fresh
                // slide-in animations to every widget.
                page.RemoveAllAnimations(); 
                page.ResetAllButtonStates(); 
                page.SetVisibleRecursively(false);

                // Restores the common scene elements only if this visit's TransitionIn hid them,
                // and only when the active scene is a MenuScene.
                if (hidLogoOnEntry)
                {
                    var scene = HSScene.GetActiveScene() as MenuScene;
                    if (scene != null)
                        scene.TransitionInCommon(true);
                }
            };
        }

        /// <summary>
        /// Reports the page's own visible flag, which SetVisibleRecursively sets on entry and
        /// clears when the exit animation completes.
        /// </summary>
        public bool IsVisible() { return page.visible; }
    }
}
