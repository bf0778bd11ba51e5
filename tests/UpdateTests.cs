/*
 * Runs the update.exe updater under Mono against a temporary patch folder and working folder, and
 * checks the copied files, the log, the exit codes and how the program is restarted. The patch
 * carries a copy of Tests.exe, so a restart runs Outils.Main, which writes its arguments to
 * relance.txt beside it, and Relance waits for that file. Other tests call UpdateParams, Program
 * and Md5Hash directly to check the parameter round trip, the configuration variables and the
 * hashes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RepClient.Utilitaires;
using update;
using Xunit;

namespace Tests
{
	public class UpdateTests
	{
		/// <summary>
		/// CodeBase is a URI, so LocalPath turns it into the folder holding the test binaries and
		/// update.exe.
		/// </summary>
		private static readonly string Binaires = Path.GetDirectoryName(new Uri(typeof(UpdateTests).Assembly.CodeBase).LocalPath);
		private readonly string Patch, Travail;

		public UpdateTests()
		{
			string dossier = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			// Both folders end in a slash because the tests build their paths by plain
			// concatenation.
			Patch = Directory.CreateDirectory(Path.Combine(dossier, "patch")).FullName + "/";
			Travail = Directory.CreateDirectory(Path.Combine(dossier, "travail")).FullName + "/";
			Directory.CreateDirectory(Patch + "sub");
			for (int i = 0; i < 10; i++)
				File.WriteAllText(Patch + "f" + i + ".txt", "nouveau " + i);
			File.WriteAllText(Patch + "sub/s.txt", "sous-dossier");
			// mono.config is in the patch but must never reach the working folder.
			File.WriteAllText(Patch + "mono.config", "ignoré");
			// The restarted program is this test assembly, which writes relance.txt when run.
			File.Copy(Path.Combine(Binaires, "Tests.exe"), Patch + "Tests.exe");
			File.WriteAllText(Travail + "f0.txt", "ancien");
			// Files and folders that the update must remove or, for cache, remove or keep
			// depending on the mode.
			File.WriteAllText(Travail + "vieux.txt", "ancien");
			Directory.CreateDirectory(Travail + "cache");
			Directory.CreateDirectory(Travail + "autre");
		}

		private UpdateParams Params(UpdateParams.ExecutingMethod Mode)
		{
			UpdateParams p = new UpdateParams();
			p.ExeMode = Mode;
			p.WorkingDir = Travail;
			p.ExeFullFile = "Tests.exe";
			p.ConfFile = "caisse.conf";
			p.ServiceName = "caisse";
			p.Host = "serveur";
			p.User = "anne";
			p.Password = "secret";
			p.ProcessId = int.MaxValue;
			p.Patches.Add(Patch);
			return p;
		}

		private int Update(string Arguments, string Lanceur = "mono")
		{
			string sortie;
			// Under xvfb-run, -a picks a free display and mono becomes the program it runs, so the
			// updater's window opens without a screen.
			return Outils.Lance(Lanceur, (Lanceur == "mono" ? "" : "-a mono ") + Path.Combine(Binaires, "update.exe") + " " + Arguments, out sortie);
		}

		/// <summary>
		/// The patch replaced the files of the working folder, which kept its log and UPDATE.BAT.
		/// </summary>
		private void VerifieCopie()
		{
			for (int i = 0; i < 10; i++)
				Assert.Equal("nouveau " + i, File.ReadAllText(Travail + "f" + i + ".txt"));
			Assert.Equal("sous-dossier", File.ReadAllText(Travail + "sub/s.txt"));
			// The update removes the file and folder that are not in the patch.
			Assert.False(File.Exists(Travail + "vieux.txt"));
			Assert.False(File.Exists(Travail + "mono.config"));
			Assert.False(Directory.Exists(Travail + "autre"));
			Assert.Contains("argfile", File.ReadAllText(Travail + "UPDATE.BAT"));
			Assert.True(File.Exists(Travail + "update-polaris.txt"));
		}

		private string Relance()
		{
			// Waits up to 100 × 100 ms, ten seconds, for the restarted program; if the file never
			// appears, ReadAllText throws.
			for (int i = 0; i < 100 && !File.Exists(Travail + "relance.txt"); i++)
				Thread.Sleep(100);
			return File.ReadAllText(Travail + "relance.txt");
		}

		[Fact]
		public void MiseAJourConsole()
		{
			Assert.Equal(0, Update(Params(UpdateParams.ExecutingMethod.Console).CreateParams()));
			VerifieCopie();
			// Console mode empties the cache, unlike FrontEnd mode.
			Assert.False(Directory.Exists(Travail + "cache"));
			Assert.Contains("Lancement effectué !", File.ReadAllText(Travail + "update-polaris.txt"));
			Assert.Equal("conf=caisse.conf", Relance());
		}

		[Fact]
		public void MiseAJourParFichierDArguments()
		{
			Assert.Equal(0, Update("argfile " + Params(UpdateParams.ExecutingMethod.Console).SaveIntoArgsFile()));
			VerifieCopie();
			Assert.Equal("conf=caisse.conf", Relance());
		}

		[Fact]
		public void MiseAJourFrontEndDansSaFenetre()
		{
			Assert.Equal(0, Update(Params(UpdateParams.ExecutingMethod.FrontEnd).CreateParams(), "xvfb-run"));
			VerifieCopie();
			Assert.True(Directory.Exists(Travail + "cache"));
			Assert.Equal("host=serveur port=3000 user=anne pass=secret", Relance());
		}

		[Fact]
		public void MiseAJourService()
		{
			Assert.Equal(0, Update(Params(UpdateParams.ExecutingMethod.Service).CreateParams()));
			VerifieCopie();
			Assert.Contains("Lancement du service...", File.ReadAllText(Travail + "update-polaris.txt"));
			// Service mode starts the service instead of restarting the program.
			Assert.False(File.Exists(Travail + "relance.txt"));
		}

		[Fact]
		public void ParametresIllisiblesOuPatchIncompletRefuses()
		{
			string sortie;
			// On Linux the exit code is a byte, so -1 comes back as 255, which the sbyte cast
			// turns back into -1.
			Assert.Equal(-1, (sbyte)Outils.Lance("mono", Path.Combine(Binaires, "update.exe") + " pas-des-parametres", out sortie));
			Assert.Contains("Erreur à l'ouverture des paramètres de mise à jour", sortie);

			// Keeps only two of the twelve files at the top of the patch.
			foreach (string f in Directory.GetFiles(Patch).Skip(2))
				File.Delete(f);
			Assert.Equal(-1, (sbyte)Update(Params(UpdateParams.ExecutingMethod.Console).CreateParams()));
			Assert.Contains("il n'y a pas acces de fichier", File.ReadAllText(Travail + "update-polaris.txt"));
			Assert.Equal("ancien", File.ReadAllText(Travail + "vieux.txt"));
			// A refused patch leaves the working folder as it was.
			Assert.Equal("ancien", File.ReadAllText(Travail + "f0.txt"));
		}

		[Fact]
		public void JournalImpossibleOuCopieIncompleteEnEchec()
		{
			UpdateParams p = Params(UpdateParams.ExecutingMethod.Console);
			// The log cannot be written into a folder that does not exist, and the update fails.
			p.WorkingDir = Travail + "absent/";
			Assert.Equal(-1, (sbyte)Update(p.CreateParams()));

			string sortie;
			// A link to a missing file makes one file of the patch impossible to copy.
			Outils.Lance("ln", "-s " + Patch + "disparu.txt " + Patch + "lien.txt", out sortie);
			Assert.Equal(-1, (sbyte)Update(Params(UpdateParams.ExecutingMethod.Console).CreateParams()));
			Assert.Contains("Copie incomplète", File.ReadAllText(Travail + "update-polaris.txt"));
			Assert.False(File.Exists(Travail + "relance.txt"));
		}

		[Fact]
		public void VariablesDeConfiguration()
		{
			// ZonePath is found at any depth, in document order.
			File.WriteAllText(Travail + "rep.conf", "<conf><Zone><ZonePath>/a</ZonePath></Zone><ZonePath>/b</ZonePath></conf>");
			Assert.Equal(new[] { "/a", "/b" }, Program.GetRepConfigVars(Travail + "rep.conf"));
			// A missing file gives an empty list rather than an error.
			Assert.Empty(Program.GetRepConfigVars(Travail + "absent.conf"));
		}

		[Fact]
		public void ParametresAllerRetour()
		{
			UpdateParams p = Params(UpdateParams.ExecutingMethod.Service);
			// Setting Patcher also sets Patches.
			p.Patcher = new[] { "/x/", "/y/" };
			Assert.Equal(new[] { "/x/", "/y/" }, p.Patches);
			string ligne = p.CreateParams();
			// The parameters must fit on one line, so they can be passed as a single argument.
			Assert.DoesNotContain("\n", ligne);
			foreach (UpdateParams lu in new[] { UpdateParams.GetFrom(ligne), UpdateParams.ReadFromArgsFile(p.SaveIntoArgsFile()) })
			{
				Assert.Equal(UpdateParams.ExecutingMethod.Service, lu.ExeMode);
				Assert.Equal(new[] { Travail, "caisse", "secret", "/x/,/y/" }, new[] { lu.WorkingDir, lu.ServiceName, lu.Password, string.Join(",", lu.Patcher) });
				Assert.Equal(int.MaxValue, lu.ProcessId);
			}
		}

		[Fact]
		public void EmpreintesMd5()
		{
			byte[] abc = Encoding.ASCII.GetBytes("abcd");
			// The second argument limits the hash to the first three bytes, "abc".
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Hash.HexaHash(abc, 3));
			Assert.Equal("e2fc714c4727ee9395f324cd2e7f331f", Md5Hash.HexaHash(abc));
			Assert.Equal("e2-fc-71-4c-47-27-ee-93-95-f3-24-cd-2e-7f-33-1f", Md5Hash.SeparatedHexaHash(abc));
			Assert.Equal(Md5Hash.Hash(abc), Md5Hash.Hash(new MemoryStream(abc)));
			// With the stream still open and sharing only reads, Hash(path) must open the file
			// while it is open for writing; Flush makes the four bytes visible first.
			using (FileStream ouvert = new FileStream(Travail + "abcd", FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				ouvert.Write(abc, 0, 4);
				ouvert.Flush();
				Assert.Equal(Md5Hash.Hash(abc), Md5Hash.Hash(Travail + "abcd"));
			}
		}
	}
}
