/*
 * Draws localised text as one or more lines, each line justified on its own within the label, and
 * measures the same text for layout. Render and CalculateContentSize both get their lines from
 * GetTextLines, which either splits the text on line breaks or word-wraps it to wrapWidth.
 * Wrapping treats a bracketed [..] run as a single glyph, through GetActualLineLength and
 * SubstringIncludingGlyphs, so such a run is never split across lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PSSCommon;
using Sce.PlayStation.Core;

namespace Ingots
{
	public class UILabel : UIActor
	{
		public SimpleFont		font = Assets.Common.TitleFont;
		public float			fontScale = 1.0f;
		public uint				fontColour = 0xffffffff;
		public string			text = "";
		public bool 			wordWrap = false;
		public TextJustification justification = TextJustification.Centre;
		/// <summary>
		/// Used only when wordWrap is on; the label's own size does not limit the wrap.
		/// </summary>
		public float			wrapWidth = 100.0f; // on screen coords
		
		public enum TextJustification
		{
			Left,
			Centre,
			Right
		}
		
		public UILabel() : base()
		{
		}
		
		public UILabel( UIContainer parent, SimpleFont messageFont, string message ) : base( parent )
		{
			font = messageFont;
			text = message;
		}

		public override void Render()
		{
			if( visible == false )
			{
				return;
			}

			base.Render();

			if( font == null )
			{
				return;
			}

			Vector2 pos = topLeftRenderPos;
			float left = pos.X;
			float cx = centreRenderPos.X;
			float right = bottomRightPos.X;

			uint col = UIActor.BlendAlpha( fontColour, renderAlpha );

			RenderStateManager.DisableDepthTest();

			// Lines stack downward from the top, and each one advances by its own measured height.
			string[] lines = GetTextLines();
			foreach ( string line in lines )
			{
				Vector2 size = font.GetTextExtents( line, fontScale, 1 );

				float x = left;
				// Each line is placed separately, so lines of different widths share a left edge,
				// a centre or a right edge.
				switch( justification )
				{
					case TextJustification.Left:
						x = left;
						break;
					case TextJustification.Centre:
						x = cx - size.X * 0.5f;
						break;
					case TextJustification.Right:
						x = right - size.X;
						break;
				}

				font.DrawText( line, x, pos.Y, 0.01f, col, fontScale * renderScale );
				pos.Y += size.Y;
			}

			RenderStateManager.EnableDepthTest();
		}

		// could override in derived classes
		
		public override Vector2 CalculateContentSize()
		{
			// Width is the widest line and height is the sum of the line heights, plus padding on
			// both sides.
			Vector2 retSize = Vector2.Zero;

			if( font != null )
			{
				string[] lines = GetTextLines();
				foreach ( string line in lines )
				{
					Vector2 size = font.GetTextExtents( line, fontScale, 1 );
					retSize.X = Math.Max( retSize.X, size.X );
					retSize.Y += size.Y;
				}
			}
			retSize += padding.Xy + padding.Zw;

			return retSize;
		}

		private string[] GetTextLines()
		{
			// The text is translated before it is split or wrapped, so the line breaks and widths
			// that count are those of the translated text.
			string text = LocalisationManager.Translate( this.text );
			
			if( wordWrap == true )
			{
				return WordWrapText( text, font, fontScale, wrapWidth );
			}

			// A "\r\n" pair is one line break.
			return text.Split( new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None );
	
		}

		// remove [STR] stuff

		static private int GetActualLineLength( String str )
		{
			// Counts glyphs, treating a bracketed run as one. For example, ab[X]c counts 4, and a
			// '[' with no closing ']' adds nothing for the rest of the string.
			int len = 0;
			int i;

			bool bracketed = false;

			for( i = 0 ; i < str.Length ; i ++ )
			{
				if( bracketed == true )
				{
					if( str[ i ] == ']' )
					{
						bracketed = false;
						len ++;
					}
				}
				else
				{
					if( str[ i ] == '[' )
					{
						bracketed = true;
					}
					else
					{
						len ++;
					}
				
				}
			}

			return len;
		}

		/// <summary>
		/// Copies the characters of glyphs firstIndex to firstIndex+length-1, copying a bracketed
		/// run whole. On ab[X]c, (0,2) gives ab and (2,2) gives [X]c.
		/// </summary>
		static private string SubstringIncludingGlyphs( String str, int firstIndex, int length )
		{
			int j = 0;
			int i;

			bool bracketed = false;

			StringBuilder strout = new StringBuilder();

			for( i = 0 ; i < str.Length && j < firstIndex + length; i ++ )
			{
				if( j >= firstIndex && j < firstIndex + length )
				{
					strout.Append( str[ i ] );
				}				

				if( bracketed == true )
				{
					if( str[ i ] == ']' )
					{
						bracketed = false;
						j ++;
					}
				}
				else
				{
					if( str[ i ] == '[' )
					{
						bracketed = true;
					}
					else
					{
						j ++;
					}
				
				}
			}

			return strout.ToString();
		}
		
		/// <summary>
		/// Breaks each line at spaces so that no line is wider than width; a word wider than width
		/// on its own is broken between glyphs, keeping a [TAG] whole.
		/// </summary>
		public static string[] WordWrapText( string[] inLines, SimpleFont font, float scale, float width )
		{
			List<string> outLines = new List<string>();
			foreach( string inLine in inLines )
			{
				string line = "";
				foreach( string word in inLine.Split( ' ' ) )
				{
					// Greedy fill: a word is appended while the line still fits; otherwise the
					// line is emitted and the word starts a new one.
					string test = ( line.Length == 0 ) ? word : line + " " + word;
					if( line.Length > 0 && font.GetTextExtents( test, scale, 1 ).X > width )
					{
						outLines.Add( line );
						test = word;
					}
					// A piece that is still too wide and holds more than one glyph is cut. The
					// longest prefix that fits, down to one glyph, is emitted, and the rest is
					// tried again; a single glyph wider than width is emitted anyway.
					while( GetActualLineLength( test ) > 1 && font.GetTextExtents( test, scale, 1 ).X > width )
					{
						int glyphs = GetActualLineLength( test ) - 1;
						while( glyphs > 1 && font.GetTextExtents( SubstringIncludingGlyphs( test, 0, glyphs ), scale, 1 ).X > width )
						{
							glyphs --;
						}
						outLines.Add( SubstringIncludingGlyphs( test, 0, glyphs ) );
						test = SubstringIncludingGlyphs( test, glyphs, GetActualLineLength( test ) - glyphs );
					}
					line = test;
				}
				// The last piece of every input line is emitted, so an empty input line stays as
				// an empty output line.
				outLines.Add( line );
			}
			return outLines.ToArray();
		}

		public static string[] WordWrapText( string inText, SimpleFont font, float scale, float width )
		{
			// Splits on the same line breaks as GetTextLines, then wraps each part.
			return WordWrapText( inText.Split( new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None ), font, scale, width );
		}
		
		public override string ToString()
		{
			return this.GetType().Name + "[" + text + ", " + centrePos + ( visible ? "" : ", invisible" ) + "]";
		}
	}
}
