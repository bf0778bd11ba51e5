using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Port;
using RepGestionBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	static class Outils
	{
		/// <summary>
		/// The program that the updater tests restart: it writes its arguments beside itself.
		/// </summary>
		static void Main(string[] args)
		{
			File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "relance.txt"), string.Join(" ", args));
		}

		public static ContexteMetier Contexte(params string[] Tables)
		{
			ContexteMetier contexte = new ContexteMetier(ConfigurationManager.ConnectionStrings["caisse"].ConnectionString);
			Parametre.CurrentUser.Params = contexte.UserParams;
			contexte.SQLExecute("TRUNCATE parametre_utilisateur, audit_nf525" + string.Concat(Tables.Select(t => ", " + t)));
			return contexte;
		}

		public static void Insere(ContexteMetier Contexte, string Table, params object[] Valeurs)
		{
			Contexte.SQLExecute("INSERT INTO " + Table + " VALUES (" + string.Join(", ", Valeurs.Select((v, i) => "@p" + i)) + ")", Valeurs.Select(v => v ?? DBNull.Value).ToArray());
		}

		public static long Compte(ContexteMetier Contexte, string Requete, params object[] Valeurs)
		{
			long n = 0;
			Contexte.SQLReader(Requete, d => n = d.DataReader.GetInt64(0), Valeurs);
			return n;
		}

		/// <summary>
		/// Runs a program to its end; returns its exit code and, in Sortie, what it printed.
		/// </summary>
		public static int Lance(string Programme, string Arguments, out string Sortie)
		{
			ProcessStartInfo info = new ProcessStartInfo(Programme, Arguments) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process p = Process.Start(info))
			{
				Sortie = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		/// <summary>
		/// The text of the PDF that a mail carries.
		/// </summary>
		public static string PdfJoint(string Courrier)
		{
			int debut = Courrier.IndexOf("\n\n", Courrier.IndexOf("filename=")) + 2;
			string fichier = Path.GetTempFileName();
			File.WriteAllBytes(fichier, Convert.FromBase64String(Courrier.Substring(debut, Courrier.IndexOf("\n\n", debut) - debut)));
			return TextePdf(fichier);
		}

		public static string TextePdf(string Fichier)
		{
			string texte;
			Lance("pdftotext", "\"" + Fichier + "\" -", out texte);
			return texte;
		}
	}

	/// <summary>
	/// An edit plug-in of the tests' own: it keeps the arguments it was given.
	/// </summary>
	public class EditTest : IEditPort
	{
		public static List<object[]> Appels = new List<object[]>();

		public IPort Port { get; set; }

		public void Print(ContexteMetier ContexteMetier, params object[] donnees)
		{
			Assert.IsType<PortFichier>(Port);
			Appels.Add(donnees);
		}
	}

	/// <summary>
	/// A mail server on the port of App.config: each mail lands in Dossier/new.
	/// </summary>
	public class ServeurMail : IDisposable
	{
		public readonly string Dossier = Path.Combine(Path.GetTempPath(), "courrier-" + Guid.NewGuid());
		private readonly Process Serveur;

		public ServeurMail()
		{
			Serveur = Process.Start("/usr/bin/python3", "-m aiosmtpd -n -l localhost:2525 -c aiosmtpd.handlers.Mailbox " + Dossier);
			for (int essai = 0; ; essai++)
				try
				{
					new TcpClient("localhost", 2525).Close();
					break;
				}
				catch (SocketException) when (essai < 50)
				{
					Thread.Sleep(200);
				}
		}

		/// <summary>
		/// The mails received since the last call.
		/// </summary>
		public string[] Courriers()
		{
			string[] fichiers = Directory.GetFiles(Path.Combine(Dossier, "new"));
			string[] courriers = fichiers.Select(File.ReadAllText).ToArray();
			Array.ForEach(fichiers, File.Delete);
			return courriers;
		}

		public void Dispose()
		{
			Serveur.Kill();
		}
	}
}
