/*
 * Runs the exporter's target-side operations against the service that StandIns started: messages
 * and their attachments, contact folders and contacts, calendars and events. Each test-class
 * instance sets the shared ConstantsDll statics (target mailbox, authentication results, Graph
 * clients, NetNotAvl) and builds the clients, so these tests rely on the collection running one at
 * a time. Every folder and item name carries a random tag, so tests that share one long-running
 * service do not find one another's data. The last two tests call the service's /stub endpoints to
 * expire tokens or fail creates, then check the empty or null results and the NetNotAvl flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;
using Xunit;
using Attachment = Aspose.Email.Attachment;

namespace MacMBoxExport.Tests
{
	// Jobs 8-11: the target side through Graph, with the clients built as the program builds them.
	[Collection("stand-ins")]
	public class TargetTests
	{
		const string Box = "targettests@example.com";
		readonly StandIns s;
		readonly MailboxExporter me = Constants.exporter;
		/// <summary>
		/// The token is new for each instance. The tag is the first 8 hex characters of a new Guid.
		/// </summary>
		readonly string token = "tt-" + Guid.NewGuid().ToString("N"), tag = Guid.NewGuid().ToString("N")[..8];

		public TargetTests(StandIns s)
		{
			this.s = s;
			// as ViewController.StartExport and RefreshOTar do
			ConstantsDll.target_email = Box;
			// The same AuthenticationResult, holding the per-instance token and the latest
			// possible expiry, is stored in both result and resultTar before the two Graph clients
			// are created.
			ConstantsDll.result = ConstantsDll.resultTar = new AuthenticationResult(token, false, null, DateTimeOffset.MaxValue, DateTimeOffset.MaxValue, null, null, null, null, Guid.Empty);
			me.CreateMSGraphObj();
			me.CreateMSGraphObjTar();
			ConstantsDll.clientTar = Aspose.Email.Clients.Graph.GraphClient.GetClient(token, ConstantsDll.GRAPHURL, Box);
			// NetNotAvl is static, and earlier tests deliberately leave it true, so it is cleared
			// here.
			ConstantsDll.NetNotAvl = false;
		}

		/// <summary>
		/// day becomes the day of the month in Date, so it must lie between 1 and 31 or the
		/// DateTime constructor throws.
		/// </summary>
		static MailMessage Mail(string subject, int day, params Attachment[] atts)
		{
			MailMessage m = new MailMessage { Subject = subject, Body = "body of " + subject, From = new MailAddress("from@example.com", "From"), Date = new DateTime(2024, 1, day, 0, 0, 0, DateTimeKind.Utc) };
			m.To.Add(new MailAddress(Box, ""));
			m.Attachments.AddRange(atts);
			return m;
		}

		/// <summary>
		/// Reads the service's users path directly, without the exporter, to see what was actually
		/// stored.
		/// </summary>
		JsonElement GetJson(string path) => JsonDocument.Parse(s.Get("/v1.0/users/" + Box + path)).RootElement;

		[Fact]
		public async Task CountsPagesAndListsTargetMessages()
		{
			string folder = me.CreateFolderOut("Count " + tag);
			string[] ids = new string[23];
			// Creates 23 messages. i = 0 to 10 gives 11 subjects "needle i", and the other 12 are
			// "hay". The days run 1 to 23, and only message 0 carries the two-byte attachment.
			for (int i = 0; i < 23; i++)
				ids[i] = (await me.CreateMessageMSGraph(Mail(i < 11 ? "needle " + i : "hay", i + 1, i == 0 ? [new Attachment("a.txt", "text/plain", new byte[] { 65, 66 })] : []), false, folder)).Id;
			Assert.Equal(11, await MailboxExporter.CountMessagesAsync(Box, folder, "needle", token));
			Assert.Equal(12, await MailboxExporter.CountMessagesAsync(Box, folder, "hay", token));
			ConstantsDll.ZAT = token;
			ConstantsDll.pagesize = 10;
			// start is 1-based, as the window sets it
			ConstantsDll.start = 1;
			Assert.Equal(ids[..10], JsonDocument.Parse(await MailboxExporter.FetchPageAsync(folder, "needle")).RootElement.GetProperty("value").EnumerateArray().Select(x => x.GetProperty("id").GetString()));
			ConstantsDll.start = 11;
			Assert.Equal(1, JsonDocument.Parse(await MailboxExporter.FetchPageAsync(folder, "needle")).RootElement.GetProperty("value").GetArrayLength());
			Assert.Equal(ids.Reverse(), await MailboxExporter.GetAllMessagesInMailFolder(ConstantsDll.GRAPHURL + "/users/" + Box + "/mailFolders/" + folder + "/messages", token));
			AttachmentCollectionResponse atts = await me.GetAttachmentsForMessageWalker(ids[0]);
			Assert.Equal(("a.txt", 2), Assert.Single(atts.Value.Select(a => (a.Name, a.Size))));
			Assert.Empty((await me.GetAttachmentsForMessageWalker(ids[1])).Value);
		}

		[Fact]
		public async Task CopiesContactsIntoAFolderAndTheDefaultFolder()
		{
			string name = "Contacts " + tag;
			// FindContactFolder returns an empty string when no folder has that name, and the
			// folder id once one exists.
			Assert.Equal("", await me.FindContactFolder(name));
			string folder = await me.CreateContactFolder(name);
			Assert.Equal(folder, await me.FindContactFolder(name));
			// The expected personalNotes below is this RTF as plain text: \par becomes a newline
			// and \'e9 becomes é.
			MapiContact c = new MapiContact { Subject = "Ann", BodyRtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Met at the fair\par Caf\'e9}", Photo = new MapiContact.ContactPhoto { Data = new byte[] { 1, 2, 3 } } };
			c.NameInfo.GivenName = "Ann";
			c.NameInfo.Surname = "Lee " + tag;
			c.ElectronicAddresses.Email1 = new MapiContact.Email { AddressType = "SMTP", EmailAddress = "ann@example.com", DisplayName = "Ann Lee" };
			c.Telephones.HomeTelephoneNumber = "111";
			Contact made = await me.CreateSingleContact(c, folder, false);
			JsonElement got = GetJson("/contactFolders/" + folder + "/contacts").GetProperty("value").EnumerateArray().Single();
			Assert.Equal(made.Id, got.GetProperty("id").GetString());
			Assert.Equal("ann@example.com", got.GetProperty("emailAddresses")[0].GetProperty("address").GetString());
			Assert.Equal("111", got.GetProperty("homePhones").EnumerateArray().Single().GetString());
			// no dates set, so none is added to the notes
			Assert.Equal("Met at the fair\nCafé", got.GetProperty("personalNotes").GetString());
			Assert.Equal(new byte[] { 1, 2, 3 }, await s.Http.GetByteArrayAsync(s.Url + "/v1.0/me/contacts/" + made.Id + "/photo/$value"));
			// With a null folder and true, the contact goes to the default folder. The photo is
			// fetched under /me/contacts in both cases.
			Contact root = await me.CreateSingleContact(c, null, true);
			Assert.Equal(new byte[] { 1, 2, 3 }, await s.Http.GetByteArrayAsync(s.Url + "/v1.0/me/contacts/" + root.Id + "/photo/$value"));
			// The surname is changed so that the second contact, made by CreateContactGarTarAsync,
			// can be told apart from the first in the same folder.
			c.NameInfo.Surname = "Full " + tag;
			Contact full = await me.CreateContactGarTarAsync(c, folder, false);
			// no instant-messaging address, so an empty list
			Assert.Contains(GetJson("/contactFolders/" + folder + "/contacts").GetProperty("value").EnumerateArray(), x => x.GetProperty("id").GetString() == full.Id && x.GetProperty("surname").GetString() == "Full " + tag && x.GetProperty("imAddresses").GetArrayLength() == 0);
			Assert.NotNull((await me.CreateContactGarTarAsync(c, null, true)).Id);
		}

		[Fact]
		public async Task FindsOrCreatesCalendarsAndPostsAnEvent()
		{
			string name = "Cal " + tag, name2 = "Cal2 " + tag;
			// One finder uses the Graph SDK and the other uses the Aspose client in clientTar.
			// Both must return an empty string when the folder is missing and the same id once it
			// exists, whichever method created it.
			Assert.Equal("", await me.FindCalendarFolder(name));
			Assert.Equal("", me.FindCalendarFolderAspose(name));
			string cal = await me.CreateCandendarFolder(name);
			Assert.Equal(cal, await me.FindCalendarFolder(name));
			Assert.Equal(cal, me.FindCalendarFolderAspose(name));
			string cal2 = await me.CreateCandendarFolderAspose(name2);
			Assert.Equal(cal2, me.FindCalendarFolderAspose(name2));
			Assert.NotEqual(cal, cal2);
			Event ev = await me.CreateEventInTarget(new Event { Subject = "Meet " + tag, Start = new DateTimeTimeZone { DateTime = "2024-02-01T10:00:00", TimeZone = "UTC" } }, cal2);
			// Single also proves that exactly one event reached cal2.
			JsonElement got = GetJson("/calendars/" + cal2 + "/events").GetProperty("value").EnumerateArray().Single();
			Assert.Equal(ev.Id, got.GetProperty("id").GetString());
			Assert.Equal("Meet " + tag, got.GetProperty("subject").GetString());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task PostsAMessageWithItsAttachmentsAsDriveLinks(bool draft)
		{
			string folder = me.CreateFolderOut("Links " + tag), small = "small #" + tag + ".txt", big = "big " + tag + ".bin";
			// Clears the drive folder named ConstantsDll.INSTA_MAIL so that links from earlier
			// runs do not linger. The response is not checked, so the folder need not exist.
			await s.Http.DeleteAsync(s.Url + "/v1.0/me/drive/root:/" + ConstantsDll.INSTA_MAIL);
			// two read messages with files of the same names, and an unread one; each with an inline picture
			for (int k = 0; k < 3; k++)
			{
				// The big file is 1000 bytes over Constants.FOUR_Q_MB, seeded by k so its content
				// differs per message. The small file is 104,105 for k=0 and 104,106 for k=1, so
				// each link check proves the link points to that message's own upload even though
				// the names repeat.
				byte[] bigData = new byte[Constants.FOUR_Q_MB + 1000];
				new Random(k).NextBytes(bigData);
				(string, byte[])[] files = k < 2 ? [(small, new byte[] { 104, (byte)(105 + k) }), (big, bigData)] : [];
				MailMessage m = Mail("links " + tag, 3, files.Select(f => new Attachment(f.Item1, "text/plain", f.Item2)).ToArray());
				m.SetHtmlBody("<p>see <img src=\"cid:pic@x\"></p>", true);
				m.LinkedResources.Add(new Attachment("pic.png", "image/png", new byte[] { 137, 80, (byte)k }) { ContentId = "pic@x" });
				// The second argument is the read flag. It is true for k = 0 and 1, matching the
				// isRead check below.
				Message made = draft ? await me.CreateMessageMSGraphInDraft(m, k < 2, folder) : await me.CreateMessageMSGraph(m, k < 2, folder);
				JsonElement got = GetJson("/messages/" + made.Id);
				Assert.Equal(k < 2, got.GetProperty("isRead").GetBoolean());
				// Only the inline picture remains an attachment, with its content id and its 3
				// bytes. The files are expected to appear instead as links in the body.
				Microsoft.Graph.Models.Attachment pic = Assert.Single((await me.GetAttachmentsForMessageWalker(made.Id)).Value);
				Assert.Equal((true, "pic@x", 3), (pic.IsInline, ((FileAttachment)pic).ContentId, pic.Size));
				string body = got.GetProperty("body").GetProperty("content").GetString();
				foreach ((string n, byte[] data) in files)
				{
					// the link, opened as the drive item it names
					string item = Regex.Match(body, "<a href=\"([^\"]*)\">" + Regex.Escape(n) + "</a>").Groups[1].Value.Replace(s.Url, s.Url + "/v1.0/me");
					Assert.Contains(JsonDocument.Parse(await s.Http.GetStringAsync(item)).RootElement.GetProperty("permissions").EnumerateArray(), p => p.GetProperty("invitation").GetProperty("email").GetString() == Box);
					Assert.Equal(data, await s.Http.GetByteArrayAsync(item + ":/content"));
				}
			}
		}

		[Fact]
		public async Task AnExpiredTokenIsRenewedOnceOrEndsInTheFailureValue()
		{
			string folder = me.CreateFolderOut("Expire " + tag), url = ConstantsDll.GRAPHURL + "/users/" + Box + "/mailFolders/" + folder + "/messages";
			string id = (await me.CreateMessageMSGraph(Mail("expire " + tag, 1), false, folder)).Id;
			await me.CreateCandendarFolder("Expire " + tag);
			// the raw requests renew through the sign-in's refresh token
			HttpResponseMessage r = await s.Http.PostAsync("https://" + ConstantsDll.RetStr1664 + "/oauth/v2/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = s.Get("/stub/code") }));
			ConstantsDll.ZREC = JsonDocument.Parse(await r.Content.ReadAsStringAsync()).RootElement.GetProperty("refresh_token").GetString();
			ConstantsDll.DataCenterZ = ConstantsDll.RetStr1664;
			// After /stub/expire, the first two raw calls still succeed, which shows that they
			// renewed through ZREC. With ZREC set to "gone", renewal fails: the count returns
			// NumericConstants.Get(28987) and the list returns null.
			s.Post("/stub/expire");
			try
			{
				Assert.Equal(1, await MailboxExporter.CountMessagesAsync(Box, folder, tag, token));
				Assert.Equal([id], await MailboxExporter.GetAllMessagesInMailFolder(url, token));
				ConstantsDll.ZREC = "gone";
				Assert.Equal(StringTable.NumericConstants.Get(28987), await MailboxExporter.CountMessagesAsync(Box, folder, tag, token));
				Assert.Null(await MailboxExporter.GetAllMessagesInMailFolder(url, token));
				// the Graph clients renew through MSAL, which holds no signed-in account here
				Assert.Equal("", me.FindCalendarFolderAspose("Expire " + tag));
				Assert.Equal("", await me.CreateCandendarFolderAspose("Expire2 " + tag));
				Assert.Null(await me.GetAttachmentsForMessageWalker(id));
				Assert.Null((await me.CreateSingleContact(new MapiContact(), null, true)).Id);
				Assert.Null(await me.CreateContactGarTarAsync(new MapiContact(), null, true));
				Assert.Null(await me.CreateMessageMSGraph(Mail("late", 1), false, folder));
				Assert.False(ConstantsDll.NetNotAvl);
			}
			finally { s.Post("/stub/revive"); }
		}

		[Fact]
		public async Task AFailedPostReturnsNullAndALostConnectionSetsNetNotAvl()
		{
			string folder = me.CreateFolderOut("Fail " + tag);
			// count=1 fails only the next create. Without abort, the result is null and NetNotAvl
			// stays unset. With abort=true, both posting paths set it, and NetNotAvl is cleared in
			// between so that each path is checked on its own.
			s.Post("/stub/fail-create?count=1");
			Assert.Null(await me.CreateMessageMSGraph(Mail("fail", 1), false, folder));
			Assert.False(ConstantsDll.NetNotAvl);
			s.Post("/stub/fail-create?count=1&abort=true");
			Assert.Null(await me.CreateMessageMSGraph(Mail("abort", 1), false, folder));
			Assert.True(ConstantsDll.NetNotAvl);
			ConstantsDll.NetNotAvl = false;
			s.Post("/stub/fail-create?count=1&abort=true");
			Assert.Null(await me.CreateMessageMSGraphInDraft(Mail("abort", 1), false, folder));
			Assert.True(ConstantsDll.NetNotAvl);
			Assert.NotNull(await me.CreateMessageMSGraph(Mail("after", 1), false, folder));
			// the calendar client, made by its own factory, at a closed port
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			ConstantsDll.clientTar = Aspose.Email.Clients.Graph.GraphClient.GetClient(token, "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/v1.0", Box);
			l.Stop();
			ConstantsDll.NetNotAvl = false;
			Assert.Equal("", me.FindCalendarFolderAspose("x"));
			Assert.True(ConstantsDll.NetNotAvl);
			ConstantsDll.NetNotAvl = false;
			Assert.Equal("", await me.CreateCandendarFolderAspose("x"));
			Assert.True(ConstantsDll.NetNotAvl);
		}
	}
}
