// Stand-in for the engine's bitmap font (PSSCommon.SimpleFont): nothing is drawn, but text is
// measured for real with fixed glyph cells per font. An [ICON] tag added with AddIcon is one glyph
// of its advance; '\n' starts a new line. Drawn text is recorded in DrawLog.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace PSSCommon
{
	public class SimpleFont
	{
		class Icon { public int advance, spacing; }

		readonly Dictionary<string, Icon> icons = new Dictionary<string, Icon>();
		readonly List<HSTexture> pages = new List<HSTexture>();
		float cellWidth, cellHeight, spacing;

		public string Name { get; private set; }

		public static SimpleFont Load(string path, bool unused)
		{
			string name = System.IO.Path.GetFileName(path);
			float size = name.StartsWith("Huge") ? 64f : 32f;
			SimpleFont font = new SimpleFont { Name = name, cellHeight = size, cellWidth = size * 0.5f };
			font.pages.Add(HSTexture.LoadFromPNG(path));
			return font;
		}

		public void IncreaseSpacing(int pixels) { spacing += pixels; }

		public void AddIcon(HSTexture tex, string name, int x, int y, int w, int h, int yOffset, int spacing, int advance)
		{
			if (!pages.Contains(tex)) pages.Add(tex);
			icons[name] = new Icon { advance = advance, spacing = spacing };
		}

		public int GetPageIndex(HSTexture tex) { return pages.IndexOf(tex); }

		public void SwapPageTexture(int page, HSTexture tex)
		{
			if (page >= 0 && page < pages.Count) pages[page] = tex;
		}

		/// <summary>True for printable text.</summary>
		public bool FontHasAllCharactersInString(string s)
		{
			foreach (char c in s)
			{
				if (char.IsControl(c) && c != '\n') return false;
			}
			return true;
		}

		float LineWidth(string line)
		{
			float w = 0f;
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '[')
				{
					int end = line.IndexOf(']', i);
					Icon icon;
					if (end > i && icons.TryGetValue(line.Substring(i + 1, end - i - 1), out icon))
					{
						w += icon.advance + icon.spacing;
						i = end;
						continue;
					}
				}
				w += cellWidth + spacing;
			}
			return w;
		}

		public Vector2 GetTextExtents(string text, Vector2 scale)
		{
			string[] lines = text.Split('\n');
			float w = 0f;
			foreach (string line in lines) w = Math.Max(w, LineWidth(line));
			return new Vector2(w * scale.X, lines.Length * cellHeight * scale.Y);
		}

		public Vector2 GetTextExtents(string text, float scale) { return GetTextExtents(text, new Vector2(scale, scale)); }

		public Vector2 GetTextExtents(string text, float scale, float aspect) { return GetTextExtents(text, new Vector2(scale * aspect, scale)); }

		public void DrawText(string text, float x, float y, float z, uint colour, float scale, float aspect)
		{
			DrawLog.Text(text, new Vector2(x, y), new Vector2(x, y) + GetTextExtents(text, scale, aspect));
		}

		public void DrawText(string text, float x, float y, float z, uint colour, Vector2 scale)
		{
			DrawLog.Text(text, new Vector2(x, y), new Vector2(x, y) + GetTextExtents(text, scale));
		}

		public void DrawText(Matrix4 m, string text, float x, float y, float z, uint colour, Vector2 scale)
		{
			// Both corners go through the matrix, so turned text keeps its true rectangle.
			Vector2 a = m.TransformPoint(new Vector3(x, y, z)).Xy;
			Vector2 b = m.TransformPoint(new Vector3(new Vector2(x, y) + GetTextExtents(text, scale), z)).Xy;
			DrawLog.Text(text, a, b);
		}

		public void DrawCentredText(string text, float x, float y, float z, uint colour, Vector2 scale)
		{
			Vector2 size = GetTextExtents(text, scale);
			DrawText(text, x - size.X * 0.5f, y - size.Y * 0.5f, z, colour, scale);
		}
	}
}
