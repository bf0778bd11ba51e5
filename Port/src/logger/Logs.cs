using System;
using RepGestionBase;

namespace logger
{
	/// <summary>
	/// The editor functions that the NF525 audit trail records.
	/// </summary>
	public enum FonctionEditeurAuditNF525
	{
		TicketCommercialDuplicataSansPrix
	}

	public class Logs
	{
		public readonly AuditNF525 NF525;

		public Logs(ContexteMetier Contexte)
		{
			NF525 = new AuditNF525(Contexte);
		}

		public void Warning(string Message, Exception e)
		{
			Console.Error.WriteLine(DateTime.Now.ToString() + " - WRN : " + Message + " : " + e.Message);
		}
	}

	/// <summary>
	/// The NF525 audit trail, a table of the database.
	/// </summary>
	public class AuditNF525
	{
		private readonly ContexteMetier Contexte;

		public AuditNF525(ContexteMetier Contexte)
		{
			this.Contexte = Contexte;
		}

		public void AuditFonctionEditeur(FonctionEditeurAuditNF525 Fonction, string Detail)
		{
			Contexte.SQLExecute("INSERT INTO audit_nf525 (fonction, detail) VALUES (@p0, @p1)", Fonction.ToString(), Detail);
		}
	}
}
