namespace LoadResources
{
	/// <summary>
	/// No language pack ships: texts are given back as they are written.
	/// </summary>
	public static class LoadPack
	{
		public static string Translate(string Texte)
		{
			return Texte;
		}

		public static string StringFormat(string Format, params object[] Valeurs)
		{
			return string.Format(Translate(Format), Valeurs);
		}
	}
}
