/*
 * Routes each kind of point-of-sale print job, such as receipts, vouchers, prepaid-card and
 * service tickets, Z reports, labels and the cash drawer, either to an emailed PDF built from a
 * CustomReport or to a device edit class. For the device route, the class name is read from
 * ParamPort.OptionPort.Assembly at the index given by TypePortParam. That class is created by
 * reflection, given the port from CreatePort, and asked to Print. Most public entry points do
 * nothing unless IsParametrage is true, and TypePortParam throws in this base class, so a derived
 * port must override IsParametrage, CreatePort and TypePortParam before anything is printed. The
 * PDF methods send the report by mail when they can and otherwise print it to PrintName, returning
 * whether the mail went out. Voucher PDF generation is serialized across all instances by the
 * static LockObject.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RepGestionBase;
using Parametre;
using TemplateObjet;
using piu_Ventes;
using piu_Ventes.CdeClient;
using piu_GestionStock.Metier.Vente;
using TemplateObjet.ParamsControl.TypeParametre;
using CustomReports;
using piu_GestionStock.Metier.Mouvement;
using TemplateObjet.API;
using piu_Systeme.IMail;

using LoadResources;

using piu_Clients;
using Port.Params;

using TemplateObjet.ParamsControl.TypeParametre.TPaiement;
using ManagedReports.Elements;
using PdfSharp.Drawing;
using RepGestionBase.Utilitaire.IMessage;

namespace Port
{
    [System.Serializable]
    public class TOptionPort : AutoObject
    {
        /// <summary>
        /// Printer name that the mail-option branches pass to the PDF methods; when no mail is
        /// sent, the rendered report is printed to this printer instead.
        /// </summary>
        private string PrintName = "Microsoft Print to PDF";

		public int TimeOut = 1000;

		public event EventHandler ApresParentReactive;

        public TypeDePort TypeDePort;

		public TOptionPort()
		{

		}
        /// <summary>
        /// Returns null in the base class; every edit-class dispatch assigns this result to
        /// Edit.Port, so a derived port supplies the actual device here.
        /// </summary>
        public virtual IPort CreatePort()
		{
			return null;
		}
		/// <summary>
		/// False in the base class; nearly every public print method returns immediately when this
		/// is false, so a base instance prints nothing.
		/// </summary>
		public virtual bool IsParametrage
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// ORed with OptionsTicketMail to build the isPostEmail argument; in those branches
		/// OptionsTicketMail is already true, so the argument is true either way.
		/// </summary>
		public virtual bool IsVirtuel
		{
			get
			{
				return false;
			}
		}
		public virtual string ParamToString()
		{
            return LoadPack.Translate("Aucun paramètre spécifique");
		}
		/// <summary>
		/// Does nothing in the base class; the Parent form is not used here.
		/// </summary>
		public virtual void Param(System.Windows.Forms.Form Parent)
		{

		}
		/// <summary>
		/// Static, so one lock is shared by every port instance; PrintBonPDF holds it for the whole
		/// voucher build, mail and print sequence.
		/// </summary>
		public static object LockObject = new object();

		#region Event
		/// <summary>
		/// Raises ApresParentReactive with EventArgs.Empty, but only when at least one handler is
		/// attached.
		/// </summary>
		protected void OnApresParentReactive()
		{
			if (ApresParentReactive != null)
			{
				ApresParentReactive(this, EventArgs.Empty);
			}

		}
		#endregion

		#region Edition


		/// <summary>
		/// Records the ticket before printing it. A priced print is counted through
		/// MetierDebit.CompteTicket with the motive, while a duplicate without prices is logged as
		/// an NF525 editor audit entry instead. Because both happen before PrintTicketCode, they
		/// are recorded even if the print itself fails. A null number returns without counting or
		/// printing.
		/// </summary>
		public void PrintTicket(ContexteMetier Source, long? no_ligvte, bool SansPrix, string Motif, string Email,bool ForcePhysique = false)
		{
			if (!IsParametrage)
			{
				return;
			}
			if (no_ligvte == null)
			{
				return;
			}
			if (!SansPrix)
			{
				MetierDebit.CompteTicket(Source, no_ligvte.Value, Motif);
			}
			else
			{
				// The audit text pairs "Numéro : " with the internal document number formatted by
				// Signature.FormatNF525DocumentNoInterne.
				Source.Logs.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.TicketCommercialDuplicataSansPrix, "Numéro : " + Signature.FormatNF525DocumentNoInterne(no_ligvte.Value));
			}
			PrintTicketCode(Source, no_ligvte, SansPrix, Email, ForcePhysique);
		}


		/// <summary>
		/// Same flow as the number overload, but the sale line number is read from the given
		/// MetierDebit; a sale with no line number stops here with nothing counted.
		/// </summary>
		public void PrintTicket(ContexteMetier Source, MetierDebit MetierDebit, bool SansPrix, string Motif, string Email, bool ForcePhysique = false)
		{
			if (!IsParametrage)
			{
				return;
			}
			if (MetierDebit.GetLigVteNoLigVte() == null)
			{
				return;
			}
			if (!SansPrix)
			{
				// The parameter shares its type's name; this three-argument call matches the one
				// used by the number overload, and the next line also calls the parameterless
				// CompteTicket on this sale.
				MetierDebit.CompteTicket(Source, MetierDebit.GetLigVteNoLigVte().Value, Motif);
				MetierDebit.CompteTicket();
			}
			else
			{
				Source.Logs.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.TicketCommercialDuplicataSansPrix, "Numéro : " + Signature.FormatNF525DocumentNoInterne(MetierDebit.GetLigVteNoLigVte().Value));
			}

			// Only the nullable line number is passed on, so the physical branch of
			// PrintTicketCode reloads the sale from the database rather than reusing this
			// MetierDebit.
			PrintTicketCode(Source, MetierDebit.GetLigVteNoLigVte(), SansPrix, Email, ForcePhysique);
		}

		/// <summary>
		/// Chooses the output. When ticket mail is enabled and no physical print is forced, the
		/// PDF/mail path is taken. Otherwise the sale is reloaded by number and handed to the
		/// virtual MetierDebit overload, which drives the device.
		/// </summary>
		protected virtual void PrintTicketCode(ContexteMetier Source, long? no_ligvte, bool SansPrix, string Email, bool ForcePhysique = false)
		{
			if (no_ligvte == null)
			{
				return;
			}
			if (!ForcePhysique && Source.UserParams.LocalComportement.OptionsTicketMail)
			{
				// ForcePhysique is known to be false here, so false is passed explicitly.
				PrintTicketCodePDF(Source, no_ligvte, SansPrix, this.IsVirtuel || Source.UserParams.LocalComportement.OptionsTicketMail, Email, PrintName, false);
			}
			else
			{
				// Loads the sale line first, then its debit record, for the same number.
				MetierDebit Vteentete = MetierJourneeVente.LoadLigVte(Source, no_ligvte.Value).LoadDebit(Source, no_ligvte.Value);
				this.PrintTicketCode(Source, Vteentete, SansPrix, Email, ForcePhysique);
			}
		}

		/// <summary>
		/// Returns true without doing anything when the number is null; otherwise returns whether
		/// the ticket was emailed. On a mail failure, or when no mail is attempted, the report is
		/// printed to PrintName.
		/// </summary>
		protected bool PrintTicketCodePDF(ContexteMetier ContexteMetier, long? no_ligvte, bool SansPrix, bool isPostEmail, string EmailManuel, string PrintName, bool ForcePhysique = false)
		{
			if (no_ligvte == null)
			{
				return true;
			}
			CustomReport CustomReport = null;
			MetierDebit Vte = MetierDebit.LoadLigVte(ContexteMetier, no_ligvte.Value);
			if (!SansPrix)
			{

				// The template name is a base name plus a suffix from GetPaysNomFacture for the
				// store's country, so each country can have its own layout. GetPaysMagasin().Value
				// requires the store country to be set; a null country throws here.
				CustomReport = new CustomReport(ContexteMetier, "TICKET_CAISSE_DEFAUT" + MetierFacture.GetPaysNomFacture(Vte.MetierJourneeVente.GetPaysMagasin()
					.Value));
			}
			else
			{
				// Same pattern as above, but the base name selects the template without prices
				// that is used for duplicate tickets.
				CustomReport = new CustomReport(ContexteMetier, "TICKET_CAISSE_SANSPRIX_DEFAUT" + MetierFacture.GetPaysNomFacture(Vte.MetierJourneeVente.GetPaysMagasin()
					.Value));
			}

			bool PostMailAvecSucces = false;
			var opts = new CustomReportOptions();
			// For a card sale, the remaining points at the sale date and the loyalty text are
			// passed to the report. Non-card sales get 0 and an empty string, so the template
			// always finds both keys.
			if (Vte.IsCarte())
			{
                var point = Vte.MetierCarteClient.GetMetaCartePointFlottantRestant(Vte.MetierJourneeVente.GetEntVteDateVte());
                opts.Set("point", point);
                var messagefid = Vte.GetTextTicketFidelite(Vte.MetierJourneeVente.GetNumberFormatInfo());
				// Line breaks become '§' in the option value; for example "A\nB" is stored as
				// "A§B".
				messagefid = messagefid.Replace('\n', '§');
				opts.Set("messagefid", messagefid);
            }
            else
            {
                opts.Set("point", 0);
                opts.Set("messagefid", "");
            }

            // Mail is tried only when posting is requested, no physical print is forced, and
            // either the sale is flagged for email or a manual address is non-empty and passes
            // IsMail.
            if (isPostEmail && !ForcePhysique)
			{
				if (Vte.IsPostEMail || (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel)))
				{
                    try
                    {
                        // A fixed 80 by 113 size is passed to BuildAndRenderToPDF; the same size
                        // is used by every PDF mail path in this class.
                        XRect Size = new XRect()
                        {
                            Height = 113,
                            Width = 80
                        };

                        UMessage mail = new UMessage();
                        mail.BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketPDF;
                        if (SansPrix)
                            mail.Subject = LoadPack.StringFormat("Votre ticket à donner avec votre cadeau de {1} du {0:d}", Vte.MetierJourneeVente.GetEntVteDateVte(), Vte.MetierJourneeVente.GetNomMagasin());
                        else
                            mail.Subject = LoadPack.StringFormat("Votre ticket de {1} du {0:d}", Vte.MetierJourneeVente.GetEntVteDateVte(), Vte.MetierJourneeVente.GetNomMagasin());

                        // A valid manual address takes precedence; otherwise the mail goes to the
                        // card member's first mail address.
                        if (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel))
                            mail.AddRecipient(EmailManuel);
                        else
                            mail.AddRecipient(Vte.MetierCarteClient.GetMembreMail1());

                        // The report is rendered to a PDF file keyed by the sale line number,
                        // wrapped as an attachment named after the subject with a .pdf extension,
                        // and then sent with the store placeholder.
                        mail.AddAttachment(UMessageAttachment.CreateFromFile(CustomReport.BuildAndRenderToPDF(ContexteMetier, null, opts, Size, true, Vte.GetModeEcole().Value, "SPECIMEN", new string[] { no_ligvte?.ToString() }), mail.Subject, null, true), ext: ".pdf");
                        mail.Send(ContexteMetier, "{{mag}}");
                        PostMailAvecSucces = true;
                    }
                    catch (Exception e)
                    {
                        // Any exception from rendering or sending is logged as a warning and
                        // swallowed; PostMailAvecSucces stays false, so the ticket is printed
                        // below instead.
                        ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket", e);
                    }
				}
			}

			if (!PostMailAvecSucces)
			{
				CustomReport.BuildAndRender(ContexteMetier, null, opts, null, Vte.GetModeEcole().Value, "SPECIMEN", new string[] { no_ligvte?.ToString() }).Print(PrintName);
			}

			return PostMailAvecSucces;
		}

		/// <summary>
		/// Device path for a receipt. The physical flag passed to Print is true when a physical
		/// print is forced or when ticket mail is disabled.
		/// </summary>
		protected virtual void PrintTicketCode(ContexteMetier Source, MetierDebit MetierDebit, bool SansPrix, string Email, bool ForcePhysique = false)
		{
			// The edit class name comes from the Ticket entry of the assembly table at the index
			// of TypePortParam. If Type.GetType cannot resolve the name, it returns null and
			// CreateInstance throws.
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Ticket));
			Edit.Port = this.CreatePort();
            Edit.Print(Source, MetierDebit, SansPrix, ForcePhysique || !Source.UserParams.LocalComportement.OptionsTicketMail);
		}


		/// <summary>
		/// Prepaid-card ticket; it uses the same mail-or-device choice as PrintTicketCode, with the
		/// NF525 prepaid-card edit class on the device side.
		/// </summary>
		public virtual void TicketCartePrePayer(ContexteMetier Source, MetierCPCarte MetierCPCarte, string Email, MetierDebit MetierDebit, bool ForcePhysique = false)
		{
			if (!IsParametrage)
			{
				return;
			}
			if (!ForcePhysique && Source.UserParams.LocalComportement.OptionsTicketMail)
			{
				TicketCartePrePayerPDF(Source, MetierCPCarte, this.IsVirtuel || Source.UserParams.LocalComportement.OptionsTicketMail, Email, MetierDebit, PrintName, false);
			}
			else
			{
				IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TicketCartePrePayerNF525));
				Edit.Port = this.CreatePort();
				Edit.Print(Source, MetierCPCarte, MetierDebit);
			}
		}

		/// <summary>
		/// Builds the prepaid-card report from the card's value, validity and start dates
		/// (formatted as short dates), and its barcode. Mail is tried only when a sale is supplied,
		/// since the recipient and subject come from that sale. School mode is always passed as
		/// false, and the report is keyed by the card number.
		/// </summary>
		public bool TicketCartePrePayerPDF(ContexteMetier ContexteMetier, MetierCPCarte MetierCPCarte, bool isPostEmail, string EmailManuel, MetierDebit MetierDebit, string PrintName, bool ForcePhysique = false)
		{
			CustomReport CustomReport = new CustomReport(ContexteMetier, "TICKET_CARTE_PREPAYEE_DEFAUT");

			var opts = new CustomReportOptions();

			opts.Set("valeur", MetierCPCarte.GetCPCarteValeur());
			opts.Set("date_validite", string.Format("{0:d}", MetierCPCarte.GetCPCarteDateValidite()));
			opts.Set("date_depart", string.Format("{0:d}", MetierCPCarte.GetCPCarteDateDepart()));
			opts.Set("code_barre", MetierCPCarte.GetCodeCode());



			bool PostMailAvecSucces = false;

			// A null MetierDebit skips mail entirely, so the card ticket is printed to PrintName.
			if (isPostEmail && !ForcePhysique && MetierDebit != null)
			{
				MetierDebit Vte = MetierDebit;
				if (Vte.IsPostEMail || (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel)))
				{
					try
					{
						XRect Size = new XRect()
						{
							Height = 113,
							Width = 80
						};

						UMessage mail = new UMessage();
						mail.BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageCartePrePPDF;
						
                        mail.Subject = LoadPack.StringFormat("Votre ticket de carte pré-payée de {1} du {0:d}", Vte.MetierJourneeVente.GetEntVteDateVte(), Vte.MetierJourneeVente.GetNomMagasin());

						if (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel))
							mail.AddRecipient(EmailManuel);
						else
							mail.AddRecipient(Vte.MetierCarteClient.GetMembreMail1());

						mail.AddAttachment(UMessageAttachment.CreateFromFile(CustomReport.BuildAndRenderToPDF(ContexteMetier, null, opts, Size, true, false, "SPECIMEN", new string[] { MetierCPCarte.GetCPCarteNoCPCarte()?.ToString() }), mail.Subject, null, true), ext: ".pdf");
						mail.Send(ContexteMetier, "{{mag}}");
						PostMailAvecSucces = true;
					}
					catch (Exception e)
					{
						ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail carte pre-payée", e);
					}
				}
			}

			if (!PostMailAvecSucces)
			{
				// Fallback print, reached when mail was not attempted or threw.
				CustomReport.BuildAndRender(ContexteMetier, null, opts, null, false, "SPECIMEN", new string[] { MetierCPCarte.GetCPCarteNoCPCarte()?.ToString() }).Print(PrintName);
			}

			return PostMailAvecSucces;
		}

		/// <summary>
		/// Service ticket; unlike the other routers it forwards ForcePhysique itself, which is
		/// false in the mail branch.
		/// </summary>
		public virtual void TicketService(ContexteMetier Source, MetierTicketService MetierTicketService, string Email, MetierDebit MetierDebit, string[] Message, DateTime? Dateprevisionnel, int CptPrint, long? code = null, bool ForcePhysique = false)
		{
			if (!IsParametrage)
			{
				return;
			}
			if (!ForcePhysique && Source.UserParams.LocalComportement.OptionsTicketMail)
			{
				TicketServicePDF(Source, MetierTicketService, this.IsVirtuel || Source.UserParams.LocalComportement.OptionsTicketMail, Email, MetierDebit, Message, Dateprevisionnel, CptPrint, code, PrintName, ForcePhysique);
			}
			else
			{
				IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TicketService));
				Edit.Port = this.CreatePort();
				Edit.Print(Source, MetierTicketService, MetierDebit, Message, Dateprevisionnel, code);
			}

		}

		/// <summary>
		/// Does nothing and returns true when the sale has no line number. Otherwise it builds the
		/// service report from the message lines, service title and text, planned date, code and
		/// member details. The result is whether the ticket was emailed.
		/// </summary>
		public bool TicketServicePDF(ContexteMetier ContexteMetier, MetierTicketService MetierTicketService, bool isPostEmail, string EmailManuel, MetierDebit MetierDebit, string[] Message, DateTime? DatePrevisionnel, int CptPrint, long? code = null, string PrintName = "", bool ForcePhysique = false)
		{
			if (MetierDebit.GetLigVteNoLigVte() != null)
			{
				CustomReport CustomReport = new CustomReport(ContexteMetier, "TICKET_SERVICE_DEFAUT");

				var opts = new CustomReportOptions();

				opts.Set("message", Message);
				opts.Set("titre", MetierTicketService.InfoService.Titre);
				opts.Set("texte", MetierTicketService.InfoService.TextTicket);
				// A missing planned date becomes an empty string; a present one is formatted as a
				// short date.
				opts.Set("datepre", (DatePrevisionnel == null ? "" : string.Format("{0:d}", DatePrevisionnel.Value)));
				// A null code is sent to the report as 0.
				opts.Set("code", (code == null) ? 0 :  code.Value);

				_InfoMembreToCustomReportOptions(MetierDebit, ref opts);


				bool PostMailAvecSucces = false;
				// Mail is tried only on the first print (CptPrint == 1); with CptPrint 2, for
				// example, the ticket goes straight to the printer.
				if (isPostEmail && !ForcePhysique && CptPrint == 1)
				{
					MetierDebit Vte = MetierDebit;
					if (Vte.IsPostEMail || (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel)))
					{
						try
						{
							XRect Size = new XRect()
							{
								Height = 113,
								Width = 80
							};

							UMessage mail = new UMessage();
                            // Texte du bodymail
							mail.BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageTicketServicePDF;

							// The subject inserts the service title in upper case between
							// brackets, after the sale date and store name arguments.
							mail.Subject = LoadPack.StringFormat("Votre ticket de [{2}] de {1} du {0:d}", Vte.MetierJourneeVente.GetEntVteDateVte(), Vte.MetierJourneeVente.GetNomMagasin(), MetierTicketService.InfoService.Titre.ToUpper());

							if (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel))
								mail.AddRecipient(EmailManuel);
							else
								mail.AddRecipient(Vte.MetierCarteClient.GetMembreMail1());

							mail.AddAttachment(UMessageAttachment.CreateFromFile(CustomReport.BuildAndRenderToPDF(ContexteMetier, null, opts, Size, true, false, "SPECIMEN", new string[] { Vte.GetLigVteNoLigVte().Value.ToString() }),  mail.Subject, null, true), ext:".pdf");
							mail.Send(ContexteMetier, "{{mag}}");
							PostMailAvecSucces = true;
						}
						catch (Exception e)
						{
							ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket de service", e);
						}
					}
				}

				if (!PostMailAvecSucces)
				{
					// The report is keyed by the sale line number, which was checked for null at
					// the top of the method.
					CustomReport.BuildAndRender(ContexteMetier, null, opts, null, false, "SPECIMEN", new string[] { MetierDebit.GetLigVteNoLigVte().Value.ToString() }).Print(PrintName);
				}
				return PostMailAvecSucces;
			}
			return true;
		}
		
		/// <summary>
		/// Adds member details for card sales only. When the card has at least one code, the first
		/// one is formatted as a barcode under code_client; a card with no codes leaves that key
		/// unset.
		/// </summary>
		private void _InfoMembreToCustomReportOptions(MetierDebit Vte, ref CustomReportOptions Opts)
		{
			if (Vte.IsCarte())
			{
				_InfoMembre2ToCustomReportOptions(Vte.MetierCarteClient, ref Opts);
				if (Vte.MetierCarteClient.GetCodes().Count > 0)
				{
					Opts.Set("code_client", FormatString.FormatageCodeBarre(Vte.MetierCarteClient.GetCodes()[0].Code));
				}
			}
		}

		/// <summary>
		/// Sets ident, nom and prenom only when the card belongs to a member; otherwise the options
		/// are left unchanged.
		/// </summary>
		private void _InfoMembre2ToCustomReportOptions(MetierCarteClient Membre, ref CustomReportOptions Opts)
		{
			if (Membre.IsMembre())
			{
				Opts.Set("ident", Membre.GetMembreIdent());
				Opts.Set("nom", Membre.GetMembreNom());
				Opts.Set("prenom", Membre.GetMembrePrenom());
			}
		}


		public virtual void PrintBandeCaisse(ContexteMetier Source, MetierDebit MetierDebit)
		{
			if (!IsParametrage)
			{
				return;
			}
			// Same reflection dispatch as the receipt, using the BandCaisse entry of the assembly
			// table.
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].BandCaisse));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, MetierDebit);
		}

		public virtual void PrintCheque(ContexteMetier Source, OptionCheque OptionCheque)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Cheque));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, OptionCheque);
		}

		/// <summary>
		/// Passes the Z report filters (date range, stores, register range and the banking, voucher
		/// and remittance flags) unchanged to the configured Z edit class.
		/// </summary>
		public virtual void PrintZ(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, bool TouteCaisse, int CaisseDeb, int CaisseFin, bool RemiseBanque,bool Bons, bool RemiseEs, bool CumuleZ = false)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Z));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, DateDeb, DateFin, ListMags, TouteCaisse, CaisseDeb, CaisseFin, RemiseBanque, Bons, RemiseEs, CumuleZ);
		}

		public void OpenTiroir(ContexteMetier Source)
		{
			if (!IsParametrage)
			{
				return;
			}
			// The drawer opening is counted before the open command is sent, so it is recorded
			// even if the device call fails.
			MetierJourneeVente.CptOpenTiroir(Source);

			OpenTiroirCode(Source);
		}

		/// <summary>
		/// Re-checks IsParametrage because derived ports can call this protected method directly,
		/// without going through OpenTiroir. The edit class is called with a null payload.
		/// </summary>
		protected virtual void OpenTiroirCode(ContexteMetier Source)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Tiroir));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, null);
		}


		/// <summary>
		/// Wraps the single string in a one-element list and delegates to the list overload.
		/// </summary>
		public void PrintLogBand(ContexteMetier Source, string ListLog)
		{
			List<string> l = new List<string>();
			l.Add(ListLog);
			PrintLogBand(Source, l);
		}

		public virtual void PrintLogBand(ContexteMetier Source, List<string> ListLog)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].LogBand));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, ListLog);
		}

		/// <summary>
		/// Voucher print; uses the same mail-or-device choice as the other tickets, with the Bon
		/// edit class for physical output.
		/// </summary>
		public virtual void PrintBon(ContexteMetier Source, MetierBon Bon, string no_magasin, string Email, MetierDebit MetierDebit = null, bool ForcePhysique = false)
		{
			if (!IsParametrage)
			{
				return;
			}
			if (!ForcePhysique && Source.UserParams.LocalComportement.OptionsTicketMail)
			{
				PrintBonPDF(Source, Bon, no_magasin, this.IsVirtuel || Source.UserParams.LocalComportement.OptionsTicketMail, Email, MetierDebit, PrintName, ForcePhysique);
			}
			else
			{
				IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].Bon));
				Edit.Port = this.CreatePort();
				Edit.Print(Source, Bon, no_magasin);
			}
		}

		/// <summary>
		/// Returns true without doing anything when the voucher has no number. Otherwise, under the
		/// shared lock, it builds the voucher report from the settings for the voucher type, tries
		/// mail, falls back to printing, and counts the print for thermal supports. The result is
		/// whether the voucher was emailed.
		/// </summary>
		public bool PrintBonPDF(ContexteMetier ContexteMetier, MetierBon Bon, string no_magasin, bool isPostEmail, string EmailManuel, MetierDebit MetierDebit = null, string PrintName = "", bool ForcePhysique = false)
		{
			if (Bon.GetBonNoBon() == null)
			{
				return true;
			}
			lock (TOptionPort.LockObject) {
				TemplateObjet.ParamsControl.TypeParametre.OptionsBon Params = ContexteMetier.UserParams.LocalComportement.OptionVente.SelectParamBon(Bon.GetBonTypeBon());

				var opts = new CustomReportOptions();
				var CustomReport = new CustomReport(ContexteMetier, "BON_CAISSE_DEFAUT");

				string titre = "";
				// A blank configured title (after trimming) falls back to the description of the
				// voucher type enum.
				if (Params.Titre.Trim() == "")
				{
					titre = EnumDescription.ReturnDescription(Bon.GetBonTypeBon());
				}
				else
				{
					titre = Params.Titre.Trim();
				}

				string textedebut = Params.TextDebutTicket;
				string textefin = Params.TextFinTicket;
				// Bit value 2 of the voucher flag swaps the title and both texts for the user
				// parameters whose names contain "fin"; for example flag 3 gives 3 & 2 = 2, so the
				// alternative texts are used, while flag 1 keeps the type settings.
				if ((Bon.GetBonFlag() & 2) != 0)
				{
					titre = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTitrefin").Trim();
					textedebut = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTextdebutfin").Trim();
					textefin = ContexteMetier.UserParams.GetString("ParamsBonscadeauxTextFinfin").Trim();
				}

				opts.Set("titre", titre);
				opts.Set("textedebut", textedebut);
				opts.Set("textefin", textefin);

				bool PostMailAvecSucces = false;
				if (isPostEmail && ForcePhysique == false && MetierDebit != null)
				{
					MetierDebit Vte = MetierDebit;
					if (Vte.IsPostEMail || (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel)))
					{
						try
						{
							XRect Size = new XRect()
							{
								Height = 113,
								Width = 80
							};

							UMessage mail = new UMessage();

							mail.BigBody = ContexteMetier.UserParams.LocalComportement.OptionVente.ParamsMessageBonPDF;
							// The subject embeds the final title, so vouchers with flag bit 2 set
							// are mailed under the alternative title.
							mail.Subject = LoadPack.StringFormat("Votre [{2}] de {1} du {0:d}", Vte.MetierJourneeVente.GetEntVteDateVte(), Vte.MetierJourneeVente.GetNomMagasin(), titre);

							if (EmailManuel != "" && TemplateObjet.API.FormatString.IsMail(EmailManuel))
								mail.AddRecipient(EmailManuel);
							else
								mail.AddRecipient(Vte.MetierCarteClient.GetMembreMail1());

							mail.AddAttachment(UMessageAttachment.CreateFromFile(CustomReport.BuildAndRenderToPDF(ContexteMetier, null, opts, Size, true, false, "SPECIMEN", new string[] { Bon.GetBonNoBon().ToString() }), mail.Subject, null, true), ext:".pdf");
							mail.Send(ContexteMetier, "{{mag}}");
							PostMailAvecSucces = true;

						}
						catch (Exception e)
						{
							ContexteMetier.Logs.Warning("Erreur d'envoie d'e-mail ticket de bon", e);
						}
					}
				}

				if (!PostMailAvecSucces)
				{
					CustomReport.BuildAndRender(ContexteMetier, null, opts, null, false, "SPECIMEN", new string[] { Bon.GetBonNoBon().ToString() }).Print(PrintName);
				}

				// The print is counted whenever the voucher type's support is thermal, whether the
				// voucher was emailed or printed.
				if (Params.Support == TemplateObjet.ParamsControl.TypeParametre.OptionsBon.TSupport.Thermique)
				{
					Bon.CompteImpression(ContexteMetier);
				}

				return PostMailAvecSucces;
			}
		}

		public virtual void PrintBonCD(ContexteMetier Source, MetierDebit.ModReg ModReg)
		{
			if (!IsParametrage)
			{
				return;
			}
			// Dispatches the payment-mode voucher to the BonCD edit class.
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].BonCD));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, ModReg);
		}

		public virtual void PrintSaisieBarre(ContexteMetier Source, OptionSaisieBarre Params)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EditSaisieBarre));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, Params);
		}

		public virtual void PrintEtiquetteBon(ContexteMetier Source, OptionBons OptionsBons)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EtiquetteBons));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, OptionsBons);
		}

		public virtual void PrintEtiquetteClient(ContexteMetier Source, OptionClients OptionClients)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EtiquetteClient));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, OptionClients);
		}

		public virtual void PrintEtiquetteCarteInterne(ContexteMetier Source, string No_CP_Carte)
		{
			if (!IsParametrage)
			{
				return;
			}
			// The internal card number is passed to the label edit class as the string it was
			// given.
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EtiquetteCarteInterne));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, No_CP_Carte);
		}

		/// <summary>
		/// Forwards the sales-listing filters (dates, stores, registers, label flag, hour range and
		/// code range) unchanged to the configured edit class.
		/// </summary>
		public virtual void EditionDesVente(ContexteMetier Source, DateTime DateDeb, DateTime DateFin, List<string> ListMags, bool TouteCaisse, int CaisseDeb, int CaisseFin, bool EditLibelle, bool FiltreH, DateTime HeureDeb, DateTime HeureFin, bool FiltreD, long CodeDeb, long CodeFin)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].EditionDesVente));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, DateDeb, DateFin, ListMags, TouteCaisse, CaisseDeb, CaisseFin, EditLibelle, FiltreH, HeureDeb, HeureFin, FiltreD, CodeDeb, CodeFin);
		}
        
		public virtual void MessageDefectueur(ContexteMetier Source,string Message, string Code)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].MessageDefectueux));
			Edit.Port = this.CreatePort();
			Edit.Print(Source, Message, Code);
		}

		/// <summary>
		/// Sends a test ticket through the configured TestImpressionTicket edit class with no
		/// payload besides the context.
		/// </summary>
		public virtual void TestImpressionTicket(ContexteMetier Source)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TestImpressionTicket));
			Edit.Port = this.CreatePort();
			Edit.Print(Source);
		}

		public virtual void TestImpressionEltron(ContexteMetier Source)
		{
			if (!IsParametrage)
			{
				return;
			}
			IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].TestImpressionEltron));
			Edit.Port = this.CreatePort();
			Edit.Print(Source);
        }

        public virtual void ImpressionTransfert(ContexteMetier Source, OptionSaisieBarre OptionSaisieBarre)
        {
            if (!IsParametrage)
            {
                return;
            }
            IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].ImpressionTransfert));
            Edit.Port = this.CreatePort();
            Edit.Print(Source, OptionSaisieBarre);
        }

        /// <summary>
        /// Throws in the base class; every device dispatch reads this property, so a derived port
        /// must override it to choose its row in the assembly table.
        /// </summary>
        public virtual TypePortParam TypePortParam
		{
			get
			{
				throw new Exception(LoadPack.Translate("Vous devez implémenter TypePortParam"));
			}
		}
		#endregion

		/// <summary>
		/// Prints reservation-type documents. When the ImpreReservationTicket user parameter is on,
		/// a configured edit class prints them on the port and null is returned. Otherwise one
		/// CustomReport per order type is built and rendered into a single merged formatter, which
		/// is returned. The opening guard returns null only when the port is not configured and the
		/// ticket option is on; with the option off, the reports are built even on an unconfigured
		/// port.
		/// </summary>
		public virtual CustomReportFormater ImpressionReservation(ContexteMetier ContexteMetier, Dictionary<MetierCdeClient.TypeCdeClient, List<string>> nosByType)
		{
            if (!IsParametrage && ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
            {
                return null;
            }
			// The merged formatter carries the "BROUILLON" argument, with its flag set from
			// isolated mode or register school mode.
			var Merge = new CustomReportFormater(ContexteMetier.IsolatedMode || ContexteMetier.ModeEcoleCaisse, "BROUILLON");
			if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
			{
				IEditPort Edit = (IEditPort)System.Activator.CreateInstance(Type.GetType(ParamPort.OptionPort.Assembly[(int)TypePortParam].ImpressionReservation));
				Edit.Port = this.CreatePort();
				Edit.Print(ContexteMetier, nosByType);
			}
			else
			{
				// Each order type maps to its own report template with that type's list of
				// numbers; a type not handled by the switch leaves StyName null and is skipped.
				foreach(var kvpNosByType in nosByType)
				{
					string StyName = null;
					switch (kvpNosByType.Key)
					{
						case MetierCdeClient.TypeCdeClient.Devis:
							StyName = "BON_DEVIS_CLIENT";
							break;
						case MetierCdeClient.TypeCdeClient.Internet:
							StyName = "INTERNET_CDE_BONCDE";
							break;
						case MetierCdeClient.TypeCdeClient.Preparatoire:
							StyName = "BON_COMMANDE_CLIENT";
							break;
						case MetierCdeClient.TypeCdeClient.Reservation:
							StyName = "BON_RESERVATION_CLIENT";
							break;
					}

					if(StyName != null)
					{
						var cr = new CustomReport(ContexteMetier, StyName);
						// Builds the report for every number of this type in one call, then
						// renders it into the shared merged formatter.
						cr.Build(ContexteMetier, null, null, kvpNosByType.Value.ToArray());
						cr.RenderInto(ContexteMetier, Merge);
					}
				}
			}
            // The ticket branch has already printed, so null is returned instead of the empty
            // merge.
            if (ContexteMetier.UserParams.GetBool("ImpreReservationTicket"))
            {
                return null;
            }
			return Merge;
		}
    }
}
