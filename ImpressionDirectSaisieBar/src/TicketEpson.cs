using RepGestionBase;

namespace ImpressionDirect.Ticket
{
	public static class TicketEpson
	{
		/// <summary>
		/// Feeds the paper past the cutter, so that the cut falls below the last line.
		/// </summary>
		public static void FinTicket(ContexteMetier ContexteMetier, CodePos Pos)
		{
			Pos.Command(new byte[] { 0x1B, 0x64, 0x04 });	// ESC d 4
		}
	}
}
