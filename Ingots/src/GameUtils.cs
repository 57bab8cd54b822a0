/*
 * Formats an integer as a dollar amount with culture-specific digit grouping, putting a space
 * after the sign for German.
 */
using PSSCommon;

namespace Ingots
{
	public class GameUtils
	{
		public static string FormatCurrency(int val)
		{
			string str;

			if (LocalisationManager.currentLanguage == "German")
				str = "$ ";
			else
				str = "$";

			str += val.ToString("N0", LocalisationManager.currentCulture.NumberFormat);

			return str;
		}
	}
}
