using System.Collections.Generic;

namespace RepCommon
{
	public static class StringSQL
	{
		/// <summary>
		/// The comma list of numbers that goes between the brackets of an SQL IN().
		/// </summary>
		public static string GenerationIN(IEnumerable<long> Valeurs)
		{
			return string.Join(",", Valeurs);
		}
	}
}
