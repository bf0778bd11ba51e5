using System.Linq;
using System.Text.RegularExpressions;

namespace TemplateObjet.API
{
	public static class FormatString
	{
		public static bool IsMail(string Adresse)
		{
			return Regex.IsMatch(Adresse, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// The code between the start and stop characters of a Code 39 barcode font.
		/// </summary>
		public static string FormatageCodeBarre(string Code)
		{
			return "*" + Code + "*";
		}

		/// <summary>
		/// Pads or cuts the text to exactly Longueur characters, so columns stay aligned.
		/// </summary>
		public static string PadRight(string Texte, int Longueur)
		{
			return Texte.PadRight(Longueur).Substring(0, Longueur);
		}

		public static string PadLeft(string Texte, int Longueur)
		{
			return Texte.PadLeft(Longueur).Substring(0, Longueur);
		}

		/// <summary>
		/// The texts that are not empty, separated by a space.
		/// </summary>
		public static string SansChaineVide(params string[] Textes)
		{
			return string.Join(" ", Textes.Where(t => t != ""));
		}

		/// <summary>
		/// A label as it is shown: its first letter in capital.
		/// </summary>
		public static string Style(this string Texte)
		{
			return Texte == "" ? "" : char.ToUpper(Texte[0]) + Texte.Substring(1);
		}
	}
}
