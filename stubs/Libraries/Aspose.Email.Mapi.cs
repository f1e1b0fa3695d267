// Stands in for Aspose.Email.Mapi (paid library): the MAPI view of a message, built from the MIME message, and a
// contact as plain data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aspose.Email.Mapi
{
	/// <summary>
	/// Only two body kinds exist here, while Aspose's BodyContentType also has an RTF kind, so an
	/// RTF body can never be reported by this stub.
	/// </summary>
	public enum BodyContentType { PlainText, Html }

	public class MapiConversionOptions { }

	public static class MapiPropertyTag
	{
		public const long PR_ATTACH_CONTENT_ID = 0x3712001E, PR_ATTACH_CONTENT_ID_W = 0x3712001F;
	}

	public class MapiProperty(string value)
	{
		public string GetString() => value;
	}

	public class MapiAttachment
	{
		internal byte[] Data;

		public Dictionary<long, MapiProperty> Properties { get; } = new Dictionary<long, MapiProperty>();
		public string DisplayName { get; set; }
		public string LongFileName { get; set; }
		public string FileName { get; set; }
		public string Extension { get; set; }
		public string MimeTag { get; set; }

		public void Save(string path) => File.WriteAllBytes(path, Data);
	}

	public class MapiMessage
	{
		public string Subject { get; set; }
		public string Body { get; set; }
		public string BodyHtml { get; set; }
		public BodyContentType BodyType { get; set; }
		public DateTime DeliveryTime { get; set; }
		public List<MapiAttachment> Attachments { get; } = new List<MapiAttachment>();

		public static MapiMessage Load(Stream stream) => FromMailMessage(MailMessage.Load(stream), null);

		// Attachments and inline parts all become attachments; an inline part keeps its content id.
		public static MapiMessage FromMailMessage(MailMessage m, MapiConversionOptions options)
		{
			// The options argument is ignored, so every call converts the same way, unlike Aspose,
			// whose conversion options carry settings that change the result; BodyHtml also comes
			// out as "" rather than null when there is no HTML body.
			MapiMessage r = new MapiMessage { Subject = m.Subject, Body = m.Body, BodyHtml = m.HtmlBody ?? "", DeliveryTime = m.Date,
				BodyType = string.IsNullOrEmpty(m.HtmlBody) ? BodyContentType.PlainText : BodyContentType.Html };
			foreach (Attachment a in m.Attachments.Concat(m.LinkedResources))
			{
				MapiAttachment x = new MapiAttachment { Data = a.Data, DisplayName = a.Name, LongFileName = a.FileName, FileName = a.FileName,
					Extension = Path.GetExtension(a.FileName), MimeTag = a.ContentType.MediaType };
				if (a.ContentId != null)
					x.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W] = new MapiProperty(a.ContentId);
				r.Attachments.Add(x);
			}
			return r;
		}
	}

	public class MapiContact
	{
		public string Subject { get; set; }
		public string BodyRtf { get; set; }
		public string[] Categories { get; set; }
		public ContactPhoto Photo { get; set; }
		public Professional ProfessionalInfo { get; } = new Professional();
		public Electronic ElectronicAddresses { get; } = new Electronic();
		public Name NameInfo { get; } = new Name();
		public Phones Telephones { get; } = new Phones();
		public Addresses PhysicalAddresses { get; } = new Addresses();
		public Personal PersonalInfo { get; } = new Personal();

		public class ContactPhoto
		{
			public byte[] Data { get; set; }
		}

		public class Professional
		{
			public string Profession { get; set; }
			public string JobTitle { get; set; }
			public string Title { get; set; }
			public string CompanyName { get; set; }
			public string DepartmentName { get; set; }
			public string Assistant { get; set; }
			public string ManagerName { get; set; }
			public string OfficeLocation { get; set; }
		}

		public class Email
		{
			public string AddressType { get; set; }
			public string EmailAddress { get; set; }
			public string DisplayName { get; set; }
		}

		public class Electronic
		{
			public Email Email1 { get; set; } = new Email();
			public Email Email2 { get; set; } = new Email();
			public Email Email3 { get; set; } = new Email();
		}

		public class Name
		{
			public string GivenName { get; set; }
			public string MiddleName { get; set; }
			public string Surname { get; set; }
			public string DisplayNamePrefix { get; set; }
			public string Nickname { get; set; }
			public string Generation { get; set; }
			public string DisplayName { get; set; }
			public string FileUnder { get; set; }
			public string Initials { get; set; }
		}

		public class Phones
		{
			public string BusinessTelephoneNumber { get; set; }
			public string Business2TelephoneNumber { get; set; }
			public string MobileTelephoneNumber { get; set; }
			public string HomeTelephoneNumber { get; set; }
			public string Home2TelephoneNumber { get; set; }
		}

		public class Address
		{
			public string Street { get; set; }
			public string City { get; set; }
			public string PostalCode { get; set; }
			public string StateOrProvince { get; set; }
			public string Country { get; set; }
		}

		public class Addresses
		{
			public Address WorkAddress { get; } = new Address();
			public Address HomeAddress { get; } = new Address();
			public Address OtherAddress { get; } = new Address();
		}

		public class Personal
		{
			public DateTime WeddingAnniversary { get; set; }
			public DateTime Birthday { get; set; }
			public string[] Children { get; set; }
			public string SpouseName { get; set; }
			public string BusinessHomePage { get; set; }
			public string InstantMessagingAddress { get; set; }
			public string Notes { get; set; }
		}
	}
}
