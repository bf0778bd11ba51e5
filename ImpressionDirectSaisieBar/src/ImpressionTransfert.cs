/*
 * Prints stock-movement tickets (transfers, remainders and preparations) on a receipt printer for
 * the movement headers chosen in the options. _Print checks and opens the port. A first query
 * finds remainders linked to the selected transfers. A detail query, ordered by Tri_Choisi, is
 * then streamed row by row. Each row's printable quantity is computed, a new ticket with header,
 * route and barcode starts whenever the movement number changes, and editeEnteteModele prints
 * model and criteria headings using the _last_* fields to skip repeats. The port is closed in a
 * finally block whatever happens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Port;
using Port.Params;
using RepGestionBase;
using RepGestionSQL;
using ParamIDirect;
using piu_GestionStock.Metier.Mouvement;
using RepClient;
using logger;
using TemplateObjet.API;
using RepCommon;
using LoadResources;

namespace ImpressionDirect.SaisieBar
{
	/// <summary>
	/// Summary description for Impression Transfert.
	/// </summary>
public class ImpressionTransfert : CodePos, IEditPort
{
		/// <summary>
		/// Holds text columns 0 to 9 and 26 of one detail row; a new instance is filled for every
		/// row and passed to editeEnteteModele.
		/// </summary>
		private class InfoModele
		{
			public string _libmodele, _libniv1, _libniv2, _libniv3,
						  _libniv4,	_libtaille, _code_modele, _libcrit,
						  _marque, _code_rfs, _Code;
		}

		/// <summary>
		/// Set at the start of _Print and read by editeEnteteModele for the display options, so a
		/// heading can only be printed after _Print has stored it.
		/// </summary>
		private OptionSaisieBarre _Params;
		
		// Differentiale les def de ticket
		private long _last_noMvtMagasin;
		/// <summary>
		/// Width of the total column. If PoliceA were 42, the label would take 42 - 8 - 1 = 33
		/// columns, then a space, then 8 for the number.
		/// </summary>
		private int TailleMontant = 8;
		/// <summary>
		/// Last model code and criteria lines printed; both are cleared when a new movement starts,
		/// so the first line of each ticket always gets its headings.
		/// </summary>
		private string _last_codeModele = "";
		private string [] _last_libcrit = new string[2] { "", "" };
		
		public ImpressionTransfert()
		{}
		
		public void Print(ContexteMetier ContexteMetier, params object[] donnees)
		{
			// donnees[0] must be an OptionSaisieBarre: an empty array throws
			// IndexOutOfRangeException and another type throws InvalidCastException.
			_Print(ContexteMetier, (OptionSaisieBarre)donnees[0]);
		}

		public void _Print(ContexteMetier ContexteMetier, OptionSaisieBarre param)
		{
			_Params = param;

			// Checked before Open, so a failure here leaves nothing to close.
			if(!IsPort())
				throw new UEG_Exception(150994989,LoadResources.LoadPack.Translate(": Erreur de paramétrage sur le port ou le port n'est pas disponible"));

			Open();
			try
			{
				List<Int64> listmvt = new List<Int64>();
				StringBuilder querie = new StringBuilder();
				
				// For each selected header that is a transfer, lists the remainder movements
				// sharing its code_ent and collection; these numbers feed the COUNT subquery of
				// the detail WHERE clause.
				querie.AppendFormat(@"SELECT mm2.no_mvtmagasin FROM mvtmagasin AS mm1 LEFT JOIN mvtmagasin AS mm2 ON(mm1.code_ent = mm2.code_ent AND mm1.no_collection = mm2.no_collection and mm2.typeent = {2}) WHERE mm1.no_mvtmagasin IN({0}) AND mm1.typeent = {3}",
					RepCommon.StringSQL.GenerationIN(param.No_Entetes), (int)TypeEnt.PrepaBon, (int)TypeEnt.Reliquat, (int)TypeEnt.Transfert);

				ContexteMetier.SQLReader(querie.ToString(),
					delegate(SQLReaderResult data)
					{
						listmvt.Add(data.DataReader.GetInt64(0));
					});

				// Keeps the IN list built from listmvt from being empty, since SQL rejects IN()
				// with no values.
				if(listmvt.Count == 0)
					listmvt.Add(0);

				querie = new StringBuilder();
				// The reader fetches by position, so column order matters: 12 qt_cde, 13 qt_mvt,
				// 27 qt_a, 14 typeent, 15 no_mvtmagasin, 19 to 21 store m, 22 to 24 linked store
				// ml, 26 the highest type-0 code for the article's criterion and size.
				querie.Append(@"SELECT mo.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, mo.code_modele, c.libelle, ma.nom, sf.code_rfs, m.code_magasin, ml.code_magasin, d.qt_cde, d.qt_mvt, mm.typeent, mm.no_mvtmagasin, mm.code_ent, co.libelle, mm.datevaleur, m.nom, m.ville, m.t_nomsociete, ml.nom, ml.ville, ml.t_nomsociete, em.libelle, (SELECT MAX(code) FROM code AS cd LEFT JOIN critcode AS cc  ON (cd.no_code = cc.no_code) WHERE  cd.type = 0 AND cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille), d.qt_a ");
				querie.Append(" FROM mvtdet AS d ");
				querie.Append(" LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) ");
				querie.Append(" LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
				querie.Append(" LEFT JOIN mvtent AS em ON(em.no_mvtent = mm.no_mvtent) ");
				querie.Append(" LEFT JOIN critmod AS c ON(c.no_critmod = l.no_critmod) ");	
				querie.Append(" LEFT JOIN niveau1 AS n1 ON (c.no_niveau1 = n1.no_niveau1) ");
				querie.Append(" LEFT JOIN niveau2 AS n2 ON (c.no_niveau2 = n2.no_niveau2) ");
				querie.Append(" LEFT JOIN niveau3 AS n3 ON (c.no_niveau3 = n3.no_niveau3) ");
				querie.Append(" LEFT JOIN niveau4 AS n4 ON (c.no_niveau4 = n4.no_niveau4) ");
				querie.Append(" LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele) ");
				querie.Append(" LEFT JOIN marque AS ma ON (ma.no_marque = mo.no_marque) ");
				querie.Append(" LEFT JOIN sous_famille AS sf ON (sf.no_sous_famille = mo.no_sous_famille) ");
				querie.Append(" LEFT JOIN article AS a ON (a.no_article = d.no_article) ");
				querie.Append(" LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille) ");
				querie.Append(" LEFT JOIN magasin AS m ON (m.no_magasin = mm.no_magasin) ");
				querie.Append(" LEFT JOIN magasin AS ml ON (ml.no_magasin = mm.no_magasinlien) ");	
				querie.Append(" LEFT JOIN collection AS co ON (co.no_collection = mm.no_collection) ");
				// Preparations and remainders are always kept. A transfer is kept only when the
				// first query found no remainder. Rows are then ordered by Tri_Choisi, with
				// no_mvtmagasin first.
				querie.AppendFormat(" WHERE (mm.no_mvtmagasin IN({0}) AND (mm.typeent = {1} OR mm.typeent = {2} OR (mm.typeent = {3} and (SELECT COUNT(*) FROM mvtmagasin WHERE no_mvtmagasin IN({4}) AND typeent = {2}) = 0)))",
					RepCommon.StringSQL.GenerationIN(param.No_Entetes), (int)TypeEnt.PrepaBon, (int)TypeEnt.Reliquat, (int)TypeEnt.Transfert, RepCommon.StringSQL.GenerationIN(listmvt));
				querie.Append(Tri_Choisi(_Params));

				int totalqte = 0;
				// The connection is tuned for this read and restored in the finally block even if
				// reading or printing throws.
				ContexteMetier.SQLReader(
					delegate(SQLDirectReader raw)
					{
						((TemplateObjet.ISqlConnectionsPoolPrimaire)ContexteMetier.Pool).SetOptimisation(raw.SQLConnection,
							17,
							10,
							10);

						SQLDirectReader reader = new SQLDirectReader(raw.SQLConnection, querie.ToString());
						reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
						delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
						{
							// Printer initialisation is sent once for the whole result, before the
							// first row.
							Command(InitPrint);
							CommandCodePage();
							Command(SelectTicket);
							Command(FontBNormal);
							Command(SautLigne);
							while(SqlDataResult.DataReader.Read())
							{
								// Test de perte de connexion  & barre état logiciel
								((TemplateObjet.ProgressTraitment)Reader).CancelCheck();

								InfoModele info = new InfoModele();
							
								info._libmodele	= SqlDataResult.DataReader.GetString(0);
								info._libniv1	= SqlDataResult.DataReader.GetString(1);
								info._libniv2	= SqlDataResult.DataReader.GetString(2);
								info._libniv3	= SqlDataResult.DataReader.GetString(3);
								info._libniv4	= SqlDataResult.DataReader.GetString(4);
								info._libtaille =SqlDataResult.DataReader.GetString(5).ToUpper();
								info._code_modele = SqlDataResult.DataReader.GetString(6);
							
								info._libcrit	= SqlDataResult.DataReader.GetString(7);
								info._marque	= SqlDataResult.DataReader.GetString(8);
								info._code_rfs	= SqlDataResult.DataReader.GetString(9);

								info._Code	= SqlDataResult.DataReader.GetString(26).Trim();

								int noMagasin = SqlDataResult.DataReader.GetInt32(10);
								int noMagasinLien = SqlDataResult.DataReader.GetInt32(11);

								// Typeent from column 14 is read as TypeRealMvt; a value matching
								// none of the three cases leaves qte at 0, so the row is skipped.
								MetierMvt.TypeRealMvt real_type_mvt = (MetierMvt.TypeRealMvt)SqlDataResult.DataReader.GetInt32(14);

								int qtecde = SqlDataResult.DataReader.GetInt32(12);
								int qteMvt = SqlDataResult.DataReader.GetInt32(13);
								int qtenonatt= SqlDataResult.DataReader.GetInt32(27);

								int qte = 0;

								// Worked examples for a transfer, with qtecde from column 12,
								// qtenonatt 2 and qteMvt 5. If qtecde is 10, then 10 - 2 = 8,
								// which is not below 5, so 8 is printed. If qteMvt is 9 instead, 9
								// is printed.
								switch(real_type_mvt)
								{
									case MetierMvt.TypeRealMvt.transfert:
									{
										if(Math.Abs(qtecde) >= Math.Abs(qtenonatt))
											qte = qtecde - qtenonatt;

										if(Math.Abs(qte) < Math.Abs(qteMvt))
											qte = qteMvt;
									}break;
									// For a remainder the moved quantity is taken off what is left of
									// the order. With 10, 2 and 3: (10 - 2) - 3 = 5. If what is left is
									// smaller than the moved quantity, the line prints nothing.
									// If |qtecde| < |qtenonatt|, qte stays 0 before that test.
									case MetierMvt.TypeRealMvt.reliquat:
									{
										if(Math.Abs(qtecde) >= Math.Abs(qtenonatt))
											qte = qtecde - qtenonatt;
										
										if(Math.Abs(qte) >= Math.Abs(qteMvt))
											qte = qte - qteMvt;
										else
											qte = 0;

									}break;
									case MetierMvt.TypeRealMvt.preparation:
									{
										// A preparation prints the ordered quantity unchanged.
										qte = qtecde;
									}break;
								}

								// Negative results become 0, and zero lines print nothing, not
								// even a ticket header, so a movement whose lines all come to 0
								// gets no ticket.
								if(qte < 0) qte = 0;
								
								if(qte != 0)
								{
									Int64 no_mvtmagasin = SqlDataResult.DataReader.GetInt64(15);

									// Rows are sorted by no_mvtmagasin first, so a change here
									// marks a new ticket; since _last_noMvtMagasin starts at 0,
									// any nonzero number opens the first ticket.
									if(no_mvtmagasin != _last_noMvtMagasin)
									{
										// totalqte is still 0 before the first ticket, so this
										// closing total and cut run only between tickets; the last
										// ticket is closed after the loop.
										if(totalqte != 0)
										{
											Command(SautLigne);
											Command(FontANormal);
											WriteLn("".PadLeft(ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA, '-'));
											WriteLn(string.Format("{0} {1}",
												FormatString.PadRight(LoadResources.LoadPack.Translate("Quantité totale"), ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA - TailleMontant -1),
												FormatString.PadLeft(totalqte.ToString(), TailleMontant)));
											
											Command(FontBNormal);
											Command(SautLigne);
											CutTicket();
											Command(SautLigne);
										}

										totalqte = 0;
										_last_codeModele = "";
										_last_noMvtMagasin = no_mvtmagasin;
										_last_libcrit = new string[2]{"", ""};

										Int64 no = SqlDataResult.DataReader.GetInt64(16);
										// Column 17 is the collection label, printed after the
										// formatted code_ent.
										string code = SqlDataResult.DataReader.GetString(17);
										DateTime date = SqlDataResult.DataReader.GetDateTime(18);

										Command(FontAGras);
										Command(Centrer);
										
										switch(real_type_mvt)
										{
											case MetierMvt.TypeRealMvt.transfert:
											{
												WriteLn(LoadResources.LoadPack.Translate("Transferts de marchandises").ToUpper());
											}break;
											case MetierMvt.TypeRealMvt.reliquat:
											{
												WriteLn(LoadResources.LoadPack.Translate("Reliquat de transferts").ToUpper());
											}break;
											case MetierMvt.TypeRealMvt.preparation:
											{
												WriteLn(LoadResources.LoadPack.Translate("Préparations de transferts").ToUpper());
											}break;
										}

										Command(InitPrint);
										Command(FontANormal);
										
										_WriteLigneA(string.Format("Code : {0} {1}",
											ProcedureFormatage.PCode(null, null, no),
											code));
										
										_WriteLigneA(string.Format("Date : {0:d}", date));

										string msg = "";

										// For a remainder the route is reversed: the linked store
										// ml (columns 22 to 24) is printed as origin and store m
										// (19 to 21) as destination.
										if(real_type_mvt == MetierMvt.TypeRealMvt.reliquat)
										{
											msg = string.Format("De {0} vers {1}",
												ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasinLien, SqlDataResult.DataReader.GetString(22), SqlDataResult.DataReader.GetString(23), SqlDataResult.DataReader.GetString(24)),
												ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasin, SqlDataResult.DataReader.GetString(19), SqlDataResult.DataReader.GetString(20), SqlDataResult.DataReader.GetString(21)));
										}
										else
										{
											msg = string.Format("De {0} vers {1}",
												ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasin, SqlDataResult.DataReader.GetString(19), SqlDataResult.DataReader.GetString(20), SqlDataResult.DataReader.GetString(21)),
												ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasinLien, SqlDataResult.DataReader.GetString(22), SqlDataResult.DataReader.GetString(23), SqlDataResult.DataReader.GetString(24)));
										}

										// When the one-line route is wider than a PoliceA line, it
										// is split into a De line and a vers line with the same
										// direction rule.
										if(msg.Length <= ParamIDirect.OptionIDirect.InformationEpson.LargeurTicket.PoliceA)
										{
											_WriteLigneA(msg);
										}
										else
										{
											if(real_type_mvt == MetierMvt.TypeRealMvt.reliquat)
												{
													_WriteLigneA(string.Format("De {0}",
														ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasinLien, SqlDataResult.DataReader.GetString(22), SqlDataResult.DataReader.GetString(23), SqlDataResult.DataReader.GetString(24))));

													_WriteLigneA(string.Format("vers {0}",
														ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasin, SqlDataResult.DataReader.GetString(19), SqlDataResult.DataReader.GetString(20), SqlDataResult.DataReader.GetString(21))));
												}
												else
												{
													_WriteLigneA(string.Format("De {0}",
														ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasin, SqlDataResult.DataReader.GetString(19), SqlDataResult.DataReader.GetString(20), SqlDataResult.DataReader.GetString(21))));

													_WriteLigneA(string.Format("vers {0}",
														ProcedureFormatage.PMagasin(Parametre.CurrentUser.Params, null, noMagasinLien, SqlDataResult.DataReader.GetString(22), SqlDataResult.DataReader.GetString(23), SqlDataResult.DataReader.GetString(24))));
												}
										}

										// Column 25 is the mvtent label, printed only when not
										// empty.
										string col = SqlDataResult.DataReader.GetString(25);

										if(col != "")
											_WriteLigneA(col);

										Command(FontBNormal);
										_WriteLigneB(string.Format("Edite le : {0:F}", DateTime.Now));

										// The text from RetourCode is printed readable in every
										// case; the barcode is sent only when the printer supports
										// it, trimmed and left-padded with zeros to 13 characters,
										// so 1234 becomes 0000000001234.
										string codebarre = ProcedureFormatage.RetourCode(no_mvtmagasin);

										Command(Centrer);
								
										if(OptionIDirect.InformationEpson.SupportCodeBarre)
										{
											Command(Centrer);
											Command(CodeBarres, codebarre.Trim().PadLeft(13,'0'), FinChaine);
										}
									
										Command(SautLigne);

										WriteLn(codebarre);
										Command(InitPrint);
										Command(FontBNormal);
										Command(SautLigne);
									}

									// Headings come before each quantity line; editeEnteteModele
									// prints only those that differ from the previous line.
									editeEnteteModele(info);

									// Trimmed code followed by the size label right-aligned in 10
									// columns; _WriteLigneLeft then right-aligns this text and
									// puts the quantity in the last 10 columns.
									string valcolonnes = string.Format("{0} {1}",
										info._Code,
										info._libtaille.PadLeft(10));

								
									_WriteLigneLeft(valcolonnes, qte.ToString());
									totalqte += qte;
								}
							}

							// Unlike the footer printed at each change of movement, this one adds
							// the signature lines, so only the last ticket of the run carries
							// them.
							if(totalqte != 0)
							{
								Command(SautLigne);
								Command(FontANormal);
								WriteLn("".PadLeft(OptionIDirect.InformationEpson.LargeurTicket.PoliceA, '-'));
								WriteLn(string.Format("{0} {1}",
									FormatString.PadRight(LoadResources.LoadPack.Translate("Quantité totale"), OptionIDirect.InformationEpson.LargeurTicket.PoliceA-TailleMontant -1),
									FormatString.PadLeft(totalqte.ToString(), TailleMontant)));

									
								WriteLn(LoadResources.LoadPack.Translate("Préparé par :").PadRight(OptionIDirect.InformationEpson.LargeurTicket.PoliceA, '.'));
								WriteLn(LoadResources.LoadPack.Translate("Reçu par :").PadRight(OptionIDirect.InformationEpson.LargeurTicket.PoliceA, '.'));

								Command(FontBNormal);
							}
						});

						try
						{
							((TemplateObjet.ProgressTraitment)reader).Execute(ContexteMetier.ProgressTraitment);
						}
						finally
						{
							((TemplateObjet.ISqlConnectionsPoolPrimaire)ContexteMetier.Pool).RestaureOptimisation(raw.SQLConnection);
						}
					});

				// Closing text from FinTicket and a final cut follow all tickets, even when no
				// line was printed.
				Command(SautLigne);
				ImpressionDirect.Ticket.TicketEpson.FinTicket(ContexteMetier, this);
				CutTicket();

			}
			finally
			{
				// Runs even when a query, the cancel check or an unsupported display option
				// throws.
				Close();
			}
		}

		/// <summary>
		/// Left-aligns the text in PoliceB - 10 columns and right-aligns the number in 10; with
		/// PoliceB 42 the text gets 32. Longer text is not shortened, so the line grows.
		/// </summary>
		private	void _WriteLigne(string Donnee, string Number)
		{			
			base.WriteLn(Donnee.PadRight(OptionIDirect.InformationEpson.LargeurTicket.PoliceB-10,' ')+Number.PadLeft(10,' '));
		}

		/// <summary>
		/// Same widths as _WriteLigne, but the text is right-aligned against the number.
		/// </summary>
		private	void _WriteLigneLeft(string Donnee, string Number)
		{			
			base.WriteLn(Donnee.PadLeft(OptionIDirect.InformationEpson.LargeurTicket.PoliceB-10,' ')+Number.PadLeft(10,' '));
		}

		/// <summary>
		/// Pads to the full PoliceA width; longer text is written as is.
		/// </summary>
		private void _WriteLigneA(string Donnee)
		{
			base.WriteLn(Donnee.PadRight(OptionIDirect.InformationEpson.LargeurTicket.PoliceA,' '));
		}

		private void _WriteLigneB(string Donnee)
		{
			base.WriteLn(Donnee.PadRight(OptionIDirect.InformationEpson.LargeurTicket.PoliceB,' '));
		}

		private void editeEnteteModele(InfoModele InfoModele)
		{
			// A new model code prints the code and label (each only if its option is set) and
			// clears _last_libcrit so the criteria print again under it.
			if(InfoModele._code_modele != _last_codeModele)
			{
				if(_Params.OptionsEdition.AfficherCodeModele == true)
				{
					WriteLn(InfoModele._code_modele.ToUpper());
				}
				
				if(InfoModele._libmodele != string.Empty && _Params.OptionsEdition.AfficherLibelleModele == true)
				{
					WriteLn("  " + InfoModele._libmodele.Style());
				}

				_last_libcrit = new string[2]{"", ""};

				_last_codeModele = InfoModele._code_modele;
			}

			// The four level labels, styled, combined into one line.
			string libnivbrut = FormatString.SansChaineVide(InfoModele._libniv1.Style(), InfoModele._libniv2.Style(), InfoModele._libniv3.Style(), InfoModele._libniv4.Style());
			
			string[] critbrut = new string[2]{"", ""};

			// crit_niv_libcrit fills both slots; libcrit_niv uses the criterion label, or else the
			// levels in slot 1; rien prints no criteria.
			switch(_Params.OptionsEdition.AffichageCriteres)
			{
				case ModesAffichageCritere.crit_niv_libcrit:
				{
					if(InfoModele._libcrit != string.Empty)
						critbrut[0] = "  " + InfoModele._libcrit.Style();

					if(libnivbrut != string.Empty)
						critbrut[1] = "  " + libnivbrut;

				}break;
				case ModesAffichageCritere.libcrit:
				{
					if(InfoModele._libcrit != string.Empty)
						critbrut[0] = "  " + InfoModele._libcrit.Style();
				}break;
				case ModesAffichageCritere.niv:
				{
					if(libnivbrut != string.Empty)
						critbrut[0] = "  " + libnivbrut;
					
				}break;
				case ModesAffichageCritere.libcrit_niv:
				{
					if(InfoModele._libcrit != string.Empty)
					{
						critbrut[0] = "  " + InfoModele._libcrit.Style();
					}
					else if(libnivbrut != string.Empty)
					{
						critbrut[1] = "  " + libnivbrut;
					}
				}break;
				case ModesAffichageCritere.rien:
				{
					
				}break;
				default:
				{
					// Any other mode stops printing mid-ticket; the port is still closed by
					// _Print.
					throw new NotSupportedException(LoadResources.LoadPack.StringFormat("L'impression des codes barres ne gère pas l'option «{0}»", _Params.OptionsEdition.AffichageCriteres));
				}
			}

			// Criteria print only when either slot changed; each non-empty slot gets two more
			// spaces, so its line starts with four.
			if(critbrut[0] != _last_libcrit[0] || critbrut[1] != _last_libcrit[1])
			{
				foreach(string crit in critbrut)
					if(crit != string.Empty)
						WriteLn("  " + crit);

				_last_libcrit = critbrut;
			}
		}

		#region Tri_Choisi
		/// <summary>
		/// Builds the ORDER BY for the detail query. no_mvtmagasin leads, then the chosen grouping
		/// (model, brand or sous_famille code) with levels and size order lt.ordre, then the
		/// criteria columns for the display mode, so equal criteria lines sit together and print
		/// once. Example: marque with libcrit gives ORDER BY mm.no_mvtmagasin, ma.nom,
		/// mo.code_modele, n1 to n4 labels, lt.ordre, c.libelle.
		/// </summary>
		internal static string Tri_Choisi(OptionSaisieBarre Params)
		{
			string req_sql=" ORDER BY mm.no_mvtmagasin, ";
			switch(Params.OptionsEdition.TriCriteres)
			{
				case ModesTriAffichageCritere.modele:
				{
					req_sql+="mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre";
				}break;
				case ModesTriAffichageCritere.marque:
				{
					req_sql+="ma.nom, mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre";
				}break;
				case ModesTriAffichageCritere.sousfamille:
				{
					req_sql+="sf.code_rfs, mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre";
				}break;
			}
			switch(Params.OptionsEdition.AffichageCriteres)
			{
				case ModesAffichageCritere.crit_niv_libcrit:
				{
					req_sql+=", c.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle";
				}break;
				case ModesAffichageCritere.libcrit_niv:
				{
					req_sql+=", c.libelle, n1.libelle, n2.libelle, n3.libelle, n4.libelle";
				}break;
				case ModesAffichageCritere.libcrit:
				{
					req_sql+=", c.libelle";
				}break;
		
				case ModesAffichageCritere.niv:
				{
					req_sql+=", n1.libelle, n2.libelle, n3.libelle, n4.libelle";
				}break;
				case ModesAffichageCritere.rien:
				{
				}break;
			}

			return req_sql;
		}
		#endregion

		/// <summary>
		/// Writes a dash line the full PoliceB width.
		/// </summary>
		public void SeparateurZB()
		{
			WriteLn("".PadRight(OptionIDirect.InformationEpson.LargeurTicket.PoliceB, '-'));
		}
	}
}
