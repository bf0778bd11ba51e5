using System;
using System.ComponentModel;

namespace TemplateObjet.API
{
	public static class EnumDescription
	{
		/// <summary>
		/// The Description attribute of the value, or its name when it has none.
		/// </summary>
		public static string ReturnDescription(Enum Valeur)
		{
			DescriptionAttribute[] attributs = (DescriptionAttribute[])Valeur.GetType().GetField(Valeur.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			return attributs.Length > 0 ? attributs[0].Description : Valeur.ToString();
		}
	}
}
