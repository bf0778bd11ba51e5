// Stand-in of the front end's sales objects (too large to rebuild here): the sale, the prepaid card,
// the service ticket, the voucher and the order types. They read the tables of stubs/schema.sql.
using System;
using System.ComponentModel;
using System.Globalization;
using piu_Clients;
using piu_GestionStock.Metier.Vente;
using RepGestionBase;
using RepGestionSQL;

namespace piu_Ventes
{
	public class MetierDebit
	{
		/// <summary>
		/// A means of payment, handed as it is to the edit plug-in.
		/// </summary>
		public class ModReg
		{
		}

		private long NoLigVte;
		private bool PostEMail, ModeEcole;
		public MetierJourneeVente MetierJourneeVente;
		public MetierCarteClient MetierCarteClient;
		/// <summary>
		/// The copies of this receipt counted by CompteTicket().
		/// </summary>
		public int NbTicket;

		public static MetierDebit LoadLigVte(ContexteMetier Contexte, long NoLigVte)
		{
			MetierDebit debit = null;
			long? noCarte = null;
			Contexte.SQLReader("SELECT post_email, mode_ecole, no_carte FROM ligvte WHERE no_ligvte = @p0",
				delegate(SQLReaderResult Data)
				{
					debit = new MetierDebit();
					debit.NoLigVte = NoLigVte;
					debit.PostEMail = Data.DataReader.GetBoolean(0);
					debit.ModeEcole = Data.DataReader.GetBoolean(1);
					if (Data.DataReader.GetInt64(2) != 0)
						noCarte = Data.DataReader.GetInt64(2);
				}, NoLigVte);
			debit.MetierJourneeVente = MetierJourneeVente.LoadLigVte(Contexte, NoLigVte);
			if (noCarte != null)
				debit.MetierCarteClient = MetierCarteClient.Load(Contexte, noCarte.Value);
			return debit;
		}

		public long? GetLigVteNoLigVte() { return NoLigVte; }
		public bool IsPostEMail { get { return PostEMail; } }
		public bool? GetModeEcole() { return ModeEcole; }
		public bool IsCarte() { return MetierCarteClient != null; }

		public string GetTextTicketFidelite(NumberFormatInfo Format)
		{
			return string.Format(Format, "Carte {0}\nPoints restants : {1:N2}", MetierCarteClient.GetMembreIdent(), MetierCarteClient.GetMetaCartePointFlottantRestant(MetierJourneeVente.GetEntVteDateVte()));
		}

		/// <summary>
		/// Counts a copy of the receipt of a sale line, with its reason.
		/// </summary>
		public static void CompteTicket(ContexteMetier Contexte, long NoLigVte, string Motif)
		{
			Contexte.SQLExecute("INSERT INTO ligvte_copie (no_ligvte, motif) VALUES (@p0, @p1)", NoLigVte, Motif);
		}

		public void CompteTicket()
		{
			NbTicket++;
		}
	}

	public class MetierCPCarte
	{
		private long NoCPCarte;
		private decimal Valeur;
		private DateTime DateValidite, DateDepart;
		private string Code;

		public static MetierCPCarte Load(ContexteMetier Contexte, long NoCPCarte)
		{
			MetierCPCarte carte = new MetierCPCarte();
			Contexte.SQLReader("SELECT valeur, date_validite, date_depart, code FROM cp_carte WHERE no_cp_carte = @p0",
				delegate(SQLReaderResult Data)
				{
					carte.NoCPCarte = NoCPCarte;
					carte.Valeur = Data.DataReader.GetDecimal(0);
					carte.DateValidite = Data.DataReader.GetDateTime(1);
					carte.DateDepart = Data.DataReader.GetDateTime(2);
					carte.Code = Data.DataReader.GetString(3);
				}, NoCPCarte);
			return carte;
		}

		public long? GetCPCarteNoCPCarte() { return NoCPCarte; }
		public decimal GetCPCarteValeur() { return Valeur; }
		public DateTime GetCPCarteDateValidite() { return DateValidite; }
		public DateTime GetCPCarteDateDepart() { return DateDepart; }
		public string GetCodeCode() { return Code; }
	}

	public class MetierTicketService
	{
		public class Service
		{
			public string Titre, TextTicket;
		}

		public readonly Service InfoService = new Service();

		public static MetierTicketService Load(ContexteMetier Contexte, long NoTicketService)
		{
			MetierTicketService ticket = new MetierTicketService();
			Contexte.SQLReader("SELECT titre, texte_ticket FROM ticket_service WHERE no_ticket_service = @p0",
				delegate(SQLReaderResult Data)
				{
					ticket.InfoService.Titre = Data.DataReader.GetString(0);
					ticket.InfoService.TextTicket = Data.DataReader.GetString(1);
				}, NoTicketService);
			return ticket;
		}
	}

	public class MetierBon
	{
		public enum TypeBon
		{
			[Description("Avoir")] avoir,
			[Description("Bon d'achat")] achat,
			[Description("Bon cadeau")] cadeaux
		}

		private long? NoBon;
		private TypeBon Type;
		private int Flag;

		public static MetierBon Load(ContexteMetier Contexte, long NoBon)
		{
			MetierBon bon = new MetierBon();
			Contexte.SQLReader("SELECT type_bon, flag FROM bon WHERE no_bon = @p0",
				delegate(SQLReaderResult Data)
				{
					bon.NoBon = NoBon;
					bon.Type = (TypeBon)Data.DataReader.GetInt32(0);
					bon.Flag = Data.DataReader.GetInt32(1);
				}, NoBon);
			return bon;
		}

		public long? GetBonNoBon() { return NoBon; }
		public TypeBon GetBonTypeBon() { return Type; }
		public int GetBonFlag() { return Flag; }

		public void CompteImpression(ContexteMetier Contexte)
		{
			Contexte.SQLExecute("UPDATE bon SET nb_impression = nb_impression + 1 WHERE no_bon = @p0", NoBon.Value);
		}
	}

	public static class Signature
	{
		/// <summary>
		/// The internal number of a document as the NF525 records show it.
		/// </summary>
		public static string FormatNF525DocumentNoInterne(long No)
		{
			return No.ToString("D10");
		}
	}

	public static class MetierFacture
	{
		/// <summary>
		/// The suffix of the templates of a country (ISO 3166 number): none for France.
		/// </summary>
		public static string GetPaysNomFacture(int Pays)
		{
			return Pays == 250 ? "" : "_" + Pays;
		}
	}
}

namespace piu_Ventes.CdeClient
{
	public class MetierCdeClient
	{
		public enum TypeCdeClient
		{
			Devis,
			Internet,
			Preparatoire,
			Reservation
		}
	}
}
