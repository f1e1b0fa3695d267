// Stands in for Aspose.Email (paid library): a mail message read from and written to MIME (.eml) through MimeKit,
// its addresses and attachments, and the licence call (which always refuses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email
{
	public class MailMessage
	{
		public string Subject { get; set; }
		public string Body { get; set; }
		public string HtmlBody { get; set; }
		public string BodyHtml => HtmlBody;
		public Encoding BodyEncoding { get; set; }
		public MailAddress From { get; set; }
		public MailAddressCollection To { get; } = new MailAddressCollection();
		public MailAddressCollection CC { get; } = new MailAddressCollection();
		public MailAddressCollection Bcc { get; } = new MailAddressCollection();
		public MailAddressCollection ReplyToList { get; } = new MailAddressCollection();
		public MailAddressCollection ReplyTo => ReplyToList;
		public DateTime Date { get; set; }
		public List<Attachment> Attachments { get; } = new List<Attachment>();
		// Inline parts (e.g. images of the HTML body).
		public List<Attachment> LinkedResources { get; } = new List<Attachment>();

		public void SetHtmlBody(string html, bool isHtml) => HtmlBody = html;

		public void AddAttachment(Attachment attachment) => Attachments.Add(attachment);

		public static MailMessage Load(Stream stream)
		{
			MimeMessage m = MimeMessage.Load(stream);
			MailMessage r = new MailMessage { Subject = m.Subject, Body = m.TextBody, HtmlBody = m.HtmlBody, Date = m.Date.UtcDateTime };
			MailboxAddress from = m.From.Mailboxes.FirstOrDefault();
			if (from != null)
				r.From = new MailAddress(from.Address, from.Name);
			Fill(r.To, m.To);
			Fill(r.CC, m.Cc);
			Fill(r.Bcc, m.Bcc);
			Fill(r.ReplyToList, m.ReplyTo);
			foreach (MimePart p in m.BodyParts.OfType<MimePart>())
			{
				if (p is TextPart && !p.IsAttachment)
					continue;
				using MemoryStream data = new MemoryStream();
				p.Content?.DecodeTo(data);
				Attachment a = new Attachment(p.FileName ?? p.ContentType.Name, p.ContentType.MimeType, data.ToArray()) { ContentId = p.ContentId };
				(p.IsAttachment ? r.Attachments : r.LinkedResources).Add(a);
			}
			return r;
		}

		static void Fill(MailAddressCollection to, InternetAddressList from)
		{
			foreach (MailboxAddress a in from.Mailboxes)
				to.Add(new MailAddress(a.Address, a.Name));
		}

		/// <summary>
		/// The options argument is ignored and the message is always written as MIME (.eml),
		/// whereas Aspose writes the format the options name, such as MSG.
		/// </summary>
		public void Save(string path, SaveOptions options)
		{
			BodyBuilder b = new BodyBuilder { TextBody = Body, HtmlBody = HtmlBody };
			foreach (Attachment a in Attachments)
				b.Attachments.Add(Part(a, ContentDisposition.Attachment));
			foreach (Attachment a in LinkedResources)
				b.LinkedResources.Add(Part(a, ContentDisposition.Inline));
			MimeMessage m = new MimeMessage { Subject = Subject ?? "", Body = b.ToMessageBody() };
			if (From != null)
				m.From.Add(From.Mailbox());
			m.To.AddRange(To.Select(a => a.Mailbox()));
			m.Cc.AddRange(CC.Select(a => a.Mailbox()));
			m.Bcc.AddRange(Bcc.Select(a => a.Mailbox()));
			m.ReplyTo.AddRange(ReplyToList.Select(a => a.Mailbox()));
			if (Date != default)
				m.Date = Date;
			m.WriteTo(path);
		}

		static MimePart Part(Attachment a, string disposition) => new MimePart(MimeKit.ContentType.Parse(a.ContentType.MediaType ?? "application/octet-stream"))
		{
			Content = new MimeContent(new MemoryStream(a.Data)),
			ContentDisposition = new ContentDisposition(disposition) { FileName = a.Name },
			ContentId = a.ContentId,
			ContentTransferEncoding = ContentEncoding.Base64
		};
	}

	public class MailAddress
	{
		public MailAddress(string address, string displayName)
		{
			Address = address;
			DisplayName = displayName ?? "";
		}

		public string Address { get; }
		public string DisplayName { get; }
		public string User => Address?.Split('@')[0];
		// The sender is read like a list of one.
		public int Count => 1;
		public MailAddress this[int index] => index == 0 ? this : throw new ArgumentOutOfRangeException(nameof(index));

		public override string ToString() => DisplayName.Length > 0 ? "\"" + DisplayName + "\" <" + Address + ">" : Address;

		internal MailboxAddress Mailbox() => new MailboxAddress(DisplayName, Address);
	}

	public class MailAddressCollection : List<MailAddress> { }

	public class Attachment
	{
		internal byte[] Data;

		public Attachment(string name, string mediaType, byte[] data = null)
		{
			Name = FileName = name;
			ContentType = new Mime.ContentType { MediaType = mediaType };
			Data = data ?? [];
		}

		public Attachment(Stream contentStream, string name, string mediaType) : this(name, mediaType)
		{
			MemoryStream m = new MemoryStream();
			contentStream.CopyTo(m);
			Data = m.ToArray();
		}

		public string Name { get; set; }
		public string FileName { get; set; }
		public string ContentId { get; set; }
		public Mime.ContentType ContentType { get; }
		public long Size => Data.Length;
		public Stream ContentStream => new MemoryStream(Data, false);

		public void Save(string path) => File.WriteAllBytes(path, Data);

		public void Save(Stream stream) => stream.Write(Data);
	}

	public class SaveOptions
	{
		public static SaveOptions DefaultEml { get; } = new SaveOptions();
	}

	public class License
	{
		/// <summary>
		/// Every stream is refused with InvalidOperationException, where Aspose applies a valid
		/// licence and throws only for a bad one.
		/// </summary>
		public void SetLicense(Stream stream) => throw new InvalidOperationException("Licence refused.");
	}
}

namespace Aspose.Email.Mime
{
	public class ContentType
	{
		public string MediaType { get; set; }

		public override string ToString() => MediaType;
	}
}

namespace Aspose.Email.Storage.Pst
{
	public class FolderInfo { }
}

namespace Aspose.Email.Storage.Mbox
{
	public class MboxrdStorageWriter { }
}
