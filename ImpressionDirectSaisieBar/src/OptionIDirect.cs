namespace ParamIDirect
{
	/// <summary>
	/// What the receipt printers can do.
	/// </summary>
	public class OptionIDirect
	{
		public class Largeur
		{
			/// <summary>
			/// Characters on a line in font A and in font B.
			/// </summary>
			public int PoliceA = 42, PoliceB = 56;
		}

		public class Information
		{
			public Largeur LargeurTicket = new Largeur();
			public bool SupportCodeBarre = true;
		}

		public static Information InformationEpson = new Information();
	}
}
