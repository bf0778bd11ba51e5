using RepGestionBase;

namespace Port
{
	/// <summary>
	/// Where an edit writes: a printer, a drawer, a display.
	/// </summary>
	public interface IPort
	{
		bool IsDisponible { get; }
		void Open();
		void Write(byte[] Donnees);
		void Close();
	}

	/// <summary>
	/// An edit plug-in: the port option creates it from ParamPort's table, gives it a fresh port and
	/// its arguments.
	/// </summary>
	public interface IEditPort
	{
		IPort Port { get; set; }
		void Print(ContexteMetier ContexteMetier, params object[] donnees);
	}

	public enum TypeDePort
	{
		Aucun,
		Fichier
	}
}
