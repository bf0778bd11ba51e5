using TemplateObjet.ParamsControl.TypeParametre;

namespace Parametre
{
	public static class CurrentUser
	{
		/// <summary>
		/// The settings of the user who is logged in; the program sets them.
		/// </summary>
		public static ParamsUtilisateur Params;
	}
}
