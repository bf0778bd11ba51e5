/*
 * Prints transfer slips from the command line: opens the business context on the "caisse"
 * connection, points a file port at the device file in args[0], fills the options with the
 * movement numbers that follow it, and hands both to ImpressionTransfert.
 */
using System;
using System.Configuration;
using Port;
using Port.Params;
using RepGestionBase;

namespace ImpressionDirect.SaisieBar.Exemple
{
	/// <summary>
	/// Does the front end's part of a transfer slip print:
	/// ImpressionTransfert.Exemple.exe &lt;device file&gt; &lt;movement number&gt;…
	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			ContexteMetier contexte = new ContexteMetier(ConfigurationManager.ConnectionStrings["caisse"].ConnectionString);
			Parametre.CurrentUser.Params = contexte.UserParams;

			TOptionPortFichier optionPort = new TOptionPortFichier();
			optionPort.Fichier = args[0];

			OptionSaisieBarre options = new OptionSaisieBarre();
			// A non-numeric argument makes long.Parse throw before anything prints.
			for (int i = 1; i < args.Length; i++)
				options.No_Entetes.Add(long.Parse(args[i]));
			options.OptionsEdition.AfficherCodeModele = true;
			options.OptionsEdition.AfficherLibelleModele = true;
			options.OptionsEdition.AffichageCriteres = ModesAffichageCritere.crit_niv_libcrit;
			options.OptionsEdition.TriCriteres = ModesTriAffichageCritere.modele;

			optionPort.ImpressionTransfert(contexte, options);
		}
	}
}
