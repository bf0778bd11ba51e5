namespace piu_GestionStock.Metier.Mouvement
{
	/// <summary>
	/// The type of a stock movement, as mvtmagasin.typeent stores it.
	/// </summary>
	public enum TypeEnt
	{
		Transfert = 1,
		Reliquat = 2,
		PrepaBon = 3
	}

	public class MetierMvt
	{
		/// <summary>
		/// The same numbers as TypeEnt: mvtmagasin.typeent is cast to it.
		/// </summary>
		public enum TypeRealMvt
		{
			transfert = TypeEnt.Transfert,
			reliquat = TypeEnt.Reliquat,
			preparation = TypeEnt.PrepaBon
		}
	}
}
