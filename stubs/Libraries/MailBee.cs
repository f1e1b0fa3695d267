// Stands in for MailBee.NET (not served): the global licence key and a message that parses MIME through MimeKit.
using System;
using System.IO;
using MimeKit;

namespace MailBee
{
	public static class Global
	{
		[Obsolete("Kept for old callers.")]
		public static string LicenseKey { get; set; }
	}
}

namespace MailBee.Mime
{
	public class MailMessage
	{
		public bool LoadMessage(byte[] data) => MimeMessage.Load(new MemoryStream(data)) != null;
	}
}
