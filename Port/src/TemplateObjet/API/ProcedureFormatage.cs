using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.API
{
	public static class ProcedureFormatage
	{
		/// <summary>
		/// A document code, in Format when one is given.
		/// </summary>
		public static string PCode(ParamsUtilisateur Params, string Format, long Code)
		{
			return Code.ToString(Format);
		}

		/// <summary>
		/// A shop as it is named on documents: its number, its name and its town.
		/// </summary>
		public static string PMagasin(ParamsUtilisateur Params, string Format, int NoMagasin, string Nom, string Ville, string NomSociete)
		{
			return FormatString.SansChaineVide(PCode(Params, Format, NoMagasin), Nom, Ville);
		}

		/// <summary>
		/// The code that a scanner reads back to find the document.
		/// </summary>
		public static string RetourCode(long Numero)
		{
			return Numero.ToString();
		}
	}
}
