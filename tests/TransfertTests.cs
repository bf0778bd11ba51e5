/*
 * Prints stock movement slips through TOptionPortFichier into a temporary file and compares the
 * decoded text with whole expected slips. The constructor loads two shops, movements 10 (a
 * transfer) and 11 (a preparation), two models with their criteria and sizes, three articles and
 * their detail rows; Imprime sets the movements to print and reads the file back, and Lisible
 * strips the printer commands and the print time so that the layout can be compared. Further tests
 * vary the sort and criteria display options, add a remainder movement, and check the failures and
 * the planner settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Port;
using Port.Params;
using RepGestionBase;
using Xunit;

namespace Tests
{
	public class TransfertTests
	{
		private readonly ContexteMetier Ctx;
		private readonly TOptionPortFichier Option = new TOptionPortFichier();
		private readonly OptionSaisieBarre Options = new OptionSaisieBarre();
		/// <summary>
		/// The header of model 1 under the constructor's options: the code in capitals, the label,
		/// then the criterion label and its levels, each word capitalized.
		/// </summary>
		private readonly string Entete = "MOD1\n  Chemise lin\n    Rouge coton\n    Rouge Coton\n";

		public TransfertTests()
		{
			// A real temporary file, so that Imprime can delete it before each print and read the
			// new one back.
			Option.Fichier = Path.GetTempFileName();
			Options.OptionsEdition.AfficherCodeModele = true;
			Options.OptionsEdition.AfficherLibelleModele = true;
			// Shows both the criterion label and its levels; TrisEtModesDAffichageDesCriteres
			// tries the other modes.
			Options.OptionsEdition.AffichageCriteres = ModesAffichageCritere.crit_niv_libcrit;
			Ctx = Outils.Contexte("magasin", "collection", "mvtent", "mvtmagasin", "marque", "sous_famille", "modele", "niveau1", "niveau2",
				"critmod", "libtaille", "article", "code", "critcode", "mvtlig", "mvtdet");
			Outils.Insere(Ctx, "magasin", 1, 101, "Centre", "Paris", "Société A");
			Outils.Insere(Ctx, "magasin", 2, 102, "Gare", "Lyon", "Société A");
			Outils.Insere(Ctx, "collection", 1, "Été 2026");
			Outils.Insere(Ctx, "mvtent", 1, "Réassort");
			Outils.Insere(Ctx, "mvtmagasin", 10L, 5001L, 1, new DateTime(2026, 12, 1), 1, 2, 1, 1);
			// Movement 11 has type 3 and no reason, so its slip shows no reason line.
			Outils.Insere(Ctx, "mvtmagasin", 11L, 5002L, 3, new DateTime(2026, 12, 2), 1, 2, 1, null);
			Outils.Insere(Ctx, "marque", 1, "Marque B");
			// Brand names are swapped against the model order, so a brand sort puts MOD2 first.
			Outils.Insere(Ctx, "marque", 2, "Marque A");
			Outils.Insere(Ctx, "sous_famille", 1, "RFS1");
			Outils.Insere(Ctx, "sous_famille", 2, "RFS2");
			Outils.Insere(Ctx, "modele", 1, "mod1", "chemise lin", 1, 1);
			Outils.Insere(Ctx, "modele", 2, "mod2", "pantalon", 2, 2);
			Outils.Insere(Ctx, "niveau1", 1, "rouge");
			Outils.Insere(Ctx, "niveau1", 2, "bleu");
			Outils.Insere(Ctx, "niveau2", 1, "coton");
			Outils.Insere(Ctx, "critmod", 1, 1, "rouge coton", 1, 1, null, null);
			Outils.Insere(Ctx, "critmod", 2, 2, "", 2, null, null, null);
			Outils.Insere(Ctx, "libtaille", 1, "s", 1);
			Outils.Insere(Ctx, "libtaille", 2, "m", 2);
			for (int i = 1; i <= 3; i++)
			{
				// Article 1 is criterion 1 in size m, article 2 criterion 1 in size s, article 3
				// criterion 2 in size s, with codes 3000000000011 to 13.
				Outils.Insere(Ctx, "article", i, i == 3 ? 2 : 1, i == 1 ? 2 : 1);
				Outils.Insere(Ctx, "code", i, "300000000001" + i, 0);
				Outils.Insere(Ctx, "critcode", i, i == 3 ? 2 : 1, i == 1 ? 2 : 1);
			}
			Outils.Insere(Ctx, "mvtlig", 1, 10L, 1);
			Outils.Insere(Ctx, "mvtlig", 2, 10L, 2);
			Outils.Insere(Ctx, "mvtlig", 3, 11L, 1);
			Outils.Insere(Ctx, "mvtlig", 4, 12L, 1);
			// Movement 10's articles 1 and 2 (10, 5, 2 and 4, 9, 0) are expected to print 8 and 9,
			// and article 3 (3, 0, 0) prints 3, for a total of 20.
			Outils.Insere(Ctx, "mvtdet", 1, 1, 10, 5, 2);
			Outils.Insere(Ctx, "mvtdet", 1, 2, 4, 9, 0);
			Outils.Insere(Ctx, "mvtdet", 2, 3, 3, 0, 0);
			Outils.Insere(Ctx, "mvtdet", 3, 2, 7, 0, 0);
			Outils.Insere(Ctx, "mvtdet", 4, 2, 10, 3, 2);
			Outils.Insere(Ctx, "mvtdet", 4, 1, 4, 9, 0);
		}

		private string Imprime(params long[] Mouvements)
		{
			// Deleting the previous output first ensures the file read back holds only this print.
			File.Delete(Option.Fichier);
			Options.No_Entetes.Clear();
			Options.No_Entetes.AddRange(Mouvements);
			Option.ImpressionTransfert(Ctx, Options);
			// The slips are decoded as code page 1252 so that accented words compare as text.
			return Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(Option.Fichier));
		}

		/// <summary>
		/// The slips as a reader sees them: without the ESC/POS commands, the print time or the
		/// spaces that end the lines.
		/// </summary>
		private static string Lisible(string Imprime)
		{
			// Removes ESC @, ESC !, a, d or t with their byte, ESC c 0 with its byte, GS V with
			// its byte, GS k 2, NUL bytes, anything after "Edite le :" and the spaces before each
			// newline; the padding at the start of lines stays.
			return Regex.Replace(Imprime, "\x1b(@|[!adt].|c0.)|\x1d(V.|k\x02)|\0|(?<=Edite le :).*| +(?=\n)", "");
		}

		private static string Ligne(string Code, string Taille, int Quantite)
		{
			// For example, code 3000000000012, size S and 9 give the code and the size padded to
			// 10 characters, the whole padded to 46, then 9 padded to 10.
			return (Code + " " + Taille.PadLeft(10)).PadLeft(46) + Quantite.ToString().PadLeft(10) + "\n";
		}

		[Fact]
		public void BordereauxDeTransfertEtDePreparation()
		{
			// Both slips go into one print, in the order given.
			string imprime = Imprime(10, 11);
			// The movement number padded to 13 digits is sent as an EAN-13 barcode, which ESC/POS
			// GS k 2 ends with a NUL.
			Assert.Contains("\u001dk\u00020000000000010\0", imprime);
			// The print ends with a feed of four lines and a cut, and there is one cut per slip.
			Assert.EndsWith("\n\u001bd\u0004\u001dV\u0001", imprime);
			Assert.Equal(2, Regex.Matches(imprime, "\u001dV").Count);
			// Within a model the sizes follow the libtaille rank, so S comes before M although M's
			// code is lower; model 2's empty criterion label leaves only its level.
			Assert.Equal("\nTRANSFERTS DE MARCHANDISES\nCode : 5001 Été 2026\nDate : " + string.Format("{0:d}", new DateTime(2026, 12, 1))
				+ "\nDe 101 Centre Paris vers 102 Gare Lyon\nRéassort\nEdite le :\n0000000000010\n10\n\n" + Entete
				+ Ligne("3000000000012", "S", 9) + Ligne("3000000000011", "M", 8) + "MOD2\n  Pantalon\n    Bleu\n" + Ligne("3000000000013", "S", 3)
				+ "\n------------------------------------------\nQuantité totale                         20\n\n\n"
				+ "PRÉPARATIONS DE TRANSFERTS\nCode : 5002 Été 2026\nDate : " + string.Format("{0:d}", new DateTime(2026, 12, 2))
				+ "\nDe 101 Centre Paris vers 102 Gare Lyon\nEdite le :\n0000000000011\n11\n\n" + Entete + Ligne("3000000000012", "S", 7)
				+ "\n------------------------------------------\nQuantité totale                          7\n"
				+ "Préparé par :.............................\nReçu par :................................\n\n", Lisible(imprime));
		}

		[Fact]
		public void ReliquatSeulSansLigneAZeroMagasinsInverses()
		{
			// Movement 12 is a remainder of code 5001, the same as movement 10.
			Outils.Insere(Ctx, "mvtmagasin", 12L, 5001L, 2, new DateTime(2026, 12, 3), 1, 2, 1, null);
			Ctx.SQLExecute("UPDATE magasin SET nom = @p0 WHERE no_magasin = 2", "Gare Part-Dieu");
			// The remainder is printed alone, with the shops the other way round; the longer name
			// pushes "vers" onto its own line, and the 4, 9, 0 row prints no line.
			Assert.Equal("\nRELIQUAT DE TRANSFERTS\nCode : 5001 Été 2026\nDate : " + string.Format("{0:d}", new DateTime(2026, 12, 3))
				+ "\nDe 102 Gare Part-Dieu Lyon\nvers 101 Centre Paris\nEdite le :\n0000000000012\n12\n\n" + Entete + Ligne("3000000000012", "S", 5)
				+ "\n------------------------------------------\nQuantité totale                          5\n"
				+ "Préparé par :.............................\nReçu par :................................\n\n", Lisible(Imprime(10, 12)));
			// Once the remainder exists, printing movement 10 alone gives no transfer slip either.
			Assert.DoesNotContain("TRANSFERTS", Imprime(10));
		}

		[Fact]
		public void TrisEtModesDAffichageDesCriteres()
		{
			Options.OptionsEdition.AfficherLibelleModele = false;
			// Each pair gives a sort and the model expected first on the slip.
			foreach (var tri in new[] { (ModesTriAffichageCritere.modele, "MOD1"), (ModesTriAffichageCritere.marque, "MOD2"), (ModesTriAffichageCritere.sousfamille, "MOD1") })
			{
				Options.OptionsEdition.TriCriteres = tri.Item1;
				Assert.Equal(tri.Item2, Regex.Match(Imprime(10), "MOD.").Value);
			}
			// Each pair gives a display mode and the criteria lines expected under the models,
			// joined by commas, so an empty label or a mode without levels drops its lines.
			foreach (var mode in new[] { (ModesAffichageCritere.crit_niv_libcrit, "Rouge coton,Rouge Coton,Bleu"), (ModesAffichageCritere.libcrit_niv, "Rouge coton,Bleu"),
				(ModesAffichageCritere.libcrit, "Rouge coton"), (ModesAffichageCritere.niv, "Rouge Coton,Bleu"), (ModesAffichageCritere.rien, "") })
			{
				Options.OptionsEdition.AffichageCriteres = mode.Item1;
				string texte = Imprime(10);
				// Criteria lines are the ones indented by four spaces.
				Assert.Equal(mode.Item2, string.Join(",", Regex.Matches(texte, "(?<=\n    )\\S[^\n]*").Cast<Match>().Select(m => m.Value)));
				Assert.DoesNotContain("Chemise lin", texte);
			}
		}

		[Fact]
		public void PortIndisponibleOuModeInconnu()
		{
			Options.OptionsEdition.AffichageCriteres = (ModesAffichageCritere)99;
			// An undefined display mode stops the print with NotSupportedException.
			Assert.Throws<NotSupportedException>(() => Imprime(10));
			Option.Fichier = "/absent/imprimante.bin";
			// ImpressionTransfert is called directly because Imprime's File.Delete would throw
			// DirectoryNotFoundException first for a folder that does not exist.
			Assert.Equal(150994989, Assert.Throws<UEG_Exception>(() => Option.ImpressionTransfert(Ctx, Options)).Code);
		}

		[Fact]
		public void OptimisationDuPlanificateurPoseePuisRestauree()
		{
			// The raw connection is used because planner settings belong to one PostgreSQL
			// session.
			Ctx.SQLReader(delegate(RepGestionSQL.SQLDirectReader Raw)
			{
				Func<string> reglages = () => new NpgsqlCommand("SELECT concat_ws(',', current_setting('geqo_threshold'), current_setting('from_collapse_limit'), current_setting('join_collapse_limit'))", Raw.SQLConnection).ExecuteScalar().ToString();
				Ctx.Pool.SetOptimisation(Raw.SQLConnection, 17, 10, 10);
				Assert.Equal("17,10,10", reglages());
				Ctx.Pool.RestaureOptimisation(Raw.SQLConnection);
				// Restoring gives back 12, 8 and 8, PostgreSQL's default values for these
				// settings.
				Assert.Equal("12,8,8", reglages());
			});
		}
	}
}
