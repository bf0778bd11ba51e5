// Stand-in of the front end's sales day and member card (too large to rebuild here): they read the
// tables of stubs/schema.sql.
using System;
using System.Collections.Generic;
using System.Globalization;
using piu_Ventes;
using RepGestionBase;
using RepGestionSQL;

namespace piu_GestionStock.Metier.Vente
{
	public class MetierJourneeVente
	{
		private DateTime DateVte;
		private string NomMagasin;
		private int Pays;

		/// <summary>
		/// The sales day of a sale line.
		/// </summary>
		public static MetierJourneeVente LoadLigVte(ContexteMetier Contexte, long NoLigVte)
		{
			MetierJourneeVente journee = null;
			Contexte.SQLReader("SELECT j.date_vte, j.nom_magasin, j.pays FROM ligvte AS l JOIN journee_vente AS j ON (j.no_journee = l.no_journee) WHERE l.no_ligvte = @p0",
				delegate(SQLReaderResult Data)
				{
					journee = new MetierJourneeVente();
					journee.DateVte = Data.DataReader.GetDateTime(0);
					journee.NomMagasin = Data.DataReader.GetString(1);
					journee.Pays = Data.DataReader.GetInt32(2);
				}, NoLigVte);
			return journee;
		}

		public MetierDebit LoadDebit(ContexteMetier Contexte, long NoLigVte)
		{
			return MetierDebit.LoadLigVte(Contexte, NoLigVte);
		}

		public int? GetPaysMagasin() { return Pays; }
		public DateTime GetEntVteDateVte() { return DateVte; }
		public string GetNomMagasin() { return NomMagasin; }
		public NumberFormatInfo GetNumberFormatInfo() { return CultureInfo.CurrentCulture.NumberFormat; }

		public static void CptOpenTiroir(ContexteMetier Contexte)
		{
			Contexte.SQLExecute("INSERT INTO ouverture_tiroir DEFAULT VALUES");
		}
	}
}

namespace piu_Clients
{
	public class MetierCarteClient
	{
		public class CodeCarte
		{
			public string Code;
		}

		private string Ident, Nom, Prenom, Mail1;
		private bool Membre;
		private decimal Points;
		private readonly List<CodeCarte> Codes = new List<CodeCarte>();

		public static MetierCarteClient Load(ContexteMetier Contexte, long NoCarte)
		{
			MetierCarteClient carte = new MetierCarteClient();
			Contexte.SQLReader("SELECT ident, nom, prenom, mail1, membre, points FROM carte_client WHERE no_carte = @p0",
				delegate(SQLReaderResult Data)
				{
					carte.Ident = Data.DataReader.GetString(0);
					carte.Nom = Data.DataReader.GetString(1);
					carte.Prenom = Data.DataReader.GetString(2);
					carte.Mail1 = Data.DataReader.GetString(3);
					carte.Membre = Data.DataReader.GetBoolean(4);
					carte.Points = Data.DataReader.GetDecimal(5);
				}, NoCarte);
			Contexte.SQLReader("SELECT code FROM carte_client_code WHERE no_carte = @p0 ORDER BY code",
				delegate(SQLReaderResult Data)
				{
					carte.Codes.Add(new CodeCarte { Code = Data.DataReader.GetString(0) });
				}, NoCarte);
			return carte;
		}

		public bool IsMembre() { return Membre; }
		public string GetMembreIdent() { return Ident; }
		public string GetMembreNom() { return Nom; }
		public string GetMembrePrenom() { return Prenom; }
		public string GetMembreMail1() { return Mail1; }
		public List<CodeCarte> GetCodes() { return Codes; }

		/// <summary>
		/// The points left on the card; the stand-in keeps no history, so the date changes nothing.
		/// </summary>
		public decimal GetMetaCartePointFlottantRestant(DateTime Date)
		{
			return Points;
		}
	}
}
