using System.IO;
using Port.Params;

namespace Port
{
	/// <summary>
	/// A printer reached through its device file (/dev/usb/lp0), or a plain file in its place.
	/// </summary>
	[System.Serializable]
	public class TOptionPortFichier : TOptionPort
	{
		public string Fichier = "";

		public TOptionPortFichier()
		{
			TypeDePort = TypeDePort.Fichier;
		}

		public override IPort CreatePort()
		{
			return new PortFichier(Fichier);
		}

		public override bool IsParametrage
		{
			get { return Fichier != ""; }
		}

		public override TypePortParam TypePortParam
		{
			get { return TypePortParam.Epson; }
		}
	}

	public class PortFichier : IPort
	{
		private readonly string Fichier;
		private FileStream Flux;

		public PortFichier(string Fichier)
		{
			this.Fichier = Fichier;
		}

		/// <summary>
		/// The device file exists, or a plain file can be made in its folder.
		/// </summary>
		public bool IsDisponible
		{
			get { return File.Exists(Fichier) || Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(Fichier))); }
		}

		public void Open()
		{
			Flux = new FileStream(Fichier, FileMode.Append, FileAccess.Write);
		}

		public void Write(byte[] Donnees)
		{
			Flux.Write(Donnees, 0, Donnees.Length);
		}

		public void Close()
		{
			Flux.Close();
		}
	}
}
