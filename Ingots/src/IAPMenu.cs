/*
 * Runs the in-game store where the player unlocks quest mode, puzzle mode or both, driving the
 * platform's in-app purchase dialog as a polled state machine. TransitionIn creates the dialog and
 * fetches product info, then ticket info. Simulate must be called every frame to advance iapState
 * and fire the stored iapCompletionCallback once a dialog step finishes. UpdatePurchases turns
 * prices and valid tickets into GameState unlocks and saves them, and UpdateState relabels or
 * hides the buy buttons. One message dialog overlays the page, and most exits call TransitionOut
 * and then chain parent.TransitionIn on the page's AnimationComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Services;
using PSSCommon;

namespace Ingots
{
#region Menu
	public class IAPMenu : Menu
	{
		const string QuestIAPName = "QUESTM";
		const string PuzzleIAPName = "PUZZLE";
		const string BothIAPName = "BOTHMO";
		/// <summary>
		/// Request list for GetProductInfo; UpdatePurchases matches each returned product.Label
		/// against these same constants.
		/// </summary>
		readonly string[] IAPNames = {QuestIAPName, PuzzleIAPName, BothIAPName};

		/// <summary>
		/// Which asynchronous dialog step Simulate is waiting on; Idle makes Simulate do nothing.
		/// </summary>
		enum IAPState
		{
			Idle,
			GettingProductInfo,
			GettingTicketInfo,
			Purchasing
		}

		/// <summary>
		/// Parameterless continuation run once an asynchronous step or a dialog dismissal finishes.
		/// </summary>
		delegate void IAPCompletionCallback();

		UIPage page;

		UIIngotsButton buyQuest;
		UIIngotsButton buyPuzzle;
		UIIngotsButton buyBoth;

		UIIngotsButton backButton;

		UIImage dialogBG;
		UILabel dialogText;
		UIIngotsButton dialogOK;

		UILabel title;

		/// <summary>
		/// Created anew in each TransitionIn and disposed once TransitionOut's animation completes,
		/// so it is null while the menu is hidden.
		/// </summary>
		InAppPurchaseDialog iapDialog;
		IAPState iapState = IAPState.Idle;
		/// <summary>
		/// Continuation for the pending dialog step; callers clear it before invoking it, so a
		/// callback that starts another step can store its own.
		/// </summary>
		IAPCompletionCallback iapCompletionCallback = null;

		bool dialogVisible = false;
		/// <summary>
		/// Only the buttons ShowDialog itself disabled, so HideDialog re-enables those and leaves
		/// buttons that UpdateState disabled for owned modes untouched.
		/// </summary>
		List<UIIngotsButton> dialogDisabledButtons = new List<UIIngotsButton>();

		bool isVisible = false;
		/// <summary>
		/// Run once by HideDialog after the dialog has slid away.
		/// </summary>
		IAPCompletionCallback dialogCompletionCallback;

		/// <summary>
		/// Prices from the product list; each is emptied when the button font lacks any of its
		/// characters, so the label is then formatted without a price.
		/// </summary>
		string questCost = "";
		string puzzleCost = "";
		string bothCost = "";

//-----------------------------------------------------------------------------

		public IAPMenu(EntityWorld forWorld, Menu parentMenu) : base(forWorld, parentMenu)
		{
			page = new UIPage();

			title = new UILabel(page, Assets.Common.TitleFont, "%IAP_STORE_TITLE%");
			title.positionInContainer = new Vector2(0.5f, 0.15f);
			title.RenderSortKey = -50f;

			UIContainerVertical mainContainer = new UIContainerVertical(page);
			mainContainer.autoFillScale = new Vector2(1f, 0.5f);
			mainContainer.positionInContainer = new Vector2(0.5f, 0.5f);
			mainContainer.spaceEvenly = false;
			mainContainer.centreItems = true;
			mainContainer.itemPadding = new Vector4(0, 4, 0, 4);

			buyQuest = new UIIngotsButton(mainContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "-");
			buyPuzzle = new UIIngotsButton(mainContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "-");
			buyBoth = new UIIngotsButton(mainContainer, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "-");

			backButton = new UIIngotsButton(page, Assets.Common.StageButtonTexture, Assets.Common.StageButtonPushedTexture, Assets.Common.BackButtonIcon);
			backButton.positionInContainer = new Vector2(0.5f, 1);
			backButton.padding = new Vector4(0, 0, 0, 8);
			backButton.glowTexture = Ingots.Assets.Common.StageButtonGlowTexture;

			buyQuest.activated += (object sender, EventArgs e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				HandlePurchase(QuestIAPName);
			};

			buyPuzzle.activated += (object sender, EventArgs e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				HandlePurchase(PuzzleIAPName);
			};

			buyBoth.activated += (object sender, EventArgs e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				HandlePurchase(BothIAPName);
			};

			backButton.activated += (object sender, EventArgs e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();

				TransitionOut();
				// Subscribed after starting the exit so the parent menu comes in only when the out
				// animations finish.
				page.AnimationComplete += (object sender2, EventArgs e2) => { parent.TransitionIn(); };
			};

			UIContainerFree dialogContainer = new UIContainerFree(page);
			dialogContainer.autoFillScale = new Vector2(1f, 1f);
			dialogContainer.positionInContainer = new Vector2(0.5f, 0.5f);
			// Aspect taken from the frame texture so the dialog area keeps the frame's
			// proportions.
			dialogContainer.autoFillAspect = (float) Assets.Common.TutorialFrame.Width / (float) Assets.Common.TutorialFrame.Height;
			dialogBG = new UIImage(page, Assets.Common.TutorialFrame);
			dialogBG.autoFill = true;
			dialogBG.RenderSortKey = -100f;

			UIContainerVertical dialogVertical = new UIContainerVertical(dialogContainer);
			dialogVertical.autoFillScale = new Vector2(0.9f, 0.9f);
			dialogVertical.positionInContainer = new Vector2(0.5f, 0.5f);
			dialogVertical.centreItems = true;
			dialogVertical.spaceEvenly = false;

			dialogText = new UILabel(dialogVertical, Assets.Common.TitleFont, "-\n-\n-\n-\n-\n");
			dialogText.RenderSortKey = -115f;
			dialogText.wordWrap = true;
			// Message wraps at 80% of the display width.
			dialogText.wrapWidth = DisplayManager.MainDisplayWidth * 0.8f;

			dialogOK = new UIIngotsButton(dialogVertical, Assets.Common.ButtonTexture, Assets.Common.ButtonPushedTexture, Assets.Common.TitleFont, "%CONTINUE%");
			dialogOK.padding = new Vector4(0, 16, 0, 0);
			dialogOK.RenderSortKey = -120f;
			// Smaller icon on displays narrower than 500 pixels.
			dialogOK.iconScale = (DisplayManager.MainDisplayWidth < 500) ? 0.75f : 1f;
			
			dialogOK.activated += (object sender, EventArgs e) =>
			{
				Assets.Common.MenuTap.PlayOneShot();
				HideDialog();
			};

			// Laid out once, hidden and added to the world here; TransitionIn later shows the
			// page.
			page.DoLayoutFullscreen();
			page.SetVisibleRecursively(false);
			page.AddAllToWorld(world);
		}

//-----------------------------------------------------------------------------

		public override void TransitionIn()
		{
			// A fresh dialog per visit, matched by the Dispose in TransitionOut's completion
			// handler.
			iapDialog = new InAppPurchaseDialog();
			isVisible = true;
			// Only the page is made visible; its children stay hidden until purchase info has
			// arrived.
			page.visible = true;

			// Fetch info, then reconcile ownership, then animate the buttons in. If
			// UpdatePurchases finds a restored purchase it shows its own dialog and leaves
			// instead, so this inner continuation is not run.
			FetchIAPInfo(() =>
			{
				UpdatePurchases(false, () =>
				{
					Assets.Common.FE_threegoldbars_in.PlayOneShot(false);

					float moveTime = 0.5f;
					page.SetVisibleRecursively(true);

					// SetVisibleRecursively also showed the dialog parts, so they are hidden
					// again.
					dialogBG.visible = false;
					dialogOK.visible = false;
					dialogText.visible = false;

					buyQuest.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(buyQuest, UIAnimationMoveCurve.ScreenEdge.Left, moveTime);
					buyPuzzle.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(buyPuzzle, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
					buyBoth.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(buyBoth, UIAnimationMoveCurve.ScreenEdge.Left, moveTime);
					backButton.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, moveTime);
					title.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(title, UIAnimationMoveCurve.ScreenEdge.Top, moveTime);

					StaggerAnimations(page, 0.5f, false, null);
					// Called after the animations are assigned because it removes the animation
					// from every button for an owned mode and hides it.
					UpdateState();
				});
			});
		}

//-----------------------------------------------------------------------------

		public override void TransitionOut()
		{
			Assets.Common.FE_Goldbar_buttonpress.PlayOneShot(false);

			float moveTime = 0.5f;

			// An exit animation is only assigned when none is running, so an animation still in
			// progress is not replaced.
			if(buyQuest.animation == null)
			{
				buyQuest.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(buyQuest, UIAnimationMoveCurve.ScreenEdge.Left, moveTime);
			}

			if (buyPuzzle.animation == null)
			{
				buyPuzzle.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(buyPuzzle, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
			}

			if (buyBoth.animation == null)
			{
				buyBoth.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(buyBoth, UIAnimationMoveCurve.ScreenEdge.Left, moveTime);
			}

			if (backButton != null && backButton.animation == null)
			{
				backButton.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(backButton, UIAnimationMoveCurve.ScreenEdge.Bottom, moveTime);
			}

			title.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(title, UIAnimationMoveCurve.ScreenEdge.Top, moveTime);

			StaggerAnimations(page, 0.5f, false, null);

			// Cleanup waits for the exit animation: dialog disposed, buttons reset and page
			// hidden.
			page.AnimationComplete += (object sender, EventArgs e) =>
			{
				page.RemoveAllAnimations();
				page.ResetAllButtonStates();
				page.SetVisibleRecursively(false);

				iapDialog.Dispose();
				iapDialog = null;

				isVisible = false;
			};
		}

//-----------------------------------------------------------------------------

		void ShowDialog(string message, IAPCompletionCallback onCompletion)
		{
			float moveTime = 0.5f;

			dialogBG.visible = true;
			dialogOK.visible = true;
			dialogText.text = message;
			dialogText.visible = true;

			// Every button still enabled is disabled and remembered, so while the dialog is up
			// only dialogOK responds.
			UIIngotsButton[] buttons = {buyQuest, buyPuzzle, buyBoth, backButton};

			dialogDisabledButtons.Clear();

			foreach(UIIngotsButton button in buttons)
			{
				if(button.disabled == false)
				{
					button.disabled = true;
					dialogDisabledButtons.Add(button);
				}
			}

			dialogBG.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(dialogBG, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
			dialogOK.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(dialogOK, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
			dialogText.animation = UIAnimationMoveCurve.LineFromOffscreenToDefaultPos(dialogText, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);

			// Buy buttons slide off unless already animating; the back button stays in place.
			if(buyQuest.animation == null)
			{
				buyQuest.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(buyQuest, UIAnimationMoveCurve.ScreenEdge.Left, moveTime);
			}

			if(buyPuzzle.animation == null)
			{
				buyPuzzle.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(buyPuzzle, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
			}

			if(buyBoth.animation == null)
			{
				buyBoth.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(buyBoth, UIAnimationMoveCurve.ScreenEdge.Left, moveTime);
			}

			StaggerAnimations(page, 0.5f, false, null);

			dialogVisible = true;
			dialogCompletionCallback = onCompletion;
		}

//-----------------------------------------------------------------------------

		void HideDialog()
		{
			float moveTime = 0.5f;

			dialogBG.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(dialogBG, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
			dialogOK.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(dialogOK, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);
			dialogText.animation = UIAnimationMoveCurve.LineFromDefaultPosToOffscreen(dialogText, UIAnimationMoveCurve.ScreenEdge.Right, moveTime);

			StaggerAnimations(page, 0.5f, false, null);

			// After the slide-out: hide the dialog parts, re-enable the remembered buttons, then
			// run the callback, cleared first so it can open another dialog.
			page.AnimationComplete += (object sender2, EventArgs e2) =>
			{
				dialogBG.visible = false;
				dialogOK.visible = false;
				dialogText.visible = false;

				dialogVisible = false;

				foreach(UIIngotsButton button in dialogDisabledButtons)
				{
					button.disabled = false;
				}

				dialogDisabledButtons.Clear();

				if(dialogCompletionCallback != null)
				{
					IAPCompletionCallback cb = dialogCompletionCallback;
					dialogCompletionCallback = null;
					cb();
				}
			};
		}

//-----------------------------------------------------------------------------

		void UpdatePurchases(bool afterBuying, IAPCompletionCallback onCompletion)
		{
			// A valid BOTHMO ticket counts as owning both modes; with only that ticket valid,
			// questOwned and puzzleOwned both end up true.
			bool questOwned = false, puzzleOwned = false;

			foreach(InAppPurchaseProduct product in iapDialog.ProductList)
			{
				if (product.Label == QuestIAPName)
				{
					questCost = product.Price;

					// Any character the font cannot draw drops the whole price rather than
					// rendering it partly.
					if(buyQuest.font.FontHasAllCharactersInString(questCost) == false)
					{
						questCost = "";
					}

					questOwned |= product.IsTicketValid;
				}
				else if (product.Label == PuzzleIAPName)
				{
					puzzleCost = product.Price;

					if(buyPuzzle.font.FontHasAllCharactersInString(puzzleCost) == false)
					{
						puzzleCost = "";
					}

					puzzleOwned |= product.IsTicketValid;
				}
				else if (product.Label == BothIAPName)
				{
					bothCost = product.Price;

					if(buyBoth.font.FontHasAllCharactersInString(bothCost) == false)
					{
						bothCost = "";
					}

					questOwned |= product.IsTicketValid;
					puzzleOwned |= product.IsTicketValid;
				}
			}

			// Only a ticket that unlocks something not yet unlocked saves and shows a dialog.
			// Example: quest already unlocked, QUESTM valid, no puzzle ticket gives false, so
			// onCompletion runs directly.
			if((questOwned && !GameState.Current.questUnlocked) || (puzzleOwned && !GameState.Current.puzzleUnlocked))
			{
				GameState.Current.questUnlocked |= questOwned;
				GameState.Current.puzzleUnlocked |= puzzleOwned;

				GameState.SaveGameData();

				// After a purchase the completion dialog hands on to onCompletion; on entry the
				// restored dialog leaves the menu, and onCompletion is not called.
				if(afterBuying)
				{
					ShowDialog("%IAP_PURCHASE_COMPLETE%", onCompletion);
				}
				else
				{
					ShowDialog("%IAP_PURCHASE_RESTORED%", () =>
					{
						TransitionOut();
						page.AnimationComplete += (object sender2, EventArgs e2) => { parent.TransitionIn(); };
					});
				}
			}
			else
			{
				if(onCompletion != null)
				{
					onCompletion();
				}
			}
		}

//-----------------------------------------------------------------------------

		void UpdateState()
		{
			if(!GameState.Current.questUnlocked)
			{
				buyQuest.disabled = false;
				// Translated label with the price inserted; shrunk so it fits the button width
				// minus 20 units, never above scale 1. Example: width 300 and text extent 350 give
				// 280 / 350 = 0.8.
				buyQuest.text = string.Format(LocalisationManager.Translate("%IAP_QUEST_MODE%"), questCost);
				buyQuest.fontScale = Math.Min(1f, ((buyQuest.size.X - 20f) / buyQuest.font.GetTextExtents(buyQuest.text, Vector2.One).X));
			}
			else
			{
				// An owned mode's button is hidden, stripped of its slide-in animation and
				// disabled.
				buyQuest.visible = false;
				buyQuest.RemoveAllAnimations();
				buyQuest.disabled = true;
			}

			if(!GameState.Current.puzzleUnlocked)
			{
				buyPuzzle.disabled = false;
				buyPuzzle.text = string.Format(LocalisationManager.Translate("%IAP_PUZZLE_MODE%"), puzzleCost);
				buyPuzzle.fontScale = Math.Min(1f, ((buyPuzzle.size.X - 20f) / buyPuzzle.font.GetTextExtents(buyPuzzle.text, Vector2.One).X));
			}
			else
			{
				buyPuzzle.visible = false;
				buyPuzzle.RemoveAllAnimations();
				buyPuzzle.disabled = true;
			}

			// The bundle is offered only while neither mode is unlocked.
			if(!GameState.Current.questUnlocked && !GameState.Current.puzzleUnlocked)
			{
				buyBoth.disabled = false;
				buyBoth.text = string.Format(LocalisationManager.Translate("%IAP_BOTH_MODES%"), bothCost);
				buyBoth.fontScale = Math.Min(1f, ((buyBoth.size.X - 20f) / buyBoth.font.GetTextExtents(buyBoth.text, Vector2.One).X));
			}
			else
			{
				buyBoth.visible = false;
				buyBoth.RemoveAllAnimations();
				buyBoth.disabled = true;
			}
		}

//-----------------------------------------------------------------------------

		void HandlePurchase(string name)
		{
			// Purchase, then reconcile with afterBuying true, then leave for the parent menu. The
			// exit also runs when no new unlock is found.
			PurchaseIAP(name, () =>
			{
				UpdatePurchases(true, () =>
				{
					TransitionOut();
					page.AnimationComplete += (object sender2, EventArgs e2) => { parent.TransitionIn(); };
				});
			});
		}

//-----------------------------------------------------------------------------

		void HandleError()
		{
			// Shows the error message and leaves the menu once it is dismissed; Idle stops
			// Simulate from polling further.
			ShowDialog("%IAP_SHOP_ERROR%", () =>
			{
				TransitionOut();
				page.AnimationComplete += (object sender2, EventArgs e2) => { parent.TransitionIn(); };
			});

			iapState = IAPState.Idle;
		}

//-----------------------------------------------------------------------------

		void HandleCancel()
		{
			// Cancelling leaves straight away, with no message.
			TransitionOut();
			page.AnimationComplete += (object sender2, EventArgs e2) => { parent.TransitionIn(); };
			iapState = IAPState.Idle;
		}

//-----------------------------------------------------------------------------

		public bool IsVisible()
		{
			return isVisible;
		}

//-----------------------------------------------------------------------------
// IAP COMMUNICATION HELPERS
//-----------------------------------------------------------------------------

		public void Simulate()
		{
			// Each step returns while the dialog is Running. Canceled leads to HandleCancel, any
			// other non-OK or incomplete result to HandleError, and success sets Idle and runs the
			// continuation.
			switch(iapState)
			{
			case IAPState.GettingProductInfo:
				if (iapDialog.State == CommonDialogState.Running)
				{
					return;
				}

				if (iapDialog.Result == CommonDialogResult.Canceled)
				{
					HandleCancel();
				}
				else if (iapDialog.State != CommonDialogState.Finished || iapDialog.Result != CommonDialogResult.OK || iapDialog.IsProductInfoComplete == false)
				{
					HandleError();
				}
				else
				{
					// Product info is followed by ticket info while the same continuation is kept,
					// so it runs only once both are complete.
					if (!iapDialog.IsTicketInfoComplete)
					{
						iapDialog.GetTicketInfo();
						iapState = IAPState.GettingTicketInfo;
					}
					else
					{
						iapState = IAPState.Idle;

						if(iapCompletionCallback != null)
						{
							IAPCompletionCallback cb = iapCompletionCallback;
							iapCompletionCallback = null;
							cb();
						}
					}
				}

				break;
			case IAPState.GettingTicketInfo:
				if (iapDialog.State == CommonDialogState.Running)
				{
					return;
				}

				if (iapDialog.Result == CommonDialogResult.Canceled)
				{
					HandleCancel();
				}
				else if (iapDialog.State != CommonDialogState.Finished || iapDialog.Result != CommonDialogResult.OK || iapDialog.IsTicketInfoComplete == false)
				{
					HandleError();
				}
				else
				{
					iapState = IAPState.Idle;

					if(iapCompletionCallback != null)
					{
						IAPCompletionCallback cb = iapCompletionCallback;
						iapCompletionCallback = null;
						cb();
					}
				}

				break;
			case IAPState.Purchasing:
				if (iapDialog.State == CommonDialogState.Running)
				{
					return;
				}

				if (iapDialog.Result == CommonDialogResult.Canceled)
				{
					HandleCancel();
				}
				else if (iapDialog.State != CommonDialogState.Finished || iapDialog.Result != CommonDialogResult.OK)
				{
					HandleError();
				}
				else
				{
					iapState = IAPState.Idle;

					if(iapCompletionCallback != null)
					{
						IAPCompletionCallback cb = iapCompletionCallback;
						iapCompletionCallback = null;
						cb();
					}
				}

				break;
			}
		}

//-----------------------------------------------------------------------------

		void FetchIAPInfo(IAPCompletionCallback onCompletion)
		{
			// Starts whichever info request is still incomplete. When both are complete,
			// onCompletion runs at once, before this method returns.
			if(!iapDialog.IsProductInfoComplete)
			{
				try
				{
					iapDialog.GetProductInfo(IAPNames);
					// State and callback are set only after the request call returns, so a
					// throwing call leaves no pending step.
					iapState = IAPState.GettingProductInfo;
					iapCompletionCallback = onCompletion;
				}
				catch(Exception e)
				{
					Console.WriteLine("Error when getting product info: " + e);

					iapState = IAPState.Idle;
					HandleError();
				}
			}
			else if(!iapDialog.IsTicketInfoComplete)
			{
				try
				{
					iapDialog.GetTicketInfo();
					iapState = IAPState.GettingTicketInfo;
					iapCompletionCallback = onCompletion;
				}
				catch(Exception e)
				{
					Console.WriteLine("Error when getting ticket info: " + e);

					iapState = IAPState.Idle;
					HandleError();
				}
			}
			else
			{
				if(onCompletion != null)
				{
					onCompletion();
				}
			}
		}

//-----------------------------------------------------------------------------

		void PurchaseIAP(string itemName, IAPCompletionCallback onCompletion)
		{
			try
			{
				// As in FetchIAPInfo, state is set only if Purchase does not throw.
				iapDialog.Purchase(itemName);
				iapState = IAPState.Purchasing;
				iapCompletionCallback = onCompletion;
			}
			catch(Exception e)
			{
				Console.WriteLine("Error when purchasing: " + e);

				iapState = IAPState.Idle;
				HandleError();
			}
		}
	}
#endregion
}
