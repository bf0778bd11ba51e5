/*
 * Drives the ticket, voucher, card, reservation, drawer and Z outputs of TOptionPortFichier
 * against a live database and a local mail server, then checks what reached the mailbox, the PDF
 * written to the current folder, the audit and count tables, and the calls an EditTest plug-in
 * recorded. The constructor resets the shared state each test depends on: it drains old mails,
 * clears the static EditTest.Appels list, moves to an empty folder and reloads one sale day, one
 * loyalty card and one sale line. Each test then adds only its own rows and user parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ManagedReports.Elements;
using piu_Ventes;
using piu_Ventes.CdeClient;
using Port;
using Port.Params;
using RepGestionBase;
using Xunit;

namespace Tests
{
	/// <summary>
	/// xUnit builds one ServeurMail for the whole class and hands it to each test's constructor, so
	/// mails from one test stay in its folder until Courriers() drains them.
	/// </summary>
	public class PortTests : IClassFixture<ServeurMail>
	{
		/// <summary>
		/// Printed output lands under this name in the current folder, which the constructor makes
		/// fresh, so a test can tell printing from mailing by whether the file exists.
		/// </summary>
		private const string Imprime = "Microsoft Print to PDF.pdf";
		private readonly ServeurMail Mail;
		private readonly ContexteMetier Ctx;
		private readonly TOptionPortFichier Option = new TOptionPortFichier();
		/// <summary>
		/// Formatted with the current culture, as the mail subjects are expected to show it.
		/// </summary>
		private readonly string Date = string.Format("{0:d}", new DateTime(2026, 12, 1));

		public PortTests(ServeurMail Mail)
		{
			this.Mail = Mail;
			// Throws away mails left over by the previous test so that Assert.Single and
			// Assert.Empty only see this test's mails.
			Mail.Courriers();
			// Appels is static and outlives each test instance, so it must be emptied here.
			EditTest.Appels.Clear();
			// A new empty folder for each test, which PortNonParametreNImprimeRien relies on to
			// prove that nothing was written.
			Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
			Option.Fichier = "imprimante.bin";
			Ctx = Outils.Contexte("journee_vente", "carte_client", "carte_client_code", "ligvte", "ligvte_copie", "cp_carte", "ticket_service", "bon", "ouverture_tiroir");
			Outils.Insere(Ctx, "journee_vente", 1L, new DateTime(2026, 12, 1), "Boutique", 250);
			Outils.Insere(Ctx, "carte_client", 7L, "C7", "Martin", "Anne", "anne@exemple.fr", true, 12.5m);
			Outils.Insere(Ctx, "carte_client_code", 7L, "2900000000007");
			Outils.Insere(Ctx, "ligvte", 100L, 1L, 7L, true, false);
			// Turns ticket mailing on; TicketConfieAuPluginSiForceOuSansMail later sets it back to
			// False.
			Outils.Insere(Ctx, "parametre_utilisateur", "OptionsTicketMail", "True");
		}

		[Fact]
		public void TicketEnvoyeParMailAvecSonPdf()
		{
			Outils.Insere(Ctx, "parametre_utilisateur", "ParamsMessageTicketPDF", "Merci de votre visite");
			// An empty address is given, yet the mail goes to the card's address, and the copy is
			// counted once with the reason "Client".
			Option.PrintTicket(Ctx, 100, false, "Client", "");
			Assert.Equal(1, Outils.Compte(Ctx, "SELECT COUNT(*) FROM ligvte_copie WHERE no_ligvte = @p0 AND motif = @p1", 100L, "Client"));
			string courrier = Assert.Single(Mail.Courriers());
			Assert.Contains("To: anne@exemple.fr", courrier);
			Assert.Contains("Subject: Votre ticket de Boutique du " + Date, courrier);
			Assert.Contains("Merci de votre visite", courrier);
			string pdf = Outils.PdfJoint(courrier);
			Assert.StartsWith("TICKET_CAISSE_DEFAUT\n", pdf);
			// 12.5 points formatted as N2 gives 12.50 or 12,50 depending on culture, so only the
			// leading 12 is checked.
			Assert.Contains("messagefid : Carte C7\nPoints restants : 12", pdf);
			Assert.Contains("Documents : 100", pdf);
			Assert.DoesNotContain("SPECIMEN", pdf);
			// The ticket was mailed, so no printer file was written.
			Assert.False(File.Exists(Imprime));
		}

		[Fact]
		public void CopieSansPrixAuditeeEtImprimeeSansAdresse()
		{
			Outils.Insere(Ctx, "ligvte", 101L, 1L, null, false, true);
			// With true as the second argument and a string that is not an address, no copy is
			// counted and the ticket is printed.
			Option.PrintTicket(Ctx, 101, true, "Cadeau", "pas-une-adresse");
			Assert.Equal(0, Outils.Compte(Ctx, "SELECT COUNT(*) FROM ligvte_copie"));
			// The detail carries 101 padded to ten digits, as
			// Signature.FormatNF525DocumentNoInterne writes it.
			Assert.Equal(1, Outils.Compte(Ctx, "SELECT COUNT(*) FROM audit_nf525 WHERE fonction = @p0 AND detail = @p1", "TicketCommercialDuplicataSansPrix", "Numéro : 0000000101"));
			Assert.Empty(Mail.Courriers());
			string pdf = Outils.TextePdf(Imprime);
			Assert.StartsWith("TICKET_CAISSE_SANSPRIX_DEFAUT\n", pdf);
			Assert.Contains("point : 0", pdf);
			Assert.Contains("SPECIMEN", pdf);
		}

		[Fact]
		public void TicketConfieAuPluginSiForceOuSansMail()
		{
			// Names EditTest as the ticket plug-in, so the tickets are handed to it instead of
			// being mailed or printed.
			ParamPort.OptionPort.Assembly[0].Ticket = typeof(EditTest).AssemblyQualifiedName;
			// The last true forces the plug-in even though mailing is still on.
			Option.PrintTicket(Ctx, 100, false, "Client", "", true);
			Ctx.SQLExecute("UPDATE parametre_utilisateur SET valeur = @p0", "False");
			// Mailing is now off, and this overload takes an already loaded sale.
			Option.PrintTicket(Ctx, MetierDebit.LoadLigVte(Ctx, 100), true, "Cadeau", "");
			Assert.Empty(Mail.Courriers());
			Assert.Equal(2, EditTest.Appels.Count);
			Assert.All(EditTest.Appels, a => Assert.Equal(100, ((MetierDebit)a[0]).GetLigVteNoLigVte()));
			// Skip(1) drops the MetierDebit, which leaves the flags each call passed on.
			Assert.Equal(new object[] { false, true }, EditTest.Appels[0].Skip(1));
			Assert.Equal(new object[] { true, true }, EditTest.Appels[1].Skip(1));
		}

		[Fact]
		public void CartePrePayeeMailleeOuImprimeeSansDebit()
		{
			Outils.Insere(Ctx, "cp_carte", 5L, 50m, new DateTime(2027, 12, 31), new DateTime(2026, 12, 1), "CP5");
			MetierCPCarte carte = MetierCPCarte.Load(Ctx, 5);
			// A debit is given, so the card ticket is mailed to the given address.
			Option.TicketCartePrePayer(Ctx, carte, "autre@exemple.fr", MetierDebit.LoadLigVte(Ctx, 100));
			string courrier = Assert.Single(Mail.Courriers());
			Assert.Contains("To: autre@exemple.fr", courrier);
			string pdf = Outils.PdfJoint(courrier);
			Assert.StartsWith("TICKET_CARTE_PREPAYEE_DEFAUT\n", pdf);
			Assert.Contains("valeur : 50", pdf);
			Assert.Contains("date_validite : " + string.Format("{0:d}", new DateTime(2027, 12, 31)), pdf);
			Assert.Contains("code_barre : CP5\nDocuments : 5", pdf);
			// Without a debit the same card is printed instead of mailed.
			Option.TicketCartePrePayer(Ctx, carte, "autre@exemple.fr", null);
			Assert.Empty(Mail.Courriers());
			Assert.StartsWith("TICKET_CARTE_PREPAYEE_DEFAUT\n", Outils.TextePdf(Imprime));
		}

		[Fact]
		public void TicketServiceMailleAuPremierTirageSeulement()
		{
			Outils.Insere(Ctx, "ticket_service", 3L, "Retouche", "Prêt sous 8 jours");
			MetierTicketService service = MetierTicketService.Load(Ctx, 3);
			MetierDebit debit = MetierDebit.LoadLigVte(Ctx, 100);
			// Copy number 1 with code 42 is mailed; the PDF's message line joins the two strings
			// with a space, and the null date prints empty.
			Option.TicketService(Ctx, service, "", debit, new[] { "ourlet", "2 cm" }, null, 1, 42);
			string courrier = Assert.Single(Mail.Courriers());
			Assert.Contains("[RETOUCHE]", courrier);
			string pdf = Outils.PdfJoint(courrier);
			Assert.StartsWith("TICKET_SERVICE_DEFAUT\nmessage : ourlet 2 cm\ntitre : Retouche\ntexte : Prêt sous 8 jours\ndatepre :\ncode : 42\n", pdf);
			Assert.Contains("ident : C7\nnom : Martin\nprenom : Anne\ncode_client : *2900000000007*\nDocuments : 100", pdf);
			// Copy number 2 is only printed, and the omitted code prints as 0.
			Option.TicketService(Ctx, service, "", debit, new string[0], null, 2);
			Assert.Empty(Mail.Courriers());
			Assert.Contains("code : 0", Outils.TextePdf(Imprime));
		}

		[Fact]
		public void BonTitreTextesCadeauxEtCompteThermique()
		{
			// The trailing columns are the flag and the print count; voucher 9 below gets flag 3
			// and voucher 8 gets 0.
			Outils.Insere(Ctx, "bon", 8L, (int)MetierBon.TypeBon.avoir, 0, 0);
			Outils.Insere(Ctx, "bon", 9L, (int)MetierBon.TypeBon.avoir, 3, 0);
			Outils.Insere(Ctx, "parametre_utilisateur", "ParamsBonsavoirSupport", "Thermique");
			Outils.Insere(Ctx, "parametre_utilisateur", "ParamsBonsavoirTextdebut", "Valable un an");
			// The leading and trailing spaces are expected to be trimmed from the title.
			Outils.Insere(Ctx, "parametre_utilisateur", "ParamsBonscadeauxTitrefin", " Joyeux Noël ");
			Outils.Insere(Ctx, "parametre_utilisateur", "ParamsBonscadeauxTextdebutfin", "Offert par");
			Option.PrintBon(Ctx, MetierBon.Load(Ctx, 8), "1", "", MetierDebit.LoadLigVte(Ctx, 100));
			string courrier = Assert.Single(Mail.Courriers());
			// The voucher type shows in the subject through its Description attribute.
			Assert.Contains("Subject: Votre [Avoir] de Boutique du " + Date, courrier);
			Assert.StartsWith("BON_CAISSE_DEFAUT\ntitre : Avoir\ntextedebut : Valable un an\ntextefin :\nDocuments : 8", Outils.PdfJoint(courrier));
			Option.PrintBon(Ctx, MetierBon.Load(Ctx, 9), "1", "");
			Assert.Empty(Mail.Courriers());
			// Voucher 9, with flag 3 and no debit, is printed with the gift title and text instead
			// of the avoir ones.
			Assert.StartsWith("BON_CAISSE_DEFAUT\ntitre : Joyeux Noël\ntextedebut : Offert par\ntextefin :\nDocuments : 9", Outils.TextePdf(Imprime));
			// Both vouchers were counted once each, whether mailed or printed, so the counts add
			// up to 2.
			Assert.Equal(2, Outils.Compte(Ctx, "SELECT SUM(nb_impression) FROM bon"));
		}

		[Fact]
		public void ReservationsFusionneesEnBrouillonOuConfieesAuPlugin()
		{
			Ctx.IsolatedMode = true;
			Dictionary<MetierCdeClient.TypeCdeClient, List<string>> nos = new Dictionary<MetierCdeClient.TypeCdeClient, List<string>>();
			nos[MetierCdeClient.TypeCdeClient.Devis] = new List<string> { "1", "2" };
			nos[MetierCdeClient.TypeCdeClient.Reservation] = new List<string> { "3" };
			// Without a plug-in, the quotes and the reservation are merged into one report, one
			// page per type with its numbers joined.
			CustomReportFormater fusion = Option.ImpressionReservation(Ctx, nos);
			Assert.Equal(2, fusion.Document.PageCount);
			fusion.Print("fusion");
			string pdf = Outils.TextePdf("fusion.pdf");
			Assert.Contains("BON_DEVIS_CLIENT\nDocuments : 1, 2", pdf);
			Assert.Contains("BON_RESERVATION_CLIENT\nDocuments : 3", pdf);
			// One draft mark per page, as splitting on it gives three pieces for two pages.
			Assert.Equal(2, pdf.Split(new[] { "BROUILLON" }, StringSplitOptions.None).Length - 1);

			ParamPort.OptionPort.Assembly[0].ImpressionReservation = typeof(EditTest).AssemblyQualifiedName;
			Outils.Insere(Ctx, "parametre_utilisateur", "ImpreReservationTicket", "True");
			// Once the plug-in is set and ImpreReservationTicket is True, nothing is returned and
			// the same dictionary instance is handed over.
			Assert.Null(Option.ImpressionReservation(Ctx, nos));
			Assert.Same(nos, Assert.Single(EditTest.Appels)[0]);
		}

		[Fact]
		public void TiroirCompteEtOuvert()
		{
			ParamPort.OptionPort.Assembly[0].Tiroir = typeof(EditTest).AssemblyQualifiedName;
			Option.OpenTiroir(Ctx);
			Assert.Equal(1, Outils.Compte(Ctx, "SELECT COUNT(*) FROM ouverture_tiroir"));
			// The single recorded array is itself null, so the plug-in got no data beyond the
			// context.
			Assert.Null(Assert.Single(EditTest.Appels));
		}

		[Fact]
		public void EditionConfieeAuPluginAvecSesArguments()
		{
			ParamPort.OptionPort.Assembly[0].Z = typeof(EditTest).AssemblyQualifiedName;
			List<string> magasins = new List<string> { "1" };
			Option.PrintZ(Ctx, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), magasins, false, 1, 3, true, false, true, true);
			// The plug-in receives all ten arguments after the context, in the order PrintZ takes
			// them.
			Assert.Equal(new object[] { new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), magasins, false, 1, 3, true, false, true, true }, Assert.Single(EditTest.Appels));
		}

		[Fact]
		public void PortNonParametreNImprimeRien()
		{
			ParamPort.OptionPort.Assembly[0].Tiroir = typeof(EditTest).AssemblyQualifiedName;
			// Neither a bare port nor a file port without a file does anything, even though a
			// drawer plug-in is set.
			foreach (TOptionPort option in new[] { new TOptionPort(), new TOptionPortFichier() })
			{
				option.PrintTicket(Ctx, 100, false, "Client", "");
				option.OpenTiroir(Ctx);
				option.ImpressionTransfert(Ctx, new OptionSaisieBarre());
			}
			Assert.Empty(EditTest.Appels);
			Assert.Empty(Mail.Courriers());
			Assert.Equal(0, Outils.Compte(Ctx, "SELECT COUNT(*) FROM ligvte_copie") + Outils.Compte(Ctx, "SELECT COUNT(*) FROM ouverture_tiroir"));
			// The current folder is the empty one the constructor made, so any written file would
			// show here.
			Assert.Empty(Directory.GetFiles("."));
		}
	}
}
