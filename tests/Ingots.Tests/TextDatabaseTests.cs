/*
 * Collects every %KEY% literal from the game source, adds keys built at run time, and parses the
 * localisation CSV. The test then fails with a list of any key that has no row, has a row of the
 * wrong width, or has a blank language cell. ParseCsv splits the file into rows of fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Ingots.Tests
{
	public class TextDatabaseTests
	{
		const string Header = "Key,EnglishUK,EnglishUS,French,Italian,Spanish,German,Japanese";

		[Fact]
		public void EveryKeyUsedInSourceHasTextInAllLanguages()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			// Walks up from the test output folder until it finds a parent that holds Ingots/src,
			// or runs out of parents and gets null.
			while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "Ingots", "src")))
				dir = dir.Parent;
			Assert.True(dir != null, "No directory containing Ingots above " + AppContext.BaseDirectory);
			string game = Path.Combine(dir.FullName, "Ingots");

			var keys = new HashSet<string>();
			foreach (string file in Directory.GetFiles(Path.Combine(game, "src"), "*.cs", SearchOption.AllDirectories))
				foreach (Match m in Regex.Matches(File.ReadAllText(file), "\"(%[A-Z0-9_]+%)\""))
					keys.Add(m.Groups[1].Value);
			// TutorialMenu builds these by concatenation, so the regex cannot see them.
			for (int i = 0; i < 16; i++)
				keys.Add(string.Format("%QUEST_STAGE{0:0000}_FULL%", i));
			// Makes sure a wrong folder or a regex that matches nothing cannot pass with an empty
			// key set.
			Assert.True(keys.Count > 100, "Only " + keys.Count + " keys found in the source");

			var rows = ParseCsv(File.ReadAllText(Path.Combine(game, "Application", "Assets", "Localisation", "IngotsTextDB.csv")));
			Assert.Equal(Header, string.Join(",", rows[0]));
			// When a key appears twice, the first row wins.
			var db = rows.Skip(1).GroupBy(r => r[0]).ToDictionary(g => g.Key, g => g.First());

			var missing = keys.OrderBy(k => k, StringComparer.Ordinal)
				.Where(k => !db.TryGetValue(k, out var r) || r.Count != 8 || r.Skip(1).Any(string.IsNullOrWhiteSpace))
				.ToList();
			Assert.True(missing.Count == 0, "Missing or incomplete keys: " + string.Join(", ", missing));
		}

		// RFC 4180: quoted fields may hold commas, doubled quotes and line breaks.
		static List<List<string>> ParseCsv(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					// Inside quotes, a doubled quote adds one quote and skips the second, while a
					// single quote closes the quoting.
					if (c != '"') field.Append(c);
					else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
					else quoted = false;
				}
				else if (c == '"') quoted = true;
				else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
				else if (c == '\n') { row.Add(field.ToString()); field.Clear(); rows.Add(row); row = new List<string>(); }
				else if (c != '\r') field.Append(c);
			}
			// Keeps a final row that has no trailing newline. A trailing newline leaves nothing
			// pending, so no empty row is added.
			if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
			return rows;
		}
	}
}
