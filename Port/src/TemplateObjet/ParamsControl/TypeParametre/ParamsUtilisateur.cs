using System;
using RepGestionBase;
using RepGestionSQL;

namespace TemplateObjet.ParamsControl.TypeParametre
{
	/// <summary>
	/// The user settings: a key/value table of the database, read at each call.
	/// </summary>
	public class ParamsUtilisateur
	{
		private readonly ContexteMetier Contexte;

		public ParamsUtilisateur(ContexteMetier Contexte)
		{
			this.Contexte = Contexte;
		}

		/// <summary>
		/// "" when the key is not set.
		/// </summary>
		public string GetString(string Cle)
		{
			string valeur = "";
			Contexte.SQLReader("SELECT valeur FROM parametre_utilisateur WHERE cle = @p0",
				delegate(SQLReaderResult Data)
				{
					valeur = Data.DataReader.GetString(0);
				}, Cle);
			return valeur;
		}

		public bool GetBool(string Cle)
		{
			bool valeur;
			bool.TryParse(GetString(Cle), out valeur);
			return valeur;
		}

		public LocalComportement LocalComportement
		{
			get { return new LocalComportement(this); }
		}
	}

	public class LocalComportement
	{
		private readonly ParamsUtilisateur Params;

		public LocalComportement(ParamsUtilisateur Params)
		{
			this.Params = Params;
		}

		/// <summary>
		/// Receipts and tickets are mailed rather than printed.
		/// </summary>
		public bool OptionsTicketMail
		{
			get { return Params.GetBool("OptionsTicketMail"); }
		}

		public OptionVente OptionVente
		{
			get { return new OptionVente(Params); }
		}
	}

	/// <summary>
	/// The bodies of the mails that carry a PDF, and the settings of each type of voucher.
	/// </summary>
	public class OptionVente
	{
		private readonly ParamsUtilisateur Params;

		public OptionVente(ParamsUtilisateur Params)
		{
			this.Params = Params;
		}

		public string ParamsMessageTicketPDF { get { return Params.GetString("ParamsMessageTicketPDF"); } }
		public string ParamsMessageCartePrePPDF { get { return Params.GetString("ParamsMessageCartePrePPDF"); } }
		public string ParamsMessageTicketServicePDF { get { return Params.GetString("ParamsMessageTicketServicePDF"); } }
		public string ParamsMessageBonPDF { get { return Params.GetString("ParamsMessageBonPDF"); } }

		/// <summary>
		/// Reads the keys ParamsBons&lt;type&gt;Titre, …Textdebut, …TextFin and …Support.
		/// </summary>
		public OptionsBon SelectParamBon(Enum TypeBon)
		{
			string prefixe = "ParamsBons" + TypeBon;
			OptionsBon options = new OptionsBon();
			options.Titre = Params.GetString(prefixe + "Titre");
			options.TextDebutTicket = Params.GetString(prefixe + "Textdebut");
			options.TextFinTicket = Params.GetString(prefixe + "TextFin");
			Enum.TryParse(Params.GetString(prefixe + "Support"), out options.Support);
			return options;
		}
	}

	public class OptionsBon
	{
		public enum TSupport { Papier, Thermique };

		public string Titre = "";
		public string TextDebutTicket = "";
		public string TextFinTicket = "";
		public TSupport Support;
	}
}
