/*
 * An empty serialisable base class for other classes to derive from.
 */
namespace TemplateObjet
{
	[System.Serializable]
	public abstract class AutoObject
	{
	}
}
