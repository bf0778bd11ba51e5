using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using piu_Systeme.IMail;

namespace RepGestionBase.Utilitaire.IMessage
{
	/// <summary>
	/// A mail sent through the server of the program's .config (system.net/mailSettings).
	/// </summary>
	public class UMessage
	{
		public string Subject = "";
		public string BigBody = "";
		private readonly List<string> Recipients = new List<string>();
		private readonly List<Attachment> Attachments = new List<Attachment>();

		public void AddRecipient(string Adresse)
		{
			Recipients.Add(Adresse);
		}

		/// <summary>
		/// The attachment is named after its name followed by ext.
		/// </summary>
		public void AddAttachment(UMessageAttachment Piece, string ext = "")
		{
			Attachment attachment = new Attachment(new MemoryStream(Piece.Contenu), Piece.Nom + ext);
			if (Piece.MediaType != null)
				attachment.ContentType.MediaType = Piece.MediaType;
			Attachments.Add(attachment);
		}

		/// <summary>
		/// NomExpediteur is the name shown beside the sender address of the .config.
		/// </summary>
		public void Send(ContexteMetier Contexte, string NomExpediteur)
		{
			SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			using (MailMessage message = new MailMessage())
			using (SmtpClient client = new SmtpClient())
			{
				message.From = new MailAddress(smtp.From, NomExpediteur);
				message.Subject = Subject;
				message.Body = BigBody;
				foreach (string recipient in Recipients)
					message.To.Add(recipient);
				foreach (Attachment attachment in Attachments)
					message.Attachments.Add(attachment);
				client.Send(message);
			}
		}
	}
}
