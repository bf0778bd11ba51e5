using System.IO;
using System.Xml.Serialization;

namespace Port.Params
{
	/// <summary>
	/// The printer models: each indexes a row of ParamPort.OptionPort.Assembly.
	/// </summary>
	public enum TypePortParam
	{
		Epson
	}

	/// <summary>
	/// The table of edit plug-ins, read from ParamPort.xml beside Port.dll. Each field names the
	/// type of one edit ("Namespace.Type, Assembly"); an empty field has no plug-in.
	/// </summary>
	public class ParamPort
	{
		public class AssemblyPort
		{
			public string Ticket, TicketCartePrePayerNF525, TicketService, BandCaisse, Cheque, Z, Tiroir,
				LogBand, Bon, BonCD, EditSaisieBarre, EtiquetteBons, EtiquetteClient, EtiquetteCarteInterne,
				EditionDesVente, MessageDefectueux, TestImpressionTicket, TestImpressionEltron,
				ImpressionTransfert, ImpressionReservation;
		}

		public AssemblyPort[] Assembly;

		private static ParamPort optionPort;

		public static ParamPort OptionPort
		{
			get
			{
				if (optionPort == null)
				{
					string fichier = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ParamPort).Assembly.CodeBase).LocalPath), "ParamPort.xml");
					using (FileStream flux = File.OpenRead(fichier))
						optionPort = (ParamPort)new XmlSerializer(typeof(ParamPort)).Deserialize(flux);
				}
				return optionPort;
			}
		}
	}
}
