using System.IO;

namespace piu_Systeme.IMail
{
	public class UMessageAttachment
	{
		public byte[] Contenu;
		public string Nom;
		/// <summary>
		/// null: the type follows the extension of the name.
		/// </summary>
		public string MediaType;

		/// <summary>
		/// Reads the file now; with Supprimer the file is deleted once read.
		/// </summary>
		public static UMessageAttachment CreateFromFile(string Fichier, string Nom, string MediaType, bool Supprimer)
		{
			UMessageAttachment piece = new UMessageAttachment();
			piece.Contenu = File.ReadAllBytes(Fichier);
			piece.Nom = Nom;
			piece.MediaType = MediaType;
			if (Supprimer)
				File.Delete(Fichier);
			return piece;
		}
	}
}
