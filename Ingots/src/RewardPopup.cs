/*
 * Shows a stack of text lines that drift by MoveSpeed, grow by ScaleSpeed and lose FadeSpeed alpha
 * steps each unpaused frame, until the popup is fully transparent and marked to die. Render
 * projects the actor's position to the screen, shrinks the text to fit 95% of the display width,
 * and clamps the block on screen before drawing each line.
 */
using System;
using PSSCommon;

namespace Ingots
{
	public class RewardPopup : Actor
	{
		public float Scale = 1.0f;
		public string[] Messages;
		public uint Colour = 0xffffffff;
		public Sce.PlayStation.Core.Vector3 MoveSpeed = new Sce.PlayStation.Core.Vector3(0, 0.05f, 0);
		public float ScaleSpeed;
		public int FadeSpeed = 4;

		public RewardPopup(string[] messages)
		{
			Messages = messages;
		}

		public override void Simulate()
		{
			base.Simulate();

			// Never run if the game is paused
			GameScene gameScene = HSScene.GetActiveScene() as GameScene;
			if (gameScene != null && gameScene.gamePaused == true)
				return;

			Matrix *= Sce.PlayStation.Core.Matrix4.Translation(MoveSpeed);

			// Alpha is the top byte of Colour; starting from 255 with FadeSpeed 4, it goes
			// negative on the 64th frame, which ends the popup.
			int alpha = ((int)Colour >> 24) & 0xff;
			alpha -= FadeSpeed;
			if (alpha < 0)
			{
				alpha = 0;
				ShouldDie = true;
			}
			// Rebuilds Colour with the new alpha and keeps the RGB bits.
			Colour = (uint)(alpha << 24) | (Colour & 0x00ffffff);

			Scale += ScaleSpeed;
		}

		public override void UpdateRenderSortKey()
		{
			// A fixed sort key of 0 replaces the base calculation.
			RenderSortKey = 0.0f;
		}

		public override void GetBoundingBox(out Sce.PlayStation.Core.Vector3 min, out Sce.PlayStation.Core.Vector3 max)
		{
			min = new Sce.PlayStation.Core.Vector3(0, 0, 0);
			// Near-zero box at the origin.
			max = new Sce.PlayStation.Core.Vector3(0.01f, 0.01f, 0.01f);
		}

		public override void Render()
		{
			base.Render();

			Camera cam = Camera.GetActiveCamera();
			// Projects the actor's world position to screen coordinates to anchor the text block.
			Sce.PlayStation.Core.Vector3 screenPos = cam.Project(Matrix.ColumnW.Xyz);

			float alpha = 1.0f;
			SimpleFont font = Assets.Common.UnadornedTitleFont;

			Sce.PlayStation.Core.Vector2 fullExtent = new Sce.PlayStation.Core.Vector2(0, 0);
			foreach (string m in Messages)
			{
				Sce.PlayStation.Core.Vector2 extents = font.GetTextExtents(m, Scale, alpha);
				fullExtent.X = Math.Max(fullExtent.X, extents.X);
				fullExtent.Y += extents.Y;
			}

			// Scale if we're too wide
			float maxWidth = DisplayManager.MainDisplayWidth * 0.95f;
			// Scale is a field, so this shrink carries over into later frames.
			if (fullExtent.X > maxWidth)
			{
				float ratio = maxWidth / fullExtent.X;
				Scale *= ratio;
				fullExtent *= ratio;
			}

			// Correct position for horizontal bounds while x > width, clamp
			if (screenPos.X - fullExtent.X * 0.5f < 0 && screenPos.X + fullExtent.X * 0.5f > DisplayManager.MainDisplayWidth)
				screenPos.X = DisplayManager.MainDisplayWidth * 0.5f;
			else if (screenPos.X - fullExtent.X * 0.5f < 0)
				screenPos.X = fullExtent.X * 0.5f;
			else if (screenPos.X + fullExtent.X * 0.5f > DisplayManager.MainDisplayWidth)
				screenPos.X = DisplayManager.MainDisplayWidth - fullExtent.X * 0.5f;

			// Vertical clamps
			if (screenPos.Y - fullExtent.Y * 0.5f < 0)
				screenPos.Y = fullExtent.Y * 0.5f;
			// If the block is taller than the display, this bottom clamp overrides the top clamp.
			if (screenPos.Y + fullExtent.Y * 0.5f > DisplayManager.MainDisplayHeight)
				screenPos.Y = DisplayManager.MainDisplayHeight - fullExtent.Y * 0.5f;

			// Lines are drawn top-down from the top of the clamped block, each centred on
			// screenPos.X.
			float y = screenPos.Y - fullExtent.Y * 0.5f;

			foreach (string m in Messages)
			{
				Sce.PlayStation.Core.Vector2 extents = font.GetTextExtents(m, Scale, alpha);
				font.DrawText(m, screenPos.X - extents.X * 0.5f, y, 0.1f, Colour, Scale, alpha);
				y += extents.Y;
			}
		}
	}
}
