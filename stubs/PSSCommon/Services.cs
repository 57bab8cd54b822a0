// Stand-ins for the engine's services: LocalisationManager (the text database loader and lookup,
// for real), TelemetryManager (prints each event to standard error), DebugComms (the stage
// editor link, fed only by the device console's `stage` command).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;

namespace PSSCommon
{
	public static class LocalisationManager
	{
		static readonly List<string> allowed = new List<string>();
		static readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();
		static string language = "EnglishUK";

		static readonly Dictionary<string, string> cultures = new Dictionary<string, string>
		{
			{ "EnglishUK", "en-GB" }, { "EnglishUS", "en-US" }, { "French", "fr-FR" }, { "Italian", "it-IT" },
			{ "Spanish", "es-ES" }, { "German", "de-DE" }, { "Japanese", "ja-JP" }
		};

		public static string currentLanguage
		{
			get { return language; }
			set { language = value; }
		}

		/// <summary>Follows currentLanguage.</summary>
		public static CultureInfo currentCulture
		{
			get
			{
				string name;
				return cultures.TryGetValue(language, out name) ? CultureInfo.GetCultureInfo(name) : CultureInfo.InvariantCulture;
			}
		}

		public static void AddAllowedLanguage(string name)
		{
			if (!allowed.Contains(name)) allowed.Add(name);
		}

		/// <summary>The system's language where it is allowed, else the fallback.</summary>
		public static string GetSystemLanguage(string fallback)
		{
			CultureInfo ui = CultureInfo.CurrentUICulture;
			foreach (KeyValuePair<string, string> c in cultures)
			{
				if (allowed.Contains(c.Key) && string.Equals(c.Value, ui.Name, StringComparison.OrdinalIgnoreCase)) return c.Key;
			}
			foreach (KeyValuePair<string, string> c in cultures)
			{
				if (allowed.Contains(c.Key) && c.Value.StartsWith(ui.TwoLetterISOLanguageName + "-") && c.Key != "EnglishUS") return c.Key;
			}
			return fallback;
		}

		/// <summary>Loads every language column of the CSV text database (header: Key, then one column a language).</summary>
		public static void LoadTextDB(string path)
		{
			using (StreamReader file = new StreamReader(Device.MapPath(path)))
			using (CsvReader csv = new CsvReader(file, CultureInfo.InvariantCulture))
			{
				csv.Read();
				csv.ReadHeader();
				string[] header = csv.HeaderRecord;
				while (csv.Read())
				{
					string key = csv.GetField(0);
					for (int i = 1; i < header.Length; i++)
					{
						Dictionary<string, string> column;
						if (!texts.TryGetValue(header[i], out column)) texts[header[i]] = column = new Dictionary<string, string>();
						string text = csv.GetField(i);
						if (!string.IsNullOrEmpty(text)) column[key] = text;
					}
				}
			}
		}

		/// <summary>The text of a key in the current language, else EnglishUK; anything else unchanged.</summary>
		public static string Translate(string s)
		{
			if (s == null) return s;
			Dictionary<string, string> column;
			string text;
			if (texts.TryGetValue(language, out column) && column.TryGetValue(s, out text)) return text;
			if (texts.TryGetValue("EnglishUK", out column) && column.TryGetValue(s, out text)) return text;
			return s;
		}
	}

	public static class TelemetryManager
	{
		static string product;

		public static void EnableTelemetry(string name) { product = name; }

		public static void PostEvent(params string[] pairs) { Console.Error.WriteLine("telemetry " + product + ": " + string.Join(" ", pairs)); }

		public static void PostEventSync(string[] pairs) { PostEvent(pairs); }
	}

	public static class DebugComms
	{
		static string pending;

		public static void Init() { }

		/// <summary>Hands the next message to the game once (the device console's `stage` command).</summary>
		public static void SetPendingMessage(string message) { pending = message; }

		public static string GetPendingMessage()
		{
			string m = pending;
			pending = null;
			return m;
		}
	}

	/// <summary>The device's file layout: /Application/... is the Application folder beside the program.</summary>
	public static class Device
	{
		public static string MapPath(string path)
		{
			if (path.StartsWith("/Application/")) return Path.Combine(AppContext.BaseDirectory, path.Substring(1));
			return path;
		}
	}
}
