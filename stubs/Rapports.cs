// Stand-in of the front end's report engine (a renderer, not rebuilt here): a report is a PDF page,
// made with PDFsharp, that lists its template name, its options and its document numbers.
using System;
using System.Collections.Generic;
using System.IO;
using ManagedReports.Elements;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using RepGestionBase;

namespace CustomReports
{
	public class CustomReportOptions
	{
		public readonly Dictionary<string, object> Valeurs = new Dictionary<string, object>();

		public void Set(string Nom, object Valeur)
		{
			Valeurs[Nom] = Valeur;
		}
	}

	public class CustomReport
	{
		private readonly string Nom;
		private readonly List<string> Lignes = new List<string>();

		public CustomReport(ContexteMetier Contexte, string Nom)
		{
			this.Nom = Nom;
		}

		/// <summary>
		/// The template reads '§' in a value as a line break.
		/// </summary>
		public void Build(ContexteMetier Contexte, object Parent, CustomReportOptions Options, string[] Nos)
		{
			Lignes.Clear();
			Lignes.Add(Nom);
			if (Options != null)
				foreach (KeyValuePair<string, object> option in Options.Valeurs)
				{
					string valeur = option.Value is string[] ? string.Join(" ", (string[])option.Value) : Convert.ToString(option.Value);
					Lignes.AddRange((option.Key + " : " + valeur).Split('§'));
				}
			Lignes.Add("Documents : " + string.Join(", ", Nos));
		}

		public void RenderInto(ContexteMetier Contexte, CustomReportFormater Merge)
		{
			Merge.AddPage(Lignes, null);
		}

		public CustomReportFormater BuildAndRender(ContexteMetier Contexte, object Parent, CustomReportOptions Options, XRect? Size, bool Filigrane, string TexteFiligrane, string[] Nos)
		{
			CustomReportFormater rendu = new CustomReportFormater(Filigrane, TexteFiligrane);
			Build(Contexte, Parent, Options, Nos);
			rendu.AddPage(Lignes, Size);
			return rendu;
		}

		/// <summary>
		/// Renders the report into a new temporary file and returns its path.
		/// </summary>
		public string BuildAndRenderToPDF(ContexteMetier Contexte, object Parent, CustomReportOptions Options, XRect Size, bool Compression, bool Filigrane, string TexteFiligrane, string[] Nos)
		{
			CustomReportFormater rendu = BuildAndRender(Contexte, Parent, Options, Size, Filigrane, TexteFiligrane, Nos);
			rendu.Document.Options.CompressContentStreams = Compression;
			string fichier = Path.GetTempFileName();
			rendu.Document.Save(fichier);
			return fichier;
		}
	}
}

namespace ManagedReports.Elements
{
	public class CustomReportFormater
	{
		/// <summary>
		/// PDFsharp finds no fonts by itself here: DejaVu Sans serves every face.
		/// </summary>
		private class PoliceDejaVu : IFontResolver
		{
			public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
			{
				return new FontResolverInfo("DejaVuSans");
			}

			public byte[] GetFont(string faceName)
			{
				return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
			}
		}

		public readonly PdfDocument Document = new PdfDocument();
		private readonly bool Filigrane;
		private readonly string TexteFiligrane;

		public CustomReportFormater(bool Filigrane, string TexteFiligrane)
		{
			if (GlobalFontSettings.FontResolver == null)
				GlobalFontSettings.FontResolver = new PoliceDejaVu();
			this.Filigrane = Filigrane;
			this.TexteFiligrane = TexteFiligrane;
		}

		/// <summary>
		/// One page of the lines, Size in millimetres (A4 without it), the watermark across it.
		/// </summary>
		public void AddPage(List<string> Lignes, XRect? Size)
		{
			PdfPage page = Document.AddPage();
			if (Size != null)
			{
				page.Width = XUnit.FromMillimeter(Size.Value.Width);
				page.Height = XUnit.FromMillimeter(Size.Value.Height);
			}
			using (XGraphics gfx = XGraphics.FromPdfPage(page))
			{
				XFont police = new XFont("DejaVu Sans", 6);
				for (int i = 0; i < Lignes.Count; i++)
					gfx.DrawString(Lignes[i], police, XBrushes.Black, 10, 20 + 8 * i);
				if (Filigrane)
					gfx.DrawString(TexteFiligrane, new XFont("DejaVu Sans", 20), XBrushes.LightGray, new XRect(0, 0, page.Width.Point, page.Height.Point), XStringFormats.Center);
			}
		}

		/// <summary>
		/// The printer is a device: the document is saved as a file named after it instead.
		/// </summary>
		public void Print(string NomImprimante)
		{
			Document.Save(NomImprimante + ".pdf");
		}
	}
}
