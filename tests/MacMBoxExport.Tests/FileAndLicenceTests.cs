using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Graph.Models;
using Xunit;

namespace MacMBoxExport.Tests
{
	/// <summary>
	/// Shares the StandIns fixture with the other test classes in the collection, so they never run
	/// in parallel while touching the shared exporter and the global ConstantsDll fields.
	/// </summary>
	[Collection("stand-ins")]
	public class FileAndLicenceTests
	{
		/// <summary>
		/// A mixed message holding an HTML body with an inline image it references by Content-ID, a
		/// named text attachment, and an attachment whose file name contains &amp;, &lt; and &gt;.
		/// </summary>
		const string Report = "From: Ann Lee <ann@example.com>\r\nTo: Bob <bob@example.com>\r\nCc: carl@example.com\r\nSubject: Quarterly report\r\n" +
			"Date: Tue, 05 Mar 2024 07:08:09 +0000\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"m\"\r\n\r\n" +
			"--m\r\nContent-Type: multipart/related; boundary=\"r\"\r\n\r\n--r\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<p>See it&#39;s up</p><img src=\"cid:chart.png@x\">\r\n" +
			"--r\r\nContent-Type: image/png; name=\"chart.png\"\r\nContent-Disposition: inline; filename=\"chart.png\"\r\nContent-ID: <chart.png@x>\r\nContent-Transfer-Encoding: base64\r\n\r\nAAECAw==\r\n--r--\r\n" +
			"--m\r\nContent-Type: text/plain; name=\"notes.txt\"\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n\r\nQ1 notes\r\n" +
			"--m\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"Q&A <1>.txt\"\r\n\r\nQ&A\r\n--m--\r\n";
		/// <summary>
		/// A single-part plain message with no Cc and no attachments, whose subject contains '/',
		/// '?' and ':'.
		/// </summary>
		const string Plain = "From: ann@example.com\r\nTo: bob@example.com\r\nSubject: Re: Q1/Q2 report?\r\nDate: Tue, 05 Mar 2024 07:08:09 +0000\r\n\r\nJust text\r\n";
		readonly StandIns s;
		/// <summary>
		/// Shared across tests, which is why the filter lists are cleared before they are checked
		/// below.
		/// </summary>
		readonly MailboxExporter me = Constants.exporter;
		readonly string dir;

		public FileAndLicenceTests(StandIns s)
		{
			this.s = s;
			// xUnit makes a new instance for each test, so every test gets a fresh, empty folder.
			dir = Directory.CreateDirectory(Path.Combine(s.Home, "report" + Guid.NewGuid().ToString("N"))).FullName;
		}

		static MailMessage Load(string mime) => MailMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(mime)));

		string WriteReport(string mime)
		{
			MailMessage mail = Load(mime);
			// The report takes the parsed message and its MAPI conversion together; attachment
			// folders are created beside the XML, under dir.
			me.CreateXMLFile(mail, MapiMessage.FromMailMessage(mail, new MapiConversionOptions()), dir + "/report.xml", dir, "");
			return File.ReadAllText(dir + "/report.xml");
		}

		[Fact]
		public void WritesTheXmlReportWithItsAttachments()
		{
			string xml = WriteReport(Report);
			string folder = Assert.Single(Directory.GetDirectories(dir, "Quarterly report_*.msg"));
			Assert.Equal(new byte[] { 0, 1, 2, 3 }, File.ReadAllBytes(folder + "/chart.png"));
			Assert.Equal("Q1 notes", File.ReadAllText(folder + "/notes.txt").TrimEnd());
			Assert.Contains("<AttachentFolder FilePath= \"" + folder + "/chart.png\">", xml);
			Assert.Contains("<AttachentFolder FilePath= \"" + folder + "/notes.txt\">", xml);
			Assert.Contains("<![CDATA[" + Path.GetFileName(folder) + "/.html]]>", xml);
			Assert.Contains("</![CDATA[ATTACHMENT NAME]]><b>ATTACHMENT NAME</b>", xml);
			// With an HTML body, its markup replaces the bold placeholder, so only the CDATA
			// markers remain around it.
			Assert.Contains("<![CDATA[BODY RARE]]><p>See it&apos;s up</p><img src=\"cid:chart.png@x\"><![CDATA[BODY HTML]]>", xml);
			Assert.DoesNotContain("<b>BODY HTML</b>", xml);
			// The name written is the address's local part ("ann"), not the display name "Ann
			// Lee", and it is wrapped in bold inside CDATA.
			string Address(string name, string email) => "<MailAddress><MailAddressName><![CDATA[<b>" + name + "</b>]]></MailAddressName> <MailAddressEMail><![CDATA[<b>" + email + "</b>]]></MailAddressEMail></MailAddress>";
			Assert.Contains("<From><MailAddressList Type=\"From\">" + Address("ann", "ann@example.com"), xml);
			Assert.Contains("<To><MailAddressList Type=\"To\">" + Address("bob", "bob@example.com"), xml);
			Assert.Contains("<CC><MailAddressList Type=\"CC\">" + Address("carl", "carl@example.com"), xml);
			// a name with markup characters is escaped in the entry's path and text
			Assert.Contains("<AttachentFolder FilePath= \"" + folder + "/Q&amp;A &lt;1&gt;.txt\"><b>text/plain / <b>", xml);
			Assert.Contains("<b>Q&amp;A &lt;1&gt;.txt</b> / <b>Q&amp;A &lt;1&gt;.txt</b>", xml);
			Assert.Contains("<![CDATA[ SUBJECT ]]><![CDATA[<b>Quarterly report</b></![CDATA[ SUBJECT ]]>", xml);
			// Each time section splits "05 Mar 2024 07:08:09 +0000" into six fields, 2024, 3, 5,
			// 7, 8 and 9, with no zero padding; bold opens in the first field and closes after the
			// last.
			foreach (string m in new[] { "DELIVERY TIME DATE", "DELIVERY TIME", "MESSAGE TIME" })
			{
				string a = "<![CDATA[ " + m + " ]]>", z = "</![CDATA[ " + m + " ]]>";
				Assert.Contains(a + "<![CDATA[<b>2024" + z + a + "3" + z + a + "5" + z + a + "7" + z + a + "8" + z + a + "9" + z + "</b>" + z, xml);
			}
		}

		[Fact]
		public void LeavesTheAbsentSectionsOfTheReport()
		{
			string xml = WriteReport(Plain);
			// With no attachments, no attachment folder is created.
			Assert.Empty(Directory.GetDirectories(dir));
			Assert.Contains("<Attachments><b>ATTACHMENT NAME</b></Attachments>", xml);
			// Sections with no data keep their placeholder text, as this empty CC section and the
			// unfilled HTML body show.
			Assert.Contains("<CC><![CDATA[ CC ]]></CC>", xml);
			Assert.Contains("<BodyHtml><b>BODY HTML</b><![CDATA[BODY HTML]]></BodyHtml>", xml);
			Assert.Contains("<Body><![CDATA[BODY RARE]]>Just text", xml);
			Assert.Contains("<![CDATA[<b>Re: Q1/Q2 report?</b>", xml);
		}

		[Fact]
		public void NamesAMessageByEveryConvention()
		{
			MailMessage mail = Load(Plain);
			MapiMessage mapi = MapiMessage.FromMailMessage(mail, new MapiConversionOptions());
			// Expected name for each convention index from 0 to 11. Dates come out as day-month
			// followed by the year split into "20-24", and '/', '?' and ':' are dropped from the
			// subject. Index 10 returns the number passed in (42) and index 11 returns empty;
			// indexes 1 and 2 give the same name.
			string[] names = { "Re Q1Q2 report_05-03-20-24", "ann@example.com_Re Q1Q2 report_20-24-03-05", "ann@example.com_Re Q1Q2 report_20-24-03-05",
				"05-03-20-24", "20-24-03-05", "ann@example.com_Re Q1Q2 report_05-03-20-24_07-08-09", "ann@example.com_Re Q1Q2 report_07-08-09_05-03-20-24",
				"Re Q1Q2 report_ann@example.com_07-08-09_05-03-20-24", "05-03-20-24_07-08-09_ann@example.com_Re Q1Q2 report",
				"20-24-03-05_07-08-09_Re Q1Q2 report_ann@example.com", "42", "" };
			for (int i = 0; i < names.Length; i++)
			{
				Assert.Equal(names[i], me.GetSavingName(mapi, mail, 42, i));
			}
			// a quoted sender name and a quote in the subject leave no quote in the name
			MailMessage quoted = Load("From: \"Ann Lee\" <ann@example.com>\r\nSubject: The \"plan\"\r\nDate: Tue, 05 Mar 2024 07:08:09 +0000\r\n\r\nx\r\n");
			// The display name and the address are joined with a space once the quotes are
			// stripped.
			Assert.Equal("Ann Lee ann@example.com_The plan_20-24-03-05", me.GetSavingName(MapiMessage.FromMailMessage(quoted, new MapiConversionOptions()), quoted, 1, 1));
		}

		[Fact]
		public void NamesAMessageWithoutSubjectOrSender()
		{
			MailMessage mail = Load("To: bob@example.com\r\nDate: Tue, 05 Mar 2024 07:08:09 +0000\r\n\r\nx\r\n");
			MapiMessage mapi = MapiMessage.FromMailMessage(mail, new MapiConversionOptions());
			// A missing sender and subject leave empty fields, so their separators end up side by
			// side.
			Assert.Equal("__07-08-09_05-03-20-24", me.GetSavingName(mapi, mail, 1, 6));
			Assert.Equal("05-03-20-24_07-08-09__", me.GetSavingName(mapi, mail, 1, 8));
		}

		[Fact]
		public void TurnsAGraphMessageIntoALocalMessageAndSavesIt()
		{
			// Each recipient's name is the local part of its address.
			Recipient R(string a) => new Recipient { EmailAddress = new EmailAddress { Address = a, Name = a.Split('@')[0] } };
			Message graph = new Message
			{
				Subject = "Q1/Q2", Body = new ItemBody { ContentType = BodyType.Html, Content = "<p>Hello</p>" },
				ToRecipients = [R("bob@example.com")], CcRecipients = [R("carl@example.com")], BccRecipients = [R("dan@example.com")],
				From = R("ann@example.com"), ReplyTo = [R("reply@example.com")], ReceivedDateTime = new DateTimeOffset(2024, 3, 5, 7, 8, 9, TimeSpan.Zero),
				Attachments = [new FileAttachment { Name = "notes.txt", ContentType = "text/plain", ContentBytes = Encoding.UTF8.GetBytes("Q1 notes") }]
			};
			MailMessage mail = new MailMessage();
			// A unique destination name keeps earlier runs' files out of the listing checked
			// below.
			ViewController vc = new ViewController { IMAPDestPath = "Saved" + Guid.NewGuid().ToString("N") };
			Assert.True(vc.MessageToMessage(graph, ref mail));
			vc.SaveMessage(mail);
			// Saving the same message twice keeps both: the second file gets a "_1" suffix, and
			// the subject's '/' becomes '_'.
			vc.SaveMessage(mail);
			string folder = Path.Combine(s.Home, "Desktop", ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, vc.IMAPDestPath);
			// Ordinal ordering puts "Q1_Q2.eml" first because '.' sorts before '_'.
			Assert.Equal(new[] { "Q1_Q2.eml", "Q1_Q2_1.eml" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName).Order(StringComparer.Ordinal));
			MimeKit.MimeMessage eml = MimeKit.MimeMessage.Load(folder + "/Q1_Q2_1.eml");
			Assert.Equal(("<p>Hello</p>", "ann@example.com", "bob@example.com", "carl@example.com", "dan@example.com", "reply@example.com", new DateTime(2024, 3, 5, 7, 8, 9)),
				(eml.HtmlBody, eml.From.Mailboxes.Single().Address, eml.To.Mailboxes.Single().Address, eml.Cc.Mailboxes.Single().Address, eml.Bcc.Mailboxes.Single().Address, eml.ReplyTo.Mailboxes.Single().Address, eml.Date.DateTime));
			Assert.Equal(("Q1/Q2", "notes.txt", "Q1 notes"), (eml.Subject, eml.Attachments.Single().ContentDisposition.FileName, ((MimeKit.TextPart)eml.Attachments.Single()).Text));
		}

		static string ConfigFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR);

		static void DeleteConfig()
		{
			// Clears config.cfg and its backup; when the folder is absent there is nothing to
			// delete.
			foreach (string f in Directory.Exists(ConfigFolder) ? Directory.GetFiles(ConfigFolder, "config*") : []) { File.Delete(f); }
		}

		[Fact]
		public void ActivatesOverAnExistingConfigAndReadsItBack()
		{
			DeleteConfig();
			try
			{
				string type = "", email = "", lic = "";
				Assert.True(me.ActivateLic(ConstantsDll.LIC_TYPE_TRIAL, "old@example.com", "old-licence"));
				byte[] first = File.ReadAllBytes(ConfigFolder + "/config.cfg");
				// The activated e-mail is not stored as plain text in the file.
				Assert.DoesNotContain("old@example.com", Encoding.UTF8.GetString(first));
				// Activating over an existing config returns true even with an arbitrary key, and
				// first copies the old file byte for byte to config.cfg_bkp.
				Assert.True(me.ActivateLic(ConstantsDll.LIC_TYPE_FULL, "new@example.com", "not-the-key"));
				Assert.Equal(first, File.ReadAllBytes(ConfigFolder + "/config.cfg_bkp"));
				Assert.Equal(new[] { "config.cfg", "config.cfg_bkp" }, Array.ConvertAll(Directory.GetFiles(ConfigFolder, "config*"), Path.GetFileName).Order(StringComparer.Ordinal));
				Assert.Equal(ConstantsDll.LICFOUND, me.ReadLicFromConfigFile(ref type, ref email, ref lic));
				Assert.Equal((ConstantsDll.LIC_EMAIL_KEY_TYPE_FULL, "new@example.com", "not-the-key"), (type, email, lic));
				// An extra entry reads back by its value, and the licence fields still read the
				// same afterwards.
				me.AddEntryInToConfigFile("pwd=secret");
				Assert.Equal("secret", me.ReadEntryFromConfigFile());
				Assert.Equal(ConstantsDll.LICFOUND, me.ReadLicFromConfigFile(ref type, ref email, ref lic));
				Assert.Equal((ConstantsDll.LIC_EMAIL_KEY_TYPE_FULL, "new@example.com", "not-the-key"), (type, email, lic));
			}
			finally { DeleteConfig(); }
			string t = "", e = "", l = "";
			// Once the config is gone, both readers report CONFIGFILENOTPRESENT and the entry
			// reader returns an empty string.
			Assert.Equal((ConstantsDll.CONFIGFILENOTPRESENT, ConstantsDll.CONFIGFILENOTPRESENT, ""), (me.ReadLicFromConfigFile(ref t, ref e, ref l), me.CheckProductType(), me.ReadEntryFromConfigFile()));
		}

		[Fact]
		public void GivesTheKeyForAnEmail()
		{
			// "abc" is the standard MD5 test vector; the string and byte overloads both give
			// lowercase hex.
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", me.GetMD5Hash("abc"));
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", me.GetMD5Hash(Encoding.ASCII.GetBytes("abc")));
			// The key is deterministic and depends on both the e-mail and the licence type.
			string key = me.GetEncryptedEmail("ann@example.com", ConstantsDll.LIC_TYPE_TRIAL);
			Assert.Matches("^[0-9a-f]{32}$", key);
			Assert.Equal(key, me.GetEncryptedEmail("ann@example.com", ConstantsDll.LIC_TYPE_TRIAL));
			Assert.NotEqual(key, me.GetEncryptedEmail("bob@example.com", ConstantsDll.LIC_TYPE_TRIAL));
			Assert.NotEqual(key, me.GetEncryptedEmail("ann@example.com", ConstantsDll.LIC_TYPE_DEMO));
		}

		[Fact]
		public void RunsAsDemoWithAnUnlicensedConfig()
		{
			DeleteConfig();
			try
			{
				// A full activation whose key does not belong to the e-mail is reported as
				// PRODUCTSAVE.
				Assert.True(me.ActivateLic(ConstantsDll.LIC_TYPE_FULL, StandIns.SourceEmail, "0123456789abcdef0123456789abcdef"));
				Assert.Equal(ConstantsDll.PRODUCTSAVE, me.CheckProductType());
				// Preset so the assertion below shows that the run replaced it with TWOFIVE.
				ConstantsDll.strProdTypeG = "2";
				BackgroundWorker worker = new ViewController().StartExport([StandIns.SourceEmail, StandIns.SourceToken, StandIns.TargetEmail, StandIns.TargetToken]);
				// The worker runs in the background; polling until it is idle makes the product
				// type final before it is checked.
				while (worker.IsBusy) { Thread.Sleep(50); }
				Assert.Equal(ConstantsDll.TWOFIVE, ConstantsDll.strProdTypeG);
			}
			finally { DeleteConfig(); }
		}

		[Fact]
		public void LooksUpAddressesInTheFilterLists()
		{
			// Cleared first, since earlier tests may have filled the shared lists; empty lists
			// match nothing, not even an empty string.
			me.FromListF.Clear(); me.ToListF.Clear(); me.CcListF.Clear(); me.BccListF.Clear(); me.BodyListF.Clear();
			Assert.False(me.FindFileInFromFList("ann@example.com") || me.FindFileInToFList("") || me.FindFileInCcFList("") || me.FindFileInBccFList("") || me.FindFileInBodyFList(""));
			me.FromListF.Add("ann@example.com"); me.ToListF.Add("bob@example.com"); me.CcListF.Add("carl@example.com"); me.BccListF.Add("dan@example.com"); me.BodyListF.Add("hello");
			Assert.True(me.FindFileInFromFList("ann@example.com") && me.FindFileInToFList("bob@example.com") && me.FindFileInCcFList("carl@example.com") && me.FindFileInBccFList("dan@example.com") && me.FindFileInBodyFList("hello"));
			// Matching is exact and case-sensitive, a prefix such as "hell" does not match, and
			// each lookup checks only its own list.
			Assert.False(me.FindFileInFromFList("Ann@example.com") || me.FindFileInToFList("ann@example.com") || me.FindFileInCcFList("bob@example.com") || me.FindFileInBccFList("carl@example.com") || me.FindFileInBodyFList("hell"));
		}

		[Fact]
		public void MachineDetailsAndLibraryLicencesFailSoft()
		{
			string os = "x", bv = "x", cn = "x", un = "x";
			Assert.False(me.IsAppleSiliconHardware());
			// On the test host the call returns 4 and blanks all four outputs, even though they
			// were preset to "x".
			Assert.Equal((4, "", "", "", ""), (me.GetMcInfoSw(ref os, ref bv, ref cn, ref un), os, bv, cn, un));
			// These calls only need to finish without throwing.
			me.MBLic();
			me.ReadEncodedLic();
		}
	}
}
