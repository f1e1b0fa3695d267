using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MacMBoxExport.Tests
{
	// The export job (jobs 1-4): the program's start copies the sample mailbox (Bulk, Drafts, Empty, Inbox, Sent)
	// into the stand-in target; results are read back from the stand-in as what the run added.
	[Collection("stand-ins")]
	public class ExportTests
	{
		static readonly string[] Args = { StandIns.SourceEmail, StandIns.SourceToken, StandIns.TargetEmail, StandIns.TargetToken };
		readonly StandIns s;

		public ExportTests(StandIns s) { this.s = s; ConstantsDll.NetNotAvl = false; }

		static string Said(Action a)
		{
			TextWriter o = Console.Out;
			StringWriter w = new StringWriter();
			Console.SetOut(w);
			try { a(); }
			finally { Console.SetOut(o); }
			return w.ToString();
		}

		// Runs the start with vc's options; returns the alerts printed and the export log lines written (time stamps cut).
		static (string Said, string Log) Run(ViewController vc, params string[] args)
		{
			string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, "Logs", "ExportLog.txt");
			int start = File.Exists(log) ? File.ReadAllText(log).Length : 0;
			string said = Said(() =>
			{
				BackgroundWorker worker = vc.StartExport(Args.Concat(args).ToArray());
				while (worker.IsBusy) { Thread.Sleep(50); }
			});
			return (said, Regex.Replace(File.ReadAllText(log)[start..], @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d ", "", RegexOptions.Multiline));
		}

		JsonElement[] Items(string path) => JsonDocument.Parse(s.Get("/v1.0/users/" + StandIns.TargetEmail + path)).RootElement.GetProperty("value").EnumerateArray().ToArray();

		// The target's top-level folders, or a folder's sub-folders: name -> id.
		Dictionary<string, string> Folders(string parent = null) => Items(parent == null ? "/mailFolders" : "/mailFolders/" + parent + "/childFolders").ToDictionary(f => f.GetProperty("displayName").GetString(), f => f.GetProperty("id").GetString());

		JsonElement[] Messages(string id, int skip = 0) => Items("/mailFolders/" + id + "/messages?$top=999&$skip=" + skip);

		Dictionary<string, int> Counts() => Folders().ToDictionary(f => f.Key, f => Messages(f.Value).Length);

		// The messages a run added to a top-level folder.
		JsonElement[] Added(Dictionary<string, int> before, string folder) => Messages(Folders()[folder], before.GetValueOrDefault(folder));

		static string[] Subjects(JsonElement[] m) => m.Select(x => x.GetProperty("subject").GetString() + (x.GetProperty("isRead").GetBoolean() ? " (read)" : "")).ToArray();

		[Theory]
		[InlineData("16")]
		[InlineData("17")]
		public void CopiesTheSampleMailbox(string type)
		{
			Dictionary<string, int> before = Counts();
			ViewController vc = new ViewController();
			(string said, string log) = Run(vc, type);
			Assert.Equal((30, 0, 1), (vc.iTotConvertedEmailsCount, vc.iTotFailedEmailsCount, vc.iTotFoldersSkippedCount));
			// Standard folders map onto the target's, drafts go to Drafts, read state kept, the demo stops Bulk at 25.
			JsonElement[] inbox = Added(before, "Inbox");
			Assert.Equal(new[] { "Quarterly report", "Meeting on Friday", "Lunch (read)" }, Subjects(inbox));
			Assert.True(inbox[0].GetProperty("hasAttachments").GetBoolean());
			Assert.Equal(new[] { "Re: Meeting on Friday (read)" }, Subjects(Added(before, "Sent Items")));
			Assert.Equal(new[] { "Draft: thanks" }, Subjects(Added(before, "Drafts")));
			Assert.Equal(Enumerable.Range(1, 25).Select(i => $"Bulk {i:D2}"), Subjects(Added(before, "Bulk")));
			Assert.DoesNotContain("Sent", Folders().Keys);
			Assert.DoesNotContain("Empty", Folders().Keys);
			Assert.Equal(100, vc.Progress, 6);
			// The per-folder summary, the empty folder logged as skipped, and the totals in the completion alert.
			Assert.Contains(ConstantsDll.FOUREIGHT + "/Bulk\n" + ConstantsDll.EIGHTTWO + "25\n" + ConstantsDll.EIGHTTHREE + "0\n" + ConstantsDll.EIGHTFIVE + "27\n", log);
			Assert.Contains(ConstantsDll.FOUREIGHT + "/Empty\n" + ConstantsDll.FOURNINE + "\n", log);
			Assert.Contains(ConstantsDll.SEVENFIVE + "\n" + ConstantsDll.EIGHTTWO + "30\n" + ConstantsDll.EIGHTTHREE + "0\n" + ConstantsDll.FOURNINE + "1\n", said);
		}

		[Fact]
		public void WrongArgumentsPrintTheExpectedForm()
		{
			foreach (string[] args in new[] { Args[..3], Args.Append("15").ToArray(), Args.Append("16").Append("Progress=1").ToArray(), Args.Append("16").Append("bDF=yes").ToArray() })
			{
				Assert.Contains("SOURCE_EMAIL SOURCE_TOKEN TARGET_EMAIL TARGET_TOKEN [16|17|23 [NAME=VALUE ...]]", Said(() => Assert.Null(new ViewController().StartExport(args))));
			}
			// A source e-mail that the service doesn't hold ends the start with one line.
			string[] wrong = { "nobody@example.com", StandIns.SourceToken, StandIns.TargetEmail, StandIns.TargetToken };
			Assert.Single(Said(() => Assert.Null(new ViewController().StartExport(wrong))).Split('\n', StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void StandardFoldersAreTranslated()
		{
			// A language and its forms of the standard names inbox, sent items and drafts.
			string lang = StringTable.LocalizedText.Get(7408), inbox = StringTable.LocalizedText.Get(7423), sent = StringTable.LocalizedText.Get(7464), drafts = StringTable.LocalizedText.Get(7501);
			Dictionary<string, int> before = Counts();
			Run(new ViewController(), "16", "ChangeLangFlag=true", "selectedLang=" + lang);
			Assert.Equal(3, Added(before, inbox).Length);
			Assert.Equal(new[] { "Re: Meeting on Friday (read)" }, Subjects(Added(before, sent)));
			Assert.Equal(new[] { "Draft: thanks" }, Subjects(Added(before, drafts)));
			Assert.Equal(25, Added(before, "Bulk").Length);
		}

		[Fact]
		public void WithoutDefaultFoldersCopiesUnderADatedRoot()
		{
			Func<string> root = () => ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + DateTime.Now.GetDateTimeFormats()[15];
			string[] roots = { root(), null };
			ViewController vc = new ViewController();
			Run(vc, "16", "bDF=false", "EmptyFolderFlag=true");
			roots[1] = root();
			Dictionary<string, string> sub = Folders(Folders().First(f => roots.Contains(f.Key)).Value);
			// The source names are kept, and the empty folder is made too when empty folders are included.
			Assert.Equal(new[] { "Bulk", "Drafts", "Empty", "Inbox", "Sent" }, sub.Keys.Order());
			Assert.Equal(new[] { "Re: Meeting on Friday (read)" }, Subjects(Messages(sub["Sent"])));
			Assert.Equal(new[] { "Draft: thanks" }, Subjects(Messages(sub["Drafts"])));
			Assert.Equal((30, 0), (vc.iTotConvertedEmailsCount, vc.iTotFoldersSkippedCount));
		}

		[Fact]
		public void FilterAndHeaderOnlyOptions()
		{
			Dictionary<string, int> before = Counts();
			ViewController vc = new ViewController();
			Run(vc, "16", "T3C1=true", "T3C16=true", "strSubCtrl=report", "T3C2=true", "T3C22=true");
			// Only the message whose subject passes the filter is copied, and only its headers.
			Assert.Equal((1, 0), (vc.iTotConvertedEmailsCount, vc.iTotFailedEmailsCount));
			Assert.Equal(before.Values.Sum() + 1, Counts().Values.Sum());
			JsonElement[] inbox = Added(before, "Inbox");
			Assert.Equal(new[] { "Quarterly report" }, Subjects(inbox));
			Assert.False(inbox[0].GetProperty("hasAttachments").GetBoolean());
			Assert.DoesNotContain("attached", inbox[0].GetProperty("body").GetProperty("content").GetString());
		}

		[Fact]
		public void FailedMessageIsCountedSavedAndLogged()
		{
			string dir = Path.Combine(s.Home, "Desktop", ConstantsDll.PRODUCTROOTDIR);
			if (Directory.Exists(dir)) { Directory.Delete(dir, true); }
			s.Post("/stub/fail-create?count=1");
			ViewController vc = new ViewController();
			(string said, string log) = Run(vc);
			// The first create (Bulk 01) fails: counted failed, saved on the Desktop, named in the log, no retry.
			Assert.Equal((30, 1), (vc.iTotConvertedEmailsCount, vc.iTotFailedEmailsCount));
			Assert.Contains("Subject: Bulk 01", File.ReadAllText(Path.Combine(dir, ConstantsDll.PRODUCTNAMEDIR, "Bulk", "Bulk 01" + ConstantsDll.FIVETHREE)));
			Assert.Contains(ConstantsDll.FOUREIGHT + "/Bulk\n" + ConstantsDll.EIGHTTWO + "25\n" + ConstantsDll.EIGHTTHREE + "1\nFailed Messages : \n1 : Bulk 01\n", log);
			Assert.Contains(ConstantsDll.EIGHTTHREE + "1\n", said);
			Assert.DoesNotContain(ConstantsDll.ONEONESIX, said);
		}

		[Fact]
		public void LostNetworkPromptsProbesAndRetriesOnce()
		{
			Dictionary<string, int> before = Counts();
			s.Post("/stub/fail-create?count=1&abort=true");
			ViewController vc = new ViewController();
			(string said, _) = Run(vc);
			// The dropped create shows the prompt; the probe (MSNURL) answers, so the create is retried and counts.
			Assert.Contains(ConstantsDll.ONEONESIX + "\n" + ConstantsDll.ONEONESEVEN + "\n", said);
			Assert.Equal((30, 0), (vc.iTotConvertedEmailsCount, vc.iTotFailedEmailsCount));
			Assert.False(ConstantsDll.NetNotAvl);
			Assert.Equal("Bulk 01", Subjects(Added(before, "Bulk"))[0]);
		}

		[Fact]
		public void CancelInTheNetworkPromptStopsTheExport()
		{
			s.Post("/stub/fail-create?count=1&abort=true");
			s.Post("/stub/probe-fail?count=1");
			ViewController vc = new ViewController();
			AppKit.NSAlert.Answer = 1001;
			string said;
			try { (said, _) = Run(vc); }
			finally { AppKit.NSAlert.Answer = 1000; }
			// The network is still down when Cancel is read: no second prompt, and the job stops after the failed message.
			Assert.Single(Regex.Matches(said, Regex.Escape(ConstantsDll.ONEONESIX)));
			Assert.Equal((0, 1), (vc.iTotConvertedEmailsCount, vc.iTotFailedEmailsCount));
		}
	}
}
