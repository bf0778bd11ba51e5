namespace TemplateObjet.ParamsControl.TypeParametre.TPaiement
{
	/// <summary>
	/// What the cheque edit prints; the edit plug-in reads it.
	/// </summary>
	public class OptionCheque
	{
	}
}
