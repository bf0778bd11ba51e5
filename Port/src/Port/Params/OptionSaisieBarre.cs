using System.Collections.Generic;

namespace Port.Params
{
	/// <summary>
	/// How the criteria of a model are shown: its criterion label, its level labels, both, or none.
	/// </summary>
	public enum ModesAffichageCritere
	{
		rien,
		libcrit,
		niv,
		libcrit_niv,
		crit_niv_libcrit
	}

	/// <summary>
	/// The order of the lines within a slip.
	/// </summary>
	public enum ModesTriAffichageCritere
	{
		modele,
		marque,
		sousfamille
	}

	/// <summary>
	/// What the barcode and transfer edits print: the movements chosen, and how.
	/// </summary>
	public class OptionSaisieBarre
	{
		public class Edition
		{
			public bool AfficherCodeModele;
			public bool AfficherLibelleModele;
			public ModesAffichageCritere AffichageCriteres;
			public ModesTriAffichageCritere TriCriteres;
		}

		public List<long> No_Entetes = new List<long>();
		public Edition OptionsEdition = new Edition();
	}

	/// <summary>
	/// What the voucher label edit prints; the edit plug-in reads it.
	/// </summary>
	public class OptionBons
	{
	}

	/// <summary>
	/// What the customer label edit prints; the edit plug-in reads it.
	/// </summary>
	public class OptionClients
	{
	}
}
