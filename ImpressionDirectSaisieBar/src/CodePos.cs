using System.Text;
using Port;

namespace ImpressionDirect
{
	/// <summary>
	/// Writes ESC/POS, the language of Epson receipt printers, to the port of the edit.
	/// </summary>
	public class CodePos
	{
		public static readonly byte[] InitPrint = { 0x1B, 0x40 };				// ESC @
		public static readonly byte[] SelectTicket = { 0x1B, 0x63, 0x30, 0x02 };	// ESC c 0 2 : papier ticket
		public static readonly byte[] FontANormal = { 0x1B, 0x21, 0x00 };		// ESC ! 0
		public static readonly byte[] FontAGras = { 0x1B, 0x21, 0x08 };		// ESC ! 8
		public static readonly byte[] FontBNormal = { 0x1B, 0x21, 0x01 };		// ESC ! 1
		public static readonly byte[] SautLigne = { 0x0A };					// LF
		public static readonly byte[] Centrer = { 0x1B, 0x61, 0x01 };			// ESC a 1
		public static readonly byte[] CodeBarres = { 0x1D, 0x6B, 0x02 };		// GS k 2 : EAN13, fini par NUL
		public static readonly byte[] FinChaine = { 0x00 };
		private static readonly byte[] CodePage = { 0x1B, 0x74, 0x10 };		// ESC t 16 : WPC1252
		private static readonly byte[] Coupe = { 0x1D, 0x56, 0x01 };			// GS V 1 : coupe partielle

		private static readonly Encoding Encodage = Encoding.GetEncoding(1252);

		public IPort Port { get; set; }

		public bool IsPort()
		{
			return Port != null && Port.IsDisponible;
		}

		public void Open()
		{
			Port.Open();
		}

		public void Close()
		{
			Port.Close();
		}

		/// <summary>
		/// Writes each element: a byte sequence as it is, a text in the code page of
		/// CommandCodePage.
		/// </summary>
		public void Command(params object[] Elements)
		{
			foreach (object element in Elements)
				Port.Write(element as byte[] ?? Encodage.GetBytes(element.ToString()));
		}

		public void CommandCodePage()
		{
			Command(CodePage);
		}

		public void WriteLn(string Texte)
		{
			Command(Texte, SautLigne);
		}

		public void CutTicket()
		{
			Command(Coupe);
		}
	}
}
