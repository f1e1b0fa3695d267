using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace MacMBoxExport.Tests
{
	// Jobs 5-7: the source mail service. Each test signs in afresh (code from the stand-in, exchanged by the program), so
	// a token another test class expired does not matter; an "expired" token is one the service does not take.
	[Collection("stand-ins")]
	public class SourceTests : IDisposable
	{
		const string Acc = "1000000000001", Acc2 = "1000000000002";
		readonly StandIns s;
		readonly MailboxExporter me = Constants.exporter;
		readonly string zatd = ConstantsDll.ZATD, acId = ConstantsDll.acId, tag = Guid.NewGuid().ToString("N")[..8];

		public SourceTests(StandIns s)
		{
			this.s = s;
			ConstantsDll.ZLType = "Z";
			ConstantsDll.acId = Acc;
			ConstantsDll.acIdD = Acc2;
			ConstantsDll.MailDataCenterZD = ConstantsDll.ZSERVER;
			ConstantsDll.gUsedEmail = StandIns.SourceEmail;
			ConstantsDll.DataCenterZ = ConstantsDll.RetStr1664;
			Assert.Equal(630, me.ExchangeCodeForTokensAsync(s.Get("/stub/code"), ConstantsDll.RetStr1664).Result);
		}

		public void Dispose()
		{
			ConstantsDll.ZATD = zatd;
			ConstantsDll.acId = acId;
		}

		static string Expired() => ConstantsDll.ZATD = "expired-" + Guid.NewGuid().ToString("N");

		static JsonElement[] Data(string json) => JsonDocument.Parse(json).RootElement.GetProperty("data").EnumerateArray().ToArray();

		static string[] Values(JsonElement[] items, string name) => items.Select(x => x.GetProperty(name).GetString()).ToArray();

		// Folder path -> id, as the service lists the account's folders.
		Dictionary<string, string> Folders(string acc) => Data(me.ListFoldersAsync(ConstantsDll.ZATD, acc, ConstantsDll.ZSERVER).Result).ToDictionary(f => f.GetProperty("path").GetString(), f => f.GetProperty("folderId").GetString());

		[Fact]
		public async Task SignInThroughTheBrowserGetsATokenTheServiceTakes()
		{
			string before = ConstantsDll.ZATD;
			ConstantsDll.ZREC = "";
			// the stand-in page gives a code only to the accounts server's authorisation address
			Assert.Equal(630, me.ZAuth());
			Assert.NotEqual(before, ConstantsDll.ZATD);
			Assert.Equal(("us", ConstantsDll.RetStr1664, ConstantsDll.ZSERVER), (ConstantsDll.location, ConstantsDll.DataCenterZ, ConstantsDll.MailDataCenterZ));
			Assert.Equal(ConstantsDll.ZATD, ConstantsDll.httpZD.DefaultRequestHeaders.Authorization.Parameter);
			Assert.Equal(new[] { Acc, Acc2 }, Values(Data((await me.GetAccountsAsync(ConstantsDll.ZATD, ConstantsDll.ZSERVER)).Single()), "accountId"));
			// the sign-in's refresh token is kept: a renewal gives another token the service takes
			before = ConstantsDll.ZATD;
			Assert.Equal(630, await me.ZohoAuth());
			Assert.NotEqual(before, ConstantsDll.ZATD);
			Assert.Contains("/Inbox", Folders(Acc).Keys);
			// the folder client is the signed-in one: a lone folder is made at the top on the first call
			string id = null;
			Assert.Equal(1, me.createZFolder(tag, ref id));
			Assert.Equal(id, Folders(Acc2)["/" + tag]);
		}

		[Theory]
		[InlineData("STUB_ERROR", "access_denied")]
		[InlineData("STUB_LOCATION", "xx")]
		public void ASignInWithAnErrorOrAnUnknownLocationFails(string setting, string value)
		{
			string before = ConstantsDll.ZATD;
			Environment.SetEnvironmentVariable(setting, value);
			try { Assert.Equal(0, me.ZAuth()); }
			finally { Environment.SetEnvironmentVariable(setting, null); }
			Assert.Equal((before, ConstantsDll.RetStr1664), (ConstantsDll.ZATD, ConstantsDll.DataCenterZ));
		}

		[Fact]
		public async Task ListsAccountsAndFolders()
		{
			JsonElement[] accounts = Data((await me.GetAccountsAsync(ConstantsDll.ZATD, ConstantsDll.ZSERVER)).Single());
			Assert.Equal(new[] { StandIns.SourceEmail, "user2@example.com" }, Values(accounts, "primaryEmailAddress"));
			Dictionary<string, string> folders = Folders(Acc);
			Assert.Equal(new[] { "/Bulk", "/Drafts", "/Empty", "/Inbox", "/Sent" }, folders.Keys.Order());
			// each list also leaves a dated copy
			Func<int> copies = () => Directory.GetFiles(Path.GetDirectoryName(ConstantsDll.EmailDataFolder), "*Folder_List_*", SearchOption.AllDirectories).Length;
			int before = copies();
			Assert.Equal(folders, Folders(Acc));
			Assert.Equal(before + 1, copies());
		}

		[Fact]
		public async Task ListsPagesOfAFoldersMessagesAndDownloadsOne()
		{
			Dictionary<string, string> folders = Folders(Acc);
			// a page of each folder from start (ListMessagesAsync behind a cache)
			ConstantsDll.pagesize = 10;
			ConstantsDll.start = 2;
			Assert.Equal(new[] { "Meeting on Friday", "Lunch" }, Values(Data(await me.ListMessagesDAsync(Acc, folders["/Inbox"])), "subject"));
			ConstantsDll.start = 1;
			JsonElement[] inbox = Data(await me.ListMessagesDAsync(Acc, folders["/Inbox"]));
			Assert.Equal(new[] { "Quarterly report", "Meeting on Friday", "Lunch" }, Values(inbox, "subject"));
			Assert.Equal(new[] { "Re: Meeting on Friday" }, Values(Data(await me.ListMessagesDAsync(Acc, folders["/Sent"])), "subject"));
			// the download is the message's MIME text, and its JSON is kept under the account's e-mail
			string id = inbox[0].GetProperty("messageId").GetString();
			string mime = await Task.Run(() => me.DownloadOriginalMessageAsync(Acc, id));
			Assert.Contains("Subject: Quarterly report", mime);
			Assert.True(File.Exists(Path.Combine(ConstantsDll.EmailDataFolder, StandIns.SourceEmail, Acc, id + ".json")));
		}

		[Fact]
		public void CreatesAFolderPathInTheSecondAccount()
		{
			string id = null;
			Assert.Equal(1, me.createZFolder("/" + tag + "/2020/Inbox", ref id));
			Dictionary<string, string> folders = Folders(Acc2);
			Assert.Equal(id, folders["/" + tag + "/2020/Inbox"]);
			// known segments are reused; a one-letter segment is a folder like any other, and braces in a name still list
			Assert.Equal(1, me.createZFolder("/" + tag + "/2020/Sent", ref id));
			Assert.Equal(1, me.createZFolder("A/B/Notes {old}", ref id));
			Dictionary<string, string> after = Folders(Acc2);
			Assert.Equal(new[] { "/" + tag + "/2020/Sent", "/A", "/A/B", "/A/B/Notes {old}" }.Order(), after.Keys.Except(folders.Keys).Order());
			Assert.Equal(id, after["/A/B/Notes {old}"]);
		}

		[Fact]
		public async Task AnExpiredTokenIsRenewedOnceAndTheCallResent()
		{
			Expired();
			Assert.Equal(2, Data((await me.GetAccountsAsync(ConstantsDll.ZATD, ConstantsDll.ZSERVER)).Last()).Length);
			Expired();
			string inbox = Folders(Acc)["/Inbox"];
			Expired();
			ConstantsDll.start = 3;
			JsonElement[] page = Data(await me.ListMessagesDAsync(Acc, inbox));
			Assert.Equal(new[] { "Lunch" }, Values(page, "subject"));
			Expired();
			Assert.Contains("Subject: Lunch", await Task.Run(() => me.DownloadOriginalMessageAsync(Acc, page[0].GetProperty("messageId").GetString())));
			// the folder client renews through BDT.Program
			BDT.Program.CLIENT_N1.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Zoho-oauthtoken", Expired());
			string id = null;
			Assert.Equal(1, me.createZFolder("/" + tag + "/renewed", ref id));
			Assert.Equal(id, Folders(Acc2)["/" + tag + "/renewed"]);
		}

		[Fact]
		public async Task AFailedRenewalEndsTheCall()
		{
			string bulk = Folders(Acc)["/Bulk"];
			ConstantsDll.start = 1;
			string msg = Data(await me.ListMessagesDAsync(Acc, bulk))[0].GetProperty("messageId").GetString();
			ConstantsDll.ZREC = "gone";
			Expired();
			Assert.Equal(649, await me.ZohoAuth());
			Assert.Contains("INVALID_TOKEN", (await me.GetAccountsAsync(ConstantsDll.ZATD, ConstantsDll.ZSERVER)).Last());
			Assert.Null(await Task.Run(() => me.DownloadOriginalMessageAsync(Acc, msg)));
			ConstantsDll.start = 99;
			await Assert.ThrowsAnyAsync<Exception>(() => me.ListMessagesDAsync(Acc, bulk));
			BDT.Program.CLIENT_N1.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
			string id = null;
			Assert.Equal(-1, me.createZFolder("/" + tag + "/a", ref id));
		}
	}
}
